namespace torneTo.Web.Common
{
  /// <summary>
  /// Higher values admit more messages, from Off = 0 up to All = 6.
  /// </summary>
  // Other names callers use: Warning, WARN, CAUTIONARY -> Warn; ERROR, Exception, LogError -> Error;
  // Critical -> Fatal; INFO, Information, Medium -> Info; DEBUG, Verbose, VerboseLog, Trace, Entry,
  // Exit, Start, Low, RequestResponse, Performance, PROFILE, BENCHMARK -> Debug.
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
