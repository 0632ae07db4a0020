/*
 * Data contract that pairs one work item id with the list of LinkInfo entries for its direct
 * links.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    [DataContract(Name = "WorkItemDirectLinksInfo", Namespace = "")]
    public class WorkItemDirectLinksInfo
    {
        [DataMember(Name= "WorkItemId")]
        public int WorkItemId { get; set; }
        [DataMember(Name = "LinkInfos")]
        public List<LinkInfo> LinkInfos { get; set; }
    }    
}
