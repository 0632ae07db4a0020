/*
 * Notification kinds with odd values 1 to 9; the default 0 is unnamed.
 */
namespace torneTo.Web.Common
{
  public enum NotificationType
  {
    Info = 1,

    Warning = 3,

    Progress = 5,

    Success = 7,

    Error = 9
  }
}
