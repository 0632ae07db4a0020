/*
 * Declares contracts for creating baselines, copying test plans and work items, and managing files
 * and folders as source-control items (ScItem, ScItemStatus). Before members take the request
 * inputs and After members take the resulting item, path or status. IFileManagement also exposes a
 * read-only FilesAndFolderCollection and a few single members with no Before/After pair.
 */
using torneTo.Web.Common;

namespace torneTo.Web.UI.Models.Interfaces
{
    public interface IBaselineComponent
    {
        OperationResult BeforeCreateBaseline(string fileName, string fileType, string parentPath);
        /// <summary>
        /// reviewid is nullable, so a created baseline can be reported without a review id.
        /// </summary>
        OperationResult AfterCreateBaseline(ScFileItem scFileItem, string fileType, string parentPath, int? reviewid);
    }

    public interface ICopyTestPlan
    {
        OperationResult CopyTestPlan(CopyTestPlanParam copyTestPlanParam);
    }

    public interface ICopyWorkItem
    {
        /// <summary>
        /// This Before member returns a Baseline model instead of an OperationResult, unlike every
        /// other Before member in these interfaces.
        /// </summary>
        torneTo.Web.UI.RequirementToolKit.Models.Baseline BeforeCopyWorkItem();
        OperationResult AfterCopyWorkItem();
    }

    public interface IFileManagement
    {
        OperationResult BeforeCreateFile(string fileName, string fileType, string parentPath);
        OperationResult AfterCreateFile(ScItem scFileItem, string fileType, string parentPath);
        OperationResult BeforeGetFile();
        OperationResult AfterGetFile();
        OperationResult BeforeEditFile();
        OperationResult AfterEditFile(string fileServerPath, ScItemStatus scItemStatus);
        OperationResult BeforeSaveFile();
        OperationResult AfterSaveFile();
        OperationResult BeforeCheckInFile();
        OperationResult AfterCheckInFile(string fileServerPath, ScItemStatus scItemStatus);
        /// <summary>
        /// The silent-update pair lists After before Before; the order of members in an interface
        /// has no effect.
        /// </summary>
        OperationResult AfterSilentFileUpdate();
        OperationResult BeforeSilentFileUpdate();
        OperationResult BeforePopulateFolderExplorer();
        OperationResult AfterPopulateFolderExplorer(ScItemCollection scItemCollection);
        OperationResult BeforePopulateDraftExplorer();
        OperationResult AfterPopulateDraftExplorer();
        OperationResult BeforeDiscardCheckout();
        OperationResult AfterDiscardCheckout(string serverPath, ScItemStatus scItemStatus);
        /// <summary>
        /// The property is read-only in the contract; how the collection is filled and kept is up
        /// to the implementer.
        /// </summary>
        ScItemCollection FilesAndFolderCollection { get; }
        OperationResult BeforeAddNewFolder();
        OperationResult AfterAddNewFolder(ScItem folder, string folderServerPath, ScItemType type);
        OperationResult BeforeSaveFileAsTemplate(string fileContent, bool overrideTemplate);
        OperationResult AfterSaveFileAsTemplate();
        /// <summary>
        /// These last three members have no Before/After pair. They remove an item from the session
        /// by work-item id, report a finished copy with data and result strings, and return blank
        /// template content.
        /// </summary>
        OperationResult DeleteScItemFromSession(string workItemId);
        OperationResult AfterCopyCompleted(string data, string result);
        OperationResult GetBlankTemplateFileContent();
    }
}
