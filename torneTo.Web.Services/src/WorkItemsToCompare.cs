using System;
using System.Linq;
using System.Runtime.Serialization;

namespace torneTo.Web.Services
{
    using System.Xml.Serialization;
    using torneTo.Web.Common;
    /// <summary>
    /// Represents the information about the work items to be compared.
    /// </summary>
    [DataContract(Name = "WorkItemsToCompare", Namespace = "")]
    public class WorkItemsToCompare
    {
        /// <summary>
        /// Identifies the first work item(by Id)
        /// </summary>
        [DataMember(Name = "FirstWorkItemId")]
        public int FirstWorkItemId { get; set; }
        /// <summary>
        /// Identifies the revision(by revision) of the first work item
        /// </summary>
        [DataMember(Name = "FirstWorkItemRevisionId")]
        public int FirstWorkItemRevisionId { get; set; }
        /// <summary>
        /// Identifies the first work item(by Update Id)
        /// </summary>
        [DataMember(Name = "FirstWorkItemUpdateId")]
        public int FirstWorkItemUpdateId { get; set; }

        /// <summary>
        /// Kept as a string, so the date is parsed wherever it is used and not checked when
        /// received.
        /// </summary>
        [DataMember(Name = "FirstWorkItemAsOf")]
        public string FirstWorkItemAsOf { get; set; }

        /// <summary>
        /// Identifies the second work item(by Id) of the second work item.
        /// </summary>
        [DataMember(Name = "SecondWorkItemId")]
        public int SecondWorkItemId { get; set; }
        /// <summary>
        /// Identifies the revision(by revision id) of the second work item.
        /// </summary>
        [DataMember(Name = "SecondWorkItemRevisionId")]
        public int SecondWorkItemRevisionId { get; set; }
        /// <summary>
        /// Identifies the second work item(by Update Id) of the second work item.
        /// </summary>
        [DataMember(Name = "SecondWorkItemUpdateId")]
        public int SecondWorkItemUpdateId { get; set; }

        /// <summary>
        /// Same unparsed string form as FirstWorkItemAsOf; the two are only comparable if the
        /// client sends them in one format.
        /// </summary>
        [DataMember(Name = "SecondWorkItemAsOf")]
        public string SecondWorkItemAsOf { get; set; }

        /// <summary>
        /// The wire name matches the type name; any change to that type's contract changes what
        /// this field accepts.
        /// </summary>
        [DataMember(Name = "MatchLinkTimeToFileCreationTime")]
        public MatchLinkTimeToFileCreationTime MatchLinkTimeToFileCreationTime { get; set; }
        /// <summary>
        /// A free-form string with no fixed set of values enforced here.
        /// </summary>
        [DataMember(Name = "ComparisonPart")]
        public string ComparisonPart { get; set; }
        /// <summary>
        /// Identifies the First Baseline Label if baseline is selected to perform compare operation.
        /// </summary>
        [DataMember(Name = "FirstBaselineLabel")]
        public string FirstBaselineLabel { get; set; }
        /// <summary>
        /// Identifies the Second Baseline Label if baseline is selected to perform compare operation.
        /// </summary>
        [DataMember(Name = "SecondBaselineLabel")]
        public string SecondBaselineLabel { get; set; }

        /// <summary>
        /// Set by the client to determine whether compare results are to be summarized
        /// </summary>
        [DataMember(Name = "IsSummarize")]
        public bool IsSummarize { get; set; }

        /// <summary>
        /// Set by the client to determine if the client is requesting that links in the
        /// baseline version of a work item be compared with the work items linked to the
        /// "work items as of" date.  In this mode the "work items as of" date is ignored
        /// as an As Of parameter - all work item fields are taken from the baseline and
        /// only the work item link set is taken from the date specified by the "work items
        /// as of" parameter.
        /// </summary>
        [DataMember(Name = "LinksFromBaseline")]
        public bool LinksFromBaseline { get; set; }
        /// <summary>
        /// Determines if the client wants to compare the current version of the elements vs. 
        /// its baseline version.
        /// If false, side by side comparison will be done
        /// </summary>
        [DataMember(Name = "CompareWithCurrentVersion")]
        public bool CompareWithCurrentVersion { get; set; }
        /// <summary>
        /// Gets or sets TimeZone offset of the client browser
        /// </summary>
        [DataMember(Name = "TZOffset")]
        public float TZOffset { get; set; }
        /// <summary>
        /// Removes the current version from the comparison set.  Since we only
        /// support side by side comparison of two work items, it makes sense
        /// to do this only when CompareWithCurrentVersion is false.
        /// </summary>
        [DataMember(Name = "RemoveCurrentVersion")]
        public bool RemoveCurrentVersion { get; set; }
        /// <summary>
        /// BSR_DateIssue: Date based workitem comparison when there is a time offset 
        /// if undefined - the default behaviour is used.
        /// </summary>
        [DataMember(Name = "item1CreatedDate")]
        public string Item1CreatedDate { get; set; }

        /// <summary>
        /// BSR_DateIssue: Date based workitem comparison when there is a time offset 
        /// if undefined - the default behaviour is used.
        /// </summary>
        [DataMember(Name = "item2CreatedDate")]
        public string Item2CreatedDate { get; set; }
        /// <summary>
        /// Determines if the client wants to see seperate properties compare  
        /// If false, smart doc comparison will be done.
        /// </summary>
        [DataMember(Name = "isCompareProperties")]
        public bool IsCompareProperties { get; set; }

        /// <summary>
        /// Determines if the client wants to see show all FIELDS flag
        /// when selected returns document in send by server
        /// </summary>
        [DataMember(Name = "isShowAllField")]
        public bool IsShowAllField { get; set; }

        /// <summary>
        /// Component name to be used with the compare SmartDocs Feature
        /// </summary>
        [DataMember(Name = "componentName")]
        public string ComponentName { get; set; }

        /// <summary>
        /// Determines if the client wants contextual comparison to be processed for the comparison info. 
        /// </summary>
        [DataMember(Name = "isContextualComparison")]
        public bool IsContextualComparison { get; set; }
        /// <summary>
        /// BSR_DateIssue: Date based workitem comparing current version with 
        /// baseline version when there is a time offset 
        /// default behaviour is used if undefined.
        /// </summary>
        [DataMember(Name = "item1Id")]
        public string Item1Id { get; set; }

        /// <summary>
        /// BSR_DateIssue: Date based workitem comparing current version with 
        /// baseline version when there is a time offset 
        /// default behaviour is used if undefined.
        /// </summary>
        [DataMember(Name = "item2Id")]
        public string Item2Id { get; set; }

        /// <summary>
        /// Determines if the client wants to see only the revision information.
        /// </summary>
        [DataMember(Name = "isShowRevisionInfoOnly")]
        public bool IsShowRevisionInfoOnly { get; set; }

        /// <summary>
        /// SmartDoc section for context
        /// </summary>
        [DataMember(Name = "contextSection")]
        public SmartDocsSection ContextSection { get; set; }

        /// <summary>
        /// Determines if the client wants the versions of the work items compared.
        /// </summary>
        [DataMember(Name = "compareVersions")]
        public bool CompareVersions { get; set; }
    }
}
