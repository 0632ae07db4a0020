/*
 * Describes one field of a work item type for the web client; PersistenceServer fills it from each
 * field definition of the project, and the DataMember names fix the JSON keys.
 */
namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>A field of a work item type: names, label, type and allowed values.</summary>
    [DataContract(Name = "workItemFieldsInfo", Namespace = "")]
    [Serializable]
    public class WorkItemFieldsInfo
    {
        /// <summary>
        /// Holds the text of the definition's field type enum value, as PersistenceServer writes it
        /// with ToString.
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "referenceName")]
        public string ReferenceName { get; set; }
        [DataMember(Name = "label")]
        public string Label { get; set; }
        [DataMember(Name = "isVisibleOnUI")]
        public bool IsVisibleOnUI { get; set; }
        /// <summary>
        /// Stays false unless GetWorkitemFieldsWithWorkItemType is asked for binding info, and then
        /// it is true when the field's reference name or name is in the bound list.
        /// </summary>
        [DataMember(Name = "isBindedWithMultiValueControl")]
        public bool isBindedWithMultiValueControl { get; set; }
        [DataMember(Name = "allowedValues")]
        public ICollection<string> AllowedValues { get; set; }
    }
}
