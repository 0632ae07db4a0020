/*
 * Data contract for license details sent as serialized data: organization, motherboard id, profile
 * count, expiry, entitled features, license type, perpetual flag and user list, all under
 * lowercase member names.
 */
namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "NodeLockLicenseInfo", Namespace = "")]
    public class NodeLockLicenseInfo
    {
        [DataMember(Name = "organizationname")]
        public string OrganizationName { get; set; }

        [DataMember(Name = "motherboardid")]
        public string MotherBoardId { get; set; }

        [DataMember(Name = "profilecount")]
        public int ProfileCount { get; set; }

        /// <summary>
        /// Expiry is kept as a string, so its format is whatever the code filling it uses; nothing
        /// here parses or checks it.
        /// </summary>
        [DataMember(Name = "expirydate")]
        public string ExpiryDate { get; set; }

        [DataMember(Name = "entitledfeatures")]
        public string EntitledFeatures { get; set; }

        [DataMember(Name = "nodelocklicensetype")]
        public string NodeLockLicenseType { get; set; }

        [DataMember(Name = "isperpetual")]
        public bool IsPerpetual { get; set; }

        [DataMember(Name = "userlist")]
        public List<string> UserList { get; set; }
    }
}
