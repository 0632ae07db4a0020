/*
 * Describes a traceability matrix in one of two shapes. The first uses field filters: row and
 * column work item types, area and iteration paths with their operators, and link types. The
 * second uses a saved row query and a saved column query, each with a Guid and a label, plus
 * export-to-Excel settings. Both are plain data contracts whose members serialize under the names
 * given.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract(Name = "TraceabilityMatrixCustomeFields ", Namespace = "")]
    public class TraceabilityMatrixCustomeFields
    {
        [DataMember(Name = "rowWIType")]
        public string rowWIType { get; set; }


        [DataMember(Name = "colWIType")]
        public string colWIType { get; set; }

        [DataMember(Name = "areaPath")]
        public string areaPath { get; set; }

        [DataMember(Name = "iterationPath")]
        public string iterationPath { get; set; }

        /// <summary>
        /// A bool, so it reads as false whenever incoming data leaves it out.
        /// </summary>
        [DataMember(Name = "transformTreeList")]
        public bool transformTreeList { get; set; }

        [DataMember(Name = "areaOperator")]
        public string areaOperator { get; set; }

        [DataMember(Name = "iterationOperator")]
        public string iterationOperator { get; set; }

        /// <summary>
        /// Link type names as plain strings; null unless assigned, so readers must allow for a
        /// missing list.
        /// </summary>
        [DataMember(Name = "linkTypes")]
        public List<string> linkTypes { get; set; }

    }

    [DataContract(Name = "TraceabilityMatrixQueryTypeField ", Namespace = "")]
    public class TraceabilityMatrixQueryTypeField
    {
        [DataMember(Name = "RowQueryGuid")]
        public System.Guid RowQueryGuid { get; set; }


        [DataMember(Name = "RowQueryLabel")]
        public string RowQueryLabel { get; set; }

        [DataMember(Name = "ColumnQueryGuid")]
        public System.Guid ColumnQueryGuid { get; set; }

        [DataMember(Name = "ColumnQueryLabel")]
        public string ColumnQueryLabel { get; set; }


        [DataMember(Name = "LinkTypes")]
        public List<string> LinkTypes { get; set; }

        /// <summary>
        /// The export field data travels as one string, separate from the ExportToExcel flag below.
        /// </summary>
        [DataMember(Name = "ExportToExcelFieldData")]
        public string ExportToExcelFieldData { get; set; }

        [DataMember(Name = "FileName")]
        public string FileName { get; set; }

        [DataMember(Name = "ExportToExcel")]
        public bool ExportToExcel { get; set; }
    }
}
