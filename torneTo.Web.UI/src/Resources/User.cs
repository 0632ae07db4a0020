namespace torneTo.Web.UI.Resources
{
    /// <summary>
    /// Texts of the sign-in screen: its labels and the validation messages of UserModels.
    /// </summary>
    public class User
    {
        public static string ValidationMsgTFSServerURL => "Please enter the server URL.";
        public static string ValidationMsgEmail => "Please enter the user name.";
        public static string ValidationMsgRestrictDomain => "Please enter the user name without a domain (no '\\').";
        public static string ValidationMsgPassword => "Please enter the password.";
        public static string lblRememberMe => "Remember me";
        public static string lblStakeHolder => "Sign in as stakeholder";
    }
}
