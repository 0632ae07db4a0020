/*
 * Choices for how often credentials expire. ThirtyDays, SixtyDays and NinetyDays equal their day
 * counts, Never is 999, and the Display names supply the labels.
 */
using System.ComponentModel.DataAnnotations;

namespace torneTo.Web.Common
{
    public enum CredentialsExpiryDuration
    {
        [Display(Name = "Every 30 Days")]
        ThirtyDays = 30,

        [Display(Name = "Every 60 Days")]
        SixtyDays = 60,

        [Display(Name = "Every 90 Days")]
        NinetyDays = 90,

        [Display(Name = "Never")]
        Never = 999
    }
}
