/*
 * Serializable restore request: each property binds to a lowercase data-member name in an empty
 * namespace, so clients must send those exact names rather than the C# property names.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Defines the <see cref="RestoreParam" />.
    /// </summary>
    [DataContract(Name = "restoreparam", Namespace = "")]
    public class RestoreParam
    {
       [DataMember(Name = "targetproject")]
        public TfsProjectInfo TargetProject { get; set; }

       [DataMember(Name = "linktypename")]
        public string LinkTypeName { get; set; }

       [DataMember(Name = "linkcomments")]
        public string LinkComments { get; set; }

       [DataMember(Name = "copyfromlabel")]
        public string CopyFromLabel { get; set; }

       /// <summary>
       /// Stored as sent; nothing here converts or range-checks the offset.
       /// </summary>
       [DataMember(Name = "timezoneoffset")]
        public Double TimeZoneOffset { get; set; }

       [DataMember(Name = "newbaselinelabel")]
        public string NewBaselineLabel { get; set; }
    }
}
