namespace torneTo.Web.Common.Entities.RevisionLink
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>A parameter value carried by a link of a version package.</summary>
    [Serializable]
    [DataContract(Namespace = "", Name = "revParameterValue")]
    public class RevParameterValue
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }
    }
}
