/*
 * Carries one work item to publish as a test case: its id and type, title, steps, an optional
 * snapshot with its attachment name, and ids of work items to link. IsAddSnapshot is a flag
 * separate from the Snapshot text.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "testCasesPublish ", Namespace = "")]
    public class TestCasesPublish
    {
        /// <summary>
        /// The id is a string here, not a number as in other types of this namespace.
        /// </summary>
        [DataMember(Name = "workItemId")]
        public string WorkItemId { get; set; }

        [DataMember(Name = "workitemtype")]
        public string WorkItemType { get; set; }


        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "step")]
        public List<TestCasesStep> Step { get; set; }

        [DataMember(Name = "snapshot")]
        public string Snapshot { get; set; }

        [DataMember(Name = "linkIds")]
        public List<Int32> LinkIds { get; set; }

        [DataMember(Name = "isAddSnapshot")]
        public bool IsAddSnapshot { get; set; }

        [DataMember(Name = "attachmentName")]
        public string AttachmentName { get; set; }
    }
}
