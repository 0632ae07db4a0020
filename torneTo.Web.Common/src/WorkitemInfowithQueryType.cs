namespace torneTo.Web.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>The work items a stored query returned, each with the fields asked for, and the kind of
    /// that query (flat or link), for the dynamic prompts.</summary>
    [DataContract(Name = "workitemInfowithQueryType", Namespace = "")]
    [Serializable]
    public class WorkitemInfowithQueryType
    {
        [DataMember(Name = "workItems")]
        public UpdateWorkItemCollection WorkItems { get; set; }

        [DataMember(Name = "queryType")]
        public WiQueryType QueryType { get; set; }
    }
}
