/*
 * Data-contract enum of license domains, with None = 0 as the default. Once an enum carries
 * [DataContract], the serializer handles only members marked [EnumMember], which is why every
 * member has one.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "licenseDomain", Namespace = "")]
    public enum LicenseDomain
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        MR4devOps = 1,
        [EnumMember]
        AzureMarketplace = 2,
        [EnumMember]
        VSMarketplace = 3,
        [EnumMember]
        EngineeringRequirements = 4,
        [EnumMember]
        ManufacturingRequirements = 5,
        [EnumMember]
        TransportationRequirements = 6,
        [EnumMember]
        GMAIL = 7,
        [EnumMember]
        EXTERNAL_ACADEMIC = 8,
        [EnumMember]
        EXTERNAL_BUSINESS = 9,
        [EnumMember]
        INTERNAL = 10
    }
}
