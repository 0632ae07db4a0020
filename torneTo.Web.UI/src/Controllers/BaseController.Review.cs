using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using torneTo.Web.Common;
using torneTo.Web.UI.Models;

namespace torneTo.Web.UI.Controllers
{
    /// <summary>
    /// What the review screens and the discussion share: the relative time of a comment, the
    /// review users' default roles and the re-authentication attempts limit kept in the session.
    /// </summary>
    public partial class BaseController
    {
        private const string SESSION_USERS_DEFAULT_ROLES = "UsersDefaultRoles";

        /// <summary>
        /// The time since a (UTC) time stamp in words, e.g. "commented 5 minutes ago" for
        /// (timeStamp, "commented", "ago", " "); a stamp that cannot be read is returned as it is.
        /// </summary>
        public string TimePeriodCalculator(string timeStamp, string prefix, string suffix, string separator)
        {
            DateTime time;
            if (!DateTime.TryParse(timeStamp, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out time)
                && !DateTime.TryParse(timeStamp, CultureInfo.CurrentCulture, DateTimeStyles.AdjustToUniversal, out time))
            {
                return timeStamp;
            }
            TimeSpan span = DateTime.UtcNow - time;
            string period;
            if (span.TotalMinutes < 1) period = "a few seconds";
            else if (span.TotalHours < 1) period = Plural((int)span.TotalMinutes, "minute");
            else if (span.TotalDays < 1) period = Plural((int)span.TotalHours, "hour");
            else if (span.TotalDays < 30) period = Plural((int)span.TotalDays, "day");
            else if (span.TotalDays < 365) period = Plural((int)(span.TotalDays / 30), "month");
            else period = Plural((int)(span.TotalDays / 365), "year");
            return prefix + separator + period + separator + suffix;
        }

        private static string Plural(int count, string unit)
        {
            return count + " " + unit + (count == 1 ? string.Empty : "s");
        }

        /// <summary>The name of the calling method, for the Start/End log lines.</summary>
        protected string GetCurrentMethod([CallerMemberName] string methodName = "")
        {
            return methodName;
        }

        /// <summary>The default roles of review users, read by the review screen and applied by CommonController.</summary>
        protected UsersDefaultRoleCollection UsersDefaultRoles
        {
            get { return Session[SESSION_USERS_DEFAULT_ROLES] as UsersDefaultRoleCollection; }
            set { Session[SESSION_USERS_DEFAULT_ROLES] = value; }
        }

        /// <summary>How many failed re-authentications (e-signature) are allowed before the user is blocked; three unless set.</summary>
        protected int AuthenticationInvalidAttemptsLimit
        {
            get { return Session[Constants.SESSION_MR_USER_LOGIN_INVALID_ATTEMPTS_LIMIT] as int? ?? 3; }
            set { Session[Constants.SESSION_MR_USER_LOGIN_INVALID_ATTEMPTS_LIMIT] = value; }
        }
    }
}
