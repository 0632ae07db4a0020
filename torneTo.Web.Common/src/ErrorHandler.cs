namespace torneTo.Web.Common
{
    using System;
    using System.Net;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Dispatcher;

    /// <summary>
    /// The error handler the services name in [ErrorBehavior]: every exception of an operation becomes
    /// the JSON ExceptionDetails body with its HTTP status (ErrorHandlerUtility.PromoteException).
    /// </summary>
    public class ErrorHandler : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            ErrorHandlerUtility.PromoteException(error, version, ref fault);
            if (fault != null && !fault.Properties.ContainsKey(WebBodyFormatMessageProperty.Name))
            {
                fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
                object response;
                if (fault.Properties.TryGetValue(HttpResponseMessageProperty.Name, out response))
                {
                    ((HttpResponseMessageProperty)response).Headers[HttpResponseHeader.ContentType] = "application/json; charset=utf-8";
                }
            }
        }
    }
}
