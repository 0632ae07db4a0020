/*
 * Operation lifecycle states with even values 2 to 14; 0 is unnamed.
 */
namespace torneTo.Web.Common
{

  public enum OperationStatus
  {
    None = 2,

    Start = 4,

    InProgress = 6,

    Abort = 8,

    Complete = 10,

    Error = 12,

    Queue = 14

  }

}
