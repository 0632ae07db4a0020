/*
 * Declares package operations for variant management: adding, saving as a new version package,
 * updating, renaming, deleting, and linking packages. Every method returns an OperationResult for
 * the caller to inspect.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.JobManagement;
using torneTo.Web.Common.Entities.RevisionLink;
using System;

namespace torneTo.Web.Persistence.Interfaces
{
    public interface IVariantManagementPersistence
    {
        OperationResult UpdatePackage(RevVersionPackage versionPackage);

        OperationResult SaveAsVersionPackage(string sourcePackageId, string packageName, string folder, RevWorkItemInfo packageRoot);

        /// <summary>
        /// The comments and propagation type are optional, defaulting to an empty string and
        /// RevPropagationType.Current.
        /// </summary>
        OperationResult CreateLinkFromPackageToPackage(string fromPackageId, string toPackageId, string linkType, string comments = "", RevPropagationType propagationType = RevPropagationType.Current);

        OperationResult AddPackage(ScFileItem fileItem);

        /// <summary>
        /// The isFile flag tells the implementation whether the server path names a file or a
        /// folder.
        /// </summary>
        OperationResult DeletePackage(string relServerPath, Boolean isFile, DeleteJobData deleteJobData);

        OperationResult RenamePackage(string oldServerPath, string newServerPath, bool isFile, string newName, string oldName, bool isWithWorkItemId);

        OperationResult RemoveLinkFromPackageToPackage(string fromPackageId, string toPackageId, string linkType);

        /// <summary>
        /// This overload takes only a package id, while the other UpdatePackage overload takes a
        /// full RevVersionPackage.
        /// </summary>
        OperationResult UpdatePackage(string packageId);

        OperationResult UpdateLinkFromPackageToPackage(string fromPackageId, string toPackageId, string linkType, string comments = "", RevPropagationType propagationType = RevPropagationType.Current);

    }
}
