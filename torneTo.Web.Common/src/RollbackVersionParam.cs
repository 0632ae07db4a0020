/*
 * Carries a rollback request: the file path and type, a version id, the kind of rollback, a
 * reason, and whether the structure is rolled back too.
 */
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    public class RollbackVersionParam
    {

        [DataMember(Name = "typeOfRollback")]
        public string? TypeOfRollback
        {
            get;
            set;
        }



        [DataMember(Name = "reasonForRollback")]
        public string? ReasonForRollback
        {
            get; set;
        }


        [DataMember(Name = "filePath")]
        public string? FilePath
        {
            get; set;
        }

        [DataMember(Name = "versionId")]
        public string? VersionId
        {
            get; set;
        }

        [DataMember(Name = "fileType")]
        public string? FileType
        {
            get; set;
        }

        /// <summary>
        /// Stays false when the payload omits it.
        /// </summary>
        [DataMember(Name = "rollbackStructureChecked")]
        public bool RollbackStructureChecked
        {
            get;
            set;
        }
    }
}
