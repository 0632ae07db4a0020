namespace torneTo.Web.Common.Entities.RevisionLink
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>Which fields a version package shows for its work items: those of its top-level work item type.</summary>
    [Serializable]
    [DataContract(Namespace = "", Name = "revFieldSelectionDetail")]
    public class RevFieldSelectionDetail
    {
        [DataMember(Name = "contextFields")]
        public SmartDocDisplayPropsCollection ContextFields { get; set; }
    }
}
