/*
 * Keeps static state and small helpers shared across the integration: a logger that Log routes
 * messages to by level, the credentials and team project that callers assign, two link error
 * messages, and IsNull guards for method arguments. Each guard returns normally when its input
 * passes and otherwise throws ArgumentNullException without a parameter name, so the exception
 * alone does not say which argument failed.
 */
using Microsoft.TeamFoundation.Core.WebApi;
using System;
using System.Net;
using Torrarix.TfsClients.Api;
using System.Collections.Generic;
using torneTo.Web.Common;

namespace Integration.TFS.TFSVSO.Implementation
{
    /// <summary>
    /// Process-wide static state: logger, credentials and current project are shared by every
    /// caller and are last-writer-wins.
    /// </summary>
    class Helper
    {
        /// <summary>
        /// Starts null until a caller assigns a logger through Logger.
        /// </summary>
        private static ILogger logger = null;
        internal static ILogger Logger
        {
            get => logger;
            set => logger = value;
        }

        /// <summary>
        /// Starts null until a caller assigns credentials through Credential, so readers must allow
        /// for null.
        /// </summary>
        private static ICredentials credential = null;
        internal static ICredentials Credential
        {
            get => credential;
            set => credential = value;
        }

        /// <summary>
        /// Starts null until a caller sets the current project through TFSProject.
        /// </summary>
        private static TeamProject teamProject = null;
        internal static TeamProject TFSProject
        {
            get => teamProject;
            set => teamProject = value;
        }

        /// <summary>
        /// The object is passed unchanged to the matching logger method, so any formatting is left
        /// to the logger.
        /// </summary>
        internal static void Log(LogLevel level, object obj)
        {
            // With no logger set, messages are dropped silently.
            if (logger != null)
            {
                // Levels other than these four are ignored.
                switch (level)
                {
                    case LogLevel.Error:
                        logger.LogError(obj);
                        break;

                    case LogLevel.Info:
                        logger.LogInfo(obj);
                        break;

                    case LogLevel.Warn:
                        logger.LogWarn(obj);
                        break;

                    case LogLevel.Debug:
                        logger.LogDebug(obj);
                        break;
                }
            }
        }

        public static string CONST_LINK_ALREADY_EXIST = @"Unable to create Link as it is already exists.";
        public static string CONST_LINK_NOT_SUPPORTED = @"Link type not suported for the current workitem.";

        /// <summary>
        /// Only null fails; an empty string passes.
        /// </summary>
        internal static void IsNull(string workItemType)
        {
            if (workItemType == null)
            {
                throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// An empty list passes; only a null reference throws.
        /// </summary>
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
        /// Accepts any integer; nothing is checked.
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

        /// <summary>
        /// Only -1 is rejected among ids, so an id of 0 or -2 passes.
        /// </summary>
        internal static void IsNull(WorkItemGetParam wiParam)
        {
            // An id of -1 is treated the same as a missing parameter.
            if (wiParam == null || wiParam.WorkItemId == -1)
            {
                throw new ArgumentNullException();
            }
        }



    }
}
