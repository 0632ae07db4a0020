/*
 * Resolves which version of a version package a review was bound to and returns that version's
 * sections as a serialized SmartDocs result. A missing package or version produces a status code
 * instead. The other members pass section flattening and meta-info building to a new
 * SmartDocsRepository for the SmartDocs file type, which shares this repository's persistence
 * server.
 */
using System.Collections.Generic;
using System.Linq;
using torneTo.BAL.Models.VariantManagement;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Members of VariantManagementRepository that ReviewRepository calls for a review bound to a version
    /// package: the package version the review was bound to (BindReviewWithVersionPackageManagement), and
    /// the section and meta-info shapes, which are the same as a SmartDocs document's.
    /// </summary>
    public partial class VariantManagementRepository
    {
        /// <summary>
        /// The package version bound to the review, its sections in VersionContent as a SmartDocsResult;
        /// LinkedFileIsDeleted when the package is gone.
        /// </summary>
        public VersionManagementResult GetVersionPackageSectionsForBindedReview(int reviewId, string componentName, RevVersionPackage versionPackageContent, float tzOffset = 0)
        {
            VersionManagementResult result = new VersionManagementResult();
            // A null package means the bound file was deleted, so the method returns before any
            // lookup. OperationStatus is set only on the success path at the end.
            if (versionPackageContent == null)
            {
                result.WaStatusCode = WAStatusCode.LinkedFileIsDeleted;
                return result;
            }
            // ModuleName must match exactly. LinkInfo maps a review id, as its decimal string
            // (review 42 is key "42"), to that review's meta infos, and the first entry keyed
            // CONST_VERSION_ID holds the bound version id.
            ModuleInfo moduleInfo = versionPackageContent.LinkModules?.ModuleList?.FirstOrDefault(m => m.ModuleName == componentName);
            List<LinkMetaInfo> linkInfo = null;
            string versionId = null;
            if (moduleInfo != null && moduleInfo.LinkInfo != null && moduleInfo.LinkInfo.TryGetValue(reviewId.ToString(), out linkInfo))
            {
                versionId = linkInfo.FirstOrDefault(x => x.Key == CONST_VERSION_ID)?.Value;
            }
            SmartDocsTemplate docTemplate = null;
            // Both a missing version id (no module, no entry for the review, or an empty value)
            // and an id that GetPackageVersionContent cannot resolve end in VersionNotFound. The
            // call may fill docTemplate through ref, which skips the template load below.
            RevVersionPackage packageVersionContent = string.IsNullOrEmpty(versionId) ? null : GetPackageVersionContent(versionId, versionPackageContent, ref docTemplate);
            if (packageVersionContent == null)
            {
                result.WaStatusCode = WAStatusCode.VersionNotFound;
                return result;
            }
            docTemplate = docTemplate ?? VariantManagementUtility.GetSmartDocsTemplate(mPersistenceServer, packageVersionContent.Template, packageVersionContent.Id);
            // The sections come from the resolved version, but FileVersions and LinkModules come
            // from the bound package passed in.
            result.VersionContent = CommonUtility.Serialize(new SmartDocsResult
            {
                SmartDocsSectionCollection = GetSmartDocsSectionCollection(packageVersionContent, docTemplate, tzOffset),
                SmartDocsFile = new SmartDocsFile { Template = docTemplate, FileVersions = versionPackageContent.FileVersions, LinkModules = versionPackageContent.LinkModules }
            });
            result.OperationStatus = true;
            return result;
        }

        public SmartDocsSectionCollection GetVersionPackageSectionFlatCollectionFromHierarchy(SmartDocsSection smartDocsSection, float tzoffset = 0, bool isDateFormatApply = false)
        {
            // Each call builds a fresh SmartDocsRepository and passes the time-zone offset and
            // date-format flag through.
            return new SmartDocsRepository(mPersistenceServer, FileType.SmartDocs.ToString()).GetSmartDocsSectionFlatCollectionFromHierarchy(smartDocsSection, tzoffset, isDateFormatApply);
        }

        public List<SmartDocsMetaInfo> CreateSmartDocsMetaInfosWithSmartDocsHierarchy(List<SmartReportParam> smartReportParams)
        {
            return new SmartDocsRepository(mPersistenceServer, FileType.SmartDocs.ToString()).CreateSmartDocsMetaInfosWithSmartDocsHierarchy(smartReportParams);
        }

        public List<SmartDocsMetaInfo> CreateSmartDocsMetaInfosWithSmartReportHierarchy(List<SmartReportParam> smartReportParams)
        {
            return new SmartDocsRepository(mPersistenceServer, FileType.SmartDocs.ToString()).CreateSmartDocsMetaInfosWithSmartReportHierarchy(smartReportParams);
        }
    }
}
