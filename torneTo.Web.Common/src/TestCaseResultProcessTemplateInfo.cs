/*
 * Holds the link type reference names and work item types a test result process uses, with two
 * checks for whether either list has entries. The constructor starts both lists empty, so both
 * checks are false until items are added. No property carries DataMember, so data contract
 * serialization writes none of them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "TestCaseResultProcessTemplateInfo", Namespace = "")]
    public class TestCaseResultProcessTemplateInfo
    {
        public TestCaseResultProcessTemplateInfo()
        {
            this.LinkTypeReferenceNames = new List<string>();
            this.WorkItemTypes = new List<string>();
        }

        public List<string> LinkTypeReferenceNames { get; set; }

        public List<string> WorkItemTypes { get; set; }

        /// <summary>
        /// True only when the list is not null and has at least one entry; a setter can put null
        /// back, and that reads as false rather than failing.
        /// </summary>
        public bool HasLinkTypeInfo
        {
            get
            {
                bool hasLinkType = false;
                if (this.LinkTypeReferenceNames != null && this.LinkTypeReferenceNames.Count > 0)
                {
                    hasLinkType = true;
                }
                return hasLinkType;
            }
        }

        /// <summary>
        /// Same test for WorkItemTypes: null or empty gives false.
        /// </summary>
        public bool HasWorkItemType
        {
            get
            {
                bool hasWorkItemType = false;
                if (this.WorkItemTypes != null && this.WorkItemTypes.Count > 0)
                {
                    hasWorkItemType = true;
                }
                return hasWorkItemType;
            }
        }
    }
}
