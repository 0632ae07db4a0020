/*
 * Contract exposing a settable last-access tick count and a read-only duration.
 */
using System;

namespace torneTo.Web.Services
{
    public interface ICacheable
    {
        long LastAccessedTicks { get; set; }
        TimeSpan LastAccessTimeDuration { get; }
    }
}
