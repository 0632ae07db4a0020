/*
 * Data-contract bundle of license and usage data. It holds the license type, allowed features,
 * plan and server identifiers, stakeholder operations, profile and token counts, the current user
 * and date, and the API and model choice. Every string member starts empty, and both lists start
 * null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.Alice
{
    [Serializable]
    [DataContract(Name = "CopilotLicenseInfo", Namespace = "")]
    public class CopilotLicenseInfo
    {
        [DataMember(Name = "licenseType")]
        public LicenseType LicenseType { get; set; }

        [DataMember(Name = "allowedFeatures")]
        public List<string> AllowedFeatures { get; set; }

        [DataMember(Name = "planId")]
        public string PlanId { get; set; } = string.Empty;

        [DataMember(Name = "serverIdentifier")]
        public string ServerIdentifier { get; set; } = string.Empty;

        [DataMember(Name = "stakeHolderOperations")]
        public List<StakeHolderFeaturesAndOperations> StakeHolderOperations { get; set; }

        [DataMember(Name = "profileCount")]
        public int ProfileCount { get; set; }

        [DataMember(Name = "isCopilotPlus")]
        public bool IsCopilotPlus { get; set; }

        [DataMember(Name = "currentUserInfo")]
        public TfsUserInfo CurrentUserInfo { get; set; }

        /// <summary>
        /// Written as System.DateTime because the enclosing namespace torneTo.Web.Common.Entities
        /// contains a DateTime namespace, which would otherwise be found first and hide the System
        /// type.
        /// </summary>
        [DataMember(Name = "currentDate")]
        public System.DateTime CurrentDate { get; set; }

        [DataMember(Name = "apiValue")]
        public string ApiValue { get; set; } = string.Empty;

        [DataMember(Name = "modelType")]
        public string ModelType { get; set; } = string.Empty;

        /// <summary>
        /// A plain int with no initializer, so it is 0 until set.
        /// </summary>
        [DataMember(Name = "tokensUsed")]
        public int TokensUsed { get; set; }
        [DataMember(Name = "isStandAloneLicense")]
        public bool IsStandAloneLicense { get; set; }
    }
}
