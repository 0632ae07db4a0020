/*
 * Reports a fixed status: checked in, no owner, a last check-in date of DateTime.MinValue, and
 * always latest. Refresh reloads nothing and always returns success, so the values never change
 * after construction.
 */
using System;
using torneTo.Web.Common;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    internal class MongoModelSourceControlItemStatus : ISourceControlItemStatus
    {
        private ItemStatuses mItemStatuses = ItemStatuses.None;
        private string mCheckedOutBy = string.Empty;
        private DateTime mLastCheckedInDate = DateTime.MinValue;
        private bool mIsLatest = true;

        /// <summary>
        /// Replaces the None initializer with CheckedIn, so every instance reports itself as
        /// checked in.
        /// </summary>
        public MongoModelSourceControlItemStatus()
        {
            mItemStatuses = ItemStatuses.CheckedIn;
            mCheckedOutBy = string.Empty;
        }

        #region ISourceControlItemStatus Members

        public ItemStatuses ItemStatus
        {
            get { return mItemStatuses; }
        }

        public string CheckedOutBy
        {
            get { return mCheckedOutBy; }
        }

        public DateTime LastCheckedInDate
        {
            get { return mLastCheckedInDate; }
        }

        /// <summary>
        /// Nothing is re-read here, so callers can call this freely; the status stays exactly as
        /// the constructor left it.
        /// </summary>
        public OperationResult Refresh()
        {
            return new OperationResult(OperationStatusTypes.Success);
        }

        public bool IsLatest
        {
            get { return true; }
        }

        #endregion
    }
}
