/*
 * Collects static helpers shared by the TFS 2017 adapter: a single process-wide logger with a
 * level-based dispatch, two fixed link error messages, and argument guards. The logger is static,
 * so setting Logger once affects every caller in the process, and Log does nothing until it is
 * set. The IsNull overloads throw ArgumentNullException with no parameter name when their input is
 * missing.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System;
using System.Collections.Generic;
using System.Net;
using Ansca = Microsoft.TeamFoundation.TestManagement.Client;

namespace Integration.TFS.TFS2017.Implementation
{
    internal class Helper
    {
        /// <summary>
        /// Shared by all callers through the static Logger property; null until assigned.
        /// </summary>
        private static ILogger logger;
        private static ICredentials credential;
        private static Project teamProject;
        internal static ILogger Logger
        {
            get { return logger; }
            set { logger = value; }
        }
        internal static void Log(LogLevel level, object obj)
        {
            if (logger != null)
            {
                // Only Error, Info, Warn and Debug are routed; any other level is dropped without
                // a message.
                switch (level)
                {
                    case (LogLevel.Error): logger.LogError(obj); break;
                    case (LogLevel.Info): logger.LogInfo(obj); break;
                    case (LogLevel.Warn): logger.LogWarn(obj); break;
                    case (LogLevel.Debug): logger.LogDebug(obj); break;
                }
            }
        }

        /// <summary>
        /// Public static text that callers can report when a link is rejected because it is already
        /// present.
        /// </summary>
        public static String CONST_LINK_ALREADY_EXIST = "Unable to create Link as it is already exists.";

        public static String CONST_LINK_NOT_SUPPORTED = "Link type not suported for the current workitem.";

        internal static void IsNull(string workItemType)
        {
            if (workItemType == null)
            {
                // Thrown without a parameter name or message, so the exception alone does not say
                // which argument was null.
                throw new ArgumentNullException();
            }
        }
        internal static void IsNull(IList<IWorkItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException();
            }
        }
        internal static void IsNull(int[] FieldIds)
        {
            if (FieldIds == null)
            {
                throw new ArgumentNullException();
            }
        }
        /// <summary>
        /// An int can never be null, so this overload has no check and always returns normally.
        /// </summary>
        internal static void IsNull(int offsetRevId)
        {
        }
        internal static void IsNull(WorkItemGetParam[] wiParams)
        {
            if (wiParams == null)
            {
                throw new ArgumentNullException();
            }
        }
        internal static void IsNull(WorkItemGetParam wiParam)
        {
            // A WorkItemId of -1 is treated the same as a missing parameter and raises
            // ArgumentNullException.
            if (wiParam == null || wiParam.WorkItemId == -1)
            {
                throw new ArgumentNullException();
            }
        }
    }
}
