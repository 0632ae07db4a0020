namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An item of the virtual work-item tree built from test management data (plans, suites, points,
    /// runs, results): its id, a per-fetch unique id, title, state, kind (VType, as its display name)
    /// and properties, with its linked child items in Links.
    /// </summary>
    [Serializable]
    public class VirtualWorkItem
    {
        public string Id { get; set; }
        public string Uid { get; set; }
        public string SubstituteId { get; set; }
        public string Title { get; set; }
        public string State { get; set; }
        public string VType { get; set; }
        public List<VirtualProperty> VirtualProperties { get; set; }
        public List<VirtualWorkItem> Links { get; set; }
    }

    /// <summary>A field of a virtual work item.</summary>
    [Serializable]
    public class VirtualProperty
    {
        public string Name { get; set; }
        public string ReferenceName { get; set; }
        public string FieldType { get; set; }
        public bool IsHtml { get; set; }
        public object Value { get; set; }
    }
}
