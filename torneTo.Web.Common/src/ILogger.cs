/*
 * Logging contract with a level-taking Log, one method per level, and IsDebugEnabled to report
 * whether debug output is on.
 */
namespace torneTo.Web.Common
{
  public interface ILogger
  {
    void Log(object o);

    void Log(LogLevel level, object o);

    void LogFatal(object o);

    void LogError(object o);

    void LogWarn(object o);

    void LogInfo(object o);

    void LogDebug(object o);

    bool IsDebugEnabled { get; }
  }
}
