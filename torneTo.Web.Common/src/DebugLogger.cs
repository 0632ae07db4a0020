/*
 * Wraps a single log4net logger named for DebugLogger: the static Log methods and the nested
 * ILogger adapter both write through it, so one configuration governs both. InitLogger takes a
 * configuration file path and records in LoggerStatus whether the log4net repository ended up
 * configured and, if not, why. The debug-level helpers check IsDebugEnabled first, so their
 * message text is only formatted when debug output is on.
 */
namespace torneTo.Web.Common
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using log4net;
    using log4net.Config;

    /// <summary>
    /// The program's static logger over log4net. InitLogger reads the log4net configuration file;
    /// until then (or when it fails) messages go to the default log4net repository, which logs nothing.
    /// </summary>
    public static class DebugLogger
    {
        /// <summary>
        /// The one logger used by every method here, the nested adapter included.
        /// </summary>
        private static readonly ILog mLog = LogManager.GetLogger(typeof(DebugLogger));
        /// <summary>
        /// A single adapter instance; GetLogger hands the same object to every caller.
        /// </summary>
        private static readonly Log4NetLogger mLogger = new Log4NetLogger();

        /// <summary>
        /// Filled only by InitLogger; callers read it to learn whether logging came up.
        /// </summary>
        public static Log4NetStatus LoggerStatus { get; } = new Log4NetStatus();

        /// <summary>The logger handed to the layers that log through ILogger.</summary>
        public static ILogger GetLogger
        {
            get { return mLogger; }
        }

        public static void InitLogger(string configFilePath)
        {
            try
            {
                // ConfigureAndWatch also reloads the configuration whenever the file changes
                // later.
                XmlConfigurator.ConfigureAndWatch(new FileInfo(configFilePath));
                // Success is judged by the repository's Configured flag, not by the absence of an
                // exception.
                LoggerStatus.IsLog4NetInitilized = LogManager.GetRepository().Configured;
                // A null message means success; otherwise the message names the file that was
                // tried.
                LoggerStatus.Log4NetExceptionMsg = LoggerStatus.IsLog4NetInitilized ? null : "log4net configuration not found: " + configFilePath;
            }
            catch (Exception ex)
            {
                // Any exception during configuration leaves the status not initialized and keeps
                // only the exception's message.
                LoggerStatus.IsLog4NetInitilized = false;
                LoggerStatus.Log4NetExceptionMsg = ex.Message;
            }
        }

        public static void LogDebug(object message)
        {
            if (mLog.IsDebugEnabled) mLog.Debug(message);
        }

        public static void LogInfo(object message)
        {
            // Not guarded; the configured level threshold decides whether Info is written.
            mLog.Info(message);
        }

        public static void LogWarn(object message)
        {
            mLog.Warn(message);
        }

        public static void LogError(object message)
        {
            mLog.Error(message);
        }

        public static void LogError(Exception exception, string message)
        {
            // log4net takes the message first and the exception second.
            mLog.Error(message, exception);
        }

        public static void LogStart(string className, string methodName)
        {
            // Calling LogStart("Repo", "Load") writes "Repo.Load::Start", but only when debug is
            // enabled.
            if (mLog.IsDebugEnabled) mLog.Debug(string.Format("{0}.{1}::Start", className, methodName));
        }

        public static void LogEnd(string className, string methodName)
        {
            if (mLog.IsDebugEnabled) mLog.Debug(string.Format("{0}.{1}::End", className, methodName));
        }

        /// <summary>Start of the calling method, named by the compiler.</summary>
        public static void LogStart([CallerMemberName] string methodName = "")
        {
            // Called from a method named Save with no argument, this writes "Save::Start".
            if (mLog.IsDebugEnabled) mLog.Debug(methodName + "::Start");
        }

        public static void LogEnd([CallerMemberName] string methodName = "")
        {
            if (mLog.IsDebugEnabled) mLog.Debug(methodName + "::End");
        }

        public static void LogThreadStart(int parentThreadId, string className, string step)
        {
            // LogThreadStart(7, "Sync", "Fetch") writes "[parent thread 7] Sync::Fetch::Start".
            if (mLog.IsDebugEnabled) mLog.Debug(string.Format("[parent thread {0}] {1}::{2}::Start", parentThreadId, className, step));
        }

        public static void LogThreadEnd(int parentThreadId, string className, string step)
        {
            if (mLog.IsDebugEnabled) mLog.Debug(string.Format("[parent thread {0}] {1}::{2}::End", parentThreadId, className, step));
        }

        /// <summary>ILogger over the same log4net logger.</summary>
        private class Log4NetLogger : ILogger
        {
            public bool IsDebugEnabled
            {
                get { return mLog.IsDebugEnabled; }
            }

            public void Log(object o)
            {
                // A message without a level is written at Info.
                mLog.Info(o);
            }

            public void Log(LogLevel level, object o)
            {
                // Each listed level maps to the log4net call of the same name; any value not
                // listed writes nothing.
                switch (level)
                {
                    case LogLevel.Fatal: mLog.Fatal(o); break;
                    case LogLevel.Error: mLog.Error(o); break;
                    case LogLevel.Warn: mLog.Warn(o); break;
                    case LogLevel.Info: mLog.Info(o); break;
                    case LogLevel.Debug:
                    // All has no log4net call of its own and is written at Debug.
                    case LogLevel.All: mLog.Debug(o); break;
                }
            }

            /// <summary>
            /// These write with no IsDebugEnabled check, leaving filtering to the log4net
            /// configuration.
            /// </summary>
            public void LogFatal(object o) { mLog.Fatal(o); }
            public void LogError(object o) { mLog.Error(o); }
            public void LogWarn(object o) { mLog.Warn(o); }
            public void LogInfo(object o) { mLog.Info(o); }
            public void LogDebug(object o) { mLog.Debug(o); }
        }
    }
}
