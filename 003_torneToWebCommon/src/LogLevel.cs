namespace torneTo.Web.Common
{
  /// <summary>
  /// Higher values admit more messages, from Off = 0 up to All = 6.
  /// </summary>
  public enum LogLevel
  {
    Off = 0,

    Fatal = 1,

    Error = 2,

    Warn = 3,

    Info = 4,

    Debug = 5,

    All = 6,
  }
}
