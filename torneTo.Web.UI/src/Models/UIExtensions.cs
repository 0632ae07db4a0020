using System.Text;
using System.Web;

namespace torneTo.Web.UI.Models
{
    /// <summary>Helpers for building the requests the UI sends.</summary>
    public static class UIExtensions
    {
        /// <summary>Appends "key=value" to a form body, both url-encoded, with '&amp;' between pairs.</summary>
        public static StringBuilder AppendUrlEncoded(this StringBuilder buffer, string key, string value)
        {
            if (buffer.Length > 0)
                buffer.Append('&');
            return buffer.Append(HttpUtility.UrlEncode(key)).Append('=').Append(HttpUtility.UrlEncode(value));
        }
    }

    /// <summary>Route values of a redirect that carries one argument to the next view.</summary>
    public class ViewArguments<T>
    {
        public ViewArguments(T argument)
        {
            Argument = argument;
        }

        public T Argument { get; }
    }
}
