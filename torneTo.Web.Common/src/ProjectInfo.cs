namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;
    using torneTo.Web.Common.Entities;

    /// <summary>A team project: its name and id with its area and iteration trees.</summary>
    public class ProjectInfo
    {
        public string ProjectName { get; set; }
        public string ProjectGuid { get; set; }
        public List<ItemHierarchy> AreaPath { get; set; }
        public List<ItemHierarchy> IterationPath { get; set; }
    }
}
