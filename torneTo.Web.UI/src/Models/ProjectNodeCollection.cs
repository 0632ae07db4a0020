/*
 * A serializable list of ProjectNode with a collection contract named projectNodeCollection. The
 * second constructor copies the given sequence into the new list.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    [Serializable()]
    [CollectionDataContract(Name = "projectNodeCollection", Namespace = "")]
    public class ProjectNodeCollection : List<ProjectNode>
    {
        public ProjectNodeCollection()
        {

        }

        public ProjectNodeCollection(IEnumerable<ProjectNode> items)
            : base(items)
        {

        }
    }
}
