// Stands in for what Mono 6.8's System.ServiceModel.Web lacks: WebFaultException<T> (a fault with the HTTP status of
// the response), which the services throw. The build merges this class into a copy of Mono's System.ServiceModel.Web
// (see the csproj); that copy, in the web apps' bin/, is the one Mono loads.
namespace System.ServiceModel.Web
{
    using System.Net;

    [Serializable]
    public class WebFaultException<T> : FaultException<T>
    {
        public WebFaultException(T detail, HttpStatusCode statusCode) : base(detail)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }
}
