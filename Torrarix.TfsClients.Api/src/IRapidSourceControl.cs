using torneTo.Web.Common;

//TfsClient API for Rapid SC Requirements
namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Rapid Source Control
    /// </summary>
    public interface IRapidSourceControl
    {
        /// <summary>
        /// Add a file to the Rapid SC
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        OperationResult AddFile(RapidScData data);

        /// <summary>
        /// Update file Content in the Source Control.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        OperationResult UpdateFile(RapidScData data);

        /// <summary>
        /// Rename a file in Rapid SC
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        OperationResult RenameFile(RapidScData data);

        /// <summary>
        /// Delete a file in Rapid SC
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        OperationResult DeleteFile(RapidScData data);
        
        /// <summary>
        /// Move a file in Rapid SC
        /// </summary>
        /// <param name="data">Path/path and TargetPath/targetpath</param>
        OperationResult MoveFile(RapidScData data);

        /// <summary>
        /// Copy a file in Rapid SC
        /// </summary>
        /// <param name="data">Path/path and TargetPath/targetpath</param>
        OperationResult CopyFile(RapidScData data);

        /// <summary>
        /// Get a file in Rapid SC
        /// </summary>
        /// <param name="data"></param>
        OperationResult GetFile(RapidScData data);

        /// <summary>
        /// Get a folder in Rapid SC
        /// </summary>
        /// <param name="data"></param>
        OperationResult GetFolder(RapidScData data);

        /// <summary>
        /// Add a folder in Rapid SC
        /// </summary>
        /// <param name="data"></param>
        OperationResult AddFolder(RapidScData data);

        /// <summary>
        /// Rename a folder in Rapid SC
        /// </summary>
        /// <param name="data"></param>
        OperationResult RenameFolder(RapidScData data);

        /// <summary>
        /// Delete a folder in Rapid SC
        /// </summary>
        /// <param name="data">Path/path</param>
        OperationResult DeleteFolder(RapidScData data);

        /// <summary>
        /// Move a folder in Rapid SC
        /// </summary>
        /// <param name="data">Path/path and TargetPath/targetpath</param>
        OperationResult MoveFolder(RapidScData data);

        /// <summary>
        /// Copy a folder in Rapid SC
        /// </summary>
        /// <param name="data">Path/path and TargetPath/targetpath</param>
        OperationResult CopyFolder(RapidScData data);

        /// <summary>
        /// Get File Structure in Rapid SC
        /// </summary>
        /// <param name="data">Path/path and TargetPath/targetpath</param>
        /// <param name="includeData">If set, will include File/Folder data as a part of response.</param>
        OperationResult GetFileStructure(RapidScData data, bool includeData = false);

    }
}
