/*
 * Data contracts for a report section. Each SmartSection names a query by its QueryGuid string,
 * the report and CSS files by name and path, a work item URL and a component. The section sets an
 * empty namespace, but SmartSectionCollection sets none, so the collection gets the serializer's
 * default namespace.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.Report
{

    [Serializable]
    [DataContract(Name = "SmartSection", Namespace = "")]
    public class SmartSection
    {
        [DataMember(Name = "queryGuid")]
        public string QueryGuid { get; set; }

        [DataMember(Name = "reportName")]
        public string ReportName { get; set; }

        [DataMember(Name = "reportPath")]
        public string ReportPath { get; set; }

        [DataMember(Name = "cssName")]
        public string CssName { get; set; }

        [DataMember(Name = "cssPath")]
        public string CssPath { get; set; }

        [DataMember(Name = "workItemUrl")]
        public string WorkItemUrl { get; set; }

        [DataMember(Name = "componentName")]
        public string ComponentName { get; set; }
    }

    [CollectionDataContract(Name = "SmartSectionCollection")]
    public class SmartSectionCollection : List<SmartSection>
    {

    }

}
