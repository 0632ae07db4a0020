/*
 * Outcome of rendering one report part: the produced HTML, a status code, a success flag and the
 * part name. SmartReportResultCollection holds several of these.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract(Name = "SmartReportResult", Namespace = "")]
    [System.Serializable]
    public class SmartReportResult
    {
        [DataMember(Name = "SmartReportHtml")]
        public string SmartReportHtml { get; set; }

        [DataMember(Name = "WaStatusCode")]
        public WAStatusCode WaStatusCode { get; set; }

        /// <summary>
        /// Set independently of WaStatusCode; neither value is derived from the other here.
        /// </summary>
        [DataMember(Name = "IsSuccess")]
        public bool IsSuccess { get; set; }

        [DataMember(Name = "SmartPartName")]
        public string SmartPartName { get; set; }
    }

    [CollectionDataContract(Name = "SmartReportResultCollection", Namespace = "")]
    [System.Serializable]
    public class SmartReportResultCollection : List<SmartReportResult>
    { }
}
