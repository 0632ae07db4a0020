using Ganss.Xss;

namespace torneTo.Web.UI.Helpers
{
    /// <summary>
    /// Cleans what users type (comments, titles, labels) of markup that could run script in
    /// another user's browser, keeping the harmless formatting.
    /// </summary>
    public static class SecurityHelper
    {
        private static readonly HtmlSanitizer Sanitizer = new HtmlSanitizer();

        public static string SanitizeInput(string input)
        {
            return string.IsNullOrEmpty(input) ? input : Sanitizer.Sanitize(input);
        }
    }
}
