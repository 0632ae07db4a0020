using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MessagePack;
using MessagePack.Formatters;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Represents the collection of WorkItemRevisionRelation.
    /// </summary>
    [CollectionDataContract(Name = "WorkItemRevisionRelationCollection", Namespace = "")]
    [Serializable]
    [MessagePackObject]
    [MessagePackFormatter(typeof(GenericCollectionFormatter<WorkItemRevisionRelation, WorkItemRevisionRelationCollection>))]
    public class WorkItemRevisionRelationCollection : List<WorkItemRevisionRelation>
    {
    }
}
