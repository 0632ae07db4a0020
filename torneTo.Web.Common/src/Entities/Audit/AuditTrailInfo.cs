/*
 * One audit entry recording who acted and when, both as a DateTime and as a string. It also
 * records the project's id and name, an area and event category, and free-text detail.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.Audit
{
    [Serializable]
    [DataContract(Name = "auditTrailInfos", Namespace = "")]
    public class AuditTrailInfo
    {
        
        [DataMember(Name = "actor")]
        public string Actor { get; set; }

        
        /// <summary>
        /// Written as System.DateTime because the namespace torneTo.Web.Common.Entities.DateTime
        /// would otherwise hide the System type here.
        /// </summary>
        [DataMember(Name = "timestamp")]
        public System.DateTime TimeStamp { get; set; }

       
        /// <summary>
        /// Kept beside TimeStamp, but nothing in this class keeps the two in step.
        /// </summary>
        [DataMember(Name = "timestampString")]
        public string TimeStampString { get; set; }

        
        [DataMember(Name = "projectguid")]
        public string ProjectGuid { get; set; }
       
        [DataMember(Name = "projectName")]
        public string ProjectName { get; set; }

        [DataMember(Name = "area")]
        public AuditArea Area { get; set; }
        
        [DataMember(Name = "category")]
        public Events Category { get; set; }

        
        [DataMember(Name = "detail")]
        public string Detail { get; set; }
        

    }
}
