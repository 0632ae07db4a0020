using System;
using System.Globalization;

namespace torneTo.BAL
{
    public partial class BaselineRepository
    {
        /// <summary>
        /// A date as the external API gives it: "yyyy-MM-ddTHH:mm:ssZ". isUtc tells that the text
        /// already holds a UTC time (as the source-control listing writes it); otherwise it is local.
        /// </summary>
        public static string ConvertDateTimeToZuluFormat(string dateTime, bool isUtc)
        {
            DateTime parsed = DateTime.Parse(dateTime, CultureInfo.InvariantCulture,
                isUtc ? DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal : DateTimeStyles.AssumeLocal);
            return parsed.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }
    }
}
