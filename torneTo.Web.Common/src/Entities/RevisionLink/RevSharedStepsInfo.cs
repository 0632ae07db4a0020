namespace torneTo.Web.Common.Entities.RevisionLink
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>A shared steps work item used by a test case, with its sequence number in the smart document.</summary>
    [Serializable]
    [DataContract(Namespace = "", Name = "revSharedStepsInfo")]
    public class RevSharedStepsInfo
    {
        public RevSharedStepsInfo()
        {
        }

        public RevSharedStepsInfo(RevWorkItemInfo sharedStepsWorkItem, int smartDocsSeqId)
        {
            SharedStepsWorkItem = sharedStepsWorkItem;
            SmartDocsSeqId = smartDocsSeqId;
        }

        [DataMember(Name = "sharedStepsWorkItem")]
        public RevWorkItemInfo SharedStepsWorkItem { get; set; }

        [DataMember(Name = "smartDocsSeqId")]
        public int SmartDocsSeqId { get; set; }
    }
}
