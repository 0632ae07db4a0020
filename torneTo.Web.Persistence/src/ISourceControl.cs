using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using System;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Interface for source control management.
    /// </summary>
    public interface ISourceControl : IBlobPersistence
    {
        /// <summary>
        /// Gets the root directory of the current project and team.
        /// </summary>
        ISourceControlFolder ActiveRootDirectory { get; }

        /// <summary>
        /// Initilizes the source control by getting all the files and folders.
        /// </summary>
        /// <param name="accessTokenKey"> access token key which is used to connect VSTS/TFSPaaS</param>
        /// <returns>Returns response of web api</returns>
        OperationResult GetSourceControlItems(string accessTokenKey = null);

        /// <summary>
        /// Gets the last exception occurred during operation on source control item(s).
        /// </summary>
        Exception LastException { get; }

        /// <summary>
        /// Gets the folder path. 
        /// For TFVC'$/<1>/<2>'
        /// <para>
        /// Where it represents
        /// 1 - Project guid
        /// 2 - Team project guid
        /// </para>
        /// For GIT - the repository url
        /// </summary>
        string ServerPath { get; }

        /// <summary>
        /// Gets the type of the Source Control used by the application.
        /// </summary>
        SourceControlTypes SourceControlType { get; }

        /// <summary>
        /// Gets a SourceControlFile object from the name of the file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        OperationResult GetFile(string fileName);

        /// <summary>
        /// tthis function will move sorce control items to another selected module in TS
        /// </summary>
        /// <param name="fromSourceControl"></param>
        /// <param name="toSourceControl"></param>
        /// <param name="fileExtension"></param>
        /// <returns>Returns response of web api</returns>
        OperationResult MoveSourceControlItemsToAnotherModule(ISourceControl fromSourceControl, ISourceControl toSourceControl, string fileExtension = "");

        /// <summary>
        /// Get the Sc Item Collection
        /// </summary>
        /// <param name="scItemDirectoryUpdationModel">Need to pass the model parameter to access the item type and the item path. This ensure to which source control type and server path.</param>
        /// <param name="withCreatedInfo">flag to determin whether to fetch the createdby user and created date info</param>
        /// <param name="withWorkItem">flag to determin whether to fetch the work items assocaited</param>
        /// <param name="folderFileFromServer">flag to determine whether to folder and file info from server or cache</param>
        /// <param name="isDeleted">flag to determin whether it is deleted one or not</param>
        /// <param name="withModifiedInfo">flag to determin whether to fetch the modified by and modified info</param>
        /// <returns>ScItemCollection object</returns>
        ScItemCollection GetScItemCollection(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel, bool withCreatedInfo, bool withWorkItem, bool folderFileFromServer, bool isDeleted, bool withModifiedInfo);

        /// <summary>
        /// Check if Sc Item is already exist or not
        /// </summary>
        /// <param name="scItemDirectoryUpdationModel">Need to pass the model parameter to access the item type and the item path. This ensure to which source control type and server path.</param>
        /// <returns>
        /// OperationSuccess if sc item exist;
        /// ItemNotExist if sc item not exist;
        /// MissingParameter if required parameter is missing;
        /// OperationFailure if not able to check if sc item exists or not
        /// </returns>
        OperationResult IsScItemAlreadyExist(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel);

        /// <summary>
        /// Set Sc Item Update
        /// Two ops are available, 1. Add, 2. Delete
        /// </summary>
        /// <param name="scItemDirectoryUpdationModel">Need to pass the model parameter to access the item type and the item path. This ensure to which source control type and server path.</param>
        /// <param name="scItemDirectoryUpdationAction">Pass the action required for the source control item</param>
        /// <returns>Operation result to specify if bulk sc items are updated/added</returns>
        OperationResult UpdateScItemDirectory(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel, ScItemDirectoryUpdationAction scItemDirectoryUpdationAction);

    }
}
