/*
 * Copies one section of a stored document version into new work items. The version's section tree
 * is read, flattened and pruned of deleted sections, and one work item per flat section is
 * batch-created on the primary or secondary persistence server, chosen by isChangeProject. Each
 * item's fields are filled from the section data or from the source work items, and the items are
 * batch-saved; failed saves are retried by SetMandatoryFieldsAndSave. A meta-info tree rooted at
 * the first created item is then returned, after links, attachments and source links are added.
 * Throughout, serverElements and workItemsCreated stay index-aligned with the flat section list,
 * and every replacement is written back by index.
 */
using HtmlAgilityPack;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using MongoDB.Bson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using System.Xml;
namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, IIndexableMongoMeta
    {
        /// <summary>
        /// Returns null when smartDocsFile is null or when no work item is created. wisCache is
        /// appended to, not replaced, with every saved element, duplicates included. Any exception
        /// is logged and rethrown to the caller.
        /// </summary>
        private SmartDocsMetaInfo GenerateCopyWorkItemsFromSection(CopyFileParams copyFileParams, SmartDocsFile smartDocsFile, bool isChangeProject, ref List<IServerElement> wisCache)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GenerateCopyWorkItemsFromSection");
            SmartDocsMetaInfo returnSectionInfo = null;
            try
            {
                if (smartDocsFile != null)
                {
                    // The version content is loaded as a tree. The tree is kept for building the
                    // result and for walking children, while the flat copy below drives creation
                    // and field filling.
                    SmartDocsSection sectionFromRawData = GetDocumentVersionContent(copyFileParams.FilePath, copyFileParams.VersionId, smartDocsFile);

                    // The flat list's order is the order in which work items are created and
                    // paired with sections by position.
                    SmartDocsSectionCollection sectionCollection = GetSmartDocsSectionFlatCollectionFromHierarchy(sectionFromRawData);

                    // Pruning the tree only happens when deleted work item ids are reported. The
                    // flat list is filtered further down in every case.
                    var deletedItems = GetDeletedWorkItemIds(sectionCollection);
                    if (deletedItems != null && deletedItems.Count > 0)
                    {
                        // A section is dropped when it is deleted or when its
                        // IsWiTypeChangeExistInTemplate value is false, so the same rule covers
                        // both deleted items and type changes the template has no match for.
                        List<SmartDocsSection> itemtoremove = sectionCollection.FindAll(item => item.IsDeleted == true || item.IsWiTypeChangeExistInTemplate == false);
                        if (itemtoremove != null && itemtoremove.Count > 0)
                        {
                            SmartDocsSection parentOfItemToRemove = null;
                            SmartDocsSection itemtobeRemoved;
                            foreach (SmartDocsSection item in itemtoremove)
                            {
                                // The match is looked up in the tree because the flat list holds
                                // separate entries. An item with no tree match, or with no parent
                                // that has children, such as the root, stays in the tree.
                                itemtobeRemoved = FindSectionItem(item, sectionFromRawData);
                                if (itemtobeRemoved != null)
                                {
                                    parentOfItemToRemove = FindSectionParent(item, sectionFromRawData);
                                    if (parentOfItemToRemove != null && parentOfItemToRemove.Childrens != null && parentOfItemToRemove.Childrens.Count > 0)
                                    {
                                        // Removing the node from its parent's Childrens keeps the
                                        // later walk over sectionFromRawData.Childrens from
                                        // building meta-info for removed sections.
                                        parentOfItemToRemove.Childrens.Remove(itemtobeRemoved);
                                        SmartDocsSectionCollection tempObj = new SmartDocsSectionCollection();
                                        // tempObj only fills the ref parameter and is never read
                                        // again. The call is made for what it does to the parent
                                        // after one child is gone.
                                        UpdateSiblingsSectionInfo(parentOfItemToRemove, ref tempObj);
                                    }
                                }
                            }
                        }
                    }
                    // The tree pruning above leaves the flat list unchanged, so it is filtered
                    // here separately. Without this, work items would be created for deleted
                    // sections.
                    sectionCollection = ExcludeDeletedSmartDocsSection(sectionCollection);
                    // These are ids that occur more than once in the flat list. For example, ids
                    // [10, 20, 10] give duplicateIds [10], and hasDuplicateEntries becomes true.
                    List<int> duplicateIds = (from x in sectionCollection
                                              group x by x.Id into g
                                              where g.Count() > 1
                                              select g.Key).ToList();

                    bool hasDuplicateEntries = sectionCollection.GroupBy(x => x.Id).Any(g => g.Count() > 1);

                    // The count of types is later compared with the count of successful creations.
                    // The copy is aborted when the two differ, so one type per flat section is
                    // expected.
                    var arTypes = GetTypes(sectionCollection.ToList<SmartDocsSection>());

                    var options = new Dictionary<string, string> { };
                    // With isChangeProject the items are created in the secondary (target) server.
                    // Later calls in this method pick the same server by the same flag, so all
                    // saves, creations and lookups stay on one server.
                    var workItemCreateResults = !isChangeProject ? mPersistenceServer.ServerElements.BatchCreate(arTypes.ToList(), options) :
                        mSecondaryPersistenceServer.ServerElements.BatchCreate(arTypes.ToList(), options);
                    List<IServerElementBase> workItemsCreated = new List<IServerElementBase>();
                    // Only successful results whose Tag is an IServerElementBase are collected. A
                    // failure with status 218 stops the copy with a permission message. Other
                    // failures are skipped here and are caught by the count check below.
                    foreach (var itemResult in workItemCreateResults)
                    {
                        if (itemResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            var workItem = itemResult.Tag;
                            if (workItem is IServerElementBase)
                            {
                                IServerElementBase wiToSave = workItem as IServerElementBase;
                                if (wiToSave != null)
                                {
                                    workItemsCreated.Add(wiToSave);
                                }
                            }
                        }
                        else
                        {
                            ExceptionDetails ex = itemResult.Tag as ExceptionDetails;
                            if (ex != null && ex.Status == 218)
                            {
                                ex.Details = "TF237111: The current user does not have permissions to save work items under the specified area path";
                                ex.Status = 218;
                                throw new WebFaultException<ExceptionDetails>(ex, HttpStatusCode.InternalServerError);
                            }
                        }

                    }

                    if (workItemsCreated != null && workItemsCreated.Count > 0)
                    {
                        var serverElements = workItemsCreated.Cast<IServerElement>().ToList();
                        // A missing creation would shift the positional pairing between sections
                        // and elements. The whole copy therefore fails with status 188 instead of
                        // giving wrong titles to the wrong items.
                        if (workItemsCreated.Count != arTypes.Count())
                        {
                            string details = $"Clone cannot be created due to invalid data.";
                            throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = details, Status = 188 }, HttpStatusCode.InternalServerError);
                        }

                        // The comparison is culture-sensitive and exact. Any other TypeOfCopy
                        // value means copying from the source work items, which are fetched just
                        // below.
                        bool isCopyFromSmartDocsFields = string.Compare(copyFileParams.TypeOfCopy, "Smart Docs fields", StringComparison.CurrentCulture) == 0;

                        IServerElementBase[] smartDocsServerElementCollection = null;
                        if (!isCopyFromSmartDocsFields)
                        {
                            // The source items are fetched only for distinct ids. Lookups later
                            // match them by Id, not by position.
                            int[] virtualIds = sectionCollection.Select(sec => sec.Id).Distinct().ToArray<int>();
                            smartDocsServerElementCollection = GetSmartDocsServerElementCollection(virtualIds);
                        }

                        // toDuplicateIndexes maps a duplicated id to the position of its first
                        // occurrence. fromDuplicateIndexes maps each later position to that id.
                        // For ids [10, 20, 10] this gives to {10: 0} and from {2: 10}.
                        Dictionary<int, int> fromDuplicateIndexes = new Dictionary<int, int>();
                        Dictionary<int, int> toDuplicateIndexes = new Dictionary<int, int>();
                        TestCaseDetailedCollection tcCollection = GetTestCaseDetailCollectionFromSectionCollection(sectionCollection);

                        for (int count = 0; count < serverElements.Count; count++)
                        {
                            // The section is paired with the created element by position, which is
                            // why the count check above must pass first.
                            SmartDocsSection smartDocsSectionFlat = sectionCollection[count];
                            if (duplicateIds.Count > 0)
                            {
                                // List.Find returns 0 when nothing matches, so a result greater
                                // than 0 means this section's id is in duplicateIds. An id of 0 or
                                // below is never handled as a duplicate.
                                int isDuplicate = duplicateIds.Find(dup => dup == smartDocsSectionFlat.Id);
                                if (isDuplicate > 0)
                                {
                                    if (toDuplicateIndexes.Count > 0)
                                    {
                                        // A repeated occurrence is recorded and skipped, so its
                                        // element gets no title or fields. It is later replaced by
                                        // the element made for the first occurrence.
                                        if (toDuplicateIndexes.ContainsKey(isDuplicate))
                                        {
                                            fromDuplicateIndexes.Add(count, isDuplicate);
                                            continue;
                                        }
                                        else
                                        {
                                            // The first occurrence is recorded and then processed
                                            // normally. Both branches that add to
                                            // toDuplicateIndexes do the same thing.
                                            toDuplicateIndexes.Add(isDuplicate, count);
                                        }
                                    }
                                    else
                                    {
                                        toDuplicateIndexes.Add(isDuplicate, count);
                                    }
                                }

                            }
                            IServerElement serverElementCreated = serverElements[count];

                            serverElementCreated.Title = smartDocsSectionFlat.Title;

                            // Moving to another project also resets the iteration path on the
                            // target. It defaults to TargetProjectName and uses the parent path of
                            // the first iteration root node when that path is present.
                            if (isChangeProject)
                            {
                                this.mSecondaryPersistenceServer.SetTeamFieldValue(serverElementCreated);
                                var nodes = isChangeProject ? this.mSecondaryPersistenceServer.GetIterationRootNodes(copyFileParams.AccessTokenKey) : this.mPersistenceServer.GetIterationRootNodes(copyFileParams.AccessTokenKey);
                                string defaultIterationPath = copyFileParams.TargetProjectName;
                                if (nodes != null && nodes.Count > 0 && nodes[0] != null && nodes[0].ParentNode != null && nodes[0].ParentNode.Path != null)
                                {
                                    defaultIterationPath = nodes[0].ParentNode.Path;
                                }
                                serverElementCreated.IterationPath = defaultIterationPath;
                            }
                            else
                            {
                                this.mPersistenceServer.SetTeamFieldValue(serverElementCreated);
                            }

                            // In this mode the values come from the stored section data rather
                            // than from the live source item.
                            if (isCopyFromSmartDocsFields)
                            {
                                SetWorkItemValues(smartDocsSectionFlat, smartDocsFile.Template, null, serverElementCreated, null);

                                SetDisplayFieldsValue(smartDocsSectionFlat, serverElementCreated, null, null);

                                // The section's plain Description is copied only when the section
                                // carries no properties. Otherwise the description is left to the
                                // property-based setters above.
                                if (smartDocsSectionFlat.Properties == null || smartDocsSectionFlat.Properties.Count == 0)
                                {
                                    serverElementCreated.Description = smartDocsSectionFlat.Description;
                                }

                                // Steps are rebuilt only for test-case items whose section holds a
                                // Steps or Parameters property that the new item also has, and for
                                // which a test case detail exists with the section's id. The item
                                // is saved first, and steps are created only when that early save
                                // succeeds.
                                if (string.Compare(serverElementCreated.Type, CONST_TEST_CASE_TYPE, StringComparison.CurrentCulture) == 0
                                    && tcCollection != null && tcCollection.Count > 0 && smartDocsSectionFlat.Properties != null
                                    && smartDocsSectionFlat.Properties.Count > 0)
                                {
                                    WorkItemProperties prop = smartDocsSectionFlat.Properties.Find(p => p.ReferenceName == "Microsoft.VSTS.TCM.Steps" || p.ReferenceName == "Microsoft.VSTS.TCM.Parameters");
                                    if (prop != null && !String.IsNullOrEmpty(prop.ReferenceName) && serverElementCreated.Properties.Contains(prop.ReferenceName))
                                    {
                                        TestCaseDetailedInfo tcInfo = tcCollection.Find(x => x.TestCaseID == smartDocsSectionFlat.Id);
                                        if (tcInfo != null && serverElementCreated.Save(true).OperationStatus == OperationStatusTypes.Success)
                                        {
                                            CreateTescaseSteps(serverElementCreated, null, tcInfo);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (smartDocsServerElementCollection != null)
                                {
                                    if (smartDocsServerElementCollection.Length > 0)
                                    {
                                        // The source item is matched by the section id.
                                        // actualWorkItemFromDb is null when no fetched item has
                                        // that id, and it is passed on as it is.
                                        IServerElementBase actualWorkItemFromDb = smartDocsServerElementCollection.ToList<IServerElementBase>().Find(ele => ele != null && ele.Id == smartDocsSectionFlat.Id);
                                        SetAllFieldsValue(serverElementCreated, actualWorkItemFromDb, tcCollection);
                                    }
                                }
                            }

                            // The area path is set after the fields are copied, so a given
                            // AreaPath replaces any area path copied from the section or the
                            // source item.
                            if (copyFileParams != null && String.IsNullOrEmpty(copyFileParams.AreaPath) == false)
                            {
                                DebugLogger.LogInfo("Area Path set on workitem Id " + serverElementCreated.Id);
                                serverElementCreated.AreaPath = copyFileParams.AreaPath;
                            }
                        }
                        OperationResult[] workItemSaveResult;
                        List<int> savedIndexes = null;
                        if (hasDuplicateEntries)
                        {
                            // savedIndexes holds the positions whose Title is not string.Empty.
                            // This keeps out the duplicate slots skipped above, as long as their
                            // Title is still empty, so the batch holds one element per distinct
                            // id.
                            savedIndexes = Enumerable.Range(0, serverElements.Count).Where(i => serverElements[i].Title != string.Empty).ToList();
                            var duplicateRemovedServerElements = savedIndexes.Select(i => serverElements[i]).ToList();
                            workItemSaveResult = !isChangeProject ? mPersistenceServer.ServerElements.BatchSave(duplicateRemovedServerElements, false) :
                            mSecondaryPersistenceServer.ServerElements.BatchSave(duplicateRemovedServerElements, false);
                        }
                        else
                        {
                            workItemSaveResult = !isChangeProject ? mPersistenceServer.ServerElements.BatchSave(serverElements, false) :
                            mSecondaryPersistenceServer.ServerElements.BatchSave(serverElements, false);
                        }

                        // The save results line up with the list that was saved. When everything
                        // was saved, the full lists are passed directly. Otherwise, sub-lists in
                        // the same order as savedIndexes are built, so a retry's replacements can
                        // be put back into the full lists at their original positions.
                        if (workItemSaveResult.Any(op=>op.OperationStatus == OperationStatusTypes.Failed))
                        {
                            if (savedIndexes == null)
                            {
                                SetMandatoryFieldsAndSave(workItemSaveResult, serverElements, workItemsCreated, isChangeProject, copyFileParams);
                            }
                            else
                            {
                                var savedElements = savedIndexes.Select(i => serverElements[i]).ToList();
                                var savedBases = savedIndexes.Select(i => workItemsCreated[i]).ToList();
                                SetMandatoryFieldsAndSave(workItemSaveResult, savedElements, savedBases, isChangeProject, copyFileParams);
                                // For example, with savedIndexes [0, 1] and a replacement made at
                                // sub-list position 1, the new element is written to
                                // serverElements[1] and workItemsCreated[1].
                                for (int k = 0; k < savedIndexes.Count; k++)
                                {
                                    serverElements[savedIndexes[k]] = savedElements[k];
                                    workItemsCreated[savedIndexes[k]] = savedBases[k];
                                }
                            }
                        }

                        // Each skipped duplicate slot now gets the element saved for its first
                        // occurrence. With to {10: 0} and from {2: 10}, serverElements[2] and
                        // workItemsCreated[2] both become serverElements[0], so both positions
                        // refer to one work item.
                        if (hasDuplicateEntries)
                        {
                            foreach (var dupId in toDuplicateIndexes)
                            {
                                int wi = dupId.Key;
                                int index = dupId.Value;
                                var server = serverElements[index];
                                foreach (var from in fromDuplicateIndexes)
                                {
                                    if (from.Value == wi)
                                    {
                                        serverElements[from.Key] = server;
                                        workItemsCreated[from.Key] = server;
                                    }
                                }

                            }
                        }
						if (serverElements.Count > 0)
                        {
                            // The cache is filled before the first element is removed below, so it
                            // includes the root item.
                            wisCache.AddRange(serverElements);
                            // After the duplicate slots are filled in, these are the ids that
                            // occur more than once. They are handed to the child walk along with
                            // the elements.
                            List<int> workitemIds = serverElements.GroupBy(x => x.Id)
                                .Where(g => g.Count() > 1)
                                .Select(y => y.Key)
                                .ToList();
                            ICollection<string> workItemTypes = isChangeProject ? mSecondaryPersistenceServer.GetWorkitemTypes(null) : mPersistenceServer.GetWorkitemTypes(null);
                            var firstServerElementInfo = serverElements.FirstOrDefault();
                            if (firstServerElementInfo != null)
                            {
                                // The root meta-info takes its id from the first created element
                                // and its layout fields from the root section. It has no parent,
                                // with ParentId 0 and an empty ParentPath, and its children come
                                // from the walk below.
                                returnSectionInfo = new SmartDocsMetaInfo()
                                {
                                    UniqueId = Guid.NewGuid().ToString(),
                                    Id = firstServerElementInfo.Id,
                                    LinkType = sectionFromRawData.LinkType,
                                    IndentString = sectionFromRawData.IndentString,
                                    Index = sectionFromRawData.Index,
                                    Level = sectionFromRawData.Level,
                                    ParentId = 0,
                                    ParentPath = string.Empty,
                                    Children = null,
                                    ParentIndex = sectionFromRawData.ParentIndex,
                                    ParentTypePath = sectionFromRawData.ParentTypePath,
                                    Type = sectionFromRawData.Type,
                                    TypeGuid = sectionFromRawData.TypeGuid,
                                    RefName = sectionFromRawData.RefName,
                                    IsGhostLink = sectionFromRawData.IsGhostLink
                                };

                                // The root element is removed so that the list passed to the child
                                // walk holds only the items for descendants. From here on,
                                // serverElements no longer lines up with workItemsCreated.
                                serverElements.RemoveAt(0);
                                // A root section whose RefName matches the diagram reference,
                                // compared case-sensitively with the invariant culture, also gets
                                // a diagram file. The file is named from the new item's title and
                                // id and bound to that item.
                                if (!string.IsNullOrEmpty(returnSectionInfo.RefName) && String.Compare(returnSectionInfo.RefName, CONST_MR_DIAGRAM_REF, StringComparison.InvariantCulture) == 0)
                                {
                                    string diagramName = string.Format(CONST_DIAGRAM_NAME_FORMAT, firstServerElementInfo.Title, firstServerElementInfo.Id);
                                    CreateDiagramFileAndBindWithWorkItem(diagramName, firstServerElementInfo.Type, sectionFromRawData.Id, firstServerElementInfo.Id, "", "", isChangeProject);
                                }
                            }

                            // The relation map starts with the root and an empty child list.
                            // GenerateNestedCopyWorkItem adds to it for each child section of the
                            // pruned tree.
                            Dictionary<SmartDocsMetaInfo, List<SmartDocsMetaInfo>> parentChildRelation = new Dictionary<SmartDocsMetaInfo, List<SmartDocsMetaInfo>>(){
                                {
                                    returnSectionInfo, new List<SmartDocsMetaInfo>()
                                }
                            };

                            if (sectionFromRawData.Childrens != null && sectionFromRawData.Childrens.Count > 0)
                            {
                                foreach (SmartDocsSection childrenSection in sectionFromRawData.Childrens)
                                {
                                    GenerateNestedCopyWorkItem(childrenSection, returnSectionInfo, serverElements, parentChildRelation, workitemIds, isChangeProject);
                                }
                            }
							
							 List<SmartDocsMetaInfo> metaInfoCollection = new List<SmartDocsMetaInfo>();
                            // The meta-info tree is flattened so that TaskLinksCreation gets both
                            // the parent-child map and a flat list of every node.
                            SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(returnSectionInfo, ref metaInfoCollection);

                            TaskLinksCreation(smartDocsFile, parentChildRelation, workItemTypes, workItemsCreated, metaInfoCollection);

                            // Each of the three optional steps below reuses the source items
                            // fetched earlier when there are any. Otherwise each step fetches them
                            // again by distinct section id, so up to three fetches can happen.
                            IServerElementBase[] actualWorkItemsWithAttachments = null;
                            Task taskExecutionObject = null;

                            if (copyFileParams.IsIncludeExistingAttachement)
                            {
                                if (smartDocsServerElementCollection == null || smartDocsServerElementCollection.Length == 0)
                                {
                                    int[] virtualIds = sectionCollection.Select(sec => sec.Id).Distinct().ToArray<int>();
                                    actualWorkItemsWithAttachments = GetSmartDocsServerElementCollection(virtualIds);
                                }
                                else
                                {
                                    actualWorkItemsWithAttachments = smartDocsServerElementCollection;
                                }
                                if (actualWorkItemsWithAttachments != null)
                                {
                                    // The Task returned here stays null when attachments are not
                                    // requested. It is passed to AddExistingLinks in the last
                                    // step.
                                    taskExecutionObject = AddExistingAttachments(workItemsCreated, actualWorkItemsWithAttachments.ToList<IServerElementBase>(), isChangeProject);
                                }
                            }

                            if (copyFileParams.IsLinkWithSourceWorkItem)
                            {
                                if (smartDocsServerElementCollection == null || smartDocsServerElementCollection.Length == 0)
                                {
                                    int[] virtualIds = sectionCollection.Select(sec => sec.Id).Distinct().ToArray<int>();
                                    actualWorkItemsWithAttachments = GetSmartDocsServerElementCollection(virtualIds);
                                }
                                else
                                {
                                    actualWorkItemsWithAttachments = smartDocsServerElementCollection;
                                }
                                if (actualWorkItemsWithAttachments != null)
                                {
                                    // Every new item is linked back to the item it was copied
                                    // from. The three flags are passed as false.
                                    LinkWithSourceWorkItems(workItemsCreated, actualWorkItemsWithAttachments.ToList<IServerElementBase>(), false, false, false);
                                }
                            }

                            if (copyFileParams.IsIncludeExistingLink)
                            {
                                if (smartDocsServerElementCollection == null || smartDocsServerElementCollection.Length == 0)
                                {
                                    int[] virtualIds = sectionCollection.Select(sec => sec.Id).Distinct().ToArray<int>();
                                    actualWorkItemsWithAttachments = GetSmartDocsServerElementCollection(virtualIds);
                                }
                                else
                                {
                                    actualWorkItemsWithAttachments = smartDocsServerElementCollection;
                                }
                                if (actualWorkItemsWithAttachments != null)
                                {
                                    AddExistingLinks(workItemsCreated, actualWorkItemsWithAttachments.ToList<IServerElementBase>(), taskExecutionObject);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // LogEnd is also called on the failure path, so each LogStart is matched by a
                // LogEnd on either exit.
                DebugLogger.LogEnd("SmartDocsRepository", "GenerateCopyWorkItemsFromSection");
                throw ex;
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GenerateCopyWorkItemsFromSection");
            return returnSectionInfo;
        }
        /// <summary>
        /// operationResults must be index-aligned with serverElements and elementBases. For each
        /// failed result whose Tag is a titled element, the element is saved again, with the given
        /// AreaPath if set. If that fails, a fresh element of the same type is created and filled
        /// with only the title, description and area path. On success it replaces the entry at the
        /// same index in both lists. Failed results without a titled element are left as they are.
        /// </summary>
        private void SetMandatoryFieldsAndSave(OperationResult[] operationResults, List<IServerElement> serverElements, List<IServerElementBase> elementBases, bool isChangeProject = false, CopyFileParams copyFileParams = null)
        {
            DebugLogger.LogStart("SmartDocsRepository", "SetMandatoryFieldsAndSave");
            var failedWorkItems = operationResults.ToList().FindAll(op => op.OperationStatus == OperationStatusTypes.Failed);
            if (failedWorkItems.Count > 0)
            {
                DebugLogger.LogInfo("Failed Work Items Count : " + failedWorkItems.Count);
                for (int index = 0; index < operationResults.Length; index++) {
                    // Successful entries are only logged. They are not changed.
                    if (operationResults[index].OperationStatus == OperationStatusTypes.Success)
                    {
                        IServerElement createdElement = operationResults[index].Tag as IServerElement;
                        DebugLogger.LogInfo("Create Successfull Work Item Index : " + createdElement.Id);
                    }
                    else
                    {
                        IServerElement failedElement = operationResults[index].Tag as IServerElement;
                        if (failedElement != null && !String.IsNullOrEmpty(failedElement.Title))
                        {
                            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
                            if (copyFileParams != null && !String.IsNullOrEmpty(copyFileParams.AreaPath))
                            {
                                DebugLogger.LogInfo("Area Path set on workitem Id " + failedElement.Id + "and it Area Path is = " + copyFileParams.AreaPath);
                                failedElement.AreaPath = copyFileParams.AreaPath;
                                DebugLogger.LogInfo("Area Path is = " + copyFileParams.AreaPath);
                            }
                            // Save(true) is the same save call that is used before creating test
                            // case steps in the method above.
                            operationResult = failedElement.Save(true);
                            DebugLogger.LogInfo("After Save Operation Result : " + operationResult.OperationStatus);

                            if (operationResult.OperationStatus != OperationStatusTypes.Success)
                            {
                                DebugLogger.LogInfo("Failed to save item Operation Aborted after : operationResult.OperationStatus != OperationStatusTypes.Success");
                                // The new element is created on the same server as the batch,
                                // chosen by the same flag.
                                var op = isChangeProject ? this.mSecondaryPersistenceServer.ServerElements.Create(failedElement.Type) : this.mPersistenceServer.ServerElements.Create(failedElement.Type);
                                IServerElement wiToSave = op.Tag as IServerElement;
                                if (wiToSave != null)
                                {
                                    wiToSave.Title = failedElement.Title;
                                    wiToSave.Description = failedElement.Description;
                                    if (copyFileParams != null && !String.IsNullOrEmpty(copyFileParams.AreaPath))
                                    {
                                        DebugLogger.LogInfo("Failed to save item Operation Aborted after: workitem Id " + failedElement.Id + "and it Area Path is = " + copyFileParams.AreaPath);
                                        wiToSave.AreaPath = copyFileParams.AreaPath;
                                        DebugLogger.LogInfo("Area Path is = " + copyFileParams.AreaPath);
                                    }
                                    operationResult = wiToSave.Save(true);
                                    DebugLogger.LogInfo("After Save Operation Result : " + operationResult.OperationStatus);
                                    // The replacement is written into both lists. For elements the
                                    // caller later puts back into its full lists, this is the only
                                    // way a recovered item reaches them.
                                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                                    {
                                        serverElements[index] = wiToSave;
                                        elementBases[index] = wiToSave;
                                    }
                                    else if (operationResult.OperationStatus == OperationStatusTypes.Failed)
                                    {
                                        if (operationResult.ExceptionObject != null && !String.IsNullOrEmpty(operationResult.ExceptionObject.Message))
                                        {
                                            string message = operationResult.ExceptionObject.Message;
                                            if (!string.IsNullOrEmpty(message))
                                            {
                                                // IndexOf returning 0 means the message starts with
                                                // the area-permission error code. That case is
                                                // raised with status 218, the same status the create
                                                // step uses for the permission error. Any other
                                                // message is raised with the message as its details.
                                                if (message.IndexOf("TF237111", StringComparison.CurrentCulture) == 0)
                                                {
                                                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = message, Status = 218 }, HttpStatusCode.InternalServerError);
                                                }
                                                else
                                                {
                                                    OperationResult opResult = new OperationResult(OperationStatusTypes.Failed, "Failed to save workitem.");
                                                    throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = message }, HttpStatusCode.InternalServerError);
                                                }
                                            }
                                        }
                                    }
                                    else if (operationResult.OperationStatus == OperationStatusTypes.NotFound)
                                    {
                                        OperationResult opResult = new OperationResult(OperationStatusTypes.Failed, "Failed to save workitem.");
                                        // A NotFound result from the fresh element's save stops
                                        // the copy with a generic creation failure.
                                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails { Details = "Failed To Create Work Items" }, HttpStatusCode.InternalServerError);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "SetMandatoryFieldsAndSave");
        }
    }
}
