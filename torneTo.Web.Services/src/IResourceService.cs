/*
 * Declares the main WCF REST contract for source-controlled resources: listing and fetching files
 * and folders, check-out and check-in, template management, work-item images, version management
 * and artifact search. Scalar inputs are bound from query-string variables named in each
 * UriTemplate. A parameter not named in the template is read from the request body. Most
 * operations reply in JSON, but several POST operations set no ResponseFormat and so use the
 * attribute's XML default. Operations returning Stream send raw bytes.
 */
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using torneTo.BAL;
using torneTo.BAL.Models;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Persistence;
using System.Web.Http;
using torneTo.Web.Common.Entities.SmartDocs;
using torneTo.Web.Common.Mongo;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Marks the interface as a WCF service contract. Members without an explicit OperationContract
    /// Name are exposed under their method names.
    /// </summary>
    [ServiceContract]
    public interface IResourceService
    {
        /// <summary>
        /// to get list of files or folders under type
        /// </summary>
        /// <param name="type">file type or folder type</param>
        /// <param name="withCreatedInfo">kind of derived info FileCreateInfo </param>
        /// <param name="withWorkItem">kind of derived info WorkItem</param>
        /// <param name="folderFileFromServer">to intruct wherther the file or forder to be fetch through tfs</param>
        /// <param name="withModifiedInfo">kind of derived info FileModifedInfo </param>
        /// <returns>list of items(Files and/or Folders)</returns>
        [OperationContract(Name = "GetScItemCollection")]
        [WebInvoke(UriTemplate = "/resources?type={type}&withCreatedInfo={withCreatedInfo}&withWorkItem={withWorkItem}&folderFileFromServer={folderFileFromServer}&isDeleted={isDeleted}&withModifiedInfo={withModifiedInfo}&secondaryPersistenceGuid={secondaryPersistenceGuid}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ScItemCollection GetScItemCollection(string type, bool withCreatedInfo, bool withWorkItem, bool folderFileFromServer, bool isDeleted, bool withModifiedInfo = false, string secondaryPersistenceGuid = ""); 


        /// <summary>
        /// Retrieves the file of the given type
        /// </summary>
        /// <param name="fileType">Type of the file</param>
        /// <param name="withWorkItem"></param>
        /// <returns>File content stream</returns>
        [OperationContract(Name = "GetFile")]
        [WebInvoke(UriTemplate = "/resources/getfile?fileType={fileType}&withWorkItem={withWorkItem}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        Stream GetFile(string fileType, bool withWorkItem);

        /// <summary>
        /// Takes the same fileType query input as GetFile but has no withWorkItem flag. It returns
        /// an ISourceControlFile serialized as JSON rather than a content stream.
        /// </summary>
        [OperationContract(Name = "GetFileWithoutWorkItem")]
        [WebInvoke(UriTemplate = "/resources/getfilewithoutworkitem?fileType={fileType}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ISourceControlFile GetFileWithoutWorkItem(string fileType);

        /// <summary>
        /// Returns Task&lt;ScFileItem&gt;, which WCF treats as a task-based asynchronous operation,
        /// so the HTTP reply is sent when the task completes. The UploadDataInfo is read from the
        /// JSON body.
        /// </summary>
        [OperationContract(Name = "AddFile")]
        [WebInvoke(UriTemplate = "/resources/addfile", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        Task<ScFileItem> AddFile(UploadDataInfo fileInfo);

        /// <summary>
        /// Uses the same ServiceDataParam body type as Save and SilentFileUpdate. Of the three,
        /// only this one and SilentFileUpdate return an int.
        /// </summary>
        [OperationContract(Name = "CheckInFile")]
        [WebInvoke(UriTemplate = "/resources/filesops/checkinfile", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        int CheckInFile(ServiceDataParam serviceDataParam);

        /// <summary>
        /// This void POST sets neither ResponseFormat nor RequestFormat, so the attribute's XML
        /// defaults are in effect and the reply carries no payload.
        /// </summary>
        [OperationContract(Name = "Save")]
        [WebInvoke(UriTemplate = "/resources/filesops/save", Method = "POST")]
        void Save(ServiceDataParam serviceDataParam);

        /// <summary>
        /// Takes a TemplateFile body, unlike the template operations that follow, which all take
        /// UpdateTemplateParam.
        /// </summary>
        [OperationContract(Name = "SaveAsTemplate")]
        [WebInvoke(UriTemplate = "/resources/filesops/saveastemplate", Method = "POST")]
        void SaveAsTemplate(TemplateFile templateFileParam);

        /// <summary>
        /// MoveTemplateItem through CheckTemplateFileAssociation each read one UpdateTemplateParam
        /// from the body. The first five are void, so their replies have no body.
        /// </summary>
        [OperationContract(Name = "MoveTemplateItem")]
        [WebInvoke(UriTemplate = "/resources/filesops/movetemplateitem", Method = "POST")]
        void MoveTemplateItem(UpdateTemplateParam param);

        [OperationContract(Name = "MoveTemplateToRecycleBin")]
        [WebInvoke(UriTemplate = "/resources/filesops/movetemplatetorecyclebin", Method = "POST")]
        void MoveTemplateToRecycleBin(UpdateTemplateParam param);

        [OperationContract(Name = "RestoreTemplateFile")]
        [WebInvoke(UriTemplate = "/resources/filesops/restoretemplatefile", Method = "POST")]
        void RestoreTemplateFile(UpdateTemplateParam param);

        [OperationContract(Name = "RenameTemplateFile")]
        [WebInvoke(UriTemplate = "/resources/filesops/renametemplatefile", Method = "POST")]
        void RenameTemplateFile(UpdateTemplateParam param);

        [OperationContract(Name = "DeleteTemplateFile")]
        [WebInvoke(UriTemplate = "/resources/filesops/deletetemplatefile", Method = "POST")]
        void DeleteTemplateFile(UpdateTemplateParam param);

        /// <summary>
        /// Returns a WAStatusCode rather than a bool, and with no ResponseFormat set that value is
        /// serialized in the XML default.
        /// </summary>
        [OperationContract(Name = "CheckTemplateFileExist")]
        [WebInvoke(UriTemplate = "/resources/filesops/checktemplateexist", Method = "POST")]
        WAStatusCode CheckTemplateFileExist(UpdateTemplateParam param);

        /// <summary>
        /// This route sits under /resources/templatesops/ rather than /filesops/ like its
        /// neighbours, so clients must call this distinct path.
        /// </summary>
        [OperationContract(Name = "CheckTemplateFileAssociation")]
        [WebInvoke(UriTemplate = "/resources/templatesops/checktemplateassociation", Method = "POST")]
        WAStatusCode CheckTemplateFileAssociation(UpdateTemplateParam param);

        /// <summary>
        /// Both inputs come from the query string, even though the verb is POST.
        /// </summary>
        [OperationContract(Name = "AddFolder")]
        [WebInvoke(UriTemplate = "/resources/addfolder?type={type}&isTemplateFolder={isTemplateFolder}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ScFolderItem AddFolder(string type, bool isTemplateFolder);

        /// <summary>
        /// softRename comes from the query string. The string data is the only parameter not named
        /// in the template, so it is read from the JSON body. Delete, MoveItem, CopyItem and
        /// CrudOperations split their inputs the same way.
        /// </summary>
        [OperationContract(Name = "Rename")]
        [WebInvoke(UriTemplate = "/resources/update?softRename={softRename}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        string Rename(bool softRename, [FromBody] string data);

        /// <summary>
        /// softDelete selects the mode from the query string, and the returned string is serialized
        /// as JSON.
        /// </summary>
        [OperationContract(Name = "Delete")]
        [WebInvoke(UriTemplate = "/resources/delete?softDelete={softDelete}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        string Delete(bool softDelete, [FromBody] string data);

        /// <summary>
        /// Returns a raw Stream, so the declared JSON response format does not shape the content;
        /// WCF writes the stream's bytes as they are.
        /// </summary>
        [OperationContract(Name = "EditFile")]
        [WebInvoke(UriTemplate = "/resources/filesops/edit?type={type}&withWorkItem={withWorkItem}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        Stream EditFile(string type, bool withWorkItem);

        /// <summary>
        /// CheckOutFile, GetResourceStatus and DiscardCheckOut use the same type and withWorkItem
        /// query pair as EditFile. Check-out and discard report a bool, and status reports an
        /// ScItemStatus.
        /// </summary>
        [OperationContract(Name = "CheckOutFile")]
        [WebInvoke(UriTemplate = "/resources/filesops/checkoutfile?type={type}&withWorkItem={withWorkItem}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        bool CheckOutFile(string type, bool withWorkItem);

        [OperationContract(Name = "GetResourceStatus")]
        [WebInvoke(UriTemplate = "/resources/filesops/status?type={type}&withWorkItem={withWorkItem}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ScItemStatus GetResourceStatus(string type, bool withWorkItem);

        [OperationContract(Name = "DiscardCheckOut")]
        [WebInvoke(UriTemplate = "/resources/filesops/discardCheckout?type={type}&withWorkItem={withWorkItem}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        bool DiscardCheckOut(string type, bool withWorkItem);

        /// <summary>
        /// The query variable here is fileType, not type as in the preceding file operations.
        /// </summary>
        [OperationContract(Name = "GetLatestChangeSetID")]
        [WebInvoke(UriTemplate = "/resources/filesops/latestChangeSetID?fileType={fileType}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        int GetLatestChangeSetID(string fileType);

        /// <summary>
        /// Takes a CustomControlParam body and returns a Stream, so the reply is raw bytes rather
        /// than a JSON-serialized object.
        /// </summary>
        [OperationContract(Name = "SaveCustomControls")]
        [WebInvoke(UriTemplate = "/resources/SaveCustomControls", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        Stream SaveCustomControls(CustomControlParam customControlParam);

        [OperationContract(Name = "GetCustomControls")]
        [WebInvoke(UriTemplate = "/resources/GetCustomControls?type={type}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        Stream GetCustomControls(string type);


        /// <summary>
        /// Takes the same type query variable as GetCustomControls and answers with a JSON bool.
        /// </summary>
        [OperationContract(Name = "IsCustomControlXmlAlreadyExists")]
        [WebInvoke(UriTemplate = "/resources/IsCustomControlXmlAlreadyExists?type={type}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        bool IsCustomControlXmlAlreadyExists(string type);

        /// <summary>
        /// Has the same ServiceDataParam body and int result as CheckInFile, on its own route under
        /// /filesops/.
        /// </summary>
        [OperationContract(Name = "SilentFileUpdate")]
        [WebInvoke(UriTemplate = "/resources/filesops/SilentFileUpdate", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        int SilentFileUpdate(ServiceDataParam serviceDataParam);

        /// <summary>
        /// These three work-item operations read workItemId from the query string as a string, not
        /// a number. GetScItem pairs it with fileType, and the other two pair it with type.
        /// </summary>
        [OperationContract(Name = "GetWorkItemDescriptionImage")]
        [WebInvoke(UriTemplate = "/resources/GetWorkItemDescriptionImage?workItemId={workItemId}&type={type}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        string GetWorkItemDescriptionImage(string workItemId, string type);

        [OperationContract(Name = "GetScItem")]
        [WebInvoke(UriTemplate = "/resources/GetScItem?workItemId={workItemId}&fileType={fileType}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ScItem GetScItem(string workItemId, string fileType);

        /// <summary>
        /// Uses the GET verb and reports its result as a bool.
        /// </summary>
        [OperationContract(Name = "DeleteWorkItemDescriptionImageAndFileById")]
        [WebInvoke(UriTemplate = "/resources/DeleteWorkItemDescriptionImageAndFileById?workItemId={workItemId}&type={type}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        bool DeleteWorkItemDescriptionImageAndFileById(string workItemId, string type);

        /// <summary>
        /// Uses POST so the ScItemInfosCollection can travel in the JSON body. It returns a List of
        /// ScFileItem.
        /// </summary>
        [OperationContract(Name = "GetScItems")]
        [WebInvoke(Method = "POST", UriTemplate = "/resources/GetScItems", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        List<ScFileItem> GetScItems(ScItemInfosCollection listCollection);

        /// <summary>
        /// templateName is not in the UriTemplate, so WCF reads it from the request body. The
        /// WebInvoke sets no Method, so the verb defaults to POST, and it sets no formats, so the
        /// XML defaults apply. areaPath and templateGuid default to null only for direct C#
        /// callers.
        /// </summary>
        [OperationContract(Name = "getTemplateFileContent")]
        [WebInvoke(UriTemplate = "/resources/getTemplateFileContent?fileType={fileType}&areaPath={areaPath}&templateGuid={templateGuid}")]
        string GetTemplateFileContent(string templateName,FileType fileType, string areaPath = null, string templateGuid = null);

        /// <summary>
        /// Binds six query variables, with fileType parsed into the FileType enum. No Name is set,
        /// so the operation is exposed as GetTemplateFiles.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/resources/gettemplatefiles?fileType={fileType}&folderName={folderName}&isTemplateCompatiblityEnable={isTemplateCompatiblityEnable}&withContent={withContent}&isCalledFromTemplateDesigner={isCalledFromTemplateDesigner}&loadDocumentTemplateFiles={loadDocumentTemplateFiles}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        TemplateFileCollection GetTemplateFiles(FileType fileType, string folderName, bool isTemplateCompatiblityEnable, bool withContent, bool isCalledFromTemplateDesigner, bool loadDocumentTemplateFiles);


        /// <summary>
        /// The C# defaults (loadFiles false, loadRecycleBinTemplates true) apply only to direct
        /// callers. Over HTTP, each value comes from its query variable in the template.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/resources/gettemplatefolders?fileType={fileType}&loadOnlyBasicAndMyMetaTemplateFolder={loadOnlyBasicAndMyMetaTemplateFolder}&loadDocumentTemplates={loadDocumentTemplates}&loadFiles={loadFiles}&loadRecycleBinTemplates={loadRecycleBinTemplates}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        List<TemplateFolder> GetTemplateFolders(FileType fileType, bool loadOnlyBasicAndMyMetaTemplateFolder, bool loadDocumentTemplates, bool loadFiles = false, bool loadRecycleBinTemplates = true);


        /// <summary>
        /// Returns TemplateFolderToScFolderItemDTO items, a different shape from the TemplateFolder
        /// list returned by GetTemplateFolders.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/resources/gettemplatefoldersandsubfolders?fileType={fileType}&loadOnlyMetaTemplateFolders={loadOnlyMetaTemplateFolders}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        List<TemplateFolderToScFolderItemDTO> GetTemplateFoldersAndSubFolders(FileType fileType, bool loadOnlyMetaTemplateFolders);

        /// <summary>
        /// fileType comes from the query string and the list of file paths from the body. No
        /// ResponseFormat is set, so the result list is returned in the XML default.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/resources/getTemplatesInfo?fileType={fileType}", Method = "POST")]
        List<SmartDoctemplateInfo> GetTemplatesInfo(FileType fileType, [FromBody]List<string> filePaths);

        /// <summary>
        /// Takes the same inputs as GetTemplatesInfo but returns a list of UpdateTemplateStatus.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/resources/updateAllTemplates?fileType={fileType}", Method = "POST")]
        List<UpdateTemplateStatus> UpdateAllTemplates(FileType fileType, [FromBody]List<string> filePaths);

        [OperationContract(Name = "MoveItem")]
        [WebInvoke(UriTemplate = "/resources/moveItem?softMove={softMove}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        string MoveItem(bool softMove, [FromBody] string data);

        /// <summary>
        /// The parameter order differs from MoveItem, with the body string first and
        /// replaceChildLinks second. WCF binds by name, so the order does not change the HTTP
        /// request.
        /// </summary>
        [OperationContract(Name = "CopyItem")]
        [WebInvoke(UriTemplate = "/resources/copyItem?replaceChildLinks={replaceChildLinks}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        string CopyItem([FromBody] string data,bool replaceChildLinks );

        /// <summary>
        /// operation is a plain string from the query string rather than an enum, and the data
        /// payload comes from the body.
        /// </summary>
        [OperationContract(Name = "CrudOperations")]
        [WebInvoke(UriTemplate = "/resources/CrudOperations?operation={operation}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        string CrudOperations(string operation, [FromBody] string data);

        /// <summary>
        /// filename is named in the UriTemplate, so WCF binds it from the query string.
        /// fileBase64String is absent from the template, so it is the parameter read from the body.
        /// </summary>
        [OperationContract(Name = "AddFileAttachmentToServer")]
        [WebInvoke(UriTemplate = "/resources/addfileattachmenttoserver?filename={filename}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        string AddFileAttachmentToServer(string fileBase64String, [FromBody] string filename);

        /// <summary>
        /// In the version management operations, filepath and filetype travel as query variables,
        /// and filetype is parsed into FileType.
        /// </summary>
        [OperationContract(Name = "GetVersionCollection")]
        [WebInvoke(UriTemplate = "/resources/versionmanagement/getcollection?filepath={filepath}&filetype={filetype}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FileVersionCollection GetVersionCollection(string filepath, FileType filetype);


        /// <summary>
        /// versionid and asofdate are passed through as raw strings. tzoffset is a float read from
        /// the query string, and it is 0 when a direct C# caller omits it.
        /// </summary>
        [OperationContract(Name = "OpenVersion")]
        [WebInvoke(UriTemplate = "/resources/versionmanagement/open?filepath={filepath}&versionid={versionid}&asofdate={asofdate}&filetype={filetype}&tzoffset={tzoffset}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        VersionManagementResult OpenVersion(string filepath, string versionid, string asofdate, FileType filetype, [FromUri]float tzoffset = 0);

        /// <summary>
        /// The version description arrives as a single string in the body, with filetype in the
        /// query string.
        /// </summary>
        [OperationContract(Name = "CreateVersion")]
        [WebInvoke(UriTemplate = "/resources/versionmanagement/create?filetype={filetype}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        VersionManagementResult CreateVersion([FromBody] string createVersionData, FileType filetype);

        /// <summary>
        /// Deletes a version over GET, with all three inputs in the query string.
        /// </summary>
        [OperationContract(Name = "DeleteVersion")]
        [WebInvoke(UriTemplate = "/resources/versionmanagement/delete?filepath={filepath}&versionid={versionid}&filetype={filetype}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        VersionManagementResult DeleteVersion(string filepath, string versionid, FileType filetype);

        /// <summary>
        /// The comparison data is a body string, and tzoffset comes from the query string as in
        /// OpenVersion.
        /// </summary>
        [OperationContract(Name = "CompareVersion")]
        [WebInvoke(UriTemplate = "/resources/versionmanagement/compare?filetype={filetype}&tzoffset={tzoffset}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        VersionManagementResult CompareVersion([FromBody] string versionComaparisionData, FileType filetype, [FromUri] float tzoffset = 0);

        /// <summary>
        /// Reuses the body parameter name versionComaparisionData but has no query inputs, and
        /// returns a ConvertToWordResult.
        /// </summary>
        [OperationContract(Name = "ConvertToWordFile")]
        [WebInvoke(UriTemplate = "/resources/converttoword", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ConvertToWordResult ConvertToWordFile([FromBody] string versionComaparisionData);

        /// <summary>
        /// The template spells filetype in lower case while the parameter is fileType. WCF matches
        /// UriTemplate variables to parameters without regard to case, so the value still binds.
        /// copyFileData is a typed CopyFileParams body rather than a string.
        /// </summary>
        [OperationContract(Name = "CopyVersion")]
        [WebInvoke(UriTemplate = "/resources/copy/version?filetype={filetype}&tzoffset={tzoffset}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        CopyFileResult CopyVersion(CopyFileParams copyFileData, FileType fileType, [FromUri] float tzoffset = 0);

        /// <summary>
        /// Binds filetype to fileType the same way as CopyVersion, but the rollback data arrives as
        /// a raw string body.
        /// </summary>
        [OperationContract(Name = "RollbackVersion")]
        [WebInvoke(UriTemplate = "/resources/rollback/version?filetype={filetype}&tzoffset={tzoffset}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        RollbackVersionResult RollbackVersion([FromBody] string rollbackVersionData, FileType fileType, [FromUri] float tzoffset = 0);

        /// <summary>
        /// filePath and fileType identify the ruleset file, and its content is returned as a JSON
        /// string.
        /// </summary>
        [OperationContract(Name = "GetRulesetFileContent")]
        [WebInvoke(UriTemplate = "/resources/getrulesetfilecontent?filePath={filePath}&fileType={fileType}", Method = "GET", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        string GetRulesetFileContent(string filePath, FileType fileType);

        /// <summary>
        /// Uses POST so the ImageFileData can travel in the body, and the URL comes back as a JSON
        /// string.
        /// </summary>
        [OperationContract(Name = "GetImageUrl")]
        [WebInvoke(UriTemplate = "/resources/getimageurl", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        string GetImageUrl(ImageFileData imageFileData);

        /// <summary>
        /// Takes the SearchClause from the JSON body and returns an ArtifactsInfoCollection.
        /// </summary>
        [OperationContract(Name ="SearchArtifacts")]
        [WebInvoke(UriTemplate = "/resources/search/artifacts", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ArtifactsInfoCollection SearchArtifacts(SearchClause searchClause);
        /// <summary>
        /// No Name is set, so the operation is exposed as GetSpecificProjectScItemCollection, while
        /// its route is /resources/GetSpecificProjectScItems.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "/resources/GetSpecificProjectScItems", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ProjectBasedDataInfo GetSpecificProjectScItemCollection(ProjectInfoParameters projectInfo);
    }
}
