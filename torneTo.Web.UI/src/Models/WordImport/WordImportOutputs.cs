/*
 * Serializable result of a Word import, contracted under the name WordImportOutput: the output
 * type, the report name, the resulting text and a Success flag.
 */
using torneTo.Web.Common;
using System;
using System.Runtime.Serialization;
using System.Web;

namespace torneTo.Web.UI.Models.WordImport
{
    [Serializable]
    [DataContract(Name = "WordImportOutput", Namespace = "")]
    public class WordImportOutputs
    {
        [DataMember(Name = "ReportOutputType")]
        public ReportOutputType ReportOutputType { get; set; }

        [DataMember(Name = "ReportName")]
        public string ReportName { get; set; }

        [DataMember(Name = "Text")]
        public string Text { get; set; }

        [DataMember(Name = "Success")]
        public bool Success { get; set; }
    }
}
