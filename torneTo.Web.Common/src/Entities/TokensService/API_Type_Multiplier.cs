using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.TokensService
{
    /// <summary>
    /// Defines the <see cref="APITypeMultiplier" />.
    /// </summary>
    [Serializable]
    [DataContract(Name = "APITypeMultiplier", Namespace = "")]
    public class APITypeMultiplier
    {
        /// <summary>
        /// Gets or sets the Name.
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Value.
        /// </summary>
        [DataMember(Name = "Value")]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the ModelType.
        /// </summary>
        [DataMember(Name = "ModelType")]
        public string ModelType { get; set; }

        /// <summary>
        /// Gets or sets the Multiplier.
        /// </summary>
        [DataMember(Name = "Multiplier")]
        public long Multiplier { get; set; }

        /// <summary>
        /// Gets or sets the ApiKey.
        /// </summary>
        [DataMember(Name = "ApiKey")]
        public string ApiKey { get; set; }

        /// <summary>
        /// Gets or sets the BaseUrl.
        /// </summary>
        [DataMember(Name = "BaseUrl")]
        public string BaseUrl { get; set; }

        /// <summary>
        /// Gets or sets the ApiVersion.
        /// </summary>
        [DataMember(Name = "ApiVersion")]
        public string ApiVersion { get; set; }

        /// <summary>
        /// Gets or sets the AllowedUrl.
        /// </summary>
        [DataMember(Name = "AllowedUrl")]
        public string AllowedUrl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsBasic.
        /// </summary>
        [DataMember(Name = "IsBasic")]
        public bool IsBasic { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsDefault.
        /// </summary>
        [DataMember(Name = "IsDefault")]
        public bool IsDefault { get; set; }
    }

    /// <summary>
    /// Defines the <see cref="APITypeMultiplierCollection" />.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Name = "APITypeMultiplierCollection", Namespace = "")]
    public class APITypeMultiplierCollection : List<APITypeMultiplier>
    {
    }
}
