using System;
using System.IO;
using torneTo.Web.Common;

namespace Integration.TFS.TFS2017.Implementation
{
    /// <summary>
    /// File helpers for the local download folders: failures are logged and reported, never thrown.
    /// </summary>
    internal static class FileSystemUtility
    {
        /// <summary>
        /// Deletes a file or a folder with its content; a relative name is taken under the temp folder.
        /// </summary>
        internal static bool SafeDelete(string path)
        {
            try
            {
                string fullPath = Path.IsPathRooted(path) ? path : Path.Combine(Path.GetTempPath(), path);
                if (Directory.Exists(fullPath))
                {
                    Directory.Delete(fullPath, true);
                }
                else if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                }
                return true;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the bytes to a new file (replacing one of that name); returns whether it was written.
        /// </summary>
        internal static bool CreateFile(string filePath, byte[] content)
        {
            try
            {
                File.WriteAllBytes(filePath, content ?? new byte[0]);
                return true;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return false;
            }
        }
    }
}
