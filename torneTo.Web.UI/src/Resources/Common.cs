namespace torneTo.Web.UI.Resources
{
    /// <summary>
    /// Texts shared by all screens.
    /// </summary>
    public class Common
    {
        public static string ProductName => "torneTo";
        public static string ProductShortName => "torneTo";
        public static string LabelWelcome => "Welcome";
        public static string LabelUser => "User";
    }
}
