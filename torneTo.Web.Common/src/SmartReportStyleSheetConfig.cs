/*
 * Configuration for report styling: lists of XML and CSS file paths, further lists of other XML
 * and CSS files, and dependency info for each CSS file. SmartReportCssDependantInfo is built from
 * a CSS path. Callers then fill its lists of internal classes and dependent XML files.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract(Name = "SmartReportConfiguration", Namespace = "")]
    [System.Serializable]
    public class SmartReportConfiguration
    {
        [DataMember(Name = "XmlFiles")]
        public List<string> XmlFiles { get; set; }

        [DataMember(Name = "CssFiles")]
        public List<string> CssFiles { get; set; }

        [DataMember(Name = "OtherXmlFiles")]
        public List<string> OtherXmlFiles { get; set; }

        [DataMember(Name = "OtherCssFiles")]
        public List<string> OtherCssFiles { get; set; }

        [DataMember(Name = "CssFilesDependantInfo")]
        public List<SmartReportCssDependantInfo> CssFilesDependantInfo { get; set; }
    }

    /// <summary>
    /// The contract name SmartReportStyleSheetConfig differs from the class name, and payloads use
    /// the contract name.
    /// </summary>
    [DataContract(Name = "SmartReportStyleSheetConfig", Namespace = "")]
    [System.Serializable]
    public class SmartReportCssDependantInfo
    {
        /// <summary>
        /// Derives FileName from the path: for styles/report.css it becomes report, and a null path
        /// gives a null FileName. Both lists start empty so callers can add at once. There is no
        /// parameterless constructor, and both name properties have private setters, so code cannot
        /// change them after construction.
        /// </summary>
        public SmartReportCssDependantInfo(string cssFullPath)
        {
            var cssFileNameWithoutExtn = Path.GetFileNameWithoutExtension(cssFullPath);
            FullFilePath = cssFullPath;
            FileName = cssFileNameWithoutExtn;
            InternalClasses = new List<string>();
            XmlDependantFiles = new List<string>();
        }

        [DataMember(Name = "fileName")]
        public string FileName { get; private set; }

        [DataMember(Name = "fullFilePath")]
        public string FullFilePath { get; private set; }

        [DataMember(Name = "internalClasses")]
        public List<string> InternalClasses { get; set; }

        [DataMember(Name = "xmlDependantFiles")]
        public List<string> XmlDependantFiles { get; set; }
    }
}
