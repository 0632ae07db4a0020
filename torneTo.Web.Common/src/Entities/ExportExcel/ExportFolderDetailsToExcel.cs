/*
 * Data-contract summary of a folder for Excel export: source folder, file count, creator, creation
 * date, per-file details and a project team URL. NoOfFiles is set apart from Files, so nothing
 * here makes them agree.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.ExportExcel
{
    [Serializable]
    [DataContract(Name = "exportFolderDetailsToExcel")]
    public class ExportFolderDetailsToExcel
    {
        #region Properties

        [DataMember(Name = "sourceFolder")]
        public string SourceFolder { get; set; }

        [DataMember(Name = "noOfFiles")]
        public int NoOfFiles { get; set; }

        [DataMember(Name = "createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// The creation date is a string, not a DateTime.
        /// </summary>
        [DataMember(Name = "createdDate")]
        public string CreatedDate { get; set; }

        [DataMember(Name = "files")]
        public List<ExportFileDetailsToExcel> Files { get; set; }

        [DataMember(Name = "projectTeamUrl")]
        public string ProjectTeamUrl { get; set; }

        #endregion


    }
}
