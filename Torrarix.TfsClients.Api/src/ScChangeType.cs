namespace Torrarix.TfsClients.Api
{
    using System;

    /// <summary>
    /// The change a pending source-control change makes. The values are those of the version
    /// control client's change type (NoChange is its None), so a numeric cast carries them over.
    /// </summary>
    [Flags]
    public enum ScChangeType
    {
        NoChange = 1,
        Add = 2,
        Edit = 4,
        Encoding = 8,
        Rename = 16,
        Delete = 32,
        Undelete = 64,
        Branch = 128,
        Merge = 256,
        Lock = 512,
        Rollback = 1024,
        SourceRename = 2048,
        Property = 8192
    }
}
