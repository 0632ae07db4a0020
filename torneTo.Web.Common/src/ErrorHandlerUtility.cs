/*
 * Turns service exceptions into WCF fault messages that carry an ExceptionDetails body and an HTTP
 * status, and sends log output through one static ILogger. PromoteException logs the error and
 * takes the details from a CustomWebServiceException or builds an internal-error record. It then
 * replaces fault with a message written by ErrorBodyWriter and attaches the HTTP response
 * property. Log does nothing until SetLogger has been called, and the logger is shared by all
 * callers in the process.
 */
namespace torneTo.Web.Common
{
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public static class ErrorHandlerUtility
    {
        /// <summary>
        /// The single logger behind Log; it stays null until SetLogger sets it.
        /// </summary>
        private static ILogger mLogger;

        /// <summary>
        /// Changes the exception into a SOAP fault message.
        /// </summary>
        public static void PromoteException(Type serviceType, Exception error, MessageVersion version, ref Message fault)
        {
            // This is a FaultException so just quit
            if (error.GetType().IsGenericType && error is FaultException)
            {
                // Only generic FaultException<T> types leave fault untouched; a non-generic
                // FaultException fails the IsGenericType test and is rewritten like any other
                // error.
                return;
            }
            // Exceptions raised while building the fault are logged and swallowed, so fault keeps
            // whatever value it had at the point of failure.
            try
            {
                Log(LogLevel.Error, error);

                ExceptionDetails exceptionDetails;
                if (error is CustomWebServiceException)
                {
                    // A CustomWebServiceException supplies its own HTTP code, status and details,
                    // which are used unchanged.
                    exceptionDetails = (error as CustomWebServiceException).ExceptionDetail;
                }
                else
                {
                    // Any other exception becomes HTTP 500 with the internal-error status and the
                    // exception message as details.
                    exceptionDetails = new ExceptionDetails
                    {
                        Details = error.Message,
                        HttpStatusCode = HttpStatusCode.InternalServerError,
                        Status = (int)WAStatusCode.InternalError
                    };
                }
                // Set the Http Status Code (which acts as our Application specific error indicator)
                HttpResponseMessageProperty response = new HttpResponseMessageProperty();
                response.StatusCode = exceptionDetails.HttpStatusCode;
                // The enum formats by name, so InternalServerError with details "Timeout" gives
                // "InternalServerError Timeout".
                response.StatusDescription = string.Format("{0} {1}", exceptionDetails.HttpStatusCode, exceptionDetails.Details);

                // Set the created fault message with parameter exceptionDetails as the Http body content
                fault = Message.CreateMessage(version, null, new ErrorBodyWriter { ExceptionDetails = exceptionDetails });

                // Store Http Response in message properties for translation
                fault.Properties.Add(HttpResponseMessageProperty.Name, response);
            }
            catch (Exception ex)
            {
                Log(LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// Changes the exception into a SOAP fault message.
        /// </summary>
        public static void PromoteException(Exception error, MessageVersion version, ref Message fault)
        {
            // StackFrame(1) is the caller's frame, so serviceType becomes the class that called
            // this overload.
            PromoteException(new StackFrame(1).GetMethod().ReflectedType, error, version, ref fault);
        }

        static internal void SetLogger(ILogger logger)
        {
            mLogger = logger;
        }

        internal static bool HasLogger
        {
            get { return mLogger != null; }
        }

        internal static ILogger LoggerInstance
        {
            get { return mLogger; }
        }

        internal static void Log(LogLevel level, Object obj)
        {
            // With no logger set, the message is dropped without error.
            if (mLogger != null)
            {
                switch (level)
                {
                    case LogLevel.Error:
                        mLogger.LogError(obj);
                        break;
                    case LogLevel.Info:
                        mLogger.LogInfo(obj);
                        break;
                    case LogLevel.Warn:
                        mLogger.LogWarn(obj);
                        break;
                    case LogLevel.Debug:
                        mLogger.LogDebug(obj);
                        break;
                    // Levels other than the four handled here are ignored.
                    default:
                        break;
                }
            }
        }
    }
}
