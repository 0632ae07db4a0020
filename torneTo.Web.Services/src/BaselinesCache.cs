#region using directives.

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using torneTo.BAL;
using torneTo.Web.Common;

#endregion

namespace torneTo.Web.Services
{
    using torneTo.BAL;

    #region BaselinesCache

    /// <summary>
    /// Cache entry keyed by string, so repeated baseline lookups for the same key can be served
    /// without another call.
    /// </summary>
    [DataContract(Name = "BaselineCache")]
    public class BaselinesCache : ICacheable
    {

        /// <summary>
        /// contains baselines so that duplicate calls should not be made.
        /// </summary>
        [DataMember(Name = "ProjectBasedBaselines")]
        public Dictionary<string, BaselineCollection> ProjectBasedBaselines { get; set; }

        /// <summary>
        /// contains information about last accessed time.
        /// </summary>
        [DataMember(Name = "LastAccessedTicks")]
        public long LastAccessedTicks { get; set; }

        /// <summary>
        /// calculated field not stored explicitly in db.
        /// </summary>
        [DataMember(Name = "LastAccessTimeDuration")]
        public TimeSpan LastAccessTimeDuration
        {
            // Zero ticks means the entry was never accessed, and then the duration is
            // TimeSpan.Zero. Otherwise the duration is the time from the last access until now,
            // using local time.
            get
            {
                TimeSpan response;

                // Without this check, a zero value would give a duration equal to the whole of
                // DateTime.Now, roughly two thousand years.
                if (LastAccessedTicks == 0)
                    response = new TimeSpan(LastAccessedTicks);
                else
                {
                    long ticks = DateTime.Now.Ticks - LastAccessedTicks;
                    response = new TimeSpan(ticks);
                }

                return response;
            }
            private set { }
        }
    }

    #endregion
}
