/*
 * Filters for picking test runs: an organization URL, how many runs, a date range, automation and
 * last-run flags, and allowed run states.
 */
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;
namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "TestRunConfiguration", Namespace = "")]
    public class TestRunConfiguration
    {
        [DataMember(Name = "OrganizationUrl")]
        public string OrganizationUrl { get; set; }

        /// <summary>
        /// Nullable members let a caller leave a filter unset, which differs from 0 or false.
        /// </summary>
        [DataMember(Name = "Count")]
        public int? Count { get; set; }

        /// <summary>
        /// Dates are strings, so their format is whatever the sender wrote.
        /// </summary>
        [DataMember(Name = "MinDate")]
        public string MinDate { get; set; }

        [DataMember(Name = "MaxDate")]
        public string MaxDate { get; set; }

        [DataMember(Name = "IsAutomated")]
        public bool? IsAutomated { get; set; }

        [DataMember(Name = "LastRunReport")]
        public bool? LastRunReport { get; set; }

        [DataMember(Name = "RunStates")]
        public List<string> RunStates { get; set; }
    }
}
