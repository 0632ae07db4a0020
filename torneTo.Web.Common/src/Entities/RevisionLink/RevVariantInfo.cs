/*
 * Pairs a work item's revision info with a variant group name, serialized under the contract names
 * revVariantInfo, workItem and variantGroup.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    [Serializable]
    [DataContract(Namespace = "", Name = "revVariantInfo")]
    public class RevVariantInfo
    {

        #region attributes

        [DataMember(Name = "workItem")]
        public RevWorkItemInfo WorkItem { get; set; }

        #endregion

        [DataMember(Name = "variantGroup")]
        public string VariantGroup { get; set; }
    }
}
