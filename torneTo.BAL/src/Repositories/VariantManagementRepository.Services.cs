/*
 * Creates a variant of a version package and, as linkSubPackageType says, of its sub-package tree,
 * registering each new package as a VariantManagement file whose content id is the package id.
 * CreatePackageVariant wraps the recursive CreatePackageVariantTree and turns any exception into a
 * Failed result. The first sub-package link that fails stops the walk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.SmartDocs;

namespace torneTo.BAL.Repositories
{
    public partial class VariantManagementRepository
    {
        /// <summary>
        /// A variant of the source package: a copy named packageName in the folder, linked to the
        /// source as its variant and added as a package file (the Tag). The source's sub-packages
        /// are left out, linked as they are, or copied as variants named prefix + name + postfix
        /// and linked, as linkSubPackageType says.
        /// </summary>
        public OperationResult CreatePackageVariant(string sourcePackageId, string packageName, string folder, string template, string description, string tags, string comments,
            RevPropagationType propagationType, LinkSubPackageType linkSubPackageType, string prefix, string postfix)
        {
            DebugLogger.LogStart("VariantManagementRepository", "CreatePackageVariant");
            OperationResult opResult;
            try
            {
                ScFileItem fileItem;
                // Only the top package's file item reaches the result Tag. File items made for
                // sub-package variants are dropped.
                CreatePackageVariantTree(sourcePackageId, packageName, folder, template, description, tags, comments, propagationType, linkSubPackageType, prefix, postfix, out fileItem);
                opResult = new OperationResult(OperationStatusTypes.Success, fileItem);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                opResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "CreatePackageVariant");
            return opResult;
        }

        private RevVersionPackage CreatePackageVariantTree(string sourcePackageId, string packageName, string folder, string template, string description, string tags, string comments,
            RevPropagationType propagationType, LinkSubPackageType linkSubPackageType, string prefix, string postfix, out ScFileItem fileItem)
        {
            RevVersionPackage newPackage = CreatePackageVariantCore(sourcePackageId, packageName, folder, comments, propagationType);
            // The file gets an empty stream and createContent false, and points at the new package
            // through contentId. Guid.Parse throws unless newPackage.Id is a GUID string, which
            // ends in Failed.
            fileItem = mResourceRepository.AddFile(packageName, folder, FileType.VariantManagement.ToString(), new MemoryStream(), templateName: template, description: description,
                tags: tags ?? string.Empty, createContent: false, contentId: Guid.Parse(newPackage.Id));
            if (linkSubPackageType == LinkSubPackageType.None)
            {
                return newPackage;
            }
            // Only direct sub-packages are read, and a null list counts as none. Deeper levels are
            // reached through the recursion.
            foreach (RevVersionPackageLinkInfo subPackage in GetSubPackagesCore(sourcePackageId, false, null) ?? new List<RevVersionPackageLinkInfo>())
            {
                string subPackageId = subPackage.Id;
                // Each sub-variant goes in the sub-package's own folder with its template and
                // description, and its tags joined by "|". Prefix and postfix apply at every
                // level: with "v2_" and "_eu", "Brakes" becomes "v2_Brakes_eu". For other link
                // types the original sub-package is linked as it is.
                if (linkSubPackageType == LinkSubPackageType.CreateVariant)
                {
                    ScFileItem subFileItem;
                    subPackageId = CreatePackageVariantTree(subPackage.Id, prefix + subPackage.VersionPackageName + postfix, subPackage.Folder, subPackage.Template, subPackage.Description,
                        subPackage.Tags == null ? string.Empty : string.Join("|", subPackage.Tags), comments, propagationType, linkSubPackageType, prefix, postfix, out subFileItem).Id;
                }
                // The link uses the same comments and propagation type as the variant itself.
                OperationResult linkResult = CreateSubPackageLink(newPackage.Id, subPackageId, comments, propagationType);
                if (linkResult.OperationStatus != OperationStatusTypes.Success)
                {
                    throw linkResult.ExceptionObject ?? new Exception("Failed to link sub package " + subPackage.VersionPackageName + ".");
                }
            }
            return newPackage;
        }

        /// <summary>
        /// The package's document as the smart documents export it, from the sections given.
        /// </summary>
        public ExportFileResult GenerateDocument(SmartDocExportFileInfo smartDocExportFileInfo, string displayPropertiesKey, float tzOffset = 0)
        {
            return new SmartDocsRepository(mPersistenceServer, FileType.VariantManagement.ToString()).GenerateDocument(smartDocExportFileInfo, displayPropertiesKey);
        }
    }
}
