/*
 * Declares the operations on a source-control tree kept in MongoDB: choosing the working folder,
 * creating the project, team and working root folders, and reading, adding, copying, moving,
 * renaming, updating and deleting files and folders by server path or id. Changes report their
 * outcome through OperationResult, so callers check its OperationStatus. CreateTeamFolder and
 * CreateWorkingFolder take a parent folder object, so that parent has to be fetched first, for
 * instance through GetProjectFolder.
 */
namespace torneTo.Web.Common.Interfaces.Mongo
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The store of a model source-control tree kept in MongoDB (project, optional team and working
    /// folder, then the user's folders and files), addressed by server paths.
    /// </summary>
    public interface IMongoModelSourceController
    {
        void SetWorkingFolderName(string workingFolderName);

        void SetWorkingFolderPath(string workingFolderPath);

        IMongoModelSCFolder GetProjectFolder();

        OperationResult CreateRootFolders(string projectName, string teamName, string workingFolderName);

        OperationResult CreateTeamFolder(IMongoModelSCFolder projectFolder);

        OperationResult CreateWorkingFolder(IMongoModelSCFolder parentFolder);

        OperationResult CreateFolder(string folderName, IMongoModelSCFolder parentFolder);

        /// <summary>
        /// The isDeleted flag goes with the server path, so a caller asks for either deleted or
        /// live items.
        /// </summary>
        List<IMongoModelSCItem> GetScItemCollection(string serverPath, bool isDeleted);

        /// <summary>
        /// isFile says whether the name is looked for as a file or as a folder under the parent
        /// path.
        /// </summary>
        bool IsScItemAlreadyExist(string name, string parentServerPath, bool isFile);

        IMongoModelSCFolder GetFolderByServerPath(string serverPath);

        IMongoModelSCFile GetFileByServerPath(string serverPath);

        IMongoModelSCFile GetFileById(Guid itemId);

        Stream GetFileStream(string serverPath);

        /// <summary>
        /// GetFileStream finds a file by its path, while this takes the content id that
        /// IMongoModelSCFile keeps in FileContentId.
        /// </summary>
        Stream GetFileContent(Guid contentId);

        /// <summary>
        /// isCaseSensitive decides whether letter case counts when the path is matched;
        /// IsFolderExist takes the same flag.
        /// </summary>
        bool IsFileExist(string serverPath, bool isCaseSensitive);

        bool IsFolderExist(string serverPath, bool isCaseSensitive);

        OperationResult AddFile(Stream stream, string serverPath, string template, string description, string tags, SmartDocsTemplate smartDocsTemplate);

        /// <summary>
        /// AddFile takes the content stream to store, while AddScFile takes the id of content
        /// already stored, so a file entry can reuse existing content.
        /// </summary>
        OperationResult AddScFile(Guid contentId, string serverPath, string template, string description, string tags);

        OperationResult CopyFile(string sourcePath, string targetFolderPath, string name);

        OperationResult CopyFolder(string sourcePath, string targetFolderPath);

        OperationResult MoveFile(string sourcePath, string targetFolderPath);

        OperationResult MoveFolder(string sourcePath, string targetFolderPath);

        /// <summary>
        /// Renaming takes the full old path together with the old and new relative paths.
        /// </summary>
        OperationResult RenameFile(string oldPath, string oldRelPath, string newRelPath, bool isCaseSensitive);

        OperationResult RenameFolder(string oldPath, string newFolderName, string oldRelPath, bool isCaseSensitive);

        OperationResult UpdateFileContent(string serverPath, Stream stream);

        OperationResult UpdateFileInfo(string serverPath, string description, string tags);

        OperationResult UpdateFolderInfo(string serverPath, string description, string tags);

        OperationResult DeleteFile(string serverPath);

        OperationResult DeleteFolder(string serverPath);
    }
}
