/*
 * Project connection state; Connected is 0, so an unset value reads as Connected.
 */
namespace torneTo.Web.Common
{
  public enum ProjectStatus
  {
    Connected = 0,

    ErrorInConnection = 1,

    ConnectionInProgress = 2,

    Disconnected = 3,
    Unknown = 4,
  }
}
