/*
 * Enumerations for baseline states and for the results of comparing attachments, links and work
 * items. Each enum numbers its members on its own, so the same name carries different values in
 * different enums. For example, Deleted is 0 in AttachmentComparisonResultEnum but 2 in
 * ComparisonResultEnum, so values must not be converted between them by number.
 */
using System.ComponentModel.DataAnnotations;

namespace torneTo.Web.UI.RequirementToolKit.Models
{
    public enum AttachmentComparisonResultEnum
    {
        Deleted = 0,
        Updated = 1,
        None = 2,
        Added = 3
    }

    public enum BaselineStates
    {
        Draft = 0,
        Lock = 1,
        SignedOff = 2
    }

    public enum ComparisonResultEnum
    {
        Updated = 0,
        Change = 1,
        Deleted = 2,
        Added = 3,
        None = 4,
        NotApplicable = 5,
        Removed = 6
    }

    public enum LinkComparisonResultEnum
    {
        Deleted = 0,
        None = 1,
        Added = 2
    }

    public enum WorkItemComparisonResultEnum
    {
        Change = 0,
        [Display(Name = "No Change")]
        NoChange = 1,
        Deleted = 2,
        Added = 3,
        Removed = 4
    }
}
