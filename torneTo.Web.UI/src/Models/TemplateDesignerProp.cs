namespace torneTo.Web.UI.Models
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Model for TemplateDesignerProp
    /// </summary>
    [Serializable]
    [DataContract(Name = "TemplateDesignerProp", Namespace = "")]
    public class TemplateDesignerProp
    {
        /// <summary>
        /// Gets or sets the id
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        [DataMember(Name = "value")]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the index
        /// </summary>
        [DataMember(Name = "index")]
        public string Index { get; set; }

        /// <summary>
        /// Gets or sets the data type
        /// </summary>
        [DataMember(Name = "dataType")]
        public string DataType { get; set; }

        /// <summary>
        /// Gets or sets the reference name
        /// </summary>
        [DataMember(Name = "referenceName")]
        public string ReferenceName { get; set; }

        /// <summary>
        /// Gets or sets the value of show dropdown
        /// </summary>
        [DataMember(Name = "showdropDown")]
        public bool ShowdropDown { get; set; }
    }
}
