/*
 * Data contracts for moving document sections in and out a level. SmartDocsIdentOutdentSectionInfo
 * pairs the section collections from before and after the move. SmartDocsIndentResult carries a
 * status code, a meta info collection and a separate collection of siblings whose meta info was
 * updated. Both serialize with an empty namespace.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [DataContract(Name = "smartDocsIndentResult", Namespace = "")]
    [Serializable]
    public class SmartDocsIdentOutdentSectionInfo
    {
        [DataMember(Name = "smartDocsOldSection")]
        public SmartDocsSectionCollection SmartDocsOldSection { get; set; }

        [DataMember(Name = "smartDocsNewSection")]
        public SmartDocsSectionCollection SmartDocsNewSection { get; set; }
    }

    [DataContract(Name = "smartDocsIndentResult", Namespace = "")]
    [Serializable]
    public class SmartDocsIndentResult
    {
        [DataMember(Name = "waStatusCode")]
        public WAStatusCode WaStatusCode { get; set; }

        [DataMember(Name = "smartDocsMetaInfoCollection")]
        public SmartDocsMetaInfoCollection SmartDocsMetaInfoCollection { get; set; }

        [DataMember(Name = "smartDocsUpdatedSiblingsMetaInfoCollection")]
        public SmartDocsMetaInfoCollection SmartDocsUpdatedSiblingsMetaInfoCollection { get; set; }
    }
}
