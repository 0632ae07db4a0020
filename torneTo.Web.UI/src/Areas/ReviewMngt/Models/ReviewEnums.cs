namespace torneTo.Web.UI.Areas.ReviewMngt.Models
{
    /// <summary>
    /// What an approver does with the items of a review.
    /// </summary>
    public enum ApproverActionOnItems
    {
        /// <summary>
        /// Values are explicit, so stored or posted numbers keep their meaning only while each
        /// member keeps its number.
        /// </summary>
        RejectAll = 0,
        SomeApproveThenRejectAll = 1
    }

    /// <summary>
    /// Kind of credentials used to authenticate.
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>
        /// Zero is the default of an unset field, so none is what an uninitialised value reads as.
        /// </summary>
        none = 0,
        AzureCrendentials = 1,
        PeldaDexCrendentials = 2,
        PersonalAccessTokenCrendentials = 3,
        OnPremiseCrendentials = 4
    }

    /// <summary>
    /// Source of a review reminder.
    /// </summary>
    public enum ReminderSenders
    {
        /// <summary>
        /// Numbering starts at one, so a default zero matches no sender.
        /// </summary>
        ReviewReminder = 1,
        DueDateUpdated = 2
    }

    /// <summary>
    /// Filter used for the feedback history of a review response.
    /// </summary>
    public enum ReviewResponseFeedBackHistoryFilter
    {
        RevisionNumber = 0,
        UpdateId = 1
    }
}
