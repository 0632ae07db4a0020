/*
 * Serializable bundle of one project's name and GUID, its area and iteration hierarchies, its team
 * area path nodes and a collection of ScItems. Every member except ScItems has a private setter,
 * and no constructor sets them, so from outside the class only ScItems can be assigned directly.
 */
#region

using System.Collections.Generic;
using System.Runtime.Serialization;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;

#endregion

namespace torneTo.Web.UI.Models.ProjecBasedDataInfo
{
    [DataContract(Name = "ProjectBasedDataInfo", Namespace = "")]
    public class ProjectBasedDataInfo
    {
        [DataMember(Name = "AreaPath")]
        public List<ItemHierarchy> AreaPath { get; private set; }

        [DataMember(Name = "IterationPath")]
        public List<ItemHierarchy> IterationPath { get; private set; }

        [DataMember(Name = "ProjectName")]
        public string ProjectName { get; private set; }

        [DataMember(Name = "ProjectGuid")]
        public string ProjectGuid { get; private set; }

        [DataMember(Name = "TeamAreaPathNodes")]
        public List<string> TeamAreaPathNodes { get; private set; }

        [DataMember(Name = "ScItems")]
        public ScItemCollection ScItems { get; set; }
    }
}
