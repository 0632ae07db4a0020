/*
 * Carries the settings for one horizontal matrix row as a data contract: a work item type, which
 * link types to follow, extra fields to show, area and iteration filters with their operators, and
 * optional test-run settings. Every member is a public settable property serialized under its own
 * name, so nothing is checked or defaulted here, and reference members stay null until a caller or
 * the serializer fills them.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace torneTo.Web.Common
{
    [DataContract(Name = "HorizontalMatrixCustomField ", Namespace = "")]
    public class HorizontalMatrixCustomField
    {
        [DataMember(Name = "WiType")]
        public string WiType { get; set; }

        /// <summary>
        /// LinkTypes and LinkTypesAsName are separate lists, and nothing here keeps them the same
        /// length or order.
        /// </summary>
        [DataMember(Name = "LinkTypes")]
        public List<string> LinkTypes { get; set; }

        [DataMember(Name = "LinkTypesAsName")]
        public List<string> LinkTypesAsName { get; set; }

        [DataMember(Name = "IsAllLinksAllowed")]
        public bool IsAllLinksAllowed { get; set; }

        [DataMember(Name = "CustomFields")]
        public List<string> CustomFields { get; set; }

        [DataMember(Name = "Iteration")]
        public string Iteration { get; set; }

        [DataMember(Name = "AreaPath")]
        public string AreaPath { get; set; }

        [DataMember(Name = "IsDefaultAreaIteration")]
        public bool IsDefaultAreaIteration { get; set; }

        [DataMember(Name = "IsHMWorkItemType")]
        public bool IsHMWorkItemType { get; set; }

        [DataMember(Name = "AreaOperator")]
        public string AreaOperator { get; set; }

        [DataMember(Name = "IterationOperator")]
        public string IterationOperator { get; set; }

        [DataMember(Name = "IsTestApiAllowed")]
        public bool IsTestApiAllowed { get; set; }

        /// <summary>
        /// Null unless set; its members are the run filters defined in TestRunConfiguration.
        /// </summary>
        [DataMember(Name = "TestRunConfiguration")]
        public TestRunConfiguration TestRunConfiguration { get; set; }

        [DataMember(Name = "Ids")]
        public List<int> Ids { get; set; }

        [DataMember(Name = "ParentIds")]
        public List<int> ParentIds { get; set; }

        /// <summary>
        /// Nullable, so a missing value can be told apart from false.
        /// </summary>
        [DataMember(Name = "RecentUpdate")]
        public bool? RecentUpdate { get; set; }

        [DataMember(Name = "TestConfigs")]
        public List<int> TestConfigs { get; set; }
    }
}
