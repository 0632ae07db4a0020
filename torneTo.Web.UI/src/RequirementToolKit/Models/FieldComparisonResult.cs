namespace torneTo.Web.UI.RequirementToolKit.Models
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents a task comparison result.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "", Name = "FieldComparisonResult")]
    public class FieldComparisonResult
    {
        /// <summary>
        /// Gets or sets the name of the field that was compared.
        /// </summary>
        [DataMember(Name = "FieldName")]
        public string FieldName { get; set; }

        /// <summary>
        /// Gets or sets the task field reference name.
        /// </summary>
        [DataMember(Name = "FieldReferenceName")]
        public string FieldReferenceName { get; set; }

        /// <summary>
        /// Gets or sets the field type.
        /// </summary>
        [DataMember(Name = "FieldType")]
        public string FieldType { get; set; }

        /// <summary>
        /// Gets or sets the field value from the first task.
        /// </summary>
        [DataMember(Name = "FieldFirstValue")]
        public object FieldFirstValue { get; set; }

        /// <summary>
        /// Gets or sets the field value from the second task.
        /// </summary>
        [DataMember(Name = "FieldSecondValue")]
        public object FieldSecondValue { get; set; }

        /// <summary>
        /// Gets or sets the field display value from the first task.
        /// </summary>
        [DataMember(Name = "FieldFirstFinalValue")]
        public object FieldFirstFinalValue { get; set; }

        /// <summary>
        /// Gets or sets the field display value from the second task.
        /// </summary>
        [DataMember(Name = "FieldSecondFinalValue")]
        public object FieldSecondFinalValue { get; set; }

        /// <summary>
        /// Gets or sets the field comparison status.
        /// </summary>
        [DataMember(Name = "FieldComparisonStatus")]
        public ComparisonResultEnum FieldComparisonStatus { get; set; }
    }
}
