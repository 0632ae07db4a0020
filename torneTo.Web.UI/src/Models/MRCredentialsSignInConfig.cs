/*
 * Settings for a credentials sign-in dialog: a command type, flags for connection and registration
 * state, and the dialog title plus the password box tooltip and placeholder text.
 */
using Newtonsoft.Json;

namespace torneTo.Web.UI.Models
{
    public class MRCredentialsSignInConfig
    {
        public string ModuleCommandType { get; set; }
        public bool IsVstsConnected { get; set; }
        public bool IsMrRegisteredUser { get; set; }
        public string DialogTitle { get; set; }
        public string PasswordBoxTooltip { get; set; }
        public string PasswordBoxPlaceholder { get; set; }
    }
}
