/*
 * Copies a document's tree of work items into newly created work items and rewrites the tree to
 * point at the copies. GenerateCopyWorkItemsFromMetaInfo drives the work. It flattens the file's
 * root metadata and prunes deleted sections. It batch-creates one new element per source type on
 * the current or secondary server, fills and saves them, and then rebinds the root and its subtree
 * to the new ids. GenerateNestedCopyWorkItem attaches a section under a parent node by consuming a
 * matching element from a shared list, so the order of that list decides which copy each section
 * receives. The root metadata object is changed in place and returned, and isChangeProject selects
 * the secondary server at every server call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;

namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository : ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, IIndexableMongoMeta, IDisposable 
    {
        /// <summary>
        /// Builds one metadata node for a section under rootMetaInfo and then recurses into the
        /// section's children with the new node as parent. Each match is removed from
        /// serverElementList, so the list is shared state: two sections of the same type take
        /// successive elements of that type in list order. linkDictionary gathers every
        /// parent-to-child pair made here. A null section or an empty list adds nothing.
        /// </summary>
        private void GenerateNestedCopyWorkItem(SmartDocsSection section, SmartDocsMetaInfo rootMetaInfo, List<IServerElement> serverElementList, Dictionary<SmartDocsMetaInfo, List<SmartDocsMetaInfo>> linkDictionary, List<int> duplicatesElemIds, bool isChangeProject)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GenerateNestedCopyWorkItem");
            try
            {
                if (section != null && serverElementList.Count > 0)
                {
                    string workitemType = section.Type;
                    // Diagram sections are matched on a mapped work item type rather than their
                    // own Type. The node still records section.Type.
                    if (!string.IsNullOrEmpty(section.RefName) && string.Compare(section.RefName, CONST_MR_DIAGRAM_REF, StringComparison.InvariantCulture)==0)
                    {
                        workitemType = GetDiagramMappingWorkItemType(section.RefName, section.Type);
                    }

                    // Picks the first non-null element whose Type equals the resolved type, using
                    // an ordinal-style invariant comparison. Null entries in the list are skipped
                    // rather than failing.
                    var workItem = serverElementList.ToList().Find(ele => ele != null && string.Compare(ele.Type, workitemType, StringComparison.InvariantCulture) == 0);
                    if (workItem != null)
                    {
                        int workItemId = workItem.Id;
                        // The node gets a fresh GUID, but its Id is the new element's id, not the
                        // section's id. ParentPath starts empty and is filled in once the node is
                        // attached.
                        var node = new SmartDocsMetaInfo
                        {
                            UniqueId = Guid.NewGuid().ToString(),
                            Id = workItemId,
                            LinkType = section.LinkType,
                            IndentString = section.IndentString,
                            Index = section.Index,
                            Level = section.Level,
                            ParentId = rootMetaInfo.Id,
                            ParentPath = string.Empty,
                            Children = null,
                            ParentIndex = section.ParentIndex,
                            ParentTypePath = section.ParentTypePath,
                            Type = section.Type,
                            TypeGuid = section.TypeGuid,
                            RefName = section.RefName,
                            IsGhostLink = section.IsGhostLink
                        };
                        if (!string.IsNullOrEmpty(section.RefName) && string.Compare(section.RefName, CONST_MR_DIAGRAM_REF, StringComparison.InvariantCulture) == 0)
                        {
                            // The diagram file is named after the new element's title and id, and
                            // it is bound from the section's source id to the new id.
                            try
                            {
                                string oldDiagramFileName = string.Format(CONST_DIAGRAM_NAME_FORMAT, workItem.Title, workItemId);
                                CreateDiagramFileAndBindWithWorkItem(oldDiagramFileName, workitemType, section.Id, workItemId, string.Empty, string.Empty, isChangeProject);
                            }
                            catch (WebFaultException<ExceptionDetails> wex) 
                            {
                               // A failure is tolerated only when three things hold: the fault
                               // carries details, the new id is listed in duplicatesElemIds, and
                               // the status is the duplicate-attachment code. In that case the
                               // node is still attached below. Every other fault, including a null
                               // duplicatesElemIds, is rethrown.
                               if (wex.Detail!=null && duplicatesElemIds!=null && duplicatesElemIds.Exists(item => item == workItemId)) 
                               {
                                  if (wex.Detail.Status == (int)CopyDocumentReturns.Diagram_Create_Duplicate_attachment_Fail)
                                  {
                                       DebugLogger.LogInfo("File have duplicate diagram work item and Work item id is" + workItemId);
                                  }
                                  else
                                  {
                                     throw;
                                  }
                               }
                                else
                                {
                                    throw;
                                }
                            }
                        }
                        if (rootMetaInfo.Children == null)
                        {
                            rootMetaInfo.Children = new List<SmartDocsMetaInfo>();
                        }
                        // The path extends the parent's path. For example, parent path "/10" and
                        // parent id 42 give "/10/42".
                        node.ParentPath = string.Format("{0}/{1}", rootMetaInfo.ParentPath, rootMetaInfo.Id);
                        rootMetaInfo.Children.Add(node);
                        // Removing the element keeps it from being matched again by a later
                        // section or by the recursive calls for this section's children.
                        serverElementList.Remove(workItem);
                        // Nodes are grouped under their parent object, so all children of one
                        // parent end up in a single list.
                        if (linkDictionary.ContainsKey(rootMetaInfo))
                        {
                            linkDictionary[rootMetaInfo].Add(node);
                        }
                        else
                        {
                            linkDictionary.Add(rootMetaInfo, new List<SmartDocsMetaInfo> { node });
                        }
                        if (section.Childrens != null && section.Childrens.Count > 0)
                        {
                            foreach (var smartDoc in section.Childrens)
                            {
                                this.GenerateNestedCopyWorkItem(smartDoc, node, serverElementList, linkDictionary, duplicatesElemIds, isChangeProject);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the error and closes the log scope before rethrowing, because the closing
                // LogEnd after the try block is never reached on failure.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("SmartDocsRepository", "GenerateNestedCopyWorkItem");
                throw ex;
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GenerateNestedCopyWorkItem");
        }
        /// <summary>
        /// Returns the ids from the input that the persistence server does not report as valid. For
        /// example, input [5, 7, 9] with valid ids [5, 9] gives [7]. LINQ Except returns distinct
        /// values, so [7, 7] with 7 missing gives [7] once. A null or empty input returns an empty
        /// list without calling the server.
        /// </summary>
        private List<int> GetDeletedWorkItemIds(List<int> workItemInfoList)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetDeletedWorkItemIds");
            var deletedWorkItemIds = new List<int>();
            if (workItemInfoList != null && workItemInfoList.Count > 0)
            {
                var existingWorkItems = mPersistenceServer.GetValidWorkItemsIds(workItemInfoList);
               deletedWorkItemIds =  (from workId in workItemInfoList
                        select workId).Except(existingWorkItems).ToList();

            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetDeletedWorkItemIds");
            return deletedWorkItemIds;
        }
        /// <summary>
        /// Copies every work item referenced by the file's metadata and returns the same root
        /// object, whose Id and children have been rewritten to the copies. Successfully saved
        /// copies are appended to wisCache. When the flattened tree is empty, the root comes back
        /// unchanged.
        /// </summary>
        private SmartDocsMetaInfo GenerateCopyWorkItemsFromMetaInfo(SmartDocsFile smartDocsFile, CopyFileParams copyFileParams, bool isChangeProject, ref List<IServerElement> wisCache)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GenerateCopyWorkItemsFromMetaInfo");
            var rootMetaInfo = smartDocsFile.SmartDocsMetaInfo;
            try
            {
                var smartDocsMetaInfoCollection = new List<SmartDocsMetaInfo>();
                // Flattens the whole tree into one list. The position of a section in the section
                // list built from it is what later pairs that section with its created element.
                SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(rootMetaInfo, ref smartDocsMetaInfoCollection);
                if (smartDocsMetaInfoCollection.Count > 0)
                {
                    // Selects the fields-only path. That path uses SetWorkItemValues and display
                    // fields, while any other copy type uses SetAllFieldsValue.
                    bool isOnlyFieldToCopy = string.Compare(copyFileParams.TypeOfCopy, "Smart Docs fields", StringComparison.CurrentCulture) == 0;
                    // Despite its name, this array holds each referenced id once. It is used to
                    // fetch the source elements.
                    int[] duplicatesElemIds = smartDocsMetaInfoCollection.Select(meta => meta.Id).Distinct().ToArray();
                    // Fetch the duplicate ids
                    List<int> duplicateItemIds = smartDocsMetaInfoCollection.GroupBy(x => x.Id).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
                    // For ids [10, 20, 10], duplicateItemIds is [10] and this flag is true.
                    bool containsDuplicates = smartDocsMetaInfoCollection.GroupBy(x => x.Id).Any(g => g.Count() > 1);
                    // The source elements fetched here are reused later as the source of fields,
                    // attachments and links. They may contain nulls, which are filtered out before
                    // those later uses.
                    var wisFromTFS = GetSmartDocsServerElementCollection(duplicatesElemIds);
                    var testCaseDetailsList = GetTestCaseDetailCollectionFromMetaInfosCollection(smartDocsMetaInfoCollection);
                    var smartDocsSectionCollection = GetSmartDocsSectionCollection(smartDocsFile.Template, smartDocsMetaInfoCollection, wisFromTFS, isOnlyFieldToCopy, false, testCaseDetailsList);
                    // The list of types to create is derived from the sections before the
                    // deleted-item pruning below. Its count is later required to equal the number
                    // of created elements.
                    var sourceWorkItemTypes = ExcludeDeletedWorkItemTypes(smartDocsSectionCollection);

                    List<int> deletedWorkItemIds = GetDeletedWorkItemIds(smartDocsSectionCollection);
                    if (deletedWorkItemIds != null && deletedWorkItemIds.Count > 0)
                    {
                        // Sections that were deleted, or whose type change does not exist in the
                        // template, are detached from the tree. Each is removed from its parent's
                        // children, and the siblings are then renumbered through
                        // UpdateSiblingsMetaInfo.
                        List<SmartDocsSection> dltedOrwiTypeChangedSmartDocs = smartDocsSectionCollection.FindAll(item => item.IsDeleted || !item.IsWiTypeChangeExistInTemplate);
                        if (dltedOrwiTypeChangedSmartDocs != null && dltedOrwiTypeChangedSmartDocs.Count > 0)
                        {
                            SmartDocsMetaInfo parentMetaInfo = null;
                            SmartDocsMetaInfo currMetaInfo = null;
                            foreach (var smartDocItem in dltedOrwiTypeChangedSmartDocs)
                            {
                                currMetaInfo = FindMetaInfoItem(smartDocItem, rootMetaInfo);
                                if (currMetaInfo != null)
                                {
                                    parentMetaInfo = FindParent(smartDocItem, rootMetaInfo);
                                    if (parentMetaInfo != null && parentMetaInfo.Children != null && parentMetaInfo.Children.Count > 0)
                                    {
                                        // Removal needs both the item and its parent. Items not
                                        // found in the tree, or whose parent has no children, are
                                        // left in place.
                                        parentMetaInfo.Children.Remove(currMetaInfo);

                                        SmartDocsMetaInfoCollection lmiCachedSiblings = new SmartDocsMetaInfoCollection();
                                        UpdateSiblingsMetaInfo(parentMetaInfo, ref lmiCachedSiblings);
                                    }
                                }
                            }
                        }
                    }
                    // From here on, smartDocsSectionCollection excludes deleted sections. The
                    // index-based loop below depends on this list lining up with the created
                    // elements.
                    smartDocsSectionCollection = ExcludeDeletedSmartDocsSection(smartDocsSectionCollection);
                    var defaultValues = new Dictionary<string, string>();
                    // defaultValues is passed empty and is not read afterwards in this method.
                    var batchCreations = (isChangeProject ? mSecondaryPersistenceServer : mPersistenceServer).ServerElements.BatchCreate(sourceWorkItemTypes.ToList(), defaultValues);
                    var targetServerElements = new List<IServerElementBase>();
                    foreach (OperationResult batchCreation in batchCreations)
                    {
                        // Check for exceptions and handle them
                        if (batchCreation.OperationStatus == OperationStatusTypes.Success)
                        {
                            // Only successful results whose Tag is a server element are kept. Any
                            // other result is dropped silently here, and the count check below
                            // then rejects the whole copy.
                            if (batchCreation.Tag is IServerElementBase)
                            {
                                var operationObject = batchCreation.Tag as IServerElementBase;
                                if (operationObject != null)
                                {
                                    targetServerElements.Add(operationObject);
                                }
                            }
                        }
                        else
                        {
                            // A failed result carrying the area-path permission status stops the
                            // copy at once. Its Details text is replaced before it is thrown as an
                            // HTTP 500 fault.
                            ExceptionDetails exceptionDetails = batchCreation.Tag as ExceptionDetails;
                            if (exceptionDetails != null && exceptionDetails.Status == (int)CopyDocumentReturns.CPD_Create_Duplicate_New_CLM_TA237111_Error)
                            {
                                exceptionDetails.Details = "TF237111: The current user does not have permissions to save work items under the specified area path";
                                exceptionDetails.Status = (int)CopyDocumentReturns.CPD_Create_Duplicate_New_CLM_TA237111_Error;
                                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                            }
                        }
                    }
                    // targetServerElements is never null at this point, so this block runs
                    // whenever anything was created or requested.
                    if (targetServerElements != null && (targetServerElements.Count > 0 || sourceWorkItemTypes.Count() > 0))
                    {
                        List<IServerElement> targetServerElementsList = targetServerElements.Cast<IServerElement>().ToList();
                        // For example, requesting 4 types and getting 3 successful creations
                        // throws a CopyFile_CloneNotCreated fault before any element is filled or
                        // saved.
                        if (targetServerElementsList.Count != sourceWorkItemTypes.Count())
                        {
                            // some thing went wrong or user doesn't have enough permissions
                            throw new WebFaultException<ExceptionDetails>(new ExceptionDetails() { Details = String.Format("Clone cannot be created due to missing data."), Status = (int)CopyDocumentReturns.CopyFile_CloneNotCreated }, HttpStatusCode.InternalServerError);
                        }
                        // Fetched once, before the loop, and used only when changing project to
                        // derive the iteration path.
                        var wrapperCollection = (isChangeProject ? mSecondaryPersistenceServer : mPersistenceServer).GetIterationRootNodes(copyFileParams.AccessTokenKey);

                        Dictionary<int, int> mapFromDuplicates = new Dictionary<int, int>();
                        Dictionary<int, int> duplicateMapTo = new Dictionary<int, int>();
                        // Pairs created element i with section i by position. Only the first
                        // occurrence of a repeated source id is filled. Later occurrences are
                        // recorded and skipped, and are repointed after saving.
                        for (int i = 0; i < targetServerElementsList.Count; i++)
                        {
                            var smartDocsSectionFlat = smartDocsSectionCollection[i];
                            if(duplicateItemIds.Count> 0)
                            {
                                // List.Find returns 0 when nothing matches, so a non-positive
                                // mapOf means the section's id is not repeated. This also means an
                                // id of 0 is never treated as a duplicate.
                                var mapOf = duplicateItemIds.Find(dup => dup == smartDocsSectionFlat.Id);
                                if (mapOf > 0)
                                {
                                    if (duplicateMapTo.Count > 0)
                                    {
                                        if (duplicateMapTo.ContainsKey(mapOf))
                                        {
                                            // Trace for section ids [10, 20, 10]: at i=0,
                                            // duplicateMapTo becomes {10:0}; at i=2,
                                            // mapFromDuplicates becomes {2:10} and the element at
                                            // index 2 gets no title or fields.
                                            mapFromDuplicates.Add(i, mapOf);
                                            continue;
                                        }
                                        duplicateMapTo.Add(mapOf, i);
                                    }
                                    else
                                    {
                                        duplicateMapTo.Add(mapOf, i);
                                    }
                                }
                            }
                            var serverElement = targetServerElementsList[i];
                            serverElement.Title = smartDocsSectionFlat.Title;
                            if (isOnlyFieldToCopy)
                            {
                                // In fields-only mode, values come from the section and the
                                // template, and display fields are then taken from the matching
                                // source element.
                                SetWorkItemValues(smartDocsSectionFlat, smartDocsFile.Template, null, serverElement, null);
                                var oldServerElement = GetOldServerElement(wisFromTFS, smartDocsSectionFlat);
                                SetDisplayFieldsValue(smartDocsSectionFlat, serverElement, oldServerElement);
                                // The description is copied directly only when the section has no
                                // properties. Otherwise it is left to the property-based setters
                                // above.
                                if (smartDocsSectionFlat.Properties == null || smartDocsSectionFlat.Properties.Count == 0)
                                {
                                    serverElement.Description = smartDocsSectionFlat.Description;
                                }
                                // Test cases whose steps or parameters field is present, both on
                                // the section and on the new element, get their steps recreated
                                // from the stored test case details.
                                if (string.Compare(serverElement.Type, CONST_TEST_CASE_TYPE, StringComparison.CurrentCulture) == 0 && testCaseDetailsList != null && testCaseDetailsList.Count > 0 && smartDocsSectionFlat.Properties != null && smartDocsSectionFlat.Properties.Count > 0)
                                {
                                    var stepsField = smartDocsSectionFlat.Properties.Find(prop => prop.ReferenceName == "Microsoft.VSTS.TCM.Steps" || prop.ReferenceName == "Microsoft.VSTS.TCM.Parameters");
                                    if (stepsField != null)
                                    {
                                        if (!string.IsNullOrEmpty(stepsField.ReferenceName) && serverElement.Properties.Contains(stepsField.ReferenceName))
                                        {
                                            var testCaseItem = testCaseDetailsList.Find(x => x.TestCaseID == smartDocsSectionFlat.Id);
                                            if (testCaseItem != null)
                                            {
                                                // save the testcase workitems
                                                var saveResult = serverElement.Save(true);
                                                // The test case is saved before its steps are
                                                // created, and steps are created only when that save
                                                // succeeds. A failed save leaves the element without
                                                // steps and does not stop the loop.
                                                if (saveResult.OperationStatus == OperationStatusTypes.Success)
                                                {
                                                    CreateTescaseSteps(serverElement, null, testCaseItem);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {

                                // In full-copy mode, every field is copied from the source
                                // element. When no source element is found, the copy keeps only
                                // its title.
                                var oldServerElement = GetOldServerElement(wisFromTFS, smartDocsSectionFlat);
                                if (oldServerElement != null)
                                {
                                    SetAllFieldsValue(serverElement, oldServerElement, testCaseDetailsList);
                                }
                            }

                            if (isChangeProject)
                            {
                                mSecondaryPersistenceServer.SetTeamFieldValue(serverElement);
                                // The iteration path defaults to the target project name. It is
                                // replaced by the first iteration root's parent path only when
                                // every link in that chain is non-null.
                                string iterationPath = copyFileParams.TargetProjectName;

                                if (wrapperCollection != null && wrapperCollection.Count > 0 && wrapperCollection[0] != null && wrapperCollection[0].ParentNode != null && wrapperCollection[0].ParentNode.Path != null)
                                {
                                    iterationPath = wrapperCollection[0].ParentNode.Path;
                                }
                                serverElement.IterationPath = iterationPath;
                            }
                            else
                            {
                                mPersistenceServer.SetTeamFieldValue(serverElement);
                            }
                            // A caller-supplied area path overrides whatever the team field
                            // setting assigned, for both same-project and cross-project copies.
                            if (copyFileParams != null && !String.IsNullOrEmpty(copyFileParams.AreaPath))
                            {
                                DebugLogger.LogInfo("Area Path set on workitem Id " + serverElement.Id);
                                serverElement.AreaPath = copyFileParams.AreaPath;
                                DebugLogger.LogInfo("Area Path is " + copyFileParams.AreaPath);
                            }
                            DebugLogger.LogInfo("Iteration Path is " + serverElement.IterationPath);
                        }
                        OperationResult[] operationResults;
                       if (containsDuplicates)
                        {
                            // With duplicates present, only elements whose Title is not the empty
                            // string are saved. The loop above set Title only on the elements it
                            // did not skip.
                            var targetServerObjects = targetServerElementsList.FindAll(ele=>ele.Title != string.Empty);
                            operationResults = (isChangeProject ? mSecondaryPersistenceServer : mPersistenceServer).ServerElements.BatchSave(targetServerObjects, false);
                        }
                        else
                        {
                            operationResults = (isChangeProject ? mSecondaryPersistenceServer : mPersistenceServer).ServerElements.BatchSave(targetServerElementsList, false);
                        }

                        bool toCheck = operationResults.Any(op => op.OperationStatus == OperationStatusTypes.Failed);                                                                        
                        DebugLogger.LogInfo("Is any work item failed to saved " + toCheck.ToString());
                        if (toCheck)
                        {
                            DebugLogger.LogInfo("SmartDocsRepository -- GenerateCopyWorkItemsFromMetaInfo -- item failed to save");
                            // When any save failed, the failed results and both element lists are
                            // handed to SetMandatoryFieldsAndSave for another attempt.
                            SetMandatoryFieldsAndSave(operationResults, targetServerElementsList, targetServerElements, isChangeProject, copyFileParams);
                        }
                        if (containsDuplicates)
                        {
                            foreach(var  fromDuplicate in duplicateMapTo)
                            {
                                int theId = fromDuplicate.Key;
                                int dupIndex = fromDuplicate.Value;
                                var srvElm = targetServerElementsList[dupIndex];
                                foreach (var duplicateData in mapFromDuplicates)
                                {
                                    if (duplicateData.Value == theId)
                                    {
                                        // Continuing the trace, position 2 in both lists now holds
                                        // the element from position 0. Both sections therefore map
                                        // to one saved work item with one id.
                                        targetServerElementsList[duplicateData.Key] = srvElm;
                                        targetServerElements[duplicateData.Key] = srvElm;
                                    }
                                }

                            }
                        }
                        if (targetServerElementsList.Count > 0)
                        {
                            // The cache receives the list including the root element, before the
                            // root is removed below. Repointed duplicates are added once per
                            // position.
                            wisCache.AddRange(targetServerElementsList);
                            // After repointing, a repeated source id shows up here as the same new
                            // id appearing more than once.
                            List<int> duplicatesIdsForMap = targetServerElementsList.GroupBy(x => x.Id).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
                            // Create the rootNode
                            int rootId = rootMetaInfo.Id;
                            string rootname = string.Empty;
                            string roottype = string.Empty;
                            var sourceProjectWorkItemTypeCollection = (isChangeProject ? mSecondaryPersistenceServer : mPersistenceServer).GetWorkitemTypes(null);
                            // The first created element becomes the new root. The root metadata
                            // takes its id, while rootId keeps the old id for the diagram binding.
                            var rootWorkItem = targetServerElementsList.FirstOrDefault();
                            if (rootWorkItem != null)
                            {
                                rootMetaInfo.Id = rootWorkItem.Id;
                                rootname = string.Format(CONST_DIAGRAM_NAME_FORMAT, rootWorkItem.Title, rootWorkItem.Id);
                                roottype = rootWorkItem.Type;
                                // Removing the root element leaves only child candidates in the
                                // list that is passed down the tree.
                                targetServerElementsList.RemoveAt(0);
                            }

                            if (!string.IsNullOrEmpty(rootMetaInfo.RefName) && string.Compare(rootMetaInfo.RefName, CONST_MR_DIAGRAM_REF, StringComparison.InvariantCulture) == 0)
                            {
                                CreateDiagramFileAndBindWithWorkItem(rootname, roottype, rootId, rootWorkItem.Id, string.Empty, string.Empty, isChangeProject);
                            }

                            // Create meta collection
                            var metaCollection = new Dictionary<SmartDocsMetaInfo, List<SmartDocsMetaInfo>>
                            {
                                {rootMetaInfo, new List<SmartDocsMetaInfo>()}
                            };
                            // Create the node under root
                            if (rootMetaInfo.Children != null && rootMetaInfo.Children.Count > 0)
                            {
                                // The root's entry in metaCollection was added just above, so each
                                // child is appended to that existing list.
                                foreach (var node in rootMetaInfo.Children)
                                {
                                    if (metaCollection.ContainsKey(rootMetaInfo))
                                    {
                                        metaCollection[rootMetaInfo].Add(node);
                                    }
                                    else
                                    {
                                        metaCollection.Add(rootMetaInfo, new List<SmartDocsMetaInfo> { node });
                                    }
                                    // Children are re-parented to the new root id. Their
                                    // ParentPath becomes "/" plus that id; for example, new root
                                    // 512 gives "/512".
                                    node.ParentId = rootMetaInfo.Id;
                                    node.ParentPath = string.Format("/{0}", rootMetaInfo.Id);
                                    node.IsWiTypeChange = false;
                                    // This call passes the child node, the remaining created
                                    // elements, the link map and the ids that repeat among the
                                    // copies.
                                    GenerateNestedCopyWorkItem(node, targetServerElementsList, metaCollection, duplicatesIdsForMap, isChangeProject);
                                }
                            }
                            // Create the links
                            var smartDocsFlatMetaCollection = new List<SmartDocsMetaInfo>();
                            // The tree is flattened again after rebinding, so link creation sees
                            // the new ids.
                            SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(rootMetaInfo, ref smartDocsFlatMetaCollection);
                            TaskLinksCreation(smartDocsFile, metaCollection, sourceProjectWorkItemTypeCollection, targetServerElements, smartDocsFlatMetaCollection);
                            Task attachWork = null;
                            if (copyFileParams.IsIncludeExistingAttachement)
                            {
                                // Null source elements are dropped before each optional step.
                                // Applying the filter more than once leaves the array unchanged.
                                wisFromTFS = wisFromTFS.Where(x => x != null).ToArray();
                                attachWork = AddExistingAttachments(targetServerElements, wisFromTFS.ToList<IServerElementBase>(), isChangeProject); 
                            }
                            if (copyFileParams.IsLinkWithSourceWorkItem)
                            {
                                wisFromTFS = wisFromTFS.Where(x => x != null).ToArray();
                                LinkWithSourceWorkItems(targetServerElements, wisFromTFS.ToList<IServerElementBase>(), false, false);
                            }
                            if (copyFileParams.IsIncludeExistingLink)
                            {
                                wisFromTFS = wisFromTFS.Where(x => x != null).ToArray();
                                // The attachment task, which is null when attachments are not
                                // copied, is handed to the link step.
                                AddExistingLinks(targetServerElements, wisFromTFS.ToList<IServerElementBase>(), attachWork);
                            }                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("SmartDocsRepository", "GenerateCopyWorkItemsFromMetaInfo");
                throw ex;
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GenerateCopyWorkItemsFromMetaInfo");
            // This is the same object as smartDocsFile.SmartDocsMetaInfo, so the file's metadata
            // already reflects the copies.
            return rootMetaInfo;
        }

        /// <summary>
        /// Returns true when the admin read-only configuration lists a field with the same name as
        /// defaultField and that entry applies to the new item's type or to the any-type marker. A
        /// null or empty configuration returns false.
        /// </summary>
        private bool IsFieldExistsInReadOnlySectionFromAdminPanel(IServerElementProperty defaultField, IServerElement newWorkItem, Feature readOnlyFields)
        {
            DebugLogger.LogStart("SmartDocsRepository", "IsFieldExistsInReadOnlySectionFromAdminPanel");
            bool IsFieldExists = false;
            if (readOnlyFields != null && readOnlyFields.ConfigField != null && readOnlyFields.ConfigField.Count > 0)
            {
                readOnlyFields.ConfigField.ForEach(field =>
                {
                    if (string.Compare(field.Name, defaultField.Name, StringComparison.CurrentCulture) == 0 && field.Others != null && field.Others.Count > 0)
                    {
                        // Matching uses culture-sensitive comparison. ForEach visits every
                        // configured field even after a match, and any later match leaves the
                        // result true.
                        if (field.Others.Find(o => string.Compare(o.Value, newWorkItem.Type, StringComparison.CurrentCulture) == 0) != null || field.Others.Find(o => string.Compare(o.Value, CONST_WORKITEM_TYPE_ANY, StringComparison.CurrentCulture) == 0) != null)
                        {
                            IsFieldExists = true;
                        }
                    }
                });
            }
            DebugLogger.LogEnd("SmartDocsRepository", "IsFieldExistsInReadOnlySectionFromAdminPanel");
            return IsFieldExists;
        }
    }
}
