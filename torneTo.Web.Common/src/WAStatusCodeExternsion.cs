namespace torneTo.Web.Common
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>Readable text for a WAStatusCode, as ExceptionDetails.StatusDescription shows it.</summary>
    public static class WAStatusCodeExternsion
    {
        public static string StatusDescription(WAStatusCode statusCode)
        {
            string name = Enum.GetName(typeof(WAStatusCode), statusCode);
            if (name == null)
            {
                return ((int)statusCode).ToString();
            }
            string words = Regex.Replace(name.Replace('_', ' '), "(?<=[a-z0-9])(?=[A-Z])", " ").Trim();
            return words.Substring(0, 1).ToUpperInvariant() + words.Substring(1).ToLowerInvariant();
        }

        /// <summary>The text shown when an operation ends with this code.</summary>
        public static string GetSuccessMessage(this WAStatusCode statusCode)
        {
            return StatusDescription(statusCode);
        }
    }
}
