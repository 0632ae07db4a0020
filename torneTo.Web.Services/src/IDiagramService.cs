/*
 * Declares the WCF REST contract for diagrams: listing, creating, updating and fetching diagrams,
 * querying their bound and unbound elements, binding one to another, reading named properties and
 * links, and moving raw file or image bytes. Route segments such as {dwid}, {ueuid} and {bewid}
 * fill the string parameters with the same name, and query variables fill the rest. A parameter
 * that is in neither place is read from the request body. Sessions are not allowed, so each call
 * stands on its own.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Persistence;

namespace torneTo.Web.Services
{
    [ServiceContract(SessionMode = SessionMode.NotAllowed)]
    public interface IDiagramService
    {
        /// <summary>
        /// startInd and length arrive from the query string as text, and the contract puts no
        /// numeric range on them.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                   RequestFormat = WebMessageFormat.Json,
                   ResponseFormat = WebMessageFormat.Json,
                   UriTemplate = "/Diagram?prop={prop}&startInd={startInd}&length={length}")]
        DiagramCollection GetAllDiagrams(string prop, string startInd, string length); //retuns all diagram corresponding to prject Id

        /// <summary>
        /// Same path and verb as the paged listing above, but this one takes no query variables.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                  RequestFormat = WebMessageFormat.Json,
                  ResponseFormat = WebMessageFormat.Json,
                  UriTemplate = "/Diagram")]
        DiagramCollection GetAllDiagramsWithoutParam(); //retuns all diagram corresponding to prject Id

        /// <summary>
        /// The Diagram comes from the JSON body and prop from the query string.
        /// </summary>
        [OperationContract]
        [WebInvoke( Method = "POST",
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "/Diagram?prop={prop}")]
        Diagram AddDiagram(Diagram diagram, string prop);

        [OperationContract]
        [WebInvoke(Method = "POST",
                   RequestFormat = WebMessageFormat.Json,
                   ResponseFormat = WebMessageFormat.Json,
                   UriTemplate = "/Diagram")]
        Diagram AddDiagramWithoutParam(Diagram diagram);

        /// <summary>
        /// This is a PUT keyed by the route id; because the method returns void, the response body
        /// is empty.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT",
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "/Diagram/{dwid}")]
        void UpdateDiagram( string dwid, Diagram diagram);

        [OperationContract]
        [WebInvoke(Method = "GET",
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "/Diagram/{dwid}")]
        Diagram GetDiagram(string dwid);


        
        [OperationContract]
        [WebInvoke(Method = "GET",
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "/Diagram/{dwid}/BindedElement")]
        BindedElementCollection GetAllBindedElementsInDiagram(string dwid);

        [OperationContract]
        [WebInvoke(Method = "GET",
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "/Diagram/{dwid}/UnBindedElement")]
        UnBindedElementCollection GetAllUnBindedElementsInDiagram(string dwid);

        /// <summary>
        /// A single unbound element is found by two route ids: the diagram, then the element within
        /// it.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "/Diagram/{dwid}/UnBindedElement/{ueuid}")]
        UnBindedElement GetUnBindedElement(string dwid, string ueuid);

        /// <summary>
        /// All three ids are route segments, so this PUT carries no body and returns none.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT",
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "/Diagram/{dwid}/UnBindedElement/{ueuid}/Bind/{bewid}")]
        void BindUnBindedElement(string dwid, string ueuid, string bewid);

        /// <summary>
        /// A Stream return is written to the response as raw bytes, so the JSON ResponseFormat does
        /// not shape this body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "/Diagram/{dwid}/GetFile")]
        Stream GetDiagramFile(string dwid);

        /// <summary>
        /// A Stream parameter takes the whole request body unparsed, which is why no request format
        /// is set and dwid must come from the route.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
                    UriTemplate = "/Diagram/{dwid}/AddFile")]
        void SaveDiagramFile(string dwid, Stream message);

        /// <summary>
        /// Both the diagram id and the property name are path segments.
        /// </summary>
        [OperationContract ]
        [WebInvoke(Method = "GET",
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "/Diagram/{dwid}/Property/{propName}")]
        DiagramProperty GetProperty(string dwid, string propName);
        /// <summary>
        /// This literal path sits beside /Diagram/{dwid}; WCF template matching prefers literal
        /// segments, so PropertiesName is not taken as a diagram id.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                    RequestFormat = WebMessageFormat.Json,
                    ResponseFormat = WebMessageFormat.Json,
                    UriTemplate = "/Diagram/PropertiesName")]
        IList<string> GetPropertiesName();

        /// <summary>
        /// Get Link Info
        /// </summary>
        /// <param name="dwid"></param>
        /// <param name="isDescImage"></param>
        /// <param name="fileType"></param>
        /// <param name="getLinksFromWorkItem"></param>
        /// <returns></returns>
        [OperationContract]
        [WebInvoke(Method = "GET"
            , RequestFormat = WebMessageFormat.Json
            , ResponseFormat = WebMessageFormat.Json
            , UriTemplate = "/Diagram/{dwid}/GetAllLinks?isDescImage={isDescImage}&fileType={fileType}&getLinksFromWorkItem={getLinksFromWorkItem}"
            )]
        AllLinkInfoParam GetAllLinks(string dwid, bool isDescImage, FileType fileType, bool getLinksFromWorkItem);

        /// <summary>
        /// The empty-string default for featureName only applies to C# callers of the interface;
        /// over HTTP the value comes from the query string.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/Diagram/GetDefaultWorkItemType?fileType={fileType}&featureName={featureName}"
        , Method = "GET"
        , ResponseFormat = WebMessageFormat.Json
        , RequestFormat = WebMessageFormat.Json)]
        ProjectWorkItemTypeCollection GetDefaultWorkItemType(string fileType, string featureName="");

        /// <summary>
        /// The image bytes are the raw body stream, while dwid, fileName and type come from the
        /// query; because the method returns void, the response body is empty.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/Diagram/SaveMockupImage?dwid={dwid}&fileName={fileName}&type={type}"
        , Method = "POST"
        , ResponseFormat = WebMessageFormat.Json
        , RequestFormat = WebMessageFormat.Json)]
        void SaveAsImage(Stream mockupImageStream, string dwid, string fileName, string type);
    }
}
