/*
 * Creates, reads and deletes variants: new work items copied from existing ones, either in the
 * same project or through a secondary persistence server, with each source/target pair recorded in
 * a Mongo collection under a variant group. Creation fetches the requested source revisions and
 * batch-creates empty elements of the same types. It then copies fields, attachments and links,
 * saves twice, and writes one Variant record per pair. Reading loads the stored records for one
 * work item and refreshes them against the work items fetched from the server. Deleting first
 * moves the item's descendants out of its inherited group through the recursive
 * UpdateVariantGroups, then removes the records; every method logs its end on both the normal and
 * the exception path.
 */
using torneTo.BAL.Models.VariantManagement;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.Variant_Management;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Integration.Mongo.Variant_Management;
using MongoDB.Bson;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using Variant_Management = torneTo.Web.Common.Entities.Variant_Management;

namespace torneTo.BAL.Repositories
{
    public partial class VariantManagementRepository : IContentModel, ISaveAsTemplateComponent, IVersionManagement, IRollback, IIndexableMongoMeta, ISyncToSourceControl
    {
        #region Variant Core

        /// <summary>
        /// Returns a collection whose TargetVariantCollection holds the records just written, or an
        /// empty collection when no element was created. Matched entries are removed from
        /// createVariantInfos.VariantInfoCollection as the loop runs, so the caller's collection is
        /// consumed by this call.
        /// </summary>
        private VariantCollection CreateVariantCore(CreateVariantInfoCollection createVariantInfos, bool onErrorRollBack, IPersistenceServer secondaryPersistenceServer)
        {
            DebugLogger.LogStart("VariantManagementRepository", "CreateVariantCore");
            List<Variant_Management.Variant> lstCreatedVariantInfo = new List<Variant_Management.Variant>();
            VariantCollection variantCollection = new VariantCollection();
            // Stays empty; it is handed to BatchCreate as the default field values, so new
            // elements start without preset fields.
            Dictionary<string, string> dicDefaultFieldValues = new Dictionary<string, string>();
            List<RevWorkItemInfo> lstFetchVariantRevInfoColl = new List<RevWorkItemInfo>();


            try
            {
                // The target project name is read from the "collectionId" server setting and, made
                // Mongo-compatible, becomes the CollectionId of every record written below.
                string strTargetProjectName = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                string strSourceProjectGuid = mPersistenceServer.ConnectedProjectId("");
                string strTargetProjectGuid = CommonUtility.GetMongoCompatibleId(createVariantInfos.TargetProjectGuid.ToString());

                // One revision-specific fetch request per variant request, carrying id, revision
                // and update id, with IsLive set to false on each.
                foreach (CreateVariantInfo createVariantInfo in createVariantInfos.VariantInfoCollection)
                {
                    RevWorkItemInfo revWorkItemInfo = new RevWorkItemInfo();
                    revWorkItemInfo.WorkItemId = createVariantInfo.WorkItemId;
                    revWorkItemInfo.WorkItemRev = createVariantInfo.WorkItemRev;
                    revWorkItemInfo.WorkItemUpdateId = createVariantInfo.WorkItemUpdateId;
                    revWorkItemInfo.IsLive = false;
                    lstFetchVariantRevInfoColl.Add(revWorkItemInfo);
                }

                // Added to support multiple revision for same id

                IServerElement[] secondaryServerElements = null;

                List<List<RevWorkItemInfo>> distinctFetchVariantRevInfoColl = new List<List<RevWorkItemInfo>>();
                List<IServerElement[]> primaryServerElementsList = new List<IServerElement[]>();

                // DistintWorkItemWithRev fills distinctFetchVariantRevInfoColl with lists built
                // from the flat request list; each list is fetched with its own GetServerElements
                // call.
                DistintWorkItemWithRev(distinctFetchVariantRevInfoColl, lstFetchVariantRevInfoColl);
                foreach (List<RevWorkItemInfo> workItemWithRevCol in distinctFetchVariantRevInfoColl)
                {
                    IServerElement[] primaryServerElements = new IServerElement[0];
                    TestCaseDetailedCollection TestCaseDetailedColl = new TestCaseDetailedCollection();
                    primaryServerElements = VariantManagementUtility.GetServerElements(mPersistenceServer, workItemWithRevCol, ref TestCaseDetailedColl);
                    primaryServerElementsList.Add(primaryServerElements);

                    // The first list's result seeds the array and later results are appended, so
                    // secondaryServerElements follows list order and can hold the same id more
                    // than once.
                    if (secondaryServerElements == null)
                    {
                        secondaryServerElements = primaryServerElements;
                    }
                    else
                    {
                        secondaryServerElements = secondaryServerElements.Concat(primaryServerElements).ToArray();
                    }
                }

                // One fetched element is expected per request; for example, three requests but two
                // elements returned raises status 257 before anything is created.
                if (createVariantInfos.VariantInfoCollection.Count != secondaryServerElements.Length)
                {
                    string strDetails = CONST_WI_NOT_FOUND_ERR_MSG;
                    throw new WebFaultException<ExceptionDetails>(
                        new ExceptionDetails() { Details = strDetails, Status = 257 }, HttpStatusCode.InternalServerError);
                }

                List<OperationResult> opRes;

                // Without a secondary server the new elements are created on the primary server;
                // either way one element is created per fetched source, using the source's type
                // and in the same order.
                if (secondaryPersistenceServer == null)
                {
                    opRes = mPersistenceServer.ServerElements.BatchCreate(secondaryServerElements.Select(x => x.Type).ToList(), dicDefaultFieldValues);
                }
                else
                {
                    opRes = secondaryPersistenceServer.ServerElements.BatchCreate(secondaryServerElements.Select(x => x.Type).ToList(), dicDefaultFieldValues);
                }

                List<IServerElementBase> lstServerElements = new List<IServerElementBase>();
                // Successful results carrying an IServerElementBase in Tag are kept; a failure
                // whose Tag is ExceptionDetails with status 218 aborts with status 257; any other
                // failure is passed over, so lstServerElements can be shorter than the request
                // list.
                foreach (OperationResult result in opRes)
                {
                    if (result.OperationStatus == OperationStatusTypes.Success)
                    {
                        if (result.Tag is IServerElementBase)
                        {
                            IServerElementBase serverElement = result.Tag as IServerElementBase;
                            if (serverElement != null)
                                lstServerElements.Add(serverElement);
                        }
                    }
                    else if (result.Tag is ExceptionDetails && (result.Tag as ExceptionDetails).Status == 218)
                    {
                        string strDetails = CONST_WI_NOT_FOUND_ERR_MSG;
                        throw new WebFaultException<ExceptionDetails>(
                            new ExceptionDetails() { Details = strDetails, Status = 257 }, HttpStatusCode.InternalServerError);
                    }
                }

                // When nothing was created the block is skipped and the empty collection is
                // returned.
                if (lstServerElements != null && lstServerElements.Count > 0)
                {
                    List<IServerElement> lstTargetElements = lstServerElements.Cast<IServerElement>().ToList<IServerElement>();

                    // Keyed by position in lstTargetElements; each entry keeps the request, the
                    // source element and the target element for the link and record steps after
                    // the first save.
                    Dictionary<int, Tuple<CreateVariantInfo, IServerElement, IServerElement>> serverElementDic = new Dictionary<int, Tuple<CreateVariantInfo, IServerElement, IServerElement>>();

                    for (int i = 0; i < lstTargetElements.Count; i++)
                    {
                        IServerElement targetServerElement = lstTargetElements[i];
                        // Pairing is by type: the first remaining request whose WorkItemType
                        // equals the new element's type. Because matched requests are removed at
                        // the end of the iteration, two requests of the same type pair with
                        // successive created elements of that type.
                        CreateVariantInfo createVariantInfo = createVariantInfos.VariantInfoCollection.ToList<CreateVariantInfo>().Where(info => info.WorkItemType == targetServerElement.Type).FirstOrDefault();
                        // The source is the first fetched element whose Id equals the request's
                        // WorkItemId.
                        IServerElement sourceServerElement = secondaryServerElements.Where(x => x.Id == createVariantInfo.WorkItemId).FirstOrDefault();

                        #region Update Fields

                        // Same project: a temporary link-free copy of the source supplies the
                        // fields, and CopyFieldsToSameProject receives the target by ref. If
                        // CopyWithoutLinks fails, the target keeps only what BatchCreate gave it.
                        if (secondaryPersistenceServer == null)
                        {
                            OperationResult copyWithoutLinkResult = sourceServerElement.CopyWithoutLinks();
                            if (copyWithoutLinkResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                IServerElement copyServerElement = copyWithoutLinkResult.Tag as IServerElement;    //Temp Clone Element with Fields 
                                CopyFieldsToSameProject(copyServerElement, ref targetServerElement, createVariantInfo);
                            }
                        }
                        else
                        {
                            // Another project: fields are copied through the secondary server, and
                            // attachments are copied as well.
                            CopyFields(strTargetProjectName, sourceServerElement, targetServerElement, createVariantInfo, secondaryPersistenceServer);
                            CopyAttachments(sourceServerElement, targetServerElement);
                        }


                        // The discussion entry names the source update id and links to WorkItemURL
                        // as an HTML anchor opening in a new tab; the version package name is
                        // appended only when one is given.
                        if (string.IsNullOrEmpty(createVariantInfo.SourceVersionPackageName))
                        {
                            targetServerElement.Discussions.SetComment("This variant is created from (Ver " + sourceServerElement.UpdateId + ") of <a href='" + createVariantInfo.WorkItemURL + "' target='_blank'>" + targetServerElement.Type + " " + sourceServerElement.Id + "</a>");
                        }
                        else
                        {
                            targetServerElement.Discussions.SetComment("This variant is created from (Ver " + sourceServerElement.UpdateId + ") of <a href='" + createVariantInfo.WorkItemURL + "' target='_blank'>" + targetServerElement.Type + " " + sourceServerElement.Id + "</a>" + " in Version package: " + createVariantInfo.SourceVersionPackageName);
                        }

                        #endregion

                        // Written back because the ref call above may have replaced
                        // targetServerElement, and the batch saves use this list.
                        lstTargetElements[i] = targetServerElement;

                        serverElementDic.Add(i, new Tuple<CreateVariantInfo, IServerElement, IServerElement>(createVariantInfo, sourceServerElement, targetServerElement));

                        createVariantInfos.VariantInfoCollection.Remove(createVariantInfo);
                    }

                    // The first save must succeed for every element; any failed result aborts with
                    // the required-fields message before links or Mongo records are written.
                    bool anySaveFailed = mPersistenceServer.ServerElements.BatchSave(lstTargetElements, true).Any(op => op.OperationStatus == OperationStatusTypes.Failed);
                    if (anySaveFailed)
                    {
                        string strDetails = CONST_REQUIRED_FIELDS_ERR_MSG;
                        throw new WebFaultException<ExceptionDetails>(
                             new ExceptionDetails() { Details = strDetails, Status = 257 }, HttpStatusCode.InternalServerError);
                    }


                    string strVariantGroupValue = string.Empty;
                    string strFieldName = CommonUtility.GetMongoCompatibleId(strTargetProjectName);

                    // For each pair the variant group is taken from the source's own Mongo record,
                    // using the group of the first entry in its SourceVariantCollection. When no
                    // such entry is found it falls back to "VG" plus the source id, e.g. source 42
                    // becomes "VG42".
                    foreach (KeyValuePair<int, Tuple<CreateVariantInfo, IServerElement, IServerElement>> item in serverElementDic)
                    {
                        //Fetch already existing mongo info for Variant Group use
                        strVariantGroupValue = string.Empty;
                        OperationResult opResultAlreadyExist = mVariantMongoController.GetVariantInfo(item.Value.Item2.Id, Variant_Management.Variant.COLLECTION_NAME);
                        if (opResultAlreadyExist.OperationStatus == OperationStatusTypes.Success)
                        {
                            VariantCollection collab = (VariantCollection)opResultAlreadyExist.Tag;
                            if (collab.SourceVariantCollection.Count > 0)
                            {
                                strVariantGroupValue = collab.SourceVariantCollection[0].VariantGroup;
                            }
                        }
                        if (strVariantGroupValue == string.Empty)
                        {
                            strVariantGroupValue = string.Format("VG{0}", item.Value.Item2.Id);
                        }

                        // Links are copied after the first save and before the second; the second
                        // save is what persists them.
                        CopyLinks(item.Value.Item1, item.Value.Item2, item.Value.Item3);
                        string strGuidId = Guid.NewGuid().ToString();

                        // To get the assigned person 
                        string strAssignedPerson = string.Empty;
                        // AssignedTo is read from the target after copying; a null value leaves an
                        // empty string in the record.
                        if (item.Value.Item3.Properties["System.AssignedTo"].Value != null)
                        {
                            strAssignedPerson = item.Value.Item3.Properties["System.AssignedTo"].Value.ToString();
                        }
                        // Each record gets a fresh GUID id. The source side uses the connected
                        // project's id and the target side uses the Mongo-compatible target
                        // project guid. CreatedDate and CreatedDateAsString come from separate
                        // DateTime.UtcNow reads.
                        Variant_Management.Variant createdVariantInfo = new Variant_Management.Variant()
                        {
                            Id = strGuidId,
                            CollectionId = strFieldName,
                            SourceWorkItem = new VariantWorkItemInfo()
                            {
                                WorkItemId = item.Value.Item2.Id,
                                WorkItemRev = item.Value.Item2.Revision,
                                WorkItemTitle = item.Value.Item2.Title,
                                ProjectGuid = strSourceProjectGuid,
                                WorkItemUpdateId = item.Value.Item2.UpdateId,
                            },
                            TargetWorkItem = new VariantWorkItemInfo()
                            {
                                WorkItemId = item.Value.Item3.Id,
                                WorkItemTitle = item.Value.Item3.Title,
                                WorkItemRev = item.Value.Item3.Revision,
                                AssignedTo = strAssignedPerson,
                                WorkItemUpdateId = item.Value.Item3.UpdateId,
                                ProjectGuid = strTargetProjectGuid,
                            },
                            CreatedDate = DateTime.UtcNow,
                            VariantGroup = strVariantGroupValue,
                            DisplayDate = GetGeneralSettingDate(DateTime.UtcNow.ToString()),
                            LinkComment = item.Value.Item1.LinkComment ?? "",
                            WorkItemLayout = item.Value.Item3.GetWorkItemLayoutInfo(false),
                            CreatedDateAsString = DateTime.UtcNow.ToString(),
                            IsDeleted = false
                        };
                        lstCreatedVariantInfo.Add(createdVariantInfo);
                    }

                    // Save work item again to create Variant hyperlinks
                    bool saveResult = mPersistenceServer.ServerElements.BatchSave(lstTargetElements, true).Any(op => op.OperationStatus == OperationStatusTypes.Failed);
                    // Unlike the first save, a failure here is only logged as a warning, so
                    // variants can be recorded even when their hyperlinks were not saved.
                    if (saveResult)
                    {
                        DebugLogger.LogWarn(CONST_WI_LINK_CREATION_ERR_MSG);
                    }

                    // All records are written in one call; TargetVariantCollection is filled only
                    // on success, otherwise the controller's message becomes a status-257 fault.
                    OperationResult mongoAddOperationResult = mVariantMongoController.AddVariantInfo(lstCreatedVariantInfo, Variant_Management.Variant.COLLECTION_NAME);
                    if (mongoAddOperationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        variantCollection.TargetVariantCollection = lstCreatedVariantInfo;
                    }
                    else
                    {
                        string strDetails = mongoAddOperationResult.Message;
                        throw new WebFaultException<ExceptionDetails>(
                            new ExceptionDetails() { Details = strDetails, Status = 257 }, HttpStatusCode.InternalServerError);
                    }

                }


            }
            catch (WebFaultException<ExceptionDetails>)
            {
                // Both catch blocks only close the log entry and rethrow with the stack preserved;
                // the success path closes it below.
                DebugLogger.LogEnd("VariantManagementRepository", "CreateVariantCore");
                throw;
            }
            catch (Exception)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "CreateVariantCore");
                throw;
            }

