/*
 * Serializable row describing one reserved-seat user, with a serial number, a name and the elapsed
 * time as text, exposed as public fields under lowercase contract names.
 */
namespace torneTo.Web.Common
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "reservedseatuserinfo", Namespace = "")]
    public class ReservedSeatUserInfo
    {
        [DataMember(Name = "sno")]
        public int Sno;

        [DataMember(Name = "name")]
        public string Name;

        [DataMember(Name = "elapsed_time")]
        public string Elapsed_Time;
    }
}
