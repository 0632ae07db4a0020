/*
 * Serializable data contract for a panel that works on two work items, with camel-case contract
 * names. For the first and second work item it holds the id, revision id, update id and an as-of
 * string. It also holds two string item ids with their created dates, a component name and a
 * context section. Flags select summary, property comparison, showing all fields, contextual
 * comparison, revision-only display, comparison with the current version and version comparison.
 */
using System.Runtime.Serialization;
using System;
using torneTo.Web.Common;

namespace torneTo.Web.UI.Models
{
    [Serializable]
    [DataContract(Name = "workItemPanelItemsInfo", Namespace = "")]
    public class WorkItemPanelItemsInfo 
    {
        [DataMember(Name = "firstWorkItemId")]
        public int FirstWorkItemId { get; set; }
        [DataMember(Name = "firstWorkItemRevisionId")]
        public int FirstWorkItemRevisionId { get; set; }
        [DataMember(Name = "firstWorkItemUpdateId")]
        public int FirstWorkItemUpdateId { get; set; }
        [DataMember(Name = "secondWorkItemId")]
        public int SecondWorkItemId { get; set; }
        [DataMember(Name = "secondWorkItemRevisionId")]
        public int SecondWorkItemRevisionId { get; set; }

        [DataMember(Name = "secondWorkItemUpdateId")]
        public int SecondWorkItemUpdateId { get; set; }

        /// <summary>
        /// Property and type share the identifier MatchLinkTimeToFileCreationTime, and the contract
        /// name is its camel-case form.
        /// </summary>
        [DataMember(Name = "matchLinkTimeToFileCreationTime")]
        public MatchLinkTimeToFileCreationTime MatchLinkTimeToFileCreationTime   { get; set; }

        [DataMember(Name = "isSummarize")]
        public bool IsSummarize { get; set; }

        /// <summary>
        /// This flag and CompareVersions are independent members, and nothing in this class ties
        /// one to the other.
        /// </summary>
        [DataMember(Name = "compareWithCurrentVersion")]
        public bool CompareWithCurrentVersion { get; set; }

        [DataMember(Name = "item1Id")]
        public string Item1Id { get; set; }
        [DataMember(Name = "item2Id")]
        public string Item2Id { get; set; }
        [DataMember(Name = "item1CreatedDate")]
        public string Item1CreatedDate { get; set; }

        [DataMember(Name = "item2CreatedDate")]
        public string Item2CreatedDate { get; set; }
        [DataMember(Name = "isCompareProperties")]
        public bool IsCompareProperties { get; set; }

        [DataMember(Name = "isShowAllField")]
        public bool IsShowAllField { get; set; }
        [DataMember(Name = "componentName")]
        public string ComponentName { get; set; }
        [DataMember(Name = "isContextualComparison")]
        public bool IsContextualComparison { get; set; }

        /// <summary>
        /// The only member whose contract name keeps an upper-case initial, so it must be sent as
        /// "IsShowRevisionInfoOnly".
        /// </summary>
        [DataMember(Name = "IsShowRevisionInfoOnly")]
        public bool IsShowRevisionInfoOnly { get; set; }

        /// <summary>
        /// The as-of values are plain strings rather than DateTime, so their format is left to
        /// whatever code reads them.
        /// </summary>
        [DataMember(Name = "firstWiAsof")]
        public string FirstWiAsof { get; set; }

        [DataMember(Name = "secondWiAsof")]
        public string SecondWiAsof { get; set; }

        [DataMember(Name = "contextSection")]
        public SmartDocsSection ContextSection { get; set; }

        [DataMember(Name = "compareVersions")]
        public bool CompareVersions { get; set; }
    }
}
