/*
 * Cacheable map of TFS project details by string key, plus a last-access stamp from which the idle
 * time is computed on each read.
 */
namespace torneTo.Web.Services
{
    using System;
    using System.Collections.Generic;
    using System.Web;

    public class WorkItemRepositoryCache : ICacheable
    {
        public Dictionary<string, TfsProjectInfo> WorkItemsRepository
        {
            get;
            set;
        }

        public long LastAccessedTicks { get; set; }

        public TimeSpan LastAccessTimeDuration
        {
            get
            {
                var returnTime = new TimeSpan(this.LastAccessedTicks);
                // Zero ticks reads as zero duration; a stamp 10,000,000 ticks older than
                // DateTime.Now.Ticks reads as one second.
                if (this.LastAccessedTicks != 0)
                {
                    var newTicks = DateTime.Now.Ticks - this.LastAccessedTicks;
                    returnTime = new TimeSpan(newTicks);
                }

                return returnTime;
            }
        }
    }
}
