/*
 * Carries the inputs for building a report over a set of work items: their ids and revisions, the
 * per-item parameter list, template and style file paths, whether to return HTML, opened-version
 * and review ids, and the user's date format, time zone offset and signature choice. All members
 * are settable properties with no checks, so a caller must fill whichever ones its report path
 * reads.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "SmartReportParamCollection", Namespace = "")]
    public class SmartReportParamCollection
    {
        #region Public Instance Properties

        /// <summary>
        /// Kept separately from AllWorkItemRevisions; this type does not check that the two lists
        /// line up.
        /// </summary>
        [DataMember(Name = "AllWorkItemIDs")]
        public List<Int32> AllWorkItemIDs { get; set; }

        [DataMember(Name = "DefaultWorkItemURL")]
        public String DefaultWorkItemURL { get; set; }

        [DataMember(Name = "ReportFilePath")]
        public String ReportFilePath { get; set; }

        [DataMember(Name = "CssFilePath")]
        public String CssFilePath { get; set; }

        [DataMember(Name = "WorkItemList")]
        public List<SmartReportParam> WorkItemList { get; set; }

        [DataMember(Name = "AllWorkItemRevisions")]
        public List<Int32> AllWorkItemRevisions { get; set; }

        [DataMember(Name = "isRevisionedBasedReport")]
        public bool isRevisionedBasedReport { get; set; }

        /// <summary>
        /// A string rather than a DateTime, so its format is whatever the sender wrote.
        /// </summary>
        [DataMember(Name = "fileCreationDateTime")]
        public String FileCreationDateTime { get; set; }

        [DataMember(Name = "smartReportQueryData")]
        public String SmartReportQueryData { get; set; }

        [DataMember(Name = "getHtml")]
        public Boolean GetHtml { get; set; }

        [DataMember(Name = "isAllowedTestApiWork")]
        public Boolean IsAllowedTestApiWork { get; set; }

        [DataMember(Name = "isVersionOpened")]
        public Boolean IsVersionOpened { get; set; }

        [DataMember(Name = "openedVersionId")]
        public string OpenedVersionId { get; set; }

        [DataMember(Name = "filePath")]
        public string FilePath { get; set; }

        [DataMember(Name = "reviewId")]
        public string ReviewId { get; set; }

        [DataMember(Name = "userDateTimeFormat")]
        public string UserDateTimeFormat { get; set; }

        /// <summary>
        /// A float, so a fractional offset such as 5.5 fits.
        /// </summary>
        [DataMember(Name = "userTimeZoneOffset")]
        public float UserTimeZoneOffset { get; set; }

        [DataMember(Name = "userIsTimeStampShow")]
        public bool UserIsTimeStampShow { get; set; }

        [DataMember(Name = "addSignature")]
        public string AddSignature { get; set; }

        /// <summary>
        /// Code and wire names differ: the wire calls it selectedRowsIds, code calls it
        /// TestConfigurationIdsList, and it is a single string, not a list.
        /// </summary>
        [DataMember(Name = "selectedRowsIds")]
        public string TestConfigurationIdsList { get; set; }

        #endregion
    }
}
