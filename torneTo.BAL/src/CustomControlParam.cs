/*
 * Data contract with an empty namespace that carries one custom-control request: text that names
 * the control and its group, a server path, raw file bytes and a replace flag. It holds no logic,
 * and every member is a plain serialized property.
 */
namespace torneTo.BAL
{
    [System.Runtime.Serialization.DataContract(Name = "CustomControlParam", Namespace = "")]
    public class CustomControlParam
    {
        [System.Runtime.Serialization.DataMember(Name = "Type")]
        public string Type { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "ServerPath")]
        public string ServerPath { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "FileData")]
        public byte[] FileData { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "ControlGroupName")]
        public string ControlGroupName { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "ControlId")]
        public string ControlId { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "IsReplace")]
        public bool IsReplace { get; set; }
    }
}
