namespace torneTo.Web.Common.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using torneTo.Web.Common.Entities.SmartDocs;

    /// <summary>A document component that can be saved as, and created from, a template.</summary>
    public interface ISaveAsTemplateComponent
    {
        string BeforAddTemplateFile(string fileContent, bool isCalledFromTemplateDesigner, bool withContent, ref string tempGuidId, ref bool isMetaTemplate, bool loadDocumentTemplateFiles);

        OperationResult CheckTemplateCompatiblity(string fileContent, IList<string> persistenceWorkItemList);

        string GetFileContent(string newFileName, string fileServerPath, bool excludeDeletedWIType);

        Stream GetTemplateFileContent(string templateName, string areaPath = null, string templateGuid = null, bool isCalledFromTemplateDesigner = false);

        void AfterAddFile(ScFileItem fileItem, string accessTokenKey = "", string newFileRelServerPath = "");

        void AddTemplateFileCopiesInBulkToMongo(ScItemCollection scItems);

        List<SmartDoctemplateInfo> GetTemplatesInfo(List<string> filePaths);

        List<UpdateTemplateStatus> UpdateAllTemplate(List<string> filePaths);
    }

    /// <summary>A document component that keeps versions of its files.</summary>
    public interface IVersionManagement
    {
        FileVersionCollection GetVersionCollection(string filePath);

        VersionManagementResult OpenVersionByVersionId(string filePath, string versionId, string asOfDate, float tzOffset = 0, bool isDateFormatApply = false);

        VersionManagementResult CreateVersion(string filePath, string versionName, string versionComment, string linkComponentData, string accessTokenKey, CopyFileParams copyFileParams = null, SmartDocsSection smartDocSection = null, Dictionary<int, int> liveWorkItemUpdateIds = null);

        VersionManagementResult DeleteVersionByVersionId(string filePath, string versionId);

        VersionManagementResult VersionsComparision(VersionComparision versionComparision, float tzoffset = 0);
    }

    /// <summary>A document component that can roll a file back to one of its versions.</summary>
    public interface IRollback
    {
        RollbackVersionResult RollbackVersion(RollbackVersionParam rollbackParam, float tzoffset = 0);
    }

    /// <summary>A document component that can create a new document from an existing one.</summary>
    public interface ICopyFile
    {
        /// <summary>Asks the caller which work item type a type name maps to in the target project.</summary>
        event Func<string, string> OnGetWorkItemType;

        CopyFileResult CreateNewDocumentFromExisting(CopyFileParams copyFileParams, float tzoffset = 0);
    }

    /// <summary>A document component that builds the content of a new file from a template.</summary>
    public interface IContentModel
    {
        Stream GetContentModel(string name, string parentFolder, string templateName, Stream content);
    }

    /// <summary>Marks a document component whose files are synchronised to source control.</summary>
    public interface ISyncToSourceControl
    {
    }
}
