using System;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// To hold the result of the comparison on a field of two work items
    /// </summary>
    internal class FieldComparisonResult : IFieldComparisonResult
    {

        /// <summary>
        /// Gets or sets the name of the field.
        /// </summary>
        /// <value>The name of the field.</value>
        public String FieldName { get; set; }

        /// <summary>
        /// Gets or sets the name of the field reference.
        /// </summary>
        /// <value>The name of the field reference.</value>
        public String FieldReferenceName { get; set; }

        /// <summary>
        /// Gets or sets the type of the field.
        /// </summary>
        /// <value>The type of the field.</value>
        public string FieldType { get; set; }

        /// <summary>
        /// Gets or sets the field value1. Result of the comparison
        /// </summary>
        /// <value>The field value1.</value>
        public Object FieldFirstValue { get; set; }

        /// <summary>
        /// Gets or sets the field value2. Result of the comparison
        /// </summary>
        /// <value>The field value2.</value>
        public Object FieldSecondValue { get; set; }

        /// <summary>
        /// Gets or sets the field comparison status.
        /// </summary>
        /// <value>The field comparison status.</value>
        public ComparisonResultEnum FieldComparisonStatus { get; set; }

    }
}
