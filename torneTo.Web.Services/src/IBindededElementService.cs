/*
 * Declares a WCF REST contract for listing, adding, updating and fetching bound elements as JSON.
 * Route segments such as {dwid} and {bewid} fill the string parameters with the same name. Each
 * request body is deserialized into a BindedElement.
 */
using Newtonsoft.Json;
using System.ServiceModel;
using System.ServiceModel.Web;
using torneTo.BAL;
using torneTo.Web.Persistence;
namespace torneTo.Web.Services
{
    [ServiceContract]
    public interface IBindededElementService
    {
        /// <summary>
        /// The diagram id in the route picks whose bound elements come back as one collection.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                   RequestFormat = WebMessageFormat.Json,
                   ResponseFormat = WebMessageFormat.Json,
                   UriTemplate = "/BindededElement/{dwid}/GetAllBindedElements")]
        BindedElementCollection GetAllBindedElements(string dwid);

        [OperationContract]
        [WebInvoke(Method = "POST",
                   RequestFormat = WebMessageFormat.Json,
                   ResponseFormat = WebMessageFormat.Json,
                   UriTemplate = "/BindededElement/AddBindedElement")]
        BindedElement AddBindedElement(BindedElement bindedElement);

        /// <summary>
        /// The element id comes from the route and the new values from the body; because the method
        /// returns void, the response body is empty.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT",
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "/BindededElement/{bewid}/UpdateBindedElement")]
        void UpdateBindedElement(string bewid, BindedElement bindedElement);

        [OperationContract]
        [WebInvoke(Method = "GET",
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "/BindededElement/{bewid}/GetBindedElement")]
        BindedElement GetBindedElement(string bewid);
    }
}
