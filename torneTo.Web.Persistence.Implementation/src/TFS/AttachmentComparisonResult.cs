/*
 * Holds the name, URI, date and comparison status of one attachment as plain settable properties
 * that implement the persistence attachment comparison interface.
 */
using System;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    internal class AttachmentComparisonResult : Persistence.IAttachmentComparisonResult
    {
        #region IAttachmentComparisonResult Members

        public string AttachmentName { get; set; }

        public Uri AttachmentUri { get; set; }

        public DateTime AttachmentDate { get; set; }

        public AttachmentComparisonResultEnum AttachmentComparisonStatus { get; set; }

        #endregion


    }
}
