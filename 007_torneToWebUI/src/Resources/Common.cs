namespace torneTo.Web.UI.Resources
{
    /// <summary>
    /// Texts shared by all screens.
    /// </summary>
    public class Common
    {
        public static string ProductName => "torneTo";
    }
}
