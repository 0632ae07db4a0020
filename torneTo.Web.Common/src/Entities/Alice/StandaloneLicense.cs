/*
 * Data-contract record of a standalone license. It holds the unique and license ids, the holder's
 * name, email and organization, and a LicenseDomain. It also holds a start date, trial days, a
 * trial-expired flag, a server URL and a standalone flag. Each wire name equals its property name.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.Alice
{
    [Serializable]
    [DataContract(Name = "StandaloneLicense", Namespace = "")]
    public class StandaloneLicense
    {
        [DataMember(Name ="UniqueId")]
        public string UniqueId { get; set; }

        [DataMember(Name = "LicenseId")]
        public string LicenseId { get; set; }

        [DataMember(Name = "FirstName")]
        public string FirstName { get; set; }

        [DataMember(Name = "LastName")]
        public string LastName { get; set; }

        [DataMember(Name = "EmailAddress")]
        public string EmailAddress { get; set; }

        [DataMember(Name = "OrganizationName")]
        public string OrganizationName { get; set; }

        /// <summary>
        /// Left unset, this is LicenseDomain.None, whose value is 0.
        /// </summary>
        [DataMember(Name = "LicenseDomain")]
        public LicenseDomain LicenseDomain { get; set; }

        /// <summary>
        /// The start date is a string, so any parsing and its format are up to the reader.
        /// </summary>
        [DataMember(Name = "LicenseStartDate")]
        public string LicenseStartDate { get; set; }

        /// <summary>
        /// An int with no initializer, so it is 0 until set.
        /// </summary>
        [DataMember(Name = "TrialDays")]
        public int TrialDays { get; set; }

        [DataMember(Name = "TrialExpired")]
        public bool TrialExpired { get; set; }

        [DataMember(Name = "ServerUrl")]
        public string ServerUrl { get; set; }

        [DataMember(Name = "IsStandalone")]
        public bool IsStandalone { get; set; }
    }
}
