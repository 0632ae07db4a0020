using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    /// <summary>
    /// Defines the <see cref="RevDisplayProp" />.
    /// </summary>
    [DataContract(Name = "revDisplayProp", Namespace = "")]
    [Serializable]
    public class RevDisplayProp : ICloneable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RevDisplayProp"/> class.
        /// </summary>
        public RevDisplayProp() { }

        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Label.
        /// </summary>
        [DataMember(Name = "label")]
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the ReferenceName.
        /// </summary>
        [DataMember(Name = "referenceName")]
        public string ReferenceName { get; set; }

        /// <summary>
        /// Gets or sets the Type.
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the Value.
        /// </summary>
        [DataMember(Name = "value")]
        public string Value { get; set; }
        /// <summary>
        /// The Clone
        /// </summary>
        /// <returns>The <see cref="object"/></returns>
        public object Clone()
        {
            // MemberwiseClone copies the string references, which is sufficient because strings
            // are immutable. Any reference-type member added later would be shared between the
            // original and the clone rather than copied.
            return (RevDisplayProp)MemberwiseClone();
        }
    }
}
