using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace torneTo.Web.Persistence {
    /// <summary>
    /// A file item under source control. Changes to the content go through CheckOut, then
    /// UpdateFile, then CheckIn, each of which reports its outcome through an OperationResult.
    /// DiscardCheckOut drops a pending checkout without saving any changes. With useLatestVersion
    /// left at true, UpdateFile updates the file only when the local copy is the latest version,
    /// which keeps a stale copy from overwriting newer content.
    /// </summary>
    public interface ISourceControlFile : ISourceControlItem {

        /// <summary>
        /// Checkin current file to source control.
        /// </summary>
        /// <param name="parameters">Parameters for checkin</param>
        OperationResult CheckIn(IDictionary<string, object> parameters);

        /// <summary>
        /// Checkout file from source control.
        /// </summary>
        /// <param name="parameters">checkout parameters</param>
        OperationResult CheckOut(IDictionary<string, object> parameters);

        /// <summary>
        /// Discard checkout of file from source control.
        /// </summary>
        /// <param name="parameters">Dictionary of parameters </param>
        /// <returns>returning true so that calling method get to know task has been successfully performed</returns>
        OperationResult DiscardCheckOut(IDictionary<string, object> parameters);

        /// <summary>
        /// Gets the file's current content in the form of stream.
        /// </summary>
        OperationResult GetFileStream();

        /// <summary>
        /// Update file content in source control.
        /// </summary>
        /// <param name="stream">FileStream</param>
        /// <param name="useLatestVersion">Check whether file will update only if it is latest version</param>
        OperationResult UpdateFile(Stream stream, bool useLatestVersion = true);

        /// <summary>
        /// Gets the file's status.
        /// </summary>
        ISourceControlItemStatus Status { get; }

        /// <summary>
        /// Gets the latest checkin changeset id.
        /// </summary>
        int LatestChangeSetID { get; }

        /// <summary>
        /// Gets the latest checkin changeset guid.
        /// </summary>
        string LatestChangeSetGuid { get; }

        /// <summary>
        /// Gets the file creation date and time
        /// </summary>
        DateTime FileCreationDateTime { get; }

        /// <summary>
        /// Gets the file created user
        /// </summary>
        string FileCreatedBy { get; }

        /// <summary>
        /// Gets the Latest update date and time
        /// </summary>
        DateTime LatestUpdateDateTime { get; }

        /// <summary>
        /// Gets the File Guid
        /// </summary>
        Guid FileGuid { get; }

        /// <summary>
        /// Gets the File content Guid
        /// </summary>
        Guid FileContentGuid { get; }

        /// <summary>
        /// returns the smartdocs template
        /// </summary>
        string Template { get; }
    }
}
