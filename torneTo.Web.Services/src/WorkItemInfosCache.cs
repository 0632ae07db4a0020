namespace torneTo.Web.Services
{
    using torneTo.BAL;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The class represents the work item information's cache information.
    /// </summary>
    [DataContract(Name = "WorkItemInfosCache")]
    public class WorkItemInfosCache : ICacheable
    {
        /// <summary>
        /// Gets or sets the WorkItemInfos.
        /// </summary>
        [DataMember(Name ="WorkItemInfos")]
        public Dictionary<int, WorkItemInfo> WorkItemInfos
        {
            // Null until assigned; the cache does not create its own dictionary.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets LastAccessedTicks.
        /// </summary>
        [DataMember(Name = "LastAccessedTicks")]
        public long LastAccessedTicks { get; set; }

        /// <summary>
        /// Gets the LastAccessTimeDuration.
        /// </summary>
        [DataMember(Name = "LastAccessTimeDuration")]
        public TimeSpan LastAccessTimeDuration
        {
            // Computed on read; the private setter exists only for the data contract serializer and
            // ignores the value.
            get
            {
                // With zero ticks this gives TimeSpan.Zero, so a never-touched entry looks freshly
                // used.
                var returnTime = new TimeSpan(this.LastAccessedTicks);
                if (this.LastAccessedTicks != 0)
                {
                    // Example: stamped at 10:00:00 and read at 10:05:00 gives five minutes. A
                    // clock change backward can make the result negative.
                    var newTicks = DateTime.Now.Ticks - this.LastAccessedTicks;
                    returnTime = new TimeSpan(newTicks);
                }

                return returnTime;
            }

            private set
            {
            }
        }
    }
}
