/*
 * Holds a folder's server path, status and checkout user, takes the folder name from the last path
 * segment, and keeps child items in a list that callers fill and read.
 */
namespace torneTo.Web.Persistence.Implementation.TFS {
    using System.Collections.Generic;

    public class VirtualFolder : IVirtualFolder {
        public string mName;
        public string mServerPath;
        public IList<IVirtualItem> mSubItems;
        private ItemStatuses mStatus;
        private string mLocalPath;
        private string mCheckedOutby;

        public VirtualFolder(string serverPath, ItemStatuses status, string checkedOutBy) {
            // The name is the text after the last slash, so "$/Proj/Src" gives "Src". With no
            // slash, LastIndexOf returns -1, the start index becomes 0, and the whole path is the
            // name.
            this.mName = serverPath.Substring(serverPath.LastIndexOf("/", System.StringComparison.CurrentCulture) + 1);
            this.mServerPath = serverPath;
            this.mSubItems = new List<IVirtualItem>();
            this.mStatus = status;
            this.mCheckedOutby = checkedOutBy;
        }

        public string Name {
            get { return this.mName; }
        }

        public string ServerPath {
            get { return this.mServerPath; }
        }

        public string LocalPath {
            get { return this.mLocalPath; }
        }

        public ItemStatuses Status {
            get { return this.mStatus; }
        }

        public string CheckedOutBy {
            get { return this.mCheckedOutby; }
        }
        /// <summary>
        /// Returns the folder's own list rather than a copy, so changes callers make to it show up
        /// in this folder.
        /// </summary>
        public IList<IVirtualItem> SubVirtualItems {
            get {
                return this.mSubItems;
            }

        }

        /// <summary>
        /// Appends to the same list that SubVirtualItems returns, with no duplicate or null check.
        /// </summary>
        public void AddVirtualFile(IVirtualItem file) {
            this.mSubItems.Add(file);
        }
    }
}
