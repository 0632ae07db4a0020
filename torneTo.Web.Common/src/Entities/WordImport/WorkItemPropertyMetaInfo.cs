namespace torneTo.Web.Common
{
    /// <summary>
    /// One work item property read from a Word document by the import rules: its value as text and
    /// as HTML, its type, the symbol (tag) that produced it and how it maps to the work item.
    /// </summary>
    public class WorkItemPropertyMetaInfo
    {
        /// <summary>For the serializers that answer the preview.</summary>
        public WorkItemPropertyMetaInfo()
        {
        }

        public WorkItemPropertyMetaInfo(string id, string name, string value, string htmlValue, string propertytype, string tagName, PropertyMappingType propertyMappingType)
        {
            this.Id = id;
            this.Name = name;
            this.Value = value;
            this.HtmlValue = htmlValue;
            this.Propertytype = propertytype;
            this.TagName = tagName;
            this.PropertyMappingType = propertyMappingType;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public string HtmlValue { get; set; }

        public string Propertytype { get; set; }

        public string TagName { get; set; }

        public PropertyMappingType PropertyMappingType { get; set; }

        /// <summary>
        /// Appends another property's text and HTML to this one, which becomes a grouped property.
        /// </summary>
        public void GroupProperties(WorkItemPropertyMetaInfo property)
        {
            this.Value = this.Value + System.Environment.NewLine + property.Value;
            this.HtmlValue = this.HtmlValue + property.HtmlValue;
            this.PropertyMappingType = PropertyMappingType.Grouped;
        }
    }
}
