namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// What to fetch for one level of the virtual work-item tree: the kind (VType), the properties to
    /// read, the ids, area and iteration filters, test configurations, and the levels below it.
    /// </summary>
    [Serializable]
    public class VirtualWorkItemDefinition
    {
        public VType VType { get; set; }
        public List<string> VProperties { get; set; }
        public List<int> Ids { get; set; }
        public List<int> ParentIds { get; set; }
        public string AreaPath { get; set; }
        public string AreaOperator { get; set; }
        public string IterationPath { get; set; }
        public string IterationOperator { get; set; }
        public List<int> TestConfigs { get; set; }
        public TestRunConfiguration TestRunConfiguration { get; set; }
        public List<VirtualWorkItemDefinition> Children { get; set; }
    }
}
