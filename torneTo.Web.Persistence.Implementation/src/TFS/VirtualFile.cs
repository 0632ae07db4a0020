/*
 * Models one file from a source-control listing. From the server path it derives the file name, a
 * display name, the file type and, when names carry a numeric prefix, a work-item id. All parsing
 * happens once in the constructor, and the properties return what it stored. A parse failure
 * leaves path and display name null, status None and id 0. The static helpers read and replace the
 * display part of a name directly inside a path string.
 */
using System;
using torneTo.Web.Common;
using System.IO;
using System.Text.RegularExpressions;


namespace torneTo.Web.Persistence.Implementation.TFS
{
    public class VirtualFile : IVirtualFile, IVirtualItem
    {
        #region Fields

        private string mFileName;
        private string mDisplayName;
        private string mServerPath;
        private ItemStatuses mStatus;
        private int mWorkItemId;
        private string mLocalPath;
        private string mCheckedOutby;
        private string mFileType;

        #endregion

        public VirtualFile(string serverPath, ItemStatuses status, string checkedoutby, bool withWorkItem)
        {
            try
            {

                // The name is taken after the last "/", or is the whole string when there is none.
                this.mFileName = serverPath.Substring(serverPath.LastIndexOf("/", System.StringComparison.CurrentCulture) + 1);
                string fileName = Path.GetFileNameWithoutExtension(this.mFileName);
                string fileExt = Path.GetExtension(this.mFileName);

                // A trailing ".del" is skipped for type matching, so "a.docx.del" matches on
                // ".docx"; its display name still comes from the full name, giving "a.docx".
                if (string.Compare(fileExt, ".del", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    string orgFileName = this.mFileName.Remove(this.mFileName.Length - 4);
                    fileExt = Path.GetExtension(orgFileName);
                }

                // Picks the first FileType whose CommonUtility extension equals fileExt exactly,
                // case-sensitive. If none matches, FileType stays null.
                foreach (FileType type in System.Enum.GetValues(typeof(FileType)))
                {
                    if (CommonUtility.GetFileExtension(type.ToString()) == fileExt)
                    {
                        this.mFileType = type.ToString();
                        break;
                    }
                }

                if (withWorkItem)
                {
                    // fileExt goes into the pattern unescaped, so its dot matches any character.
                    // "42_Spec.docx" matches, giving display name "Spec" and id 42; an id too
                    // large for int throws and lands in the catch.
                    Regex workitemIdRegex = new Regex(string.Format(@"^[0-9]+_.+({0})", fileExt));

                    if (workitemIdRegex.IsMatch(this.mFileName))
                    {
                        this.mDisplayName = fileName.Substring(fileName.IndexOf("_", StringComparison.CurrentCulture) + 1);

                        string workItemId = fileName.Substring(0, fileName.IndexOf("_", StringComparison.CurrentCulture));

                        if (!String.IsNullOrEmpty(workItemId))
                        {
                            this.mWorkItemId = Convert.ToInt32(workItemId);
                        }
                    }
                    else
                    {
                        this.mDisplayName = fileName;
                    }
                }
                else
                {
                    this.mDisplayName = fileName;
                }

                this.mServerPath = serverPath;
                this.mStatus = status;
                this.mCheckedOutby = checkedoutby;
            }
            catch (Exception ex)
            {
                DebugLogger.LogInfo("***Invalid File :" + serverPath);
                DebugLogger.LogError(ex);

                this.mDisplayName = null;
                this.mServerPath = null;
                this.mStatus = ItemStatuses.None;
                this.mCheckedOutby = null;
                this.mWorkItemId = 0;                
            }
        }


        #region IVirtualFile Members


        public string DisplayName
        {
            get { return this.mDisplayName; }
        }

        public string FileType
        {
            get
            {
                return this.mFileType;
            }
        }

        public string Name
        {
            get { return this.mFileName; }
        }

        public string ServerPath
        {
            get { return this.mServerPath; }
        }

        public string LocalPath
        {
            get { return this.mLocalPath; }
        }

        public ItemStatuses Status
        {
            get { return this.mStatus; }
        }

        public string CheckedOutBy
        {
            get { return this.mCheckedOutby; }
        }

        public int Id
        {
            get { return this.mWorkItemId; }
        }
        #endregion   


        /// <summary>
        /// Returns the part of the last segment before its first "." and after its first "_", so
        /// "/f/12_doc.docx" gives "doc". Without "_" the whole stem is returned; without "."
        /// Substring throws.
        /// </summary>
        public static string GetFileName(string serverPath)
        {
            string fileName = serverPath.Substring(serverPath.LastIndexOf("/", System.StringComparison.CurrentCulture) + 1);
            fileName = fileName.Substring(0, fileName.IndexOf(".", System.StringComparison.CurrentCulture));
            return (fileName.Substring(fileName.IndexOf("_", System.StringComparison.CurrentCulture) + 1));
        }

        public static string UpdateFileName(string serverPath, string newFileName)
        {
            string oldFileName = GetFileName(serverPath);
            // GetFileName takes the last segment up to its first ".", after its first "_", so the
            // old name ends at that dot; only those characters are replaced, not the id prefix or
            // the extension ("/f/12_doc.docx" renamed to "spec" gives "/f/12_spec.docx").
            int nameStart = serverPath.LastIndexOf("/", System.StringComparison.CurrentCulture) + 1;
            // Searching from nameStart skips dots in folder names, and nameEnd minus
            // oldFileName.Length is where the old name starts.
            int nameEnd = serverPath.IndexOf(".", nameStart, System.StringComparison.CurrentCulture);
            serverPath = serverPath.Substring(0, nameEnd - oldFileName.Length) + newFileName + serverPath.Substring(nameEnd);
            return serverPath;

        }
    }
}
