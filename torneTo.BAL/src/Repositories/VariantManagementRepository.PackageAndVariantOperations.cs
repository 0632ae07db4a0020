/*
 * Exposes the public entry points for package links, sub-package links, variants and review
 * binding on a partial repository class, and each entry point hands its real work to a matching
 * Core method or to the package content store. Two error styles are used. The link, query and
 * lookup methods catch every exception, log it, and return a Failed OperationResult that carries
 * the exception, so callers must check the status. The variant-changing methods first check
 * required arguments, then throw a WebFaultException with an InternalServerError status, and
 * rethrow any exception after logging the method's end. BindReviewWithVersionPackageManagement
 * changes the loaded package content in place and saves it back through the persistence server.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.Variant_Management;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Linq.Expressions;
using RevisionLink = torneTo.Web.Common.Entities.RevisionLink;

namespace torneTo.BAL.Repositories
{
    public partial class VariantManagementRepository : IContentModel, ISaveAsTemplateComponent,
        IVersionManagement, IRollback, IIndexableMongoMeta, ISyncToSourceControl
    {
        /// <summary>
        /// Wraps the bool from UpdateLinkedPackageLinkCore in a Success result. Any exception from
        /// the core call becomes a Failed result that holds the exception, so this method never
        /// throws to its caller for core failures. The comments and propagationType arguments are
        /// passed through unchanged, and propagationType defaults to Live.
        /// </summary>
        public OperationResult UpdateLinkedPackageLink(string fromPackageId, string toPackageId, string linkType, string comments = "", RevisionLink.RevPropagationType propagationType = RevisionLink.RevPropagationType.Live)
        {
            DebugLogger.LogStart("VariantManagementRepository", "UpdateLinkedPackageLink");
            // Taken before the work so that the log line after the try/catch can report elapsed
            // time in minutes. For example, a call lasting 90 seconds logs 1.5.
            var startTime = DateTime.Now;
            OperationResult result = null;
            try
            {
                bool resultData = UpdateLinkedPackageLinkCore(fromPackageId, toPackageId, linkType, comments, propagationType);

                result = new OperationResult(OperationStatusTypes.Success, resultData);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            // This line sits after the try/catch, so the timing is logged on both success and
            // failure, and the Failed case includes the time spent before the exception.
            DebugLogger.LogDebug(string.Format("## Time to Update package link: {0} minutes", (DateTime.Now - startTime).TotalMinutes));
            DebugLogger.LogEnd("VariantManagementRepository", "UpdateLinkedPackageLink");
            return result;
        }

        /// <summary>
        /// Builds a dual result by calling GetLinkedPackagesCore twice for the same package and
        /// version. The call with true fills UpLinks and the call with false fills DownLinks. If
        /// either call throws, the whole result is Failed and no partial link set is returned.
        /// </summary>
        public OperationResult GetLinkedPackages(string fromPackageId, string versionId)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetLinkedPackages");
            var startTime = DateTime.Now;
            OperationResult result = null;
            try
            {
                // The object initializer runs the up-link query before the down-link query, so an
                // exception in the first query means the second one never runs.
                var resultData = new RevisionLink.RevVersionPackageLinkInfoDual()
                {
                    UpLinks = GetLinkedPackagesCore(fromPackageId, true, versionId),
                    DownLinks = GetLinkedPackagesCore(fromPackageId, false, versionId)
                };
                result = new OperationResult(OperationStatusTypes.Success, resultData);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("VariantManagementRepository", "GetLinkedPackages");
            return result;
        }

        /// <summary>
        /// Passes upLink straight to RemoveLinkedPackageLinkCore, where true is the default, and
        /// wraps the bool it returns. Exceptions are logged and returned as a Failed result instead
        /// of being thrown.
        /// </summary>
        public OperationResult RemoveLinkedPackageLink(string fromPackageId, string toPackageId, bool upLink = true)
        {
            DebugLogger.LogStart("VariantManagementRepository", "RemoveLinkedPackageLink");
            var startTime = DateTime.Now;
            OperationResult result = null;
            try
            {
                bool resultData = RemoveLinkedPackageLinkCore(fromPackageId, toPackageId, upLink);
                result = new OperationResult(OperationStatusTypes.Success, resultData);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("VariantManagementRepository", "RemoveLinkedPackageLink");
            return result;
        }

        /// <summary>
        /// Same wrapper shape as UpdateLinkedPackageLink, but there is no link type argument.
        /// Comments default to empty and propagation defaults to Live. Elapsed minutes are logged
        /// whatever the outcome.
        /// </summary>
        public OperationResult CreateSubPackageLink(string fromPackageId, string toPackageId, string comments = "", RevisionLink.RevPropagationType propagationType = RevisionLink.RevPropagationType.Live)
        {
            DebugLogger.LogStart("VariantManagementRepository", "CreateSubPackageLink");
            var startTime = DateTime.Now;
            OperationResult result = null;
            try
            {
                bool resultData = CreateSubPackageLinkCore(fromPackageId, toPackageId, comments, propagationType);

                result = new OperationResult(OperationStatusTypes.Success, resultData);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogDebug(string.Format("## Time to Create package link: {0} minutes", (DateTime.Now - startTime).TotalMinutes));
            DebugLogger.LogEnd("VariantManagementRepository", "CreateSubPackageLink");
            return result;
        }
        
        /// <summary>
        /// Returns the list of RevVersionPackageLinkInfo from GetSubPackagesCore inside a Success
        /// result. The isIncludedAs flag and versionId go to the core unchanged, and an exception
        /// turns the whole call into a Failed result.
        /// </summary>
        public OperationResult GetSubPackages(string fromPackageId, bool isIncludedAs, string versionId)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetSubPackages");
            var startTime = DateTime.Now;
            OperationResult result = null;
            try
            {
                List<RevisionLink.RevVersionPackageLinkInfo> resultData = GetSubPackagesCore(fromPackageId, isIncludedAs, versionId);
                result = new OperationResult(OperationStatusTypes.Success, resultData);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("VariantManagementRepository", "GetSubPackages");
            return result;
        }

        /// <summary>
        /// Wraps the bool from RemoveSubPackageLinkCore. Failures are logged at debug level and
        /// returned as Failed with the exception attached.
        /// </summary>
        public OperationResult RemoveSubPackageLink(string fromPackageId, string toPackageId)
        {
            DebugLogger.LogStart("VariantManagementRepository", "RemoveSubPackageLink");
            var startTime = DateTime.Now;
            OperationResult result = null;
            try
            {
                bool resultData = RemoveSubPackageLinkCore(fromPackageId, toPackageId);
                result = new OperationResult(OperationStatusTypes.Success, resultData);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("VariantManagementRepository", "RemoveSubPackageLink");
            return result;
        }

        /// <summary>
        /// Delegates to AddVersionIDInLinkedAndSubPackagesCore for the source package and logs the
        /// elapsed minutes after either outcome, so slow runs show up in the debug log even when
        /// they fail.
        /// </summary>
        public OperationResult AddVersionIDInLinkedAndSubPackages(string sourcePackageId, string versionId)
        {
            DebugLogger.LogStart("VariantManagementRepository", "AddVersionIDInLinkedAndSubPackages");
            var startTime = DateTime.Now;
            OperationResult result = null;
            try
            {
                bool resultData = AddVersionIDInLinkedAndSubPackagesCore(sourcePackageId, versionId);

                result = new OperationResult(OperationStatusTypes.Success, resultData);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogDebug(string.Format("## Time to add version Id to source linked & sub packages: {0} minutes", (DateTime.Now - startTime).TotalMinutes));
            DebugLogger.LogEnd("VariantManagementRepository", "AddVersionIDInLinkedAndSubPackages");
            return result;
        }

        /// <summary>
        /// Wraps the bool from RemovePackageVariantLinkCore. Like the other link-removal methods,
        /// it returns a Failed result rather than throwing.
        /// </summary>
        public OperationResult RemovePackageVariantLink(string fromPackageId, string toPackageId)
        {
            DebugLogger.LogStart("VariantManagementRepository", "RemovePackageVariantLink");
            var startTime = DateTime.Now;
            OperationResult result = null;
            try
            {
                bool resultData = RemovePackageVariantLinkCore(fromPackageId, toPackageId);
                result = new OperationResult(OperationStatusTypes.Success, resultData);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("VariantManagementRepository", "RemovePackageVariantLink");
            return result;
        }

        /// <summary>
        /// Unlike the link methods, this method returns the OperationResult from SwitchVariantCore
        /// as it is and does not turn exceptions into a Failed result. Both catch blocks only write
        /// the end log entry and rethrow with throw;, which keeps the original stack trace.
        /// </summary>
        public OperationResult SwitchVariant(RevisionLink.VersionPackageSmartDocsDTO[] vpSmDto, Int32 targetWorkItemId)
        {
            DebugLogger.LogStart("VariantManagementRepository", "SwitchVariant");
            OperationResult result = null;
            try
            {
                // Rejects an empty array or a target work item id of exactly zero with a
                // required-parameter fault. This check runs before any core work starts.
                if (vpSmDto.Length == 0 || targetWorkItemId == 0)
                {
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = CONST_REQUIRED_PARAMETER_ERR_MSG, Status = (int)InternalServerError.Missing_RequiredParameter_SwitchVariant }, HttpStatusCode.InternalServerError);
                }

                result = SwitchVariantCore(vpSmDto, targetWorkItemId);
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "SwitchVariant");
                throw;
            }
            catch (Exception)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "SwitchVariant");
                throw;
            }

            DebugLogger.LogEnd("VariantManagementRepository", "SwitchVariant");
            return result;
        }

        /// <summary>
        /// Only a null info collection is rejected here, and secondaryPersistenceServer is passed
        /// to CreateReplaceVariantCore unchecked. The core's OperationResult is returned as it is,
        /// and every exception is rethrown after logging the end.
        /// </summary>
        public OperationResult CreateReplaceVariant(CreateReplaceVariantInfoCollection createReplaceVariantInfoCollection, IPersistenceServer secondaryPersistenceServer)
        {
            DebugLogger.LogStart("VariantManagementRepository", "CreateReplaceVariant");
            OperationResult result = null;
            try
            {
                if (createReplaceVariantInfoCollection == null)
                {
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = CONST_REQUIRED_PARAMETER_ERR_MSG, Status = (int)InternalServerError.Missing_RequiredParameter_CreateReplaceVariant }, HttpStatusCode.InternalServerError);
                }

                result = CreateReplaceVariantCore(createReplaceVariantInfoCollection, secondaryPersistenceServer);
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "CreateReplaceVariant");
                throw;
            }
            catch (Exception)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "CreateReplaceVariant");
                throw;
            }

            DebugLogger.LogEnd("VariantManagementRepository", "CreateReplaceVariant");
            return result;
        }
        /// <summary>
        /// Catch-all wrapper: the work items from GetLinkedWorkItemsInPackageCore for the given
        /// section become a Success result, and any exception becomes a Failed result.
        /// </summary>
        public OperationResult GetLinkedWorkItemsInPackage(SmartDocsSection contextSmartDocsSection)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetLinkedWorkItemsInPackage");
            OperationResult result = null;
            try
            {
                var resultData = GetLinkedWorkItemsInPackageCore(contextSmartDocsSection);
                result = new OperationResult(OperationStatusTypes.Success, resultData);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("VariantManagementRepository", "GetLinkedWorkItemsInPackage");
            return result;
        }

        /// <summary>
        /// Returns the WorkItemId of the package root read from the version package content at
        /// filePath. The method returns -1 when the content is null, when it has no PackageRoot, or
        /// when loading throws. Exceptions are logged as errors and never rethrown, so callers must
        /// treat -1 as "not found".
        /// </summary>
        public int GetVersionPackageRootItemId(string filePath)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetVersionPackageRootItemId");
            var workItemId = -1;
            try
            {
                // Loads the content through the mResourceRepository field, the same loader
                // BindReviewWithVersionPackageManagement uses.
                var versionPackageContent = GetVersionPackageContentFromRepository(filePath, mResourceRepository);

                if (versionPackageContent != null)
                {
                    if (versionPackageContent.PackageRoot != null)
                    {
                        workItemId = versionPackageContent.PackageRoot.WorkItemId;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("VariantManagementRepository", "GetVersionPackageRootItemId");
            return workItemId;
        }

        /// <summary>
        /// Catch-all wrapper around RefreshPackageModelCore. Unlike most wrappers in this class, it
        /// logs failures with LogError rather than LogDebug, and the Failed result still carries
        /// the exception.
        /// </summary>
        public OperationResult RefreshPackageModel(SmartDocsSectionCollection contextSmartDocsSectionCollection, SmartDocDisplayPropsCollection Columns)
        {
            DebugLogger.LogStart("VariantManagementRepository", "RefreshPackageModel");
            OperationResult result = null;
            try
            {
                var resultData = RefreshPackageModelCore(contextSmartDocsSectionCollection, Columns);
                result = new OperationResult(OperationStatusTypes.Success, resultData);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("VariantManagementRepository", "RefreshPackageModel");
            return result;
        }

        /// <summary>
        /// A null collection raises the required-parameter fault. Otherwise the variants from
        /// CreateVariantCore are wrapped in a Success result, and onErrorRollBack and the secondary
        /// persistence server are passed through. Exceptions from the core are rethrown, not
        /// wrapped.
        /// </summary>
        public OperationResult CreateVariant(CreateVariantInfoCollection createVariantInfos, bool onErrorRollBack, IPersistenceServer secondaryPersistenceServer)
        {
            DebugLogger.LogStart("VariantManagementRepository", "CreateVariant");
            OperationResult result = new OperationResult(OperationStatusTypes.Failed, null);
            try
            {
                if (createVariantInfos == null)
                {
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = CONST_REQUIRED_PARAMETER_ERR_MSG, Status = (int)InternalServerError.Missing_RequiredParameter_CreateVariant }, HttpStatusCode.InternalServerError);
                }

                var collectionOfVariant = CreateVariantCore(createVariantInfos, onErrorRollBack, secondaryPersistenceServer);

                result = new OperationResult(OperationStatusTypes.Success, collectionOfVariant);
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "CreateVariant");
                throw;
            }
            catch (Exception)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "CreateVariant");
                throw;
            }

            DebugLogger.LogEnd("VariantManagementRepository", "CreateVariant");
            return result;
        }

        /// <summary>
        /// Only negative ids are rejected, so zero reaches GetVariantCore. The bad id is logged as
        /// an error before the fault is thrown, for example "Invalid source work item id.(-1)".
        /// </summary>
        public OperationResult GetVariant(Int32 sourceWorkItemId)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetVariant");
            OperationResult result = new OperationResult(OperationStatusTypes.Failed, null);
            try
            {
                if (sourceWorkItemId < 0)
                {
                    DebugLogger.LogError($"Invalid source work item id.({sourceWorkItemId})");
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = CONST_REQUIRED_PARAMETER_ERR_MSG, Status = (int)InternalServerError.Missing_RequiredParameter_GetVariant }, HttpStatusCode.InternalServerError);
                }

                var collectionOfVariant = GetVariantCore(sourceWorkItemId);

                result = new OperationResult(OperationStatusTypes.Success, collectionOfVariant);
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "GetVariant");
                throw;
            }
            catch (Exception)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "GetVariant");
                throw;
            }

            DebugLogger.LogEnd("VariantManagementRepository", "GetVariant");
            return result;
        }

        /// <summary>
        /// Rejects zero and negative ids, which is stricter than GetVariant. The OperationResult
        /// from DeleteVariantCore is returned as it is, and variantFetchLevel goes to the core
        /// unchanged.
        /// </summary>
        public OperationResult DeleteVariant(Int32 variantWorkItemId, VariantFetchLevel variantFetchLevel)
        {
            DebugLogger.LogStart("VariantManagementRepository", "DeleteVariant");
            OperationResult result = new OperationResult(OperationStatusTypes.Failed, null);
            try
            {
                if (variantWorkItemId <= 0)
                {
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = CONST_REQUIRED_PARAMETER_ERR_MSG, Status = (int)InternalServerError.Missing_RequiredParameter_DeleteVariant }, HttpStatusCode.InternalServerError);
                }

                result = DeleteVariantCore(variantWorkItemId, variantFetchLevel);
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "DeleteVariant");
                throw;
            }
            catch (Exception)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "DeleteVariant");
                throw;
            }

            DebugLogger.LogEnd("VariantManagementRepository", "DeleteVariant");
            return result;
        }

        /// <summary>
        /// The start and end log entries use the name CreateVariantWithExisting rather than the
        /// method name, so searches in the log must use that name.
        /// </summary>
        public OperationResult CreateExistingVariant(CreateExistingVariantInfo createVariantWithExistingInfo)
        {
            DebugLogger.LogStart("VariantManagementRepository", "CreateVariantWithExisting");
            OperationResult result = new OperationResult(OperationStatusTypes.Failed, null);
            try
            {
                if (createVariantWithExistingInfo == null)
                {
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = CONST_REQUIRED_PARAMETER_ERR_MSG, Status = (int)InternalServerError.Missing_RequiredParameter_CreateExistingVariant }, HttpStatusCode.InternalServerError);
                }

                var variants = CreateExistingVariantCore(createVariantWithExistingInfo);
                // A null return from the core raises the same required-parameter fault with the
                // same status as a null argument, so callers cannot tell the two cases apart by
                // the fault alone.
                if (variants == null)
                {
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = CONST_REQUIRED_PARAMETER_ERR_MSG, Status = (int)InternalServerError.Missing_RequiredParameter_CreateExistingVariant }, HttpStatusCode.InternalServerError);
                }

                result = new OperationResult(OperationStatusTypes.Success, variants);
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "CreateVariantWithExisting");
                throw;
            }
            catch (Exception)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "CreateVariantWithExisting");
                throw;
            }

            DebugLogger.LogEnd("VariantManagementRepository", "CreateVariantWithExisting");
            return result;
        }

        /// <summary>
        /// The OperationResult from IsVariantExistsCore is returned directly, and exceptions are
        /// logged and turned into a Failed result. The log entries use the lowercase name
        /// isVariantExists.
        /// </summary>
        public OperationResult IsVariantExists(List<int> workItemIds,VariantFetchLevel variantFetchLevel)
        {
            DebugLogger.LogStart("VariantManagementRepository", "isVariantExists");
            var result = new OperationResult(OperationStatusTypes.Failed, null);
            try
            {
                result = IsVariantExistsCore(workItemIds,variantFetchLevel);                
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "isVariantExists");
            return result;
        }

        /// <summary>
        /// Rejects zero and negative work item ids with a required-parameter fault. Otherwise it
        /// returns UpdateLinkCommentCore's result for the comment text and the isLive flag.
        /// Exceptions are rethrown after the end log entry.
        /// </summary>
        public OperationResult UpdateLinkComment(Int32 workItemId, string commentText, bool isLive)
        {
            DebugLogger.LogStart("VariantManagementRepository", "UpdateLinkComment");
            OperationResult result = new OperationResult(OperationStatusTypes.Failed, null);
            try
            {
                if (workItemId <= 0)
                {
                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails
                    {
                        Details = CONST_REQUIRED_PARAMETER_ERR_MSG,
                        Status = (int)InternalServerError.Missing_RequiredParameter_UpdateLinkComment
                    }, HttpStatusCode.InternalServerError);
                }

                result = UpdateLinkCommentCore(workItemId, commentText, isLive);
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "UpdateLinkComment");
                throw;
            }
            catch (Exception)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "UpdateLinkComment");
                throw;
            }

            return result;
        }

        /// <summary>
        /// No arguments are checked here, so null sections or infos reach CreateReuseVariantCore.
        /// Any exception it throws becomes a Failed result with the exception attached.
        /// </summary>
        public OperationResult CreateReuseVariant(SmartDocsSectionCollection smartDocsSections, CreateVariantInfoCollection createVariantInfo)
        {
            DebugLogger.LogStart("VariantManagementRepository", "CreateReuseVariant");
            var result = new OperationResult(OperationStatusTypes.Failed, null);
            try
            {
                var variants = CreateReuseVariantCore(smartDocsSections, createVariantInfo);

                result = new OperationResult(OperationStatusTypes.Success, variants);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }

            DebugLogger.LogEnd("VariantManagementRepository", "CreateReuseVariant");
            return result;
        }

        /// <summary>
        /// Wraps the group data from GetWorkItemVariantGroupsCore for all the given ids in a
        /// Success result, and turns exceptions into a Failed result.
        /// </summary>
        public OperationResult GetWorkItemVariantGroups(List<int> workItemIds)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetWorkItemVariantGroups");
            var result = new OperationResult(OperationStatusTypes.Failed, null);
            try
            {
                var variantGroups = GetWorkItemVariantGroupsCore(workItemIds);
                result = new OperationResult(OperationStatusTypes.Success, variantGroups);
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetWorkItemVariantGroups");
            return result;
        }

        /// <summary>
        /// Lightweight Api: To get variants Corresponding to Workitem in SmartDocs.
        /// </summary>
        /// <param name="workItemId"></param>
        /// <returns></returns>
        public OperationResult GetWorkItemVariantsOfSameGroup(int workItemId)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetWorkItemVariantsOfSameGroup");
            // Stays Failed, with no exception attached, when the group lookup returns nothing for
            // the id, so an empty lookup and a real error can be told apart by whether an
            // exception is present.
            var result = new OperationResult(OperationStatusTypes.Failed, null);
            try
            {
                // Reuses the multi-id group lookup with a one-element list. The returned
                // collection is then indexed by the work item id itself, so for id 42 the lookup
                // gets {42} and the group comes from variantGroups[42].
                var variantGroups = GetWorkItemVariantGroupsCore(new List<int> { workItemId });
                if (variantGroups.Count > 0)
                {
                    var variantGroup = GetWorkItemVariantsOfSameGroupCore(variantGroups[workItemId]);
                    result = new OperationResult(OperationStatusTypes.Success, variantGroup);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetWorkItemVariantsOfSameGroup");
            return result;
        }

        /// <summary>
        /// Bind Article QA or Review with Version Package File
        /// </summary>
        /// <returns></returns>
        public OperationResult BindReviewWithVersionPackageManagement(VersionMeta versionMeta, string relServerPath, int reviewId, string reviewTitle, bool reviewAssignedToMe, string componentName)
        {
            DebugLogger.LogStart("VariantManagementRepository", "BindReviewWithVersionPackageManagement");
            // Starts as Failed. It is returned unchanged when no package content exists at
            // relServerPath, or when any step throws, because the exception is logged and
            // swallowed.
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);

            try
            {
                var versionPackageContent = GetVersionPackageContentFromRepository(relServerPath, mResourceRepository);

                if (versionPackageContent != null)
                {
                    // Only VersionId and CreatedDate are read from versionMeta. A null versionMeta
                    // throws here, and the catch block then returns the Failed default.
                    var versionId = versionMeta.VersionId;
                    var createdDate = versionMeta.CreatedDate;

                    // Four metadata entries are stored for the review. reviewAssignedToMe chooses
                    // the tree view key: true gives "rvmAssignedToTreeview" and false gives
                    // "rvmMyReviewsTreeview".
                    var lstLinkMeta = new List<LinkMetaInfo>
                    {
                        new LinkMetaInfo { Key= CONST_VERSION_ID, Value = versionId },
                        new LinkMetaInfo { Key= CONST_CREATED_DATE, Value= createdDate },
                        new LinkMetaInfo { Key= "reviewItemUrl", Value = (reviewAssignedToMe) ? "rvmAssignedToTreeview": "rvmMyReviewsTreeview" },
                        new LinkMetaInfo { Key= "reviewTitle", Value = reviewTitle }
                    };

                    ModuleInfo currentModule = null;
                    // An existing module is reused only when its ModuleName equals componentName
                    // exactly, and a missing one is appended to the list. If LinkModules or its
                    // list is null or empty, LinkModules is replaced by a new list that holds only
                    // the new module.
                    if (versionPackageContent.LinkModules != null && versionPackageContent.LinkModules.ModuleList != null && versionPackageContent.LinkModules.ModuleList.Count > 0)
                    {
                        currentModule = versionPackageContent.LinkModules.ModuleList.FirstOrDefault(m => m.ModuleName == componentName);
                        if (currentModule == null)
                        {
                            currentModule = new ModuleInfo
                            {
                                ModuleName = componentName
                            };
                            versionPackageContent.LinkModules.ModuleList.Add(currentModule);
                        }
                    }
                    else
                    {
                        currentModule = new ModuleInfo
                        {
                            ModuleName = componentName
                        };
                        versionPackageContent.LinkModules = new LinkModules()
                        {
                            ModuleList = new List<ModuleInfo>() { currentModule }
                        };
                    }
                    // LinkInfo is created only when it is absent, so entries for other reviews
                    // already in the module are kept.
                    currentModule.LinkInfo = currentModule.LinkInfo ?? new Dictionary<string, List<LinkMetaInfo>>();
                    // Entries are keyed by the review id as a string, for example 17 becomes "17".
                    // If the review is already bound, its stored metadata is left unchanged and
                    // the new version id, date and title are not written, although the package is
                    // still saved.
                    if (!currentModule.LinkInfo.ContainsKey(reviewId.ToString()))
                    {
                        currentModule.LinkInfo.Add(reviewId.ToString(), lstLinkMeta);
                    }

                    // The modified content is saved through
                    // VariantManagementPersistence.UpdatePackage, and that call's OperationResult
                    // becomes this method's result.
                    result = this.mPersistenceServer.VariantManagementPersistence.UpdatePackage(versionPackageContent);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd("VariantManagementRepository", "BindReviewWithVersionPackageManagement");
            return result;
        }
    }
}
