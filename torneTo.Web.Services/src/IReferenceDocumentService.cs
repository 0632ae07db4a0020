using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Marks the interface as a WCF service contract, so each [OperationContract] member becomes an
    /// endpoint operation whose HTTP route, verb and formats come from its WebInvoke attribute.
    /// </summary>
    [ServiceContract]
    public interface IReferenceDocumentService
    {
        /// <summary>
        /// The lib query variable is converted into a ModernLibraries enum value before the call.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/Library?lib={library}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ReferenceDocumentFolderInfo GetLibrary(ModernLibraries library);

        [OperationContract]
        [WebInvoke(UriTemplate = "/Files?lib={library}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ReferenceDocumentFileInfoCollection GetFiles(ModernLibraries library);

        [OperationContract]
        [WebInvoke(UriTemplate = "/FolderCollection?fUri={folderUri}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ReferenceDocumentFolderInfoCollection GetFolderCollection(string folderUri);

        [OperationContract]
        [WebInvoke(UriTemplate = "/FolderWithItem?fUri={folderUri}&pUri={parentFolderUri}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ReferenceDocumentFolderInfo GetFolderWithItem(string folderUri,string parentFolderUri);

        [OperationContract]
        [WebInvoke(UriTemplate = "/CreateFolder?name={newFolderName}&pUri={parentFolderUri}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ReferenceDocumentFolderInfo CreateFolder(string newFolderName, string parentFolderUri);

        [OperationContract]
        [WebInvoke(UriTemplate = "/RefreshFolderItems?fUri={folderUri}&pUri={parentFolderUri}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ReferenceDocumentFolderInfo RefreshFolderItems(string folderUri,string parentFolderUri);

        /// <summary>
        /// A Stream as the only parameter makes WCF pass the raw POST body to the method unparsed.
        /// No ResponseFormat is set, so the reply uses the attribute's XML default unless the
        /// endpoint configuration overrides it.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/UploadFile", Method = "POST")]
        ReferenceDocumentFileInfo UploadFile(Stream message);

        [OperationContract]
        [WebInvoke(UriTemplate = "/CheckInFile", Method = "POST")]
        ReferenceDocumentFileInfo CheckInFile(Stream message);

        /// <summary>
        /// These /File routes have no template variables and the methods take no parameters, so
        /// nothing about the target file is bound from the request URI.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/File/DeleteFile", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ReferenceDocumentFileInfoCollection DeleteFile();

        [OperationContract]
        [WebInvoke(UriTemplate = "/File/CheckOutFile", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ReferenceDocumentFileInfo CheckOutFile();

        [OperationContract]
        [WebInvoke(UriTemplate = "/File/DiscardCheckOutFile", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ReferenceDocumentFileInfo DiscardCheckOutFile();

        [OperationContract]
        [WebInvoke(UriTemplate = "/File/RefreshFile", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ReferenceDocumentFileInfo RefreshFile();
    }
}