            DebugLogger.LogEnd("VariantManagementRepository", "CreateVariantCore");
            return variantCollection;
        }

        /// <summary>
        /// Returns the stored records for sourceWorkItemId refreshed with current work item data.
        /// If the Mongo lookup is null or not successful, a new empty collection is returned
        /// instead of an error.
        /// </summary>
        private VariantCollection GetVariantCore(int sourceWorkItemId)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetVariantCore");
            VariantCollection variantCollection = new VariantCollection();
            OperationResult opResult = new OperationResult(OperationStatusTypes.Failed, null);


            try
            {
                opResult = mVariantMongoController.GetVariantInfo(sourceWorkItemId, Variant_Management.Variant.COLLECTION_NAME);


                if (opResult != null && opResult.OperationStatus == OperationStatusTypes.Success)
                {
                    variantCollection = opResult.Tag as VariantCollection;

                    // Every work item id referenced by the records is fetched in one Get call.
                    int[] lstAllVariantIds = GetDistinctWorkItemIds(variantCollection);

                    IServerElementBase[] lstOriginalServerElements = mPersistenceServer.ServerElements.Get(lstAllVariantIds, true, true, true, null, true, true);

                    List<IServerElement> lstVariantWI = new List<IServerElement>();

                    // Finding none of them is an error with status 258; otherwise null entries are
                    // dropped and the remaining elements are used for both updates below.
                    if ((lstOriginalServerElements == null) || lstOriginalServerElements.Length == 0)
                    {
                        string strDetails = CONST_WI_NOT_FOUND_ERR_MSG;
                        throw new WebFaultException<ExceptionDetails>(
                       new ExceptionDetails() { Details = strDetails, Status = 258 }, HttpStatusCode.InternalServerError);
                    }
                    else
                    {
                        lstVariantWI = lstOriginalServerElements.Cast<IServerElement>().ToList().Where(x => x != null).ToList();
                    }



                    // The two sides are refreshed separately, each only when it holds records.
                    if (variantCollection.SourceVariantCollection.Count > 0)
                    {
                        UpdateVariantCollectionForGet(lstVariantWI, variantCollection.SourceVariantCollection);
                    }
                    if (variantCollection.TargetVariantCollection.Count > 0)
                    {
                        UpdateVariantCollectionForGet(lstVariantWI, variantCollection.TargetVariantCollection);
                    }

                }
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "GetVariantCore");
                throw;
            }
            catch (Exception)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "GetVariantCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetVariantCore");
            return variantCollection;
        }

        /// <summary>
        /// Before the records are deleted, the item's own variants that share its group are
        /// regrouped under the item's id. For example, deleting 17 while it sits in group VG5 moves
        /// its VG5 descendants to VG17. The regrouping runs only for a positive id, while the
        /// delete runs for any id.
        /// </summary>
        private OperationResult DeleteVariantCore(int variantWorkItemId, VariantFetchLevel variantFetchLevel)
        {
            DebugLogger.LogStart("VariantManagementRepository", "DeleteVariantCore");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed, null);


            try
            {
                if (variantWorkItemId > 0)
                {
                    OperationResult opgetvariantCollection = mVariantMongoController.GetVariantInfo(variantWorkItemId, Variant_Management.Variant.COLLECTION_NAME);
                    if (opgetvariantCollection != null || opgetvariantCollection.OperationStatus == OperationStatusTypes.Success)
                    {
                        VariantCollection variantCollection = opgetvariantCollection.Tag as VariantCollection;
                        if (variantCollection != null && variantCollection.SourceVariantCollection.Count > 0)
                        {
                            string oldVg = variantCollection.SourceVariantCollection[0].VariantGroup;
                            UpdateVariantGroups(variantWorkItemId, oldVg, string.Format("VG{0}", variantWorkItemId));
                        }
                    }
                }

                // The fetch level is passed through to DeleteVariants; a missing or unsuccessful
                // result becomes a fault with status 259.
                operationResult = mVariantMongoController.DeleteVariants(variantWorkItemId, variantFetchLevel, Variant_Management.Variant.COLLECTION_NAME);
                if (operationResult == null || operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    string strDetails = operationResult.Message;
                    throw new WebFaultException<ExceptionDetails>(
                             new ExceptionDetails() { Details = strDetails, Status = 259 }, HttpStatusCode.InternalServerError);
                }

            }
            catch (WebFaultException<ExceptionDetails>)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "DeleteVariantCore");
                throw;
            }
            catch (Exception)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "DeleteVariantCore");
                throw;
            }

            DebugLogger.LogEnd("VariantManagementRepository", "DeleteVariantCore");
            return operationResult;
        }

        /// <summary>
        /// Walks the TargetVariantCollection of workItemId and, for each record whose group equals
        /// variantGroupToSearch, sets the replacement, recurses into that record's target work
        /// item, and only then saves the record. A failed lookup at any depth raises status 259.
        /// </summary>
        private void UpdateVariantGroups(int workItemId, string variantGroupToSearch, string variantGroupToReplace = null)
        {
            DebugLogger.LogStart("VariantManagementRepository", "UpdateVariantGroups");
            try
            {
                OperationResult opResultAlreadyExist = mVariantMongoController.GetVariantInfo(workItemId, Variant_Management.Variant.COLLECTION_NAME);
                if (opResultAlreadyExist == null || opResultAlreadyExist.OperationStatus != OperationStatusTypes.Success)
                {
                    string strDetails = opResultAlreadyExist.Message;
                    throw new WebFaultException<ExceptionDetails>(
                          new ExceptionDetails() { Details = strDetails, Status = 259 }, HttpStatusCode.InternalServerError);
                }

                VariantCollection lstVariantCollection = opResultAlreadyExist.Tag as VariantCollection;
                if (lstVariantCollection != null)
                {
                    foreach (var item in lstVariantCollection.TargetVariantCollection)
                    {
                        if (item.VariantGroup == variantGroupToSearch)
                        {
                            // With no replacement given, the first matching record fixes it as
                            // "VG" plus that record's target id. The parameter is reassigned, so
                            // later matches in this loop and every deeper call reuse that same
                            // value.
                            if (string.IsNullOrEmpty(variantGroupToReplace))
                            {
                                variantGroupToReplace = string.Format("VG{0}", item.TargetWorkItem.WorkItemId);
                            }
                            item.VariantGroup = variantGroupToReplace;
                            UpdateVariantGroups(item.TargetWorkItem.WorkItemId, variantGroupToSearch, variantGroupToReplace);
                            mVariantMongoController.UpdateVariantInfo(item, Variant_Management.Variant.COLLECTION_NAME);
                        }

                    }
                }
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "UpdateVariantGroups");
                throw;
            }
            catch (Exception)
            {
                DebugLogger.LogEnd("VariantManagementRepository", "UpdateVariantGroups");
                throw;
            }

            DebugLogger.LogEnd("VariantManagementRepository", "UpdateVariantGroups");

        }
        #endregion
    }
}
