/*
 * Parameter objects for baseline requests. They extend ConnectionExternalParam with a label, a
 * folder, work item ids with their revision and update ids, and flags. The derived type adds a
 * depth and an include-deleted flag.
 */
namespace torneTo.BAL
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "BaselineExternalParam", Namespace = "")]
    public class BaselineExternalParam : ConnectionExternalParam
    {
        [DataMember(Name = "baselineLabel")]
        public string BaselineLabel { get; set; }

        [DataMember(Name = "folder")]
        public string Folder { get; set; }

        [DataMember(Name = "workItemIds")]
        public int[] WorkItemIds { get; set; }

        [DataMember(Name = "revisionIds")]
        public int[] RevisionIds { get; set; }

        /// <summary>
        /// UpdateIds travels under the wire name "versionIds", so callers must use that key.
        /// </summary>
        [DataMember(Name = "versionIds")]
        public int[] UpdateIds { get; set; }

        [DataMember(Name = "searchAcrossProject")]
        public bool SearchAcrossProject { get; set; }

        [DataMember(Name = "expand")]
        public bool Expand { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// Its contract sets no Namespace, so it uses the default data-contract namespace instead of
    /// the empty one its base uses.
    /// </summary>
    [Serializable]
    [DataContract(Name = "AllBaselinesExternalParam")]
    public class AllBaselinesExternalParam : BaselineExternalParam
    {
        [DataMember(Name = "depth")]
        public int Depth { get; set; }

        [DataMember(Name = "includeDeleted")]
        public bool IncludeDeleted { get; set; }
    }
}
