/*
 * Result of removing a document node. It holds a status code, the meta info collection, and a
 * separate collection of siblings whose meta info was updated. It has the same shape as
 * SmartDocsIndentResult but its own contract name.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract(Name = "smartDocsRemoveResult", Namespace = "")]
    [Serializable]
    public class SmartDocsRemoveResult
    {
        [DataMember(Name = "waStatusCode")]
        public WAStatusCode WaStatusCode { get; set; }

        [DataMember(Name = "smartDocsMetaInfoCollection")]
        public SmartDocsMetaInfoCollection SmartDocsMetaInfoCollection { get; set; }

        [DataMember(Name = "smartDocsUpdatedSiblingsMetaInfoCollection")]
        public SmartDocsMetaInfoCollection SmartDocsUpdatedSiblingsMetaInfoCollection { get; set; }
    }
}
