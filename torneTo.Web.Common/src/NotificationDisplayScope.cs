/*
 * Who sees a notification; values rise by two from 2, so 0 is unnamed.
 */
namespace torneTo.Web.Common
{
  public enum NotificationDisplayScope
  {
    ProvidedSourceIdOnly = 2,

    ProvidedUserIdOnly = 4,

    ProjectIdWithAllUsers = 6,

    ProjectIdWithUserId = 8,

    AllConnectedUsers = 10,
  }
}
