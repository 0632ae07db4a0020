// Stands in for RedDog.Storage (mapping an Azure file share to a drive letter). Plain stand-in: there are no
// drive letters or Azure file shares on this machine, so nothing is mounted and Mount says so.
using System;
using System.Collections.Generic;

namespace RedDog.Storage.Files
{
    public class MappedDrive
    {
        public string DriveLetter { get; set; }
        public string Path { get; set; }
    }

    public static class FilesMappedDrive
    {
        public static IEnumerable<MappedDrive> GetMountedShares(string driveLetter) { return new MappedDrive[0]; }

        public static void Mount(string driveLetter, string share, string userName, string accessKey, bool force)
        { throw new PlatformNotSupportedException("Azure file shares cannot be mapped to " + driveLetter + " on this server."); }
    }
}
