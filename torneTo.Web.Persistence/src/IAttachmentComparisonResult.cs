using System;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// The declared order makes Deleted 0, Updated 1, None 2 and Added 3. Reordering changes stored
    /// or cast numeric values.
    /// </summary>
    public enum AttachmentComparisonResultEnum { Deleted, Updated, None , Added};

    /// <summary>
    /// To get basic comparison result between two baselines
    /// </summary>
    public interface IAttachmentComparisonResult
    {
        string AttachmentName { get; }
        Uri AttachmentUri { get; }
        DateTime AttachmentDate { get; }
        AttachmentComparisonResultEnum AttachmentComparisonStatus { get; }
    }
}
