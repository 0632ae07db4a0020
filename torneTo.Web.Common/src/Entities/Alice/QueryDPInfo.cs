/*
 * Data-contract parameters for a query: its GUID and text, plus field reference names and
 * supported file types as single strings. It also has three switches, IsCheckForModules,
 * TransformToList and GetAssignedToDisplayNames, that default to false.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.Alice
{
    [Serializable]
    [DataContract(Name = "QueryDPInfo", Namespace = "")]
    public class QueryDPInfo
    {
        [DataMember(Name = "queryGuid")]
        public string QueryGuid { get; set; }

        [DataMember(Name = "queryText")]
        public string QueryText { get; set; }

        /// <summary>
        /// Held as one string rather than a list.
        /// </summary>
        [DataMember(Name = "fieldRefNames")]
        public string FieldRefNames { get; set; }

        [DataMember(Name = "isCheckForModules")]
        public bool IsCheckForModules { get; set; }

        [DataMember(Name = "supportedFileTypes")]
        public string SupportedFileTypes { get; set; }

        [DataMember(Name = "transformToList")]
        public bool TransformToList { get; set; }
        [DataMember(Name = "getAssignedToDisplayNames")]
        public bool GetAssignedToDisplayNames { get; set; }
    }
}
