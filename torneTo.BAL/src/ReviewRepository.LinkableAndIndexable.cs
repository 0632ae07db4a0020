/*
 * Records links between a review's reviewing work item and other work items, stores review meta
 * info as indexable Mongo documents, and applies edits to an existing review. The link methods
 * read the review response meta info from Mongo first, change links on the work item server
 * through mPersistenceServer, and then write the updated link list back to Mongo. Link failures on
 * the server are turned into a WebFaultException<ExceptionDetails>, which is rethrown to the
 * caller; other exceptions are logged and the method returns its default Failed result. Updating a
 * review runs in a fixed order: check for responses from removed users, save the work item, save
 * the meta info to Mongo and source control, add a comment, send email, and then start a
 * background state task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;
using System.Net.Http;

namespace torneTo.BAL
{
    /// <summary>
    /// ReviewRepository
    /// </summary>
    public partial class ReviewRepository : IDiscussionableRepository, ILinkableRepository, IIndexableMongoMeta
    {
        #region Links

        /// <summary>
        /// Creates a new work item of workItemType titled workItemTitle, links the review's
        /// reviewing work item to it with linkType, and records that link in the Mongo review
        /// response. On success the result's Tag is a serialized collection holding only the one
        /// new link, not the whole link list. The new item is saved on the server before the link
        /// is attempted, and nothing here removes it if the link step fails.
        /// </summary>
        public OperationResult AddLinkToNewWorkItem(int workItemId, string linkType, string workItemTitle, string workItemType, bool addLinkWithWorkItem)
        {
            DebugLogger.LogStart("ReviewRepository", "AddLinkToNewWorkItem");
            // The result starts as Failed and is replaced only on the full success path or the
            // missing-response path. Any early exit through the generic catch therefore returns
            // Failed.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (addLinkWithWorkItem)
            {
                throw new NotImplementedException();
            }

            try
            {
                //First get review response info from mongoDB
                var mReviewResponseMetaInfo = GetResponseMetaInfoFromMongo(workItemId, false);
                // A null response means Mongo had no review response for workItemId. That case is
                // reported as a Failed result carrying an exception, not as a thrown fault.
                if (mReviewResponseMetaInfo != null)
                {
                    // The collection is made non-null and stored back on the response object, so
                    // that later additions are part of the object passed to the Mongo update.
                    mReviewResponseMetaInfo.ReviewLinkMetaInfoCollection = mReviewResponseMetaInfo.ReviewLinkMetaInfoCollection ?? new ReviewLinkMetaInfoCollection();
                    //create new wi to which link is to be created
                    OperationResult serverResult = mPersistenceServer.ServerElements.Create(workItemType);
                    // If the server cannot create an element of this type, no branch replaces the
                    // result, and the method returns the initial Failed result.
                    if (serverResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // This keeps a reference to the same collection object that sits on the
                        // response, so adding to it changes what gets persisted.
                        var reviewLinkMetaInfoCollection = mReviewResponseMetaInfo.ReviewLinkMetaInfoCollection;
                        //set created wi's title to title specified by user.
                        var newWorkItem = serverResult.Tag as IServerElement;
                        // The title is set before the mandatory-field defaults and the team field,
                        // and all three are in place before the single save below.
                        newWorkItem.Title = workItemTitle;
                        //to validate default values while creating new wi
                        newWorkItem.SetMandatoryFieldsOfWorkItem();
                        // The team field is set on the unsaved item so that the save below
                        // includes it.
                        mPersistenceServer.SetTeamFieldValue(newWorkItem);//set TF Team

                        //now save it
                        serverResult = newWorkItem.Save(true);
                        // The item gets a server Id only once it is saved, and that Id is what the
                        // link call uses. A failed save ends the method with the Failed result and
                        // no link attempt.
                        if (serverResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            // This is created before linking so the failure branch below can fill
                            // its Status and Details.
                            ExceptionDetails exceptionDetails = new ExceptionDetails();

                            //get indicator work item to which links are to be created
                            var reviewWorkItem = mPersistenceServer.ServerElements.Get(new[] { mReviewResponseMetaInfo.ReviewingWorkItemId }, true, true, true, null, true, true);
                            // The reviewing work item is the link source, so a missing or null
                            // first element stops the method. It throws a fault with status
                            // LINKS_TO_INDICATOR_WI_ARE_NULL and HTTP 500.
                            if (reviewWorkItem == null || reviewWorkItem.Length < 1 || (reviewWorkItem[0] == null))
                            {
                                throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)WAStatusCode.LINKS_TO_INDICATOR_WI_ARE_NULL }, HttpStatusCode.InternalServerError);
                            }

                            //link it to wi having id equal to linkedId
                            OperationResult linkResult = (reviewWorkItem[0] as IServerElement).CreateLinkToExistingWorkItem(new[] { newWorkItem.Id }, linkType, "", false);

                            // A failed link is translated into an ExceptionDetails status and
                            // thrown as a fault. The Mongo update below runs only when the server
                            // link succeeded.
                            if (linkResult.OperationStatus != OperationStatusTypes.Success)
                            {
                                // When the link result has no exception object, or the object is
                                // not a TfsWorkItemException, Status and Details keep their
                                // defaults and the fault below is still thrown.
                                if (linkResult.ExceptionObject != null)
                                {
                                    var webServiceException = linkResult.ExceptionObject as TfsWorkItemException;
                                    if (webServiceException != null)
                                    {
                                        if (!string.IsNullOrEmpty(webServiceException.ExceptionCode))
                                        {
                                            #region Get message on exception codes
                                            // A non-empty exception code is matched first. Either
                                            // of the two self-link codes maps to
                                            // WI_CANNOT_LINKTO_ITSELF, and the duplicate code maps
                                            // to WI_DUPLICATE_LINK. Any other code leaves Status
                                            // at its default.
                                            if (webServiceException.ExceptionCode == CONST_CODE_WI_CANNOT_LINKTO_ITSELF || webServiceException.ExceptionCode == CONST_CODE_WI_CANNOT_LINKTO_ITSELF_VSO)
                                            {
                                                exceptionDetails.Status = (int)WAStatusCode.WI_CANNOT_LINKTO_ITSELF;
                                            }
                                            else if (webServiceException.ExceptionCode == CONST_CODE_DUPLICATE_LINK)
                                            {
                                                exceptionDetails.Status = (int)WAStatusCode.WI_DUPLICATE_LINK;
                                            }
                                            #endregion
                                        }
                                        else
                                        {
                                            #region Get message from exception code types
                                            // The ExceptionType is used only when the exception
                                            // has no code. Types not listed fall to default and
                                            // leave Status unset.
                                            switch (webServiceException.ExceptionType)
                                            {
                                                case LinkExceptionType.LinkTypeNotFound:
                                                    exceptionDetails.Status = (int)WAStatusCode.LINK_RELATIONSHIP_NOT_AVILABLE_ON_SERVER;
                                                    break;

                                                case LinkExceptionType.LINK_TO_ARTIFACT_PROJECT_DELETED:
                                                    exceptionDetails.Status = (int)WAStatusCode.WI_CANNOT_LINKTO_ITSELF;
                                                    break;

                                                case LinkExceptionType.LINK_TO_WI_PROJECT_DELETED:
                                                    exceptionDetails.Status = (int)WAStatusCode.LINK_NOT_ADDED_ON_DELETED_WI;
                                                    break;

                                                case LinkExceptionType.LINK_TO_COMMENT_OR_TASK:
                                                    exceptionDetails.Status = (int)WAStatusCode.LINK_TO_COMMENT_OR_TASK;
                                                    break;

                                                case LinkExceptionType.PROJECT_NOT_LINKED:
                                                    exceptionDetails.Status = (int)WAStatusCode.PROJECT_NOT_LINKED;
                                                    break;

                                                case LinkExceptionType.LINK_TO_BRANCH:
                                                    exceptionDetails.Status = (int)WAStatusCode.LINK_TO_BRANCH;
                                                    break;

                                                default:
                                                    break;
                                            }
                                            #endregion
                                        }
                                        // Inside this block ExceptionObject is non-null, so
                                        // Details receives the TfsWorkItemException's own message.
                                        exceptionDetails.Details = linkResult.ExceptionObject == null ? linkResult.Message : webServiceException.ExceptionMessage;
                                    }
                                }

                                DebugLogger.LogError(exceptionDetails.Details);
                                // Every link failure reaches the caller as a fault carrying HTTP
                                // 401, whatever Status was chosen above.
                                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.Unauthorized);
                            }

                            //If link is successfully added on TFS, update Mongo DB data                            
                            var reviewLinkedWorkItemInfo = new ReviewLinkedWorkItemInfo()
                            {
                                WorkItemId = newWorkItem.Id,
                                WorkItemTitle = newWorkItem.Title,
                                WorkItemType = newWorkItem.Type,
                                State = newWorkItem.State,
                                RevisionNumber = newWorkItem.Revision,
                                RevisedDate = newWorkItem.RevisedDate.ToString(),
                                AreaPath = newWorkItem.AreaPath,
                                Iteration = newWorkItem.IterationPath
                            };

                            // The stored link pairs the requested linkType with a snapshot of the
                            // new item's fields taken after its save. RevisedDate is stored as its
                            // ToString() text.
                            var reviewLinkMetaInfo = new ReviewLinkMetaInfo()
                            {
                                LinkType = linkType,
                                LinkedWorkItemInfo = reviewLinkedWorkItemInfo
                            };
                            // Adding here changes the collection held by mReviewResponseMetaInfo,
                            // so the update call persists the new link along with the existing
                            // ones.
                            reviewLinkMetaInfoCollection.Add(reviewLinkMetaInfo);
                            //update MongoDB
                            if (mPersistenceServer.ReviewPersistence.UpdateReviewResponseMetaInfo(mReviewResponseMetaInfo, false).OperationStatus == OperationStatusTypes.Success)
                            {
                                // The returned payload holds only the link just added. Callers get
                                // the new entry, not the full list.
                                var addedLinkCollection = new ReviewLinkMetaInfoCollection();
                                addedLinkCollection.Add(reviewLinkMetaInfo);

                                object serializedValue = CommonUtility.Serialize(addedLinkCollection);
                                operationResult = new OperationResult(OperationStatusTypes.Success, serializedValue);
                            }
                        }
                    }
                }
                else
                {
                    // The message here is logged, and it is also wrapped as an exception in the
                    // Failed result.
                    string message = "Unable to get review response from Mongo.";
                    DebugLogger.LogError(message);
                    Exception innerExcp = new Exception(message);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, innerExcp);
                }
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                // Faults built above are rethrown unchanged, so the service layer sees their
                // Status and HTTP code instead of having them logged and swallowed.
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is only logged. The method then returns whatever
                // operationResult held at that point, which is Failed unless success had already
                // been set.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewRepository", "AddLinkToNewWorkItem");
            return operationResult;
        }
        /// <summary>
        /// Links the reviewing indicator work item to existing work items and records the new links in the review response.
        /// </summary>
        /// <param name="workItemId">Id of Reviwing indicator Workitem</param>
        /// <param name="linkedIds">ids of 'artifact' to which link have to be created</param>
        /// <param name="linkType"></param>
        /// <param name="comments"></param>
        /// <returns></returns>
        public OperationResult AddLinkToExistingWorkItem(int workItemId, int[] linkedIds, string linkType, string comments)
        {
            // Links the reviewing work item to several existing items in one server call. If that
            // call fails and more than one id was requested, links of that type to all requested
            // ids are deleted again before the fault is thrown.
            DebugLogger.LogStart("ReviewRepository", "AddLinkToExistingWorkItem");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                var workItemIdAsInt = Convert.ToInt32(workItemId);
                // The target items are fetched before Mongo is read. Their current fields are what
                // get snapshotted into the stored link records.
                var linkedWorkItems = mPersistenceServer.ServerElements.Get(linkedIds, true, true, true, null, true, true);
                List<IServerElement> serverElementsWhoseLinkIsAdded = new List<IServerElement>();
                //serverelement sholud no be null ....For creating links on work item
                if (linkedWorkItems == null || linkedWorkItems.Length == 0)
                {
                    // An empty or null fetch for linkedIds stops the method before Mongo or the
                    // link call are touched.
                    CustomWebServiceException customException = new CustomWebServiceException(WAStatusCode.WI_NOT_FOUND, "Server element is Null");
                    DebugLogger.LogError(customException);
                    throw customException;
                }
                //First get review response info from mongoDB
                var mReviewResponseMetaInfo = GetResponseMetaInfoFromMongo(workItemIdAsInt, false);
                if (mReviewResponseMetaInfo != null)
                {
                    // This is filled only on the failure branch, then thrown inside a fault.
                    ExceptionDetails exceptionDetails = new ExceptionDetails();
                    //get indicator work item to which links are to be created
                    var reviewWorkItem = mPersistenceServer.ServerElements.Get(new[] { mReviewResponseMetaInfo.ReviewingWorkItemId }, true, true, true, null, true, true);
                    // This uses the same guard as in AddLinkToNewWorkItem. Without a reviewing
                    // work item there is no link source, so the method throws a 500 fault.
                    if (reviewWorkItem == null || reviewWorkItem.Length < 1 || (reviewWorkItem[0] == null))
                    {
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Status = (int)WAStatusCode.LINKS_TO_INDICATOR_WI_ARE_NULL }, HttpStatusCode.InternalServerError);
                    }

                    //link it to wi having id equal to linkedId
                    OperationResult linkResult = (reviewWorkItem[0] as IServerElement).CreateLinkToExistingWorkItem(linkedIds, linkType, "", false);

                    if (linkResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        #region Delete links created for other artifacts if one fails
                        // With several targets the server may have created some links before
                        // failing. Deleting linkType links for every requested id clears those
                        // partial links. A failure of the delete is only logged, and the original
                        // link fault is still thrown.
                        if (linkedIds.Length > 1)
                            {
                                OperationResult operationResultLinkDeleted = (reviewWorkItem[0] as IServerElement).DeleteLinks(linkedIds.ToList(), linkType);
                            if (operationResultLinkDeleted.OperationStatus != OperationStatusTypes.Success)
                            {
                                string message = CONST_MSG_FAILED_TO_Delete_LINK_TO_Selected_WI;
                                // When the delete result has no exception, the constant prefix is
                                // replaced by the result's Message. Otherwise the exception's
                                // message is appended to the prefix.
                                if (operationResultLinkDeleted.ExceptionObject == null)
                                {
                                    message = operationResultLinkDeleted.Message;
                                }
                                else
                                {
                                    message += operationResultLinkDeleted.ExceptionObject.Message;
                                }
                                DebugLogger.LogError(message);
                            }

                        }

                        #endregion

                        // The mapping here matches AddLinkToNewWorkItem, plus LinkNotFound, which
                        // maps to LINK_DOESNOT_EXIST_INHISTORY.
                        if (linkResult.ExceptionObject != null)
                        {
                            var webServiceException = linkResult.ExceptionObject as TfsWorkItemException;
                            if (webServiceException != null)
                            {
                                if (!string.IsNullOrEmpty(webServiceException.ExceptionCode))
                                {
                                    #region Get message on exception codes
                                    if (webServiceException.ExceptionCode == CONST_CODE_WI_CANNOT_LINKTO_ITSELF || webServiceException.ExceptionCode == CONST_CODE_WI_CANNOT_LINKTO_ITSELF_VSO)
                                    {
                                        exceptionDetails.Status = (int)WAStatusCode.WI_CANNOT_LINKTO_ITSELF;
                                    }
                                    else if (webServiceException.ExceptionCode == CONST_CODE_DUPLICATE_LINK)
                                    {
                                        exceptionDetails.Status = (int)WAStatusCode.WI_DUPLICATE_LINK;
                                    }
                                    #endregion
                                }
                                else
                                {
                                    #region Get message from exception code types
                                    switch (webServiceException.ExceptionType)
                                    {
                                        case LinkExceptionType.LinkTypeNotFound:
                                            exceptionDetails.Status = (int)WAStatusCode.LINK_RELATIONSHIP_NOT_AVILABLE_ON_SERVER;
                                            break;

                                        case LinkExceptionType.LINK_TO_ARTIFACT_PROJECT_DELETED:
                                            exceptionDetails.Status = (int)WAStatusCode.WI_CANNOT_LINKTO_ITSELF;
                                            break;

                                        case LinkExceptionType.LINK_TO_WI_PROJECT_DELETED:
                                            exceptionDetails.Status = (int)WAStatusCode.LINK_NOT_ADDED_ON_DELETED_WI;
                                            break;

                                        case LinkExceptionType.LINK_TO_COMMENT_OR_TASK:
                                            exceptionDetails.Status = (int)WAStatusCode.LINK_TO_COMMENT_OR_TASK;
                                            break;

                                        case LinkExceptionType.PROJECT_NOT_LINKED:
                                            exceptionDetails.Status = (int)WAStatusCode.PROJECT_NOT_LINKED;
                                            break;

                                        case LinkExceptionType.LINK_TO_BRANCH:
                                            exceptionDetails.Status = (int)WAStatusCode.LINK_TO_BRANCH;
                                            break;

                                        // Only this method maps LinkNotFound. The same type raised
                                        // during AddLinkToNewWorkItem keeps the default Status.
                                        case LinkExceptionType.LinkNotFound:
                                            exceptionDetails.Status = (int)WAStatusCode.LINK_DOESNOT_EXIST_INHISTORY;
                                            break;

                                        default:
                                            break;
                                    }
                                    #endregion
                                }
                                // ExceptionObject is non-null inside this block, so Details takes
                                // the TfsWorkItemException message.
                                exceptionDetails.Details = linkResult.ExceptionObject == null ? linkResult.Message : webServiceException.ExceptionMessage;
                            }
                        }

                        DebugLogger.LogError(exceptionDetails.Details);
                        // This throw happens after any rollback above, so on failure the server
                        // should hold none of the requested links of this type.
                        throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.Unauthorized);                        
                    }
                    //if all links are created 
                    // Storing the list back on the response makes the additions below reach the
                    // Mongo update.
                    var reviewLinkMetaInfoCollection = mReviewResponseMetaInfo.ReviewLinkMetaInfoCollection ?? new ReviewLinkMetaInfoCollection();
                    mReviewResponseMetaInfo.ReviewLinkMetaInfoCollection = reviewLinkMetaInfoCollection;

                    // Only targets not already recorded by WorkItemId are added, and only those
                    // end up in the returned view models. For example, with linkedIds {5, 7} and 5
                    // already stored, the Mongo list gains 7 and the result contains only item 7.
                    foreach (var item in linkedWorkItems)
                    {
                        var serverElement = item as IServerElement;
                        // Fetched entries that are not IServerElement are skipped. They are
                        // neither recorded nor returned.
                        if (serverElement != null && !reviewLinkMetaInfoCollection.Any(li => li.LinkedWorkItemInfo.WorkItemId == serverElement.Id))
                        {
                            serverElementsWhoseLinkIsAdded.Add(serverElement);
                            //If link is successfully added on TFS, update Mongo DB data                            
                            var reviewLinkedWorkItemInfo = new ReviewLinkedWorkItemInfo()
                            {
                                WorkItemId = serverElement.Id,
                                WorkItemTitle = serverElement.Title,
                                WorkItemType = serverElement.Type,
                                State = serverElement.State,
                                RevisionNumber = serverElement.Revision,
                                RevisedDate = serverElement.RevisedDate.ToString(),
                                AreaPath = serverElement.AreaPath,
                                Iteration = serverElement.IterationPath
                            };

                            var reviewLinkMetaInfo = new ReviewLinkMetaInfo()
                            {
                                LinkType = linkType,
                                LinkedWorkItemInfo = reviewLinkedWorkItemInfo
                            };
                            reviewLinkMetaInfoCollection.Add(reviewLinkMetaInfo);
                        }
                    }
                    //update MongoDB
                    if (mPersistenceServer.ReviewPersistence.UpdateReviewResponseMetaInfo(mReviewResponseMetaInfo, false).OperationStatus == OperationStatusTypes.Success)
                    {                        
                        #region BindResultViewModel Set links LinkedWorkItemInfoViewModel ...                        
                        // The result is built from the newly recorded elements only. If the Mongo
                        // update does not succeed, the method returns the initial Failed result,
                        // even though the server links now exist.
                        IServerElement[] serverElements = serverElementsWhoseLinkIsAdded.ToArray();
                        var workItemInfoCollection = new WorkItemInfoCollection();
                        // The elements are converted into WorkItemInfo view models at the Links
                        // fetch level. They fill workItemInfoCollection, which becomes the success
                        // Tag.
                        BalCommonUtility.ConvertToWorkItemInfo(serverElements, workItemInfoCollection, null, null, ServerElementFetchLevel.Links, false, null, false, true);
                        #endregion
                        operationResult = new OperationResult(OperationStatusTypes.Success, workItemInfoCollection);
                    }
                }
                else
                {
                    // A missing Mongo response gives a Failed result after the server links have
                    // already been created by the steps above.
                    string message = "Unable to get review response from Mongo.";
                    DebugLogger.LogError(message);
                    Exception innerExcp = new Exception(message);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, innerExcp);
                }
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                // Faults are rethrown so their Status and HTTP code reach the caller. Any other
                // exception falls to the catch below, which logs it and returns the current
                // result.
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ReviewRepository", "AddLinkToExistingWorkItem");
            return operationResult;
        }

        /// <summary>
        /// Removes link records from the Mongo review response for the given linked work item ids.
        /// No call in this method changes links on the work item server.
        /// </summary>
        public OperationResult DeleteLink(int workItemId, List<int> linkIds)
        {
            DebugLogger.LogStart("ReviewRepository", "DeleteLink");
            var operationResult = new OperationResult(OperationStatusTypes.Failed);
            {
                try
                {
                    var workItemIdAsInt = Convert.ToInt32(workItemId);

                    //First get review response info from mongoDB
                    var mReviewResponseMetaInfo = GetResponseMetaInfoFromMongo(workItemIdAsInt, false);
                    if (mReviewResponseMetaInfo != null)
                    {
                        // Every stored link whose linked WorkItemId appears in linkIds is removed.
                        // Ids with no matching record are ignored, and repeated ids have no extra
                        // effect.
                        mReviewResponseMetaInfo.ReviewLinkMetaInfoCollection.RemoveAll(lmi => linkIds.Any(a => a == lmi.LinkedWorkItemInfo.WorkItemId));
                        // The persistence result is returned as is, so the caller sees the Mongo
                        // update's own status and tag.
                        operationResult = mPersistenceServer.ReviewPersistence.UpdateReviewResponseMetaInfo(mReviewResponseMetaInfo, false);
                    }

                    else
                    {
                        string message = "Unable to get review response from Mongo.";
                        DebugLogger.LogError(message);
                        Exception innerExcp = new Exception(message);
                        operationResult = new OperationResult(OperationStatusTypes.Failed, innerExcp);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is logged, and the method returns the result it held, which is
                    // Failed if the update was never reached.
                    DebugLogger.LogError(ex);
                }
                DebugLogger.LogEnd("ReviewRepository", "DeleteLink");
                return operationResult;
            }
        }
        #endregion


        #region Indexable Review Meta Meta Files

        /// <summary>
        /// Name of collection in which the file details are to be stored at the mongo
        /// </summary>
        public string MongoCollectionName
        {
            // Both AddIndexableMongoMeta and UpdateIndexableMongoMeta read and write this one
            // collection name, so changing it moves where those documents are stored.
            get { return "ReviewMetaInfos" ; }
        }

        /// <summary>
        /// Method to save the Indexable meta info along with refrenece, when file is actually saved.
        /// </summary>
        /// <param name="collectionId"></param>
        /// <param name="collectionName"></param>
        /// <param name="projectId"></param>
        /// <param name="projectName"></param>
        /// <param name="teamId"></param>
        /// <param name="teamName"></param>
        /// <param name="fileId"></param>
        /// <param name="content">serialized string which is the Meta Info, which is converted to stream and then serialized</param>
        /// <returns></returns>
        public OperationResult AddIndexableMongoMeta(Guid collectionId, string collectionName, Guid projectId, string projectName, Guid teamId, string teamName, Guid fileId, Stream content)
        {
            // The stream is read from its start, whatever position the caller left it at. Setting
            // Position requires a seekable stream.
            OperationResult operationStatus = new OperationResult(OperationStatusTypes.Failed, null);
            ReviewMetaInfo reviewMetaInfo = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                content.Position = 0;
                // The whole stream is buffered into memory so that its bytes can be deserialized
                // into a ReviewMetaInfo.
                content.CopyTo(memoryStream);
                content.Flush();
                reviewMetaInfo = CommonUtility.Deserialize<ReviewMetaInfo>(memoryStream.ToArray());
                // The meta model is wrapped with its collection, team, project and file ids and
                // marked not deleted. That wrapper is the document added to the Mongo collection.
                MetaFile<ReviewMetaInfo> file = new MetaFile<ReviewMetaInfo>
                {
                    CollectionId = collectionId,
                    TeamId = teamId,
                    FileId = fileId,
                    ProjectId = projectId,
                    isDeleted = false,
                    MetaModel = reviewMetaInfo
                };

                // The result of the Mongo add is returned directly. It stays Failed only if that
                // helper reports failure.
                operationStatus = MongoMetaModelHelper.AddMongoMetaModel<MetaFile<ReviewMetaInfo>>(MongoCollectionName, file);
            }
            return operationStatus;
        }

        /// <summary>
        /// Method to update/save the Indexable meta info along with refrenece, when file is actually saved.
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="fileId"></param>
        /// <param name="content">serialized string which is the Meta Info, which is converted to stream and then serialized</param>
        /// <returns></returns>
        public OperationResult UpdateIndexableMongoMeta(Guid projectId, Guid fileId, Stream content)
        {
            // The stream is read from position zero and deserialized in the same way as in
            // AddIndexableMongoMeta.
            OperationResult operationStatus = new OperationResult(OperationStatusTypes.Failed, null);
            ReviewMetaInfo reviewMetaInfo = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                content.Position = 0;
                content.CopyTo(memoryStream);
                content.Flush();
                reviewMetaInfo = CommonUtility.Deserialize<ReviewMetaInfo>(memoryStream.ToArray());

                // Unlike the add, this passes the bare ReviewMetaInfo, keyed by projectId and
                // fileId, rather than a MetaFile wrapper.
                operationStatus = MongoMetaModelHelper.UpdateMongoMetaModel<ReviewMetaInfo>(MongoCollectionName, projectId, fileId, reviewMetaInfo);
            }
            return operationStatus;
        }
        #endregion

        /// <summary>
        /// Applies an edited review request. It first checks for removed users who already
        /// responded, then saves the work item, meta info, comment and email, and finally starts a
        /// background state task. Early returns happen only on the responded check or on a missing
        /// work item or meta info. After those checks pass, the method returns Success with the
        /// request even if a later save or the email fails.
        /// </summary>
        public OperationResult UpdateReviewMetaInfo(UpdateReviewRequest reviewRequest, int reviewId, SmtpSection smtpSection, string accessTokenKey)
        {
            DebugLogger.LogStart("ReviewRepository", "UpdateReviewRequest");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success, null);
            ReviewMetaInfo reviewMetaInfo = null;
            bool deletedUsersResponseExist = false;
            #region To retain userIds of available reviewers who have responded
            ResetUserIdsListOfReviewUsers();
            #endregion

            // Approvers are checked first. Stakeholders are checked only when no removed approver
            // has responded, so the first positive result short-circuits the rest.
            deletedUsersResponseExist = IsDeletedUserResponded(reviewId, reviewRequest.DeletedApprovers, reviewRequest.Approvers);
            if (!deletedUsersResponseExist)
            {
                deletedUsersResponseExist = IsDeletedUserResponded(reviewId, reviewRequest.DeletedStakeHolders, reviewRequest.StakeHolders);
            }
            if (!deletedUsersResponseExist)
            {
                // This builds a second check that looks up each removed user's response state in
                // the stored meta info. It runs only if the two calls above found no response.
                var reviewRespondedUser = new ReviewRespondedUser
                {
                    Approvers = reviewRequest.DeletedApprovers,
                    Reviewers = reviewRequest.DeletedStakeHolders
                };
                reviewRespondedUser = GetUsersResponseInfoFromMetaInfo(reviewRespondedUser);
                if (reviewRespondedUser != null)
                {
                    if (reviewRespondedUser.Approvers != null)
                    {
                        deletedUsersResponseExist = reviewRespondedUser.Approvers.Exists(x => x.IsUserResponded);
                    }
                    if (!deletedUsersResponseExist && reviewRespondedUser.Reviewers != null)
                    {
                        deletedUsersResponseExist = reviewRespondedUser.Reviewers.Exists(x => x.IsUserResponded);
                    }
                }
            }
            if (deletedUsersResponseExist)
            {
                // A removed user who already responded blocks the whole update. The status code is
                // returned as the result's tag, and nothing has been saved yet.
                return new OperationResult(OperationStatusTypes.Failed, WAStatusCode.DELETED_USER_ALREADY_RESPONDED);
            }

            if (reviewRequest.DeletedApprovers != null)
            {
                foreach (var deletedApprover in reviewRequest.DeletedApprovers)
                {
                    if (reviewRequest.Approvers != null)
                    {
                        var removeDeletedApproverInformation = reviewRequest.Approvers.Find(p => p.Id == deletedApprover.Id);
                        if (removeDeletedApproverInformation != null)
                        {
                            reviewRequest.DeletedApprovers.Remove(removeDeletedApproverInformation);
                        }
                    }

                }
            }
            if (reviewRequest.DeletedStakeHolders != null)
            {
                foreach (var deletedStakeHolder in reviewRequest.DeletedStakeHolders)
                {
                    if (reviewRequest.StakeHolders != null)
                    {
                        var removeDeletedStakeHolderInformation = reviewRequest.StakeHolders.Find(p => p.Id == deletedStakeHolder.Id);
                        if (removeDeletedStakeHolderInformation != null)
                        {
                            reviewRequest.DeletedStakeHolders.Remove(removeDeletedStakeHolderInformation);
                        }
                    }
                }
            }
            //update work item
            int[] itemIds = { reviewId };
            // The review work item is fetched by reviewId. Its title and description are
            // overwritten with the request's Subject and Description, then saved in one batch.
            var workItems = mPersistenceServer.ServerElements.Get(itemIds);
            IServerElement wiServerElement = null;
            if (workItems != null && workItems.Length > 0)
            {
                var saveServerElements = new List<IServerElement>();
                for (int i = 0; i < workItems.Length; i++)
                {
                    // wiServerElement keeps the last element from the loop. The comment step below
                    // uses its Title and passes it along.
                    wiServerElement = (IServerElement)workItems[i];
                    wiServerElement.Title = reviewRequest.Subject;
                    wiServerElement.Description = reviewRequest.Description;
                    saveServerElements.Add(wiServerElement);
                }
                mPersistenceServer.ServerElements.BatchSave(saveServerElements, true);
            }
            else
            {
                DebugLogger.LogError("Unable to get review work item.");
                // Without the work item the method stops before touching meta info, comments or
                // email.
                return new OperationResult(OperationStatusTypes.Failed, null);
            }

            //update meta info - for due date , stake holders , appprovers
            operationResult = mPersistenceServer.ReviewPersistence.GetReviewMetaInfo(reviewId);
            // reviewMetaInfo is only set on Success. Without it the method returns Failed before
            // the assignments below.
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                // The meta info is taken from the tag only when the read succeeded. Any other
                // outcome leaves it null, which the next check handles.
                reviewMetaInfo = operationResult.Tag as ReviewMetaInfo;
            }
            if (reviewMetaInfo == null)
            {
                DebugLogger.LogError("Unable to get review meta info.");
                return new OperationResult(OperationStatusTypes.Failed, null);
            }
            // The due date, user lists and purpose are copied from the request onto the stored
            // meta info before it is saved.
            reviewMetaInfo.DueDate = reviewRequest.DueDate;
            // Null user lists become empty lists so that the meta info and the comment and email
            // steps below never receive a null for these two lists.
            if (reviewRequest.Approvers == null)
            {
                reviewRequest.Approvers = new List<UserInfo>();
            }
            if (reviewRequest.StakeHolders == null)
            {
                reviewRequest.StakeHolders = new List<UserInfo>();
            }
            reviewMetaInfo.Approvers = reviewRequest.Approvers;
            reviewMetaInfo.DeletedApprovers = reviewRequest.DeletedApprovers;
            reviewMetaInfo.StakeHolders = reviewRequest.StakeHolders;
            reviewMetaInfo.Purpose = reviewRequest.Description;
            reviewMetaInfo.DeletedStakeHolders = reviewRequest.DeletedStakeHolders;

            // The Mongo save result is only logged. The method continues to the source-control
            // update whether or not the save succeeded.
            operationResult = mPersistenceServer.ReviewPersistence.SaveReviewMetaInfo(reviewMetaInfo, false);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                DebugLogger.LogInfo("UPDATE REVIEW: ReviewMetaInfo is updated on MongoDB ");
            }


            // This stores the meta info in source control as a separate step, and its result is
            // only logged as well.
            operationResult = mPersistenceServer.ReviewPersistence.UpdateReviewMetaInfoSourceControl(reviewId);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                DebugLogger.LogInfo("UPDATE REVIEW: ReviewMetaInfo is updated on TFS Source Control ");
            }


            //create comments for approver and stakeholders
            string comment = GetCommentForUpdateReview(reviewId.ToString(), wiServerElement.Title, mPersistenceServer.TfsLoggedInUserInfo.AccountName,
                reviewRequest.Approvers, reviewRequest.DeletedApprovers, reviewRequest.StakeHolders, reviewRequest.DeletedStakeHolders);
            // The comment lists added and removed approvers and stakeholders. It is written both
            // to the meta info and to the work item fetched above.
            UpdateCommentInReviewMetaInfoAndSeverElement(wiServerElement, reviewMetaInfo, comment);

            // The recipients are the current and the removed approvers and stakeholders, so
            // removed users are also notified. A user who appears in two lists is added once for
            // each list.
            var toEmails = new List<UserInfo>();
            if (reviewRequest.Approvers != null)
            {
                toEmails.AddRange(reviewRequest.Approvers);
            }
            if (reviewRequest.StakeHolders != null)
            {
                toEmails.AddRange(reviewRequest.StakeHolders);
            }
            if (reviewRequest.DeletedStakeHolders != null)
            {
                toEmails.AddRange(reviewRequest.DeletedStakeHolders);
            }
            if (reviewRequest.DeletedApprovers != null)
            {
                toEmails.AddRange(reviewRequest.DeletedApprovers);
            }

            // When the configuration says email credentials come from the admin panel, the passed
            // SMTP section is replaced by one built for this server's collection.
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.EmailCredentialsFromAdminPanel))
            {
                var collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                var collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
                smtpSection = SettingsHelper.GetSmtpSectionFromAdminPanel(smtpSection, collectionName, collectionId);
            }

            // The review initiator is always copied on the email.
            List<UserInfo> ccToAddresses = new List<UserInfo>() { reviewRequest.InitiatedBy };
            // The email outcome is only logged at debug level and does not change the method's
            // result.
            if (SendEmail(smtpSection, toEmails, reviewRequest.EmailContent, reviewRequest.EmailSubject, ccToAddresses, reviewId).OperationStatus == OperationStatusTypes.Success)
            {
                DebugLogger.LogDebug("Successfull in sending email.");
            }
            else
            {
                DebugLogger.LogDebug("Failed in sending email.");
            }

            if (reviewMetaInfo != null)
            {
                // The state task runs on the thread pool and is not awaited. The method returns
                // before it finishes, and exceptions inside it do not reach this caller.
                Task.Run(() =>
                {
                    UpdateReviewStateTask(reviewId, reviewMetaInfo, smtpSection, accessTokenKey);
                });
            }
            DebugLogger.LogEnd("ReviewRepository", "UpdateReviewRequest");
            // The request object is returned as the tag. Its Approvers and StakeHolders lists are
            // non-null by this point because of the checks above.
            return new OperationResult(OperationStatusTypes.Success, reviewRequest);
        }
    }
}
