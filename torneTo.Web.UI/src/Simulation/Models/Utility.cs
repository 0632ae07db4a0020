/*
 * File and directory helpers for staging custom data. CopyCustomData drives the work: for each
 * entry it maps both paths through GetPath, clears the files under the destination, makes sure the
 * source exists, applies the entry's required directories and file copies, and then, unless only
 * required files are wanted, mirrors the source tree and copies every file, optionally stripping
 * "+", "&" and "#" from file names first. CopyItems and CopyFolder copy single files or whole
 * folders with overwrite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using torneTo.Web.Common;

namespace torneTo.Web.UI.Simulation.Models
{
    public class Utility
    {

        #region Common Functions

        /// <summary>
        /// Draws random characters from the 62-character alphabet and keeps a character only if it
        /// is not already in the result; on a repeat, i-- runs the iteration again, so the result
        /// has length distinct characters.
        /// </summary>
        public string getRandomString(int length)
        {
            char[] AvailableChars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();
            string RandomString = "";
            
            Random rdmNumber = new Random();
            for (int i = 0; i < length; i++)
            {
                int index = rdmNumber.Next(1, AvailableChars.Length);
                if (!RandomString.Contains(AvailableChars.GetValue(index).ToString()))
                {
                    RandomString += AvailableChars.GetValue(index);
                }
                else
                {
                    i--;
                }
            }
            
            return RandomString;
        }

        /// <summary>
        /// These strings are removed from file names when a CustomData entry sets
        /// RemoveEscapeChars.
        /// </summary>
        public List<string> getEscapeCharsList()
        {
            return new List<string>() {"+", "&", "#"};
        }

        /// <summary>
        /// Each listed string is removed everywhere it occurs, one after another. Example:
        /// "a+b&amp;c#1" with the default list becomes "abc1".
        /// </summary>
        public string removeEscapingChars(string fileName,List<string> escapeChars)
        {
            for (var i = 0; i < escapeChars.Count; i++)
            {
                string escChar = escapeChars[i];
                fileName = fileName.Replace(escChar, "");
            }

            return fileName;
        }

        /// <summary>
        /// Deletes every file in the tree but keeps every directory, so the folder structure stays
        /// in place; a directory that does not exist is left alone.
        /// </summary>
        public void EmptyDirectory(DirectoryInfo directory)
        {
            if (directory.Exists)
            {
                // Empty Child files first:
                var files = directory.GetFiles();
                foreach (var f in files)
                {
                    f.Delete();
                }

                // Then Handle Child directories
                var directories = directory.GetDirectories();
                foreach (var d in directories)
                {
                    EmptyDirectory(d);
                }
            }
        }

        /// <summary>
        /// Maps virtual paths such as "~/x" through the current request; if that throws, for
        /// example when there is no request or the path is already physical, the path is resolved
        /// against the process's current directory.
        /// </summary>
        public string GetPath(string path)
        {
            try
            {
                return HttpContext.Current.Server.MapPath(path);
            }
            catch
            {
                return System.IO.Path.GetFullPath(path);
            }
        }

        /// <summary>
        /// CreateDirectory also builds missing parent folders, so nested entries need no particular
        /// order.
        /// </summary>
        public void CreateDirectoryFromList(List<string> PathList)
        {
            for (var i = 0; i < PathList.Count; i++)
            {
                var path = GetPath(PathList[i]);

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
        }

        /// <summary>
        /// From is mapped as given; To is prefixed with parentFolderPath and "/" when that is
        /// non-empty. Example: "~/out" with To "js/a.js" gives "~/out/js/a.js". A copy happens only
        /// when the source exists and the target does not, so existing targets are left unchanged.
        /// </summary>
        public void CopyFilesFromList(List<RequiredFile> FileList, string parentFolderPath = "")
        {
            for (var i = 0; i < FileList.Count; i++)
            {
                var FromPath = GetPath(FileList[i].From);
                var ToPath = FileList[i].To;
                if (parentFolderPath != "")
                {
                    ToPath = parentFolderPath + "/" + FileList[i].To;
                }

                ToPath = GetPath(ToPath);

                if (File.Exists(FromPath) && !File.Exists(ToPath))
                {
                    var Dir = Path.GetDirectoryName(@ToPath);

                    if (!System.IO.Directory.Exists(Dir))
                    {
                        System.IO.Directory.CreateDirectory(Dir);
                    }

                    File.Copy(FromPath, ToPath, true);
                }
            }
        }

        /// <summary>
        /// Null or empty lists are skipped, and directories are created before files are copied;
        /// toParentPath affects only file targets, not PathList entries.
        /// </summary>
        public void UpdateRequiredCustomData(RequiredFiles Required, string toParentPath="")
        {
            // Create Dir's from PathList
            if (Required.PathList != null && Required.PathList.Count > 0)
            {
                CreateDirectoryFromList(Required.PathList);
            }

            // Copy Files from FileList
            if (Required.FileList != null && Required.FileList.Count > 0)
            {
                CopyFilesFromList(Required.FileList,toParentPath);
            }
        }

        /// <summary>
        /// Mirrors the subtree by replacing SourcePath inside each directory path. Example:
        /// "C:\\src\\a\\b" with destination "D:\\dst" becomes "D:\\dst\\a\\b".
        /// </summary>
        public void CreateAllDirectories(string SourcePath, string DestinationPath)
        {
            foreach (string dirPath in Directory.GetDirectories(SourcePath, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dirPath.Replace(SourcePath, DestinationPath));
            }
        }

        /// <summary>
        /// When name cleaning is on, each source file is first renamed in place and the renamed
        /// file is copied, so the source directory itself changes.
        /// </summary>
        public void CopyAllFiles(String SourcePath, String DestinationPath, bool isRemoveEscChars)
        {
            foreach (string newPath in Directory.GetFiles(SourcePath, "*.*", SearchOption.AllDirectories))
            {
                var sourcefilepath = newPath;
                if (isRemoveEscChars)
                {
                    string fileName = Path.GetFileNameWithoutExtension(newPath);
                    string pureFileName = removeEscapingChars(fileName, getEscapeCharsList());
                    string newFilePath = newPath.Replace(fileName, pureFileName);

                    int i = 0;
                    // If the cleaned name is already taken, suffixes build up: for "a+b.txt" with
                    // "ab.txt" present the candidates are "ab0.txt", then "ab01.txt", then
                    // "ab012.txt".
                    while (fileName != pureFileName && File.Exists(newFilePath))
                    {
                        string newPureFileName = pureFileName + i;
                        newFilePath = newFilePath.Replace(pureFileName, newPureFileName);
                        pureFileName = newPureFileName;
                        i++;
                    }

                    File.Move(newPath, newFilePath);
                    sourcefilepath = newFilePath;
                }

                // File.Copy overwrites existing targets but does not create folders, so the
                // destination directory for each file must already exist.
                File.Copy(sourcefilepath, sourcefilepath.Replace(SourcePath, DestinationPath), true);
            }
        }

        #endregion Common Functions

        /// <summary>
        /// Parent and item paths are joined with no separator before mapping, so a parent such as
        /// "~/assets/" needs its trailing slash. A file source is copied with overwrite after its
        /// target folder is created, a folder source is copied recursively, and a missing source is
        /// skipped.
        /// </summary>
        public void CopyItems(List<RequiredFile> items, string fromParentPath = "", string toParentPath = "")
        {
            var fromPath = "";
            var toPath = "";
            var dirPath = "";
            for (var i = 0; i < items.Count; i++)
            {
                fromPath = GetPath(fromParentPath + items[i].From);
                toPath = GetPath(toParentPath + items[i].To);

                if (File.Exists(fromPath))
                {
                    dirPath = Path.GetDirectoryName(toPath);
                    if (!System.IO.Directory.Exists(dirPath))
                    {
                        System.IO.Directory.CreateDirectory(dirPath);
                    }
                    File.Copy(fromPath, toPath, true);
                }
                else if (Directory.Exists(fromPath))
                {
                    CopyFolder(fromPath, toPath);
                }
            }
        }

        /// <summary>
        /// Creates the target if needed, copies the files with overwrite, then recurses into each
        /// subfolder under the same name.
        /// </summary>
        private void CopyFolder(string sourceDir, string targetDir)
        {
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            foreach (var file in Directory.GetFiles(sourceDir))
            {
                File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), true);
            }

            foreach (var subdir in Directory.GetDirectories(sourceDir))
            {
                CopyFolder(subdir, Path.Combine(targetDir, Path.GetFileName(subdir)));
            }
        }

        /// <summary>
        /// Entries are processed in list order, and each one's destination is cleared before
        /// anything is copied into it, so no stale files from earlier runs remain.
        /// </summary>
        public void CopyCustomData(List<CustomData> CustomDataValues, string toParentPath="")
        {
            var SourcePath = "";
            var DestinationPath = "";

            // Loop For Each CustomData Value
            for (var i = 0; i < CustomDataValues.Count; i++)
            {
                // Get SourcePath and DestinationPath
                SourcePath = GetPath(CustomDataValues[i].SourcePath);
                DestinationPath = GetPath(CustomDataValues[i].DestinationPath);

                // Empty the Directory:
                EmptyDirectory(new DirectoryInfo(DestinationPath));

                // Create SourcePath if Not exists.
                if (!Directory.Exists(SourcePath))
                {
                    // Creating an empty source keeps the directory enumeration in
                    // CreateAllDirectories and CopyAllFiles from failing on a missing folder.
                    Directory.CreateDirectory(SourcePath);
                }

                if (CustomDataValues[i].Required != null)
                {
                    // Required directories and files are applied before the mirror copy, with
                    // targets placed under toParentPath.
                    UpdateRequiredCustomData(CustomDataValues[i].Required, toParentPath);
                }

                // When isOnlyRequiredFile is set, only the clear and the required steps above
                // happen for this entry.
                if (CustomDataValues[i].isOnlyRequiredFile == false)
                {
                    if (CustomDataValues[i].IsFilesOnly == false)
                    {
                        // Copy All directories including subdirectories
                        CreateAllDirectories(SourcePath, DestinationPath);
                    }

                    // With IsFilesOnly set, no subfolders are created, so only the destination
                    // root is guaranteed to exist before the copy.
                    if (!Directory.Exists(DestinationPath))
                    {
                        Directory.CreateDirectory(DestinationPath);
                    }

                    CopyAllFiles(SourcePath, DestinationPath, CustomDataValues[i].RemoveEscapeChars);
                }
            }
        }
    }
}
