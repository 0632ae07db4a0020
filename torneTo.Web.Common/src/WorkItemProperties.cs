/*
 * Holds one displayed field of a work item, and a list of them, as data contracts with empty
 * namespaces. The list is the type of UpdateWorkItemInfo's field, column and changed-field lists.
 * The test-case fields travel as their own nested object under testCaseFields.
 */
namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>One field of a work item as the documents show it: name, value and display settings.</summary>
    [DataContract(Name = "workItemProperties", Namespace = "")]
    [Serializable]
    public class WorkItemProperties
    {
        [DataMember(Name = "referenceName")]
        public string ReferenceName { get; set; }
        [DataMember(Name = "propertyName")]
        public string PropertyName { get; set; }
        /// <summary>
        /// The value is kept as a string whatever DataType says, so callers convert it themselves.
        /// </summary>
        [DataMember(Name = "propertyValue")]
        public string PropertyValue { get; set; }
        [DataMember(Name = "dataType")]
        public string DataType { get; set; }
        [DataMember(Name = "numbering")]
        public Numbering Numbering { get; set; }
        [DataMember(Name = "isReadOnly")]
        public bool IsReadOnly { get; set; }
        [DataMember(Name = "testCaseFields")]
        public TestCaseFields TestCaseFields { get; set; }
        /// <summary>
        /// The work items linked to this item, carried as a collection object inside the field; it
        /// may be null.
        /// </summary>
        [DataMember(Name = "linkedWorkItemsInfo")]
        public LinkedWorkItemCollection LinkedWorkItemsInfo { get; set; }
    }

    /// <summary>
    /// The collection contract gives the list its serialized name workItemPropertiesCollection,
    /// with each element written as a WorkItemProperties contract.
    /// </summary>
    [CollectionDataContract(Name = "workItemPropertiesCollection", Namespace = "")]
    [Serializable]
    public class WorkItemPropertiesCollection : List<WorkItemProperties>
    {
    }

    /// <summary>The test-case fields (steps, parameters, local data source) of a work item.</summary>
    [DataContract(Name = "testCaseFields", Namespace = "")]
    [Serializable]
    public class TestCaseFields
    {
        /// <summary>
        /// The steps, parameters and local data source are each carried as one string, passed on as
        /// they are.
        /// </summary>
        [DataMember(Name = "steps")]
        public string Steps { get; set; }
        [DataMember(Name = "parameters")]
        public string Parameters { get; set; }
        [DataMember(Name = "localDataSource")]
        public string LocalDataSource { get; set; }
    }
}
