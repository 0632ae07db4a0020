/*
 * Describes a service by name and a four-part version for serialization. Both classes use public
 * fields with lower-case wire names and an empty namespace, so clients read keys such as
 * serviceName and major.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace torneTo.Web.Services
{
    [DataContract(Name = "serviceInformation", Namespace = "")]
    public class ServiceInformation
    {
        [DataMember(Name = "serviceName")]
        public string Name;

        [DataMember(Name = "serviceVersion")]
        public ServiceVersion Version;
    }

    [DataContract(Name = "serviceVersion", Namespace = "")]
    public class ServiceVersion
    {
        [DataMember(Name = "major")]
        public int Major;
        [DataMember(Name = "minor")]
        public int Minor;
        [DataMember(Name = "build")]
        public int Build;
        [DataMember(Name = "revision")]
        public int Revision;
    }
}
