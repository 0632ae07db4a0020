/*
 * Data shapes for impact analysis: ImpactAnalyzerContent gathers ImpactAnalyzeData comments with
 * totals, and ImpactAnalyzerLinkPanel describes a work item together with its parent; none of
 * these types contains logic.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Kendo.Mvc.UI;

namespace torneTo.Web.UI.Models
{
    public class ImpactAnalyzeConfigData
    {
        public string Name { get; set; }
        
    }
    public class ImpactAnalyzeData
    {
        public string colorCode { get; set; }
        public string comment { get; set; }
        public string commentIndex { get; set; }
        /// <summary>
        /// Held as a string, while totalEstimation and the link panel's Estimation are int, so
        /// adding these up needs parsing.
        /// </summary>
        public string estimation { get; set; }
        public string wiID { get; set; }
        public string wiTitle { get; set; }
    }

    public class ImpactAnalyzerContent
    {
        /// <summary>
        /// A public field, not a property, so it stays null until it is assigned; the other members
        /// here are auto-properties.
        /// </summary>
        public List<ImpactAnalyzeData> Comments;
        public string details { get; set; }
        public int totalEstimation { get; set; }
        public int totalImpacts { get; set; }
    }

    public class ImpactAnalyzerLinkPanel
    {
        public int WID { get; set; }
        public string WiTitle { get; set; }
        public string WorkItemColorCode { get; set; }
        public int Estimation { get; set; }
        public int ParentWid { get; set; }
        public string ParentWiTitle { get; set; }
        public int ParentId { get; set; }
    }
}
