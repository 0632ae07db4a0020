namespace torneTo.Web.UI.Models
{
    /// <summary>The JSON answer of an action that returns one value.</summary>
    public class CustomJSonClass<T>
    {
        public CustomJSonClass(T result) { this.result = result; }

        public T result { get; set; }
    }

    /// <summary>
    /// The JSON answer of an action that returns a flag and a value: success and result, or
    /// shouldShowpopup and messageContent for a message the client may show.
    /// </summary>
    public class CustomJSonClass<T1, T2>
    {
        public CustomJSonClass(T1 success = default(T1), T2 result = default(T2), T1 shouldShowpopup = default(T1), T2 messageContent = default(T2))
        {
            this.success = success;
            this.result = result;
            this.shouldShowpopup = shouldShowpopup;
            this.messageContent = messageContent;
        }

        public T1 success { get; set; }

        public T2 result { get; set; }

        public T1 shouldShowpopup { get; set; }

        public T2 messageContent { get; set; }
    }
}
