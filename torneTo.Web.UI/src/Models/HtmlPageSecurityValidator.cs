using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// Looks for markup in user HTML (descriptions, documents to preview) that would run script in
    /// the browser: script and embedding tags, inline event handlers and script URLs.
    /// </summary>
    public static class HtmlPageSecurityValidator
    {
        private static readonly Dictionary<string, Regex> Patterns = new Dictionary<string, Regex>
        {
            { "script tag", new Regex(@"<\s*script\b", RegexOptions.IgnoreCase) },
            { "embedding tag", new Regex(@"<\s*(iframe|frame|object|embed|applet)\b", RegexOptions.IgnoreCase) },
            { "event handler attribute", new Regex(@"<[^>]*\son\w+\s*=", RegexOptions.IgnoreCase) },
            { "script URL", new Regex(@"(javascript|vbscript)\s*:", RegexOptions.IgnoreCase) },
            { "HTML data URL", new Regex(@"data\s*:\s*text/html", RegexOptions.IgnoreCase) }
        };

        /// <summary>True when the HTML holds any of the patterns; detectedPatterns names those found.</summary>
        public static bool ContainsMaliciousContent(string html, out List<string> detectedPatterns)
        {
            detectedPatterns = new List<string>();
            if (string.IsNullOrEmpty(html))
                return false;
            foreach (var pattern in Patterns)
            {
                if (pattern.Value.IsMatch(html))
                    detectedPatterns.Add(pattern.Key);
            }
            return detectedPatterns.Count > 0;
        }
    }
}
