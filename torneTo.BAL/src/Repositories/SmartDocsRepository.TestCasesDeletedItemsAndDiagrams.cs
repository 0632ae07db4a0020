/*
 * Builds the test-case, deleted-item, type and diagram data that the smart docs repository uses
 * when it loads, filters and copies documents. Sections or meta infos of the test case type are
 * turned into id lists and fetched in one batch from mPersistenceServer. Items missing from the
 * server, or whose type the template lacks, become read-only placeholder sections. Matching
 * filters split sections into kept and deleted sets and build type arrays that line up with them,
 * with diagram-referenced items mapped to a work item type through the OnGetWorkItemType handler.
 * Nested copy walks a meta info tree depth-first and takes newly created server elements from a
 * shared list. It rewrites ids and parent paths as it goes, and creates diagram files for diagram
 * items, reading from the primary persistence server and writing to it or to
 * mSecondaryPersistenceServer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SFUtility;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using System.ServiceModel.Web;
using System.Text;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;

namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, IIndexableMongoMeta
    {
        #region Private Methods

        /// <summary>
        /// Gets the test case detail collection from section collection.
        /// </summary>
        /// <param name="smartDocsSectionFlatCollection">The smart docs section flat collection.</param>
        /// <returns>TestCaseDetailedCollection .</returns>
        private TestCaseDetailedCollection GetTestCaseDetailCollectionFromSectionCollection(SmartDocsSectionCollection smartDocsSectionFlatCollection)
        {
            // The result stays null when no section has the test case type, so callers get null
            // rather than an empty collection.
            DebugLogger.LogStart("SmartDocsRepository", "GetTestCaseDetailCollectionFromSectionCollection");
            TestCaseDetailedCollection testCaseDetailedCollection = null;

            // String.Compare with CurrentCulture is case-sensitive, so only sections whose Type
            // equals the test case constant exactly are picked.
            List<SmartDocsSection> lstTestCases = smartDocsSectionFlatCollection.FindAll(
                    x => String.Compare(x.Type, CONST_TEST_CASE_TYPE, StringComparison.CurrentCulture) == 0);
            if (lstTestCases != null && lstTestCases.Count > 0)
            {
                // Ids are made distinct so a work item that appears in several sections is fetched
                // once. Revision ids drop values of zero or less and are not deduplicated:
                // sections with ids 5, 5, 7 and revisions 0, 3, 3 give ids [5, 7] and revisions
                // [3, 3].
                List<int> workItemIds = lstTestCases.Select(meta => meta.Id).Distinct().ToList();

                List<int> revisionIds = lstTestCases.Where(meta => meta.RevisionId > 0).Select(meta => meta.RevisionId).ToList();
                if (workItemIds != null && workItemIds.Count > 0)
                {
                    // One batched server call fetches details for every selected test case at
                    // once.
                    testCaseDetailedCollection = mPersistenceServer.ServerElements.GetTestCaseCollection(workItemIds, revisionIds);
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetTestCaseDetailCollectionFromSectionCollection");
            return testCaseDetailedCollection;
        }

        /// <summary>
        /// Gets the test case detail collection from meta infos collection.
        /// </summary>
        /// <param name="lstMetaInfos">The smart docs meta infos.</param>
        /// <returns>TestCaseDetailedCollection .</returns>
        private TestCaseDetailedCollection GetTestCaseDetailCollectionFromMetaInfosCollection(List<SmartDocsMetaInfo> lstMetaInfos)
        {
            // Same steps as the section-based variant, applied to a flat list of
            // SmartDocsMetaInfo. It also returns null when no entry has the test case type.
            DebugLogger.LogStart("SmartDocsRepository", "GetTestCaseDetailCollectionFromMetaInfosCollection");
            TestCaseDetailedCollection testCaseDetailedCollection = null;

            List<SmartDocsMetaInfo> lstTestCases = lstMetaInfos.FindAll(
                    x => String.Compare(x.Type, CONST_TEST_CASE_TYPE, StringComparison.CurrentCulture) == 0);
            if (lstTestCases != null && lstTestCases.Count > 0)
            {
                List<int> workItemIds = lstTestCases.Select(meta => meta.Id).Distinct().ToList();

                // Only positive revision ids are kept. They keep duplicates, while work item ids
                // are made distinct.
                List<int> revisionIds = lstTestCases.Where(meta => meta.RevisionId > 0).Select(meta => meta.RevisionId).ToList();
                if (workItemIds != null && workItemIds.Count > 0)
                {
                    testCaseDetailedCollection = mPersistenceServer.ServerElements.GetTestCaseCollection(workItemIds,revisionIds);
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetTestCaseDetailCollectionFromMetaInfosCollection");
            return testCaseDetailedCollection;
        }

        /// <summary>
        /// Gets the server element base from array based on id.
        /// </summary>
        /// <param name="oldServerElements">The array of server element.</param>
        /// <returns>returns IServerElementBase.</returns>
        private IServerElementBase GetOldServerElement(IServerElementBase[] oldServerElements, SmartDocsSection smartDocsSectionFlat)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetOldServerElement");
            IServerElementBase oldServerElement = null;
            // Linear search that returns the first non-null element whose Id equals the section's
            // Id. It returns null for a null or empty array, or when nothing matches.
            if (oldServerElements != null && oldServerElements.Length != 0)
            {
                for (int itr = 0; itr < oldServerElements.Length; itr++)
                {
                    IServerElementBase tempServerEle = oldServerElements[itr];
                    if (tempServerEle != null && tempServerEle.Id == smartDocsSectionFlat.Id)
                    {
                        oldServerElement = tempServerEle;
                        break;
                    }
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetOldServerElement");
            return oldServerElement;
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <param name="metaInfos">The smart docs meta infos.</param>
        /// <returns>returns String[].</returns>
        private string[] GetTypes(List<SmartDocsMetaInfo> metaInfos)
        {
            // Produces exactly one entry per meta info, in input order, so index i of the result
            // belongs to metaInfos[i].
            List<string> types = new List<string>();
            foreach (SmartDocsMetaInfo smiSmartDocsMetainfo in metaInfos)
            {
                // Entries whose RefName is the diagram reference get the mapped diagram work item
                // type instead of their own Type. That mapped value is an empty string when no
                // OnGetWorkItemType handler is attached.
                if (!string.IsNullOrEmpty(smiSmartDocsMetainfo.RefName) && string.Compare(smiSmartDocsMetainfo.RefName, CONST_MR_DIAGRAM_REF, StringComparison.InvariantCulture) == 0)
                {
                    string mappedWorkitemtype = GetDiagramMappingWorkItemType(smiSmartDocsMetainfo.RefName, smiSmartDocsMetainfo.Type);
                    types.Add(mappedWorkitemtype);
                }
                else
                {
                    types.Add(smiSmartDocsMetainfo.Type);
                }
            }

            return types.ToArray();
        }

        /// <summary>
        /// Gets the deleted work Item Ids.
        /// </summary>
        /// <param name="smartDocsSectionCollection">The smart docs section.</param>
        /// <returns>returns List<int>.</returns>
        private List<int> GetDeletedWorkItemIds(SmartDocsSectionCollection smartDocsSectionCollection)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetDeletedWorkItemIds");
            List<int> deletedWorkItemIds=new List<int>();
            // An exception is logged and whatever ids were collected before it are still returned.
            try
            {
                if (smartDocsSectionCollection != null && smartDocsSectionCollection.Count > 0)
                {
                    foreach (var sec in smartDocsSectionCollection)
                    {
                        // A section counts as deleted when it is flagged IsDeleted, or when
                        // neither template flag confirms its type. This is the exact complement of
                        // the keep condition in ExcludeDeletedSmartDocsSection, so every section
                        // falls into exactly one of the two results.
                        if (sec.IsDeleted || (!sec.IsWiTypeChangeExistInTemplate && !sec.IsWorkItemTypedExistintemplateCaseInsensitive))
                        {
                            deletedWorkItemIds.Add(sec.Id);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetDeletedWorkItemIds");
            return deletedWorkItemIds;
        }

        /// <summary>
        /// Gets the deletedItems from metainfo.
        /// </summary>
        /// <param name="smartDocsMetaInfos">The Smart Docs Metainfos.</param>
        /// <param name="serverElementBases">The serverBaseElements.</param>
        /// <param name="smartDocsTemplate">The smart docs template.</param>
        /// <returns>returns SmartDocsSectionCollection.</returns>
        private SmartDocsSectionCollection GetDeletedItemsListFromMetaInfo(List<SmartDocsMetaInfo> smartDocsMetaInfos, IServerElementBase[] serverElementBases,SmartDocsTemplate smartDocsTemplate)
        {
            // Builds read-only placeholder sections of two kinds: items no longer on the server,
            // and items still on the server whose type is flagged as absent from the template.
            DebugLogger.LogStart("SmartDocsRepository", "GetDeletedItemsListFromMetaInfo");
            SmartDocsSectionCollection deletedCollection = new SmartDocsSectionCollection();
            try
            {
                // When the server array is null or empty, nothing is reported, even if every meta
                // info would otherwise count as missing.
                if (smartDocsMetaInfos != null && serverElementBases != null && smartDocsMetaInfos.Count > 0 && serverElementBases.Count() > 0)
                {
                    for (int i = 0; i < smartDocsMetaInfos.Count; i++)
                    {
                        SmartDocsMetaInfo metaInfo = smartDocsMetaInfos[i];
                        // A meta info counts as removed or moved when no non-null server element
                        // has its Id.
                        if (serverElementBases.ToList().Find(ele => ele != null && ele.Id == metaInfo.Id) == null)
                        {
                            // The placeholder keeps the item's position data (index, parent,
                            // level, paths) so it renders where the item was. Its Title is the
                            // delete-or-moved message, and it is marked both IsDeleted and
                            // IsReadOnly.
                            SmartDocsSection deleteItem = new SmartDocsSection()
                            {
                                Id = metaInfo.Id,
                                UniqueId = metaInfo.UniqueId,
                                Index = metaInfo.Index,
                                ParentId = metaInfo.ParentId,
                                ParentPath = metaInfo.ParentPath,
                                Title = CONST_WORKITEM_DELETE_OR_MOVED_MSG,
                                Description = string.Empty,
                                IndentString = metaInfo.IndentString,
                                Level = metaInfo.Level,
                                ParentIndex = metaInfo.ParentIndex,
                                ParentTypePath = metaInfo.ParentTypePath,
                                HeadingLevelClass = this.GetHeadingLevelClassName(metaInfo.Level),
                                IsDeleted = true,
                                IsReadOnly = true,
                                Type = metaInfo.Type,
                                RevisionId = metaInfo.RevisionId,
                                IsGhostLink = metaInfo.IsGhostLink
                            };
                            deletedCollection.Add(deleteItem);
                        }
                        else if(!metaInfo.WorkItemTypeExistInTemplate)
                        {
                            bool isItemNotInTemplate = true;
                            // The template node found through ParentTypePath can overrule the
                            // flag. If its wiType equals the item's Type after lowering both, the
                            // item is treated as present and gets no placeholder.
                            SmartDocsTemplateDataItem tempItem = this.GetChildrenHierarchy(metaInfo.ParentTypePath, smartDocsTemplate, null, "", null);
                            if (tempItem != null && !string.IsNullOrEmpty(tempItem.wiType) && string.Compare(tempItem.wiType.ToLower(), metaInfo.Type.ToLower(), StringComparison.CurrentCulture) == 0)
                            {
                                isItemNotInTemplate = false;
                            }
                            if (isItemNotInTemplate)
                            {
                                // This placeholder has an empty title and does not set IsDeleted.
                                // IsWiTypeChangeExistInTemplate copies
                                // WorkItemTypeExistInTemplate, which is false on this branch.
                                // ParentPath goes through GetCompatibleParentPath only when
                                // ParentId is above 0, using the first list entry's Id as the root
                                // id. LastChildId is the UniqueId of the last child, or "0" when
                                // Children is null or empty.
                                SmartDocsSection deleteItem = new SmartDocsSection()
                                {
                                    UniqueId = metaInfo.UniqueId,
                                    Id = metaInfo.Id,
                                    Description = string.Empty,
                                    Index = metaInfo.Index,
                                    ParentId = metaInfo.ParentId,
                                    ParentPath = metaInfo.ParentId > 0 ? this.GetCompatibleParentPath(metaInfo.ParentPath, smartDocsMetaInfos[0].Id.ToString()) : metaInfo.ParentPath,
                                    Title = string.Empty,
                                    Type = metaInfo.Type,
                                    IndentString = metaInfo.IndentString,
                                    Level = metaInfo.Level,
                                    LastChildId = (metaInfo.Children == null ? "0" : (metaInfo.Children.Count > 0 ? metaInfo.Children[metaInfo.Children.Count - 1].UniqueId : "0")),
                                    ParentIndex = metaInfo.ParentIndex,
                                    ParentTypePath = metaInfo.ParentTypePath,
                                    SectionHierarchy = null,
                                    HeadingLevelClass = this.GetHeadingLevelClassName(metaInfo.Level),
                                    IsReadOnly = true,
                                    TypeGuid = metaInfo.TypeGuid,
                                    RefName = metaInfo.RefName,
                                    Properties = null,
                                    RevisionId = metaInfo.RevisionId,
                                    IsGhostLink = metaInfo.IsGhostLink,
                                    IsWiTypeChange =metaInfo.IsWiTypeChange,
                                    IsWiTypeChangeExistInTemplate=metaInfo.WorkItemTypeExistInTemplate,
                                };
                            deletedCollection.Add(deleteItem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the placeholders built so far are still returned.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetDeletedItemsListFromMetaInfo");
            return deletedCollection;
        }

        /// <summary>
        /// Walks a meta info tree in pre-order and appends a placeholder for every node whose type
        /// is flagged as missing from the template. Server presence is not checked, the root id
        /// comes from the caller, and UpdateId is also copied. The shared collection receives each
        /// parent's placeholder before its descendants'.
        /// </summary>
        private void GetSmartDocSectionInfosTypeNotExitInTemplate(SmartDocsMetaInfo metaInfo, string rootItemId,ref SmartDocsSectionCollection collection)
        {
            try
            {
                if (metaInfo != null)
                {
                    if (!metaInfo.WorkItemTypeExistInTemplate)
                    {
                        SmartDocsSection deleteItem = new SmartDocsSection()
                        {
                            UniqueId = metaInfo.UniqueId,
                            Id = metaInfo.Id,
                            Description = string.Empty,
                            Index = metaInfo.Index,
                            ParentId = metaInfo.ParentId,
                            ParentPath = metaInfo.ParentId > 0 ? this.GetCompatibleParentPath(metaInfo.ParentPath, rootItemId) : metaInfo.ParentPath,
                            Title = string.Empty,
                            Type = metaInfo.Type,
                            IndentString = metaInfo.IndentString,
                            Level = metaInfo.Level,
                            LastChildId = (metaInfo.Children == null ? "0" : (metaInfo.Children.Count > 0 ? metaInfo.Children[metaInfo.Children.Count - 1].UniqueId : "0")),
                            ParentIndex = metaInfo.ParentIndex,
                            ParentTypePath = metaInfo.ParentTypePath,
                            SectionHierarchy = null,
                            HeadingLevelClass = this.GetHeadingLevelClassName(metaInfo.Level),
                            IsReadOnly = true,
                            TypeGuid = metaInfo.TypeGuid,
                            RefName = metaInfo.RefName,
                            Properties = null,
                            RevisionId = metaInfo.RevisionId,
                            UpdateId= metaInfo.UpdateId,
                            IsGhostLink = metaInfo.IsGhostLink,
                            IsWiTypeChange = metaInfo.IsWiTypeChange,
                            IsWiTypeChangeExistInTemplate = metaInfo.WorkItemTypeExistInTemplate,
                        };
                        collection.Add(deleteItem);
                    }
                    // Children are visited even when the parent's type is in the template, so a
                    // missing-type node deep under an accepted parent is still collected.
                    if (metaInfo.Children != null && metaInfo.Children.Count > 0)
                    {
                        foreach (var childMetaInfo in metaInfo.Children)
                        {
                            GetSmartDocSectionInfosTypeNotExitInTemplate(childMetaInfo, rootItemId, ref collection);
                        }
                     }
                  }
             }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        ///  Exclude Deleted Smart Docs Section.
        /// </summary>
        /// <param name="smartDocsSectionCollection">The Smart docs section collection.</param>
        /// <returns>returns SmartDocsSectionCollection.</returns>
        private SmartDocsSectionCollection ExcludeDeletedSmartDocsSection(SmartDocsSectionCollection smartDocsSectionCollection)
        {
            // Keeps only non-deleted sections whose type is confirmed in the template by either
            // flag. The two branches are exclusive per section, so no section is added twice.
            DebugLogger.LogStart("SmartDocsRepository", "ExcludeDeletedSmartDocsSection");
            SmartDocsSectionCollection deletedCollection = new SmartDocsSectionCollection();
            try
            {
                if (smartDocsSectionCollection != null && smartDocsSectionCollection.Count > 0)
                {
                    foreach (var sec in smartDocsSectionCollection)
                    {
                        if (!sec.IsDeleted && sec.IsWiTypeChangeExistInTemplate)
                        {
                            deletedCollection.Add(sec);
                        }
                        else if(!sec.IsDeleted && sec.IsWorkItemTypedExistintemplateCaseInsensitive)
                        {
                            deletedCollection.Add(sec);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "ExcludeDeletedSmartDocsSection");
            return deletedCollection;
        }

        /// <summary>
        /// Exclude Deleted types.
        /// </summary>
        /// <param name="sections">The Smart docs section collection.</param>
        /// <returns>returns string[].</returns>
        private string[] ExcludeDeletedWorkItemTypes(List<SmartDocsSection> sections)
        {
            // The three branches use the same keep rule as ExcludeDeletedSmartDocsSection, so the
            // result has one type per kept section, in the same order.
            DebugLogger.LogStart("SmartDocsRepository", "ExcludeDeletedWorkItemTypes");
            List<string> types = new List<string>();
            foreach (SmartDocsSection sec in sections)
            {
                // Diagram mapping applies only when IsWiTypeChangeExistInTemplate is true. A
                // diagram section kept through the case-insensitive flag alone reaches the third
                // branch and keeps its raw Type.
                if (!string.IsNullOrEmpty(sec.RefName) && !sec.IsDeleted && sec.IsWiTypeChangeExistInTemplate && string.Compare(sec.RefName, CONST_MR_DIAGRAM_REF, StringComparison.InvariantCulture) == 0)
                {
                    string mappedWorkitemtype = GetDiagramMappingWorkItemType(sec.RefName, sec.Type);
                    types.Add(mappedWorkitemtype);
                }
                else if (!sec.IsDeleted && sec.IsWiTypeChangeExistInTemplate)
                {
                    types.Add(sec.Type);
                }
                else if (!sec.IsDeleted && sec.IsWorkItemTypedExistintemplateCaseInsensitive)
                {
                    types.Add(sec.Type);
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "ExcludeDeletedWorkItemTypes");
            return types.ToArray();
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <param name="sections">The list of sections.</param>
        /// <returns>Returns string[].</returns>
        private string[] GetTypes(List<SmartDocsSection> sections, ICollection<string> workitemTypes = null)
        {
            // Passing workitemTypes lets repeated callers skip the server query. When it is null,
            // the list is loaded from mPersistenceServer once per call.
            List<string> types = new List<string>();
            if (workitemTypes == null)
            {
                workitemTypes = mPersistenceServer.GetWorkitemTypes(null, true, false);
            }
            foreach (SmartDocsSection sec in sections)
            {
                // Diagram-referenced sections take the mapped diagram type, and all others go
                // through the server type lookup. Each section yields exactly one entry.
                if (!string.IsNullOrEmpty(sec.RefName) && string.Compare(sec.RefName, CONST_MR_DIAGRAM_REF, StringComparison.InvariantCulture) == 0)
                {
                    string mappedType = GetDiagramMappingWorkItemType(sec.RefName, sec.Type);
                    types.Add(mappedType);
                }
                else
                {
                    string workItemType = sec.Type;
                    string serverWorkItemType = GetServerTypeFromWorkItemTypes(workItemType, workitemTypes);
                    // The section's own Type is replaced only when the lookup yields a non-empty
                    // name. Otherwise it is kept as is.
                    if (!string.IsNullOrEmpty(serverWorkItemType))
                    {
                        workItemType = serverWorkItemType;
                    }
                    types.Add(workItemType);
                }
            }
            return types.ToArray();
        }

        /// <summary>
        /// Sets the all properties value except system and created fields.
        /// </summary>
        /// <param name="serverElement">IServerElement object.</param>
        /// <param name="oldServerElement">IServerElementBase object.</params>
        /// <param name="testCaseDetailedCollection">TestCaseDetailedCollection </params>
        private void SetAllFieldsValue(IServerElement serverElement, IServerElementBase oldServerElement, TestCaseDetailedCollection testCaseDetailedCollection = null)
        {
            // Copies values from the old element to the new one by matching property
            // ReferenceName. Properties that are not editable on the old side, the title and the
            // created or changed fields are skipped.
            DebugLogger.LogStart("SmartDocsRepository", "SetAllFieldsValue");
            if (serverElement != null && oldServerElement != null)
            {
                string originalPropName = null;
                string newPropName = null;
                // The admin panel read-only configuration is read once per call, using the
                // "collectionId" server setting, and reused for every property.
                Feature readOnlySection = CommonUtility.GetReadOnlyFieldsFromAdminPanelReadOnlySection(this.mPersistenceServer.ServerSettings.Settings["collectionId"] as string);
                for (int original = 0; original < oldServerElement.Properties.Count; original++)
                {
                    // The try is per property, so one failing field is logged and the remaining
                    // fields are still copied.
                    try
                    {
                        originalPropName = oldServerElement.Properties[original].ReferenceName;
                        if (!oldServerElement.Properties[original].IsEditable || originalPropName == CONST__WI_FIELD_SYSTEM_TITLE || originalPropName == "System.CreatedBy" || originalPropName == "System.CreatedDate" || originalPropName == "System.ChangedDate" || originalPropName == "System.ChangedBy")
                        {
                            continue;
                        }
                        for (int newelemt = 0; newelemt < serverElement.Properties.Count; newelemt++)
                        {
                            newPropName = serverElement.Properties[newelemt].ReferenceName;
                            if (originalPropName == newPropName)
                            {
                                IServerElementProperty dataItem = serverElement.Properties[newelemt];
                                // Fields listed in the admin read-only section, or not editable on
                                // the new element, stop the inner search and are left unchanged.
                                if (this.IsFieldExistsInReadOnlySectionFromAdminPanel(dataItem, serverElement, readOnlySection))
                                {
                                    break;
                                }
                                if (!serverElement.Properties[newelemt].IsEditable)
                                {
                                    DebugLogger.LogInfo("SetAllFieldsValue Continue : new WorkItemId = " + serverElement.Id.ToString() + " Property Name = " + newPropName + "Is not editable");
                                    break;
                                }
                                if (String.Compare(serverElement.Type, CONST_TEST_CASE_TYPE, StringComparison.CurrentCulture) == 0)
                                {
                                    // Test case steps are never copied as a raw value. The new
                                    // element is saved first, and only if the save reports Success
                                    // are steps rebuilt from the detailed info whose TestCaseID
                                    // equals the old element's Id.
                                    if (String.Compare(newPropName, "Microsoft.VSTS.TCM.Steps", StringComparison.CurrentCulture) == 0)
                                    {
                                        if (testCaseDetailedCollection != null && testCaseDetailedCollection.Count > 0)
                                        {
                                            if (serverElement.Save(true).OperationStatus == OperationStatusTypes.Success)
                                            {
                                                TestCaseDetailedInfo smiTestCaseDetailedInfo = testCaseDetailedCollection.Find(x => x.TestCaseID == oldServerElement.Id);
                                                if (smiTestCaseDetailedInfo == null)
                                                {
                                                    break;
                                                }
                                                CreateTescaseSteps(serverElement, null, smiTestCaseDetailedInfo);
                                            }
                                        }
                                        // This break runs whether or not steps were created, so
                                        // the Steps field is never assigned directly.
                                        break;
                                    }
                                    else if (String.Compare(newPropName, CONST_WI_FIELD_CLOSEDBY_REF_NAME, StringComparison.CurrentCulture) == 0 || String.Compare(newPropName, CONST_WI_FIELD_CLOSEDATE_REF_NAME, StringComparison.CurrentCulture) == 0 || String.Compare(newPropName, CONST_WI_FIELD_ACTIVATEBY_REF_NAME, StringComparison.CurrentCulture) == 0 || String.Compare(newPropName, CONST_WI_FIELD_ACTIVATEDATE_REF_NAME, StringComparison.CurrentCulture) == 0 || String.Compare(newPropName, CONST_WI_FIELD_STATECHANGEDATE_REF_NAME, StringComparison.CurrentCulture) == 0)
                                    {
                                        // For test cases, the closed, activated and state-change
                                        // fields keep the new element's values. continue goes on
                                        // scanning and usually finds no second property with the
                                        // same name.
                                        continue;
                                    }
                                    else
                                    {
                                        serverElement.Properties[newelemt].Value = oldServerElement.Properties[original].Value;
                                        break;
                                    }
                                }
                                else
                                {
                                    // For any type other than test case, the first property with a
                                    // matching reference name receives the old value.
                                    serverElement.Properties[newelemt].Value = oldServerElement.Properties[original].Value;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "SetAllFieldsValue");
        }

        /// <summary>
        /// Generate smartdocs data on performing copy as nestedworkitem and save on tfs
        /// </summary>
        /// <param name="smartDocsMetaInfos">The smart docs metainfo.</param>
        /// <param name="serverElementList">The list of server elements.</param>
        /// <param name="linkDictionary">The link dictionary.</param>
        private void GenerateNestedCopyWorkItem(SmartDocsMetaInfo smartDocsMetaInfos, List<IServerElement> serverElementList, Dictionary<SmartDocsMetaInfo, List<SmartDocsMetaInfo>> linkDictionary, List<int> duplicatesElemIds, bool isChangeProject = false)
        {
            // Recursively pairs each meta info node with a newly created server element, rewrites
            // the node's id, wires up its children and creates its diagram file. The meta info
            // tree and serverElementList are both changed in place.
            DebugLogger.LogStart("SmartDocsRepository", "GenerateNestedCopyWorkItem");
            try
            {
                string defaultWorkItemType = smartDocsMetaInfos.Type;
                // With no elements left in the pool, this node and all of its descendants are left
                // untouched.
                if(serverElementList.Count>0)
                {
                    if (!string.IsNullOrEmpty(smartDocsMetaInfos.RefName) && string.Compare(smartDocsMetaInfos.RefName, CONST_MR_DIAGRAM_REF, StringComparison.InvariantCulture) == 0)
                    {
                        defaultWorkItemType = GetDiagramMappingWorkItemType(smartDocsMetaInfos.RefName, smartDocsMetaInfos.Type);
                    }

                    // Elements are matched by type only, taking the first remaining one. Example:
                    // Requirement 1 with children Task 2 and Task 3, against the list [Req 101,
                    // Task 102, Task 103], gives 1→101, 2→102 and 3→103, so list order and
                    // traversal order decide the pairing.
                    IServerElement serverElement = serverElementList.ToList().Find(ele => ele != null && ele.Type == defaultWorkItemType);
                    if (serverElement != null)
                    {
                        int oldId = smartDocsMetaInfos.Id;
                        int newId = serverElement.Id;
                        // The diagram title is formatted from the new element's title and new id.
                        string diagramTitle = string.Format(CONST_DIAGRAM_NAME_FORMAT, serverElement.Title, newId);
                        smartDocsMetaInfos.Id = newId;
                        // Removing the matched element ensures no later node can claim it.
                        // Overwriting Id in place makes the caller's tree carry the new ids.
                        serverElementList.Remove(serverElement);
                        if (!string.IsNullOrEmpty(smartDocsMetaInfos.RefName) && string.Compare(smartDocsMetaInfos.RefName, CONST_MR_DIAGRAM_REF, StringComparison.InvariantCulture) == 0)
                        {
                            try
                            {

                                // The diagram is built from the content stored under the old id
                                // and bound to the new work item id.
                                this.CreateDiagramFileAndBindWithWorkItem(diagramTitle, defaultWorkItemType, oldId, newId, areaPath: "", isChangeProject: isChangeProject);
                            }
                            catch (WebFaultException<ExceptionDetails> ex)
                            {
                                // A fault is tolerated only when the new id appears in
                                // duplicatesElemIds and the fault detail's Status is 54. Then it
                                // is logged. Every other fault is rethrown.
                                if (ex.Detail != null && duplicatesElemIds != null && duplicatesElemIds.Exists(item => item == newId))
                                {
                                    if (ex.Detail.Status == 54)
                                    {
                                        DebugLogger.LogInfo("File have duplicate diagram work item and Work item id is" + newId.ToString());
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
                        if (smartDocsMetaInfos.Children != null && smartDocsMetaInfos.Children.Count > 0)
                        {
                            foreach (SmartDocsMetaInfo smiChildSmartDocsMetaInfo in smartDocsMetaInfos.Children)
                            {
                                // Records each child under its parent meta info in linkDictionary,
                                // creating the list on first use. When the dictionary is null,
                                // nothing is recorded but the recursion still runs.
                                if (linkDictionary != null && linkDictionary.ContainsKey(smartDocsMetaInfos))
                                {
                                    linkDictionary[smartDocsMetaInfos].Add(smiChildSmartDocsMetaInfo);
                                }
                                else if (linkDictionary != null)
                                {
                                    linkDictionary.Add(smartDocsMetaInfos, new List<SmartDocsMetaInfo>() { smiChildSmartDocsMetaInfo });
                                }
                                // The child is re-parented before recursing, so grandchildren
                                // build on the updated path. Example: parent ParentPath "P" and
                                // new id 101 give the child ParentPath "P/101".
                                smiChildSmartDocsMetaInfo.ParentId = newId;
                                smiChildSmartDocsMetaInfo.ParentPath = string.Format("{0}/{1}", smartDocsMetaInfos.ParentPath, newId);
                                // Children are copied with IsWiTypeChange cleared.
                                smiChildSmartDocsMetaInfo.IsWiTypeChange = false;
                                GenerateNestedCopyWorkItem(smiChildSmartDocsMetaInfo, serverElementList, linkDictionary, duplicatesElemIds, isChangeProject);
                            }

                        }

                    }

                }

            }
            catch (Exception ex)
            {
                // Logs and rethrows, so a failure at any depth propagates through, and is logged
                // at, every level above it.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("SmartDocsRepository", "GenerateNestedCopyWorkItem");
                throw ex;
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GenerateNestedCopyWorkItem");
        }

        #endregion Private Methods

        /// <summary>
        /// Gets the work item type mapped to the diagram satellite.
        /// </summary>
        /// <param name="refName">The satellite reference name.</param>
        /// <param name="workItemType">The work item type.</param>
        /// <returns>The mapped work item type.</returns>
        public string GetDiagramMappingWorkItemType(string refName, string workItemType)
        {
            // Returns an empty string unless refName is the diagram reference and an
            // OnGetWorkItemType handler is attached. In that case the handler is asked for the
            // work item type of the diagram type constant.
            DebugLogger.LogStart("SmartDocsRepository", "GetDiagramMappingWorkItemType");
            string mappedWorkItemType = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(refName) && string.Compare(refName, CONST_MR_DIAGRAM_REF, StringComparison.InvariantCulture) == 0 && OnGetWorkItemType != null)
                {
                    mappedWorkItemType = OnGetWorkItemType(CONST_DIAGRAM_TYPE);
                }
            }
            catch (Exception ex)
            {
                // Handler errors are logged, the end marker is written, and the exception is
                // rethrown to the caller.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("SmartDocsRepository", "GetDiagramMappingWorkItemType");
                throw ex;
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetDiagramMappingWorkItemType");
            return mappedWorkItemType;
        }

        /// <summary>
        /// Creates the diagram file and binds it with the work item.
        /// </summary>
        /// <param name="title">The diagram title.</param>
        /// <param name="workItemType">The work item type.</param>
        /// <param name="oldId">The source work item id.</param>
        /// <param name="newId">The new work item id.</param>
        /// <param name="savedContent">The diagram content to use.</param>
        /// <param name="areaPath">The area path.</param>
        /// <param name="isChangeProject">Whether the file goes to the secondary project.</param>
        /// <returns>True when the file was created.</returns>
        private bool CreateDiagramFileAndBindWithWorkItem(string title, string workItemType, int oldId, int newId, string savedContent = "", string areaPath = "", bool isChangeProject = false)
        {
            // Content precedence is savedContent when non-empty, then the old item's existing
            // content when longer than one character, then the blank diagram template.
            bool isCreated = false;
            string diagramContent = new SFDiagramAPI().GetDiagramBlankTemplateData();
            string fileType = FileType.Diagram.ToString();
            ResourceRepository resourceRepository = new ResourceRepository(mPersistenceServer, fileType, null, null);
            ResourceRepository secondaryResourceRepository = null;
            if (isChangeProject)
            {
                // The secondary repository is built only for a change of project. Existing content
                // is still read from the primary repository.
                secondaryResourceRepository = new ResourceRepository(mSecondaryPersistenceServer, fileType, null, null);
            }
            string existingContent = GetScItemContent(oldId, resourceRepository, fileType);
            // Stored content of zero or one character counts as absent, and the blank template is
            // used instead.
            if (existingContent.Length > 1)
            {
                diagramContent = existingContent;
            }
            if (!string.IsNullOrEmpty(savedContent))
            {
                diagramContent = savedContent;
            }
            // The chosen content is encoded as UTF-8 into a stream that is disposed after the
            // upload.
            using (Stream contentStream = new MemoryStream(Encoding.UTF8.GetBytes(diagramContent)))
            {
                ScFileItem fileItem;
                // The file goes into the root folder "/" under the given title, bound to the new
                // work item id as a string, in either the primary or the secondary repository.
                if (!isChangeProject)
                {
                    fileItem = resourceRepository.AddFile(title, "/", fileType, contentStream, workItemType, string.Empty, false, true, newId.ToString(), "", areaPath, "", "", "", true, default(Guid), false);
                }
                else
                {
                    fileItem = secondaryResourceRepository.AddFile(title, "/", fileType, contentStream, workItemType, string.Empty, false, true, newId.ToString(), "", areaPath, "", "", "", true, default(Guid), false);
                }
                // The method returns true only when AddFile returns an item. Exceptions are not
                // caught here, which lets GenerateNestedCopyWorkItem inspect a WebFaultException.
                if (fileItem != null)
                {
                    isCreated = true;
                }
            }
            return isCreated;
        }
    }
}
