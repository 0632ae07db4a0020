/*
 * Builds and checks the section tree of a generated document from a tree of linked work items.
 * CreateDocumentSubItems walks the work-item tree depth-first and matches each id against the
 * fetched server elements. It checks each element's type against the rule GetTemplateRuleItem
 * finds for its type path, then appends a numbered SmartDocsMetaInfo child to its parent. Link
 * settings are recorded in a dictionary that the whole recursion shares. The other helpers collect
 * ids and allowed types, report duplicated or missing work items, and rebuild a meta-info tree
 * from stored sections. Several helpers log and swallow exceptions and return a default, while the
 * parent-id and section helpers log and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;

namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, IIndexableMongoMeta
    {
        #region Private Methods

        /// <summary>
        /// Adds one child to root for workItemDetails and recurses through its Links, so a call on
        /// the document root builds the whole subtree. A work item with no matching IServerElement
        /// is skipped together with all of its links. linksDictionary maps each parent element to
        /// the link settings of its children. An entry for root must already exist, because the
        /// lookup below uses its Value directly.
        /// </summary>
        private void CreateDocumentSubItems(SmartDocsMetaInfo root, IServerElementBase[] serverElementBases, WorkItemRestApi workItemDetails,
            SmartDocsTemplate smartDocsTemplate, ref Dictionary<IServerElement, Dictionary<IServerElement, DataTemplateLinkInfo>> linksDictionary, bool isTemplateRuleEnable = false)
        {
            // The match is by Id only. An entry that is found but is not an IServerElement becomes
            // null through the cast and is treated the same as not found.
            IServerElement serverElement = serverElementBases.ToList().Find(new System.Predicate<IServerElementBase>(delegate (IServerElementBase ele)
            { return ele.Id == workItemDetails.Id; })) as IServerElement;
            if (serverElement != null)
            {
                // The type path grows from the root. For example, root path "/Epic" and type
                // "Feature" give "/Epic/Feature", which selects the template rule for this level.
                string parentTypePath = string.Format(@"{0}/{1}", root.ParentTypePath, serverElement.Type);
                var templateRuleItem = GetTemplateRuleItem(parentTypePath, smartDocsTemplate);

                // GetTemplateRuleItem falls back to the deepest matched ancestor, so a differing
                // wiType means this type was not found under its parent's rule. The comparison is
                // invariant-culture and case-sensitive. A mismatch stops the whole build with an
                // HTTP 500 fault carrying the rule-violation status. When there is no rule item,
                // nothing is checked.
                if (isTemplateRuleEnable && templateRuleItem != null)
                {
                    if (string.Compare(templateRuleItem.wiType, serverElement.Type, StringComparison.InvariantCulture) != 0)
                    {
                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails()
                        {
                            Details = "Template rules are not follow in this hierarchy: " + " " + parentTypePath,
                            Status = (int)WAStatusCode.SmartDocs_Template_Rule_Violate
                        }, HttpStatusCode.InternalServerError);
                    }
                }

                int index;

                // Every branch yields Children.Count + 1: a null or empty list gives 1, and two
                // existing children give 3. Indexes are one-based positions among siblings.
                if (root.Children == null) //It is first child.
                {
                    index = 1;
                }
                else
                {
                    index = root.Children.Count;
                    if (index == 0)
                    {
                        index = 1;
                    }
                    else
                    {
                        index = index + 1;
                    }
                }

                // Dotted outline number. For example, root IndentString "2.1" and index 3 give
                // "2.1.3".
                var level = string.Format("{0}.{1}", root.IndentString, index);
                // A root with Index 0 gives the child the bare index as IndentString, so top-level
                // sections read "1", "2" and so on, and sets ParentIndex to 1. Level is 1 when the
                // root's ParentIndex is 0 and otherwise comes from the dotted string. UniqueId is
                // a new GUID on every call.
                SmartDocsMetaInfo docItem = new SmartDocsMetaInfo()
                {
                    UniqueId = Guid.NewGuid().ToString(),
                    Id = workItemDetails.Id,
                    Type = serverElement.Type,
                    LinkType = workItemDetails.LinkType,
                    ParentId = root.Id,
                    Index = index,
                    IndentString = root.Index == 0 ? index.ToString() : level,
                    ParentIndex = root.Index == 0 ? 1 : root.Index,
                    Level = root.ParentIndex == 0 ? 1 : GetLevelFromIndentString(level),
                    ParentPath = string.Format(@"{0}/{1}", root.ParentPath, root.Id),
                    ParentTypePath = parentTypePath
                };
                // Children is created only here, after the index has been computed, so the new
                // item lands last, at the position its index names.
                if (root.Children == null)
                {
                    root.Children = new List<SmartDocsMetaInfo>();
                }
                root.Children.Add(docItem);

                // The per-parent dictionary is found by matching the parent's Id, not by object
                // identity, and the first matching entry wins.
                Dictionary<IServerElement, DataTemplateLinkInfo> linkInfo = linksDictionary.FirstOrDefault(key => key.Key.Id == root.Id).Value;
                // childLinks come from the matching template rule when there is one.
                // alternativeLinks are the template-wide alternates, and defaultLink is the link
                // type the item was attached with.
                DataTemplateLinkInfo dataTemplateLinkInfo = new DataTemplateLinkInfo()
                {
                    defaultLink = workItemDetails.LinkType,
                    childLinks = templateRuleItem != null ? templateRuleItem.linkTypes : null,
                    alternativeLinks = smartDocsTemplate.AlternateLinkType
                };
                // Merge rule for a child seen more than once under this parent: a null entry is
                // replaced, and so is an entry with no child links, no alternative link and no
                // default link. Any populated entry keeps its first settings.
                if (linkInfo.ContainsKey(serverElement))
                {

                    var value = linkInfo[serverElement];
                    if (value == null) // Add if key does not have value
                    {
                        linkInfo[serverElement] = dataTemplateLinkInfo;
                    }
                    else //If we already having the value then check Null values first and if found then add value to key.
                    {
                        if ((value.childLinks == null || value.childLinks.Count == 0) && (string.IsNullOrEmpty(value.alternativeLinks) && string.IsNullOrEmpty(value.defaultLink)))
                        {
                            linkInfo[serverElement] = dataTemplateLinkInfo;
                        }
                    }
                }
                else
                {
                    linkInfo.Add(serverElement, dataTemplateLinkInfo);
                }

                // Before recursing, an entry keyed by this element is created so that the child
                // call's lookup by docItem.Id, which equals serverElement.Id, finds a dictionary
                // to write into. The check sits inside the loop, but only the first pass adds the
                // entry.
                if (workItemDetails.Links != null && workItemDetails.Links.Count > 0)
                {
                    foreach (WorkItemRestApi item in workItemDetails.Links)
                    {
                        if (!linksDictionary.ContainsKey(serverElement))
                        {
                            linksDictionary.Add(serverElement, new Dictionary<IServerElement, DataTemplateLinkInfo>());
                        }
                        // docItem becomes the root for the children, so their paths, indent
                        // strings and levels extend this item's.
                        CreateDocumentSubItems(docItem, serverElementBases, item, smartDocsTemplate, ref linksDictionary, isTemplateRuleEnable);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when a file is found at the document's target path. Null input, or any
        /// exception from the lookup, yields false, and the exception is logged.
        /// </summary>
        private bool CheckFileAlreadyExist(DocumentDetailsRestApi documentDetails)
        {
            bool Done = false;
            if (documentDetails != null)
            {
                try
                {
                    string FolderPath = string.Empty;
                    // Folder "/" yields "/DocName" plus the extension, and any other folder yields
                    // "/Folder/DocName" plus the extension. For example, Folder "Specs" and
                    // DocName "Plan" give "/Specs/Plan" followed by CONST_SMART_DOC_EXTENSION.
                    if (documentDetails.Folder == @"/")
                    {
                        FolderPath = string.Format(@"/{0}{1}", documentDetails.DocName, CONST_SMART_DOC_EXTENSION);
                    }
                    else
                    {
                        FolderPath = string.Format(@"/{0}/{1}{2}", documentDetails.Folder, documentDetails.DocName, CONST_SMART_DOC_EXTENSION);
                    }

                    ISourceControlFile folderResource = mResourceRepository.GetFileWithoutId(FolderPath);
                    if (folderResource != null) //It means folder already exist.
                    {
                        Done = true;
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            }
            return Done;
        }

        /// <summary>
        /// Returns false at the first IServerElement whose Type is not in the allowed list;
        /// List.Contains is case-sensitive here. Entries that are not IServerElement are ignored,
        /// and an empty array passes.
        /// </summary>
        private bool TemplateValidation(IServerElementBase[] serverElementBases, List<string> workItemTypesFromTemplate)
        {
            bool result = true;

            foreach (var ele in serverElementBases)
            {
                if ((ele is IServerElement serverElement) && !workItemTypesFromTemplate.Contains(serverElement.Type))
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Pre-order walk: a node's id is added before the ids of its links. For example, 1 with
        /// links 2 (which links 3) and 4 gives [1, 2, 3, 4]. Repeated ids are kept, and ids is
        /// appended to, never cleared.
        /// </summary>
        private void GetWorkItemIds(WorkItemRestApi workItemDetails, List<int> ids)
        {
            ids.Add(workItemDetails.Id);
            if (workItemDetails.Links != null && workItemDetails.Links.Count > 0)
            {
                foreach (WorkItemRestApi item in workItemDetails.Links)
                {
                    GetWorkItemIds(item, ids);
                }
            }

        }

        /// <summary>
        /// GetWorkItemTypesFromTemplate
        /// This function used to return all allowed WorkItems which are defined in template rules.
        /// If any sections are created without validation rule infront of it then those work item types are excesive.
        /// If there is no template rule defined then simply return all allowed work item types of a project from TFS.
        /// </summary>
        /// <param name="smartDocsTemplate"></param>
        /// <returns></returns>
        private List<string> GetWorkItemTypesFromTemplate(SmartDocsTemplate smartDocsTemplate, string wiType = null)
        {
            List<string> workItemTypes = new List<string>();
            if (smartDocsTemplate != null && !string.IsNullOrEmpty(smartDocsTemplate.RootWI))
            {
                // RootWI is added first and without a case check; the recursive walk below will
                // not add it again in another casing.
                workItemTypes.Add(smartDocsTemplate.RootWI);
            }
            // With mappings, types come from the template tree. Otherwise, including for a null
            // template, the list is replaced by the project's work item types from the persistence
            // server, which drops the RootWI added above.
            if (smartDocsTemplate != null && smartDocsTemplate.WIMappings != null && smartDocsTemplate.WIMappings.Count > 0)
            {
                if (smartDocsTemplate.WIMappings != null && smartDocsTemplate.WIMappings.Count > 0)
                {
                    foreach (SmartDocsTemplateItem item in smartDocsTemplate.WIMappings)
                    {
                        if (item != null)
                        {
                            GetWorkItemTypeRecursively(item, workItemTypes);
                        }
                    }
                }

            }
            else
            {
                workItemTypes = mPersistenceServer.GetWorkitemTypes(null, false, false).ToList();
            }

            // Add WorkItmeType always in alloed list because We already added it in document in root so that WorkItemType need to add.
            if (!string.IsNullOrEmpty(wiType) && !workItemTypes.Exists(delegate (string x) { return x.ToLower() == wiType.ToLower(); }))
            {
                // Matching ignores case through ToLower, so "Bug" is not added when "bug" is
                // already present.
                workItemTypes.Add(wiType);
            }
            return workItemTypes;
        }

        /// <summary>
        /// GetWorkItemTypeRecursively
        /// This function will return all WorkItem type which mentioned in template root level.
        /// </summary>
        /// <param name="templateItem"></param>
        /// <param name="workItemTypes"></param>
        private void GetWorkItemTypeRecursively(SmartDocsTemplateItem templateItem, List<string> workItemTypes)
        {
            // De-duplication ignores case through ToLower, so the first casing seen is the one
            // kept.
            if (!workItemTypes.Exists(delegate (string x) { return x.ToLower() == templateItem.wiType.ToLower(); }))
            {
                workItemTypes.Add(templateItem.wiType);
            }

            // Each direct link's type is added here, and the method recurses only into links that
            // have links of their own. The recursive call re-checks that link's type, already
            // present, and then handles its children. For example, Epic -> Feature -> Story adds
            // Epic and Feature here and Story in the call for Feature.
            if (templateItem.links != null && templateItem.links.Count > 0)
            {
                foreach (SmartDocsTemplateItem item in templateItem.links)
                {
                    if (!workItemTypes.Exists(delegate (string x) { return x.ToLower() == item.wiType.ToLower(); }))
                    {
                        workItemTypes.Add(item.wiType);
                    }

                    if (item.links != null && item.links.Count > 0)
                    {
                        GetWorkItemTypeRecursively(item, workItemTypes);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the template rule item for a type path. It returns null when the path is empty
        /// or the template has no mappings. On an exception it logs and returns whatever item was
        /// built so far.
        /// </summary>
        private SmartDocsTemplateDataItem GetTemplateRuleItem(string parentTypePath, SmartDocsTemplate smartDocsTemplate)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetTemplateRuleItem");

            SmartDocsTemplateDataItem smartDocsTemplateDataItem = null;
            try
            {
                if (!string.IsNullOrEmpty(parentTypePath) && smartDocsTemplate != null
                    && smartDocsTemplate.WIMappings != null && smartDocsTemplate.WIMappings.Count > 0)
                {
                    Numbering numbering = smartDocsTemplate.Numbering;
                    List<SmartDocsTemplateItem> wiMappings = smartDocsTemplate.WIMappings.ToList();
                    // The path "/" returns a synthetic root item whose links hold a copy of each
                    // top-level mapping.
                    if (string.Compare(parentTypePath, "/", StringComparison.CurrentCulture) == 0)
                    {
                        smartDocsTemplateDataItem = new SmartDocsTemplateDataItem()
                        {
                            TemplateType = CONST_TEMPLATE_CUSTOM_TYPE
                        };
                        foreach (var item in wiMappings)
                        {
                            if (smartDocsTemplateDataItem.links == null)
                            {
                                smartDocsTemplateDataItem.links = new SmartDocsTemplateItemCollection();
                            }
                            // In every copy, a displayPropsNumbering of None inherits the
                            // template-wide Numbering. icon gets the diagram image path only when
                            // refName equals the diagram reference, and is empty otherwise.
                            SmartDocsTemplateDataItem subItem = new SmartDocsTemplateDataItem()
                            {
                                TemplateType = CONST_TEMPLATE_CUSTOM_TYPE,
                                isRecursive = item.isRecursive,
                                label = item.label,
                                links = item.links,
                                ColorCode = "",
                                linkTypes = item.linkTypes,
                                props = item.props,
                                wiType = item.wiType,
                                wiTypeGuid = item.wiTypeGuid,
                                displayProps = item.displayProps,
                                displayPropsNumbering = item.displayPropsNumbering == Numbering.None ? numbering : item.displayPropsNumbering,
                                refName = item.refName,
                                icon = item.refName == CONST_MR_DIAGRAM_REF ? CONST_MR_DIAGRAM_IMG_PATH : string.Empty
                            };
                            smartDocsTemplateDataItem.links.Add(subItem);
                        }
                    }
                    else
                    {
                        // Any other path is descended one segment at a time. Element 0 is skipped
                        // because a leading '/' leaves an empty string there, and empty segments
                        // are skipped too. For "/Epic/Feature", "Epic" is searched among the
                        // top-level mappings, then "Feature" among Epic's links, and the Feature
                        // item is returned.
                        string[] parentsName = parentTypePath.Split('/');
                        for (int i = 1; i < parentsName.Count(); i++)
                        {
                            var parent = parentsName[i];
                            if (!string.IsNullOrEmpty(parent))
                            {
                                // The match is case-sensitive under the current culture. When a
                                // segment has no match, the previous segment's item is kept and
                                // its links are searched again for the next segment, so the result
                                // can be an ancestor's rule.
                                SmartDocsTemplateItem templateItem = wiMappings.Find(delegate (SmartDocsTemplateItem item)
                                { return string.Compare(item.wiType, parent, StringComparison.CurrentCulture) == 0; });
                                if (templateItem != null)
                                {
                                    smartDocsTemplateDataItem = new SmartDocsTemplateDataItem()
                                    {
                                        TemplateType = CONST_TEMPLATE_CUSTOM_TYPE,
                                        isRecursive = templateItem.isRecursive,
                                        label = templateItem.label,
                                        links = templateItem.links,
                                        ColorCode = "",
                                        linkTypes = templateItem.linkTypes,
                                        props = templateItem.props,
                                        wiType = templateItem.wiType,
                                        wiTypeGuid = templateItem.wiTypeGuid,
                                        displayProps = templateItem.displayProps,
                                        displayPropsNumbering = templateItem.displayPropsNumbering == Numbering.None ? numbering : templateItem.displayPropsNumbering,
                                        refName = templateItem.refName,
                                        icon = templateItem.refName == CONST_MR_DIAGRAM_REF ? CONST_MR_DIAGRAM_IMG_PATH : string.Empty
                                    };
                                }
                                if (smartDocsTemplateDataItem != null)
                                {
                                    // dataItemLinks receives copies of the item's links with the
                                    // same numbering and icon defaults. wiMappings then points at
                                    // those links, so the next segment is searched one level
                                    // deeper.
                                    List<SmartDocsTemplateDataItem> dataTemplatechildren = new List<SmartDocsTemplateDataItem>();
                                    foreach (var subChild in smartDocsTemplateDataItem.links)
                                    {
                                        SmartDocsTemplateDataItem dataTemplateSubitemChild = new SmartDocsTemplateDataItem()
                                        {
                                            TemplateType = CONST_TEMPLATE_CUSTOM_TYPE,
                                            isRecursive = subChild.isRecursive,
                                            label = subChild.label,
                                            links = subChild.links,
                                            ColorCode = "",
                                            linkTypes = subChild.linkTypes,
                                            props = subChild.props,
                                            wiType = subChild.wiType,
                                            wiTypeGuid = subChild.wiTypeGuid,
                                            displayProps = subChild.displayProps,
                                            displayPropsNumbering = subChild.displayPropsNumbering == Numbering.None ? numbering : subChild.displayPropsNumbering,
                                            refName = subChild.refName,
                                            icon = subChild.refName == CONST_MR_DIAGRAM_REF ? CONST_MR_DIAGRAM_IMG_PATH : string.Empty
                                        };
                                        dataTemplatechildren.Add(dataTemplateSubitemChild);
                                    }
                                    smartDocsTemplateDataItem.dataItemLinks = dataTemplatechildren;
                                    wiMappings = smartDocsTemplateDataItem.links;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetTemplateRuleItem");

            return smartDocsTemplateDataItem;
        }

        /// <summary>
        /// This function will find the duplicates and return the appropriate information which workitems are duplicates.
        /// </summary>
        /// <param name="WorkItemDetails">All workitme which we need to add on different levels</param>
        /// <param name="parentId">Selected parent id</param>
        /// <returns></returns>
        private OperationResult ValidateDuplicateWorkItems(List<WorkItemRestApi> WorkItemDetails, int parentId)
        {
            DebugLogger.LogStart("SmartDocsRepository", "ValidateDuplicateWorkItems");

            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            string strMessage = string.Empty;
            WAStatusCode enumStatusCode = 0; // 0 is wrong, we are using this only to show the status is wrong.

            // Only direct children are compared with parentId, so an id equal to a grandparent is
            // not reported at this level.
            bool isParentAvailableInExcelLinks = WorkItemDetails.Exists(new Predicate<WorkItemRestApi>(det => det.Id == parentId));

            // Duplicates are counted among the siblings in this list only, so the same id under
            // different parents passes.
            bool isWorkItemAvailableInExcelTwice = (from x in WorkItemDetails
                                                    group x by x.Id into g
                                                    where g.Count() > 1
                                                    select g).Any();
            // When both conditions hold, the sibling duplicate is reported rather than the parent.
            if (isWorkItemAvailableInExcelTwice || isParentAvailableInExcelLinks)
            {
                // isWorkItemAvailableInExcelTwice is true that means one of the id is available twice.
                if (isWorkItemAvailableInExcelTwice)
                {
                    // GroupBy keeps first-occurrence order, so the duplicated id that appears
                    // earliest is reported; [4, 7, 4, 7] reports 4. The "@workitemId" placeholder
                    // then becomes the quoted id, here '4'.
                    var whatIsDuplicate = (from x in WorkItemDetails
                                            group x by x.Id into g
                                            where g.Count() > 1
                                            select g.Key).FirstOrDefault();
                    enumStatusCode = WAStatusCode.SmartDocs_Dup_Link;
                    operationResult = new OperationResult(OperationStatusTypes.Failed, enumStatusCode);
                    strMessage = CONST_DUPLICATE_WI_SIBLING_MSG.Replace("@workitemId", "'" + whatIsDuplicate.ToString() + "'");

                }
                else // isParentAvailableInExcelLinks means parent id is avaibalbe in children. Like cyclic dependency.
                {
                    enumStatusCode = WAStatusCode.SmartDocs_Parent_As_Child; ;
                    operationResult = new OperationResult(OperationStatusTypes.Failed, enumStatusCode);
                    strMessage = CONST_DUPLICATE_WI_ITSELF_MSG.Replace("@workitemId", "'" + parentId.ToString() + "'");
                }

                operationResult.Message = strMessage;
                DebugLogger.LogError(strMessage);
                DebugLogger.LogEnd("SmartDocsRepository", "ValidateDuplicateWorkItems");
                return operationResult;
            }


            // Recurses depth-first into each item's links, with that item as parent, and stops at
            // the first failure. If nothing fails, the result stays a success.
            foreach (WorkItemRestApi workItemRestApi in WorkItemDetails)
            {
                if (workItemRestApi.Links != null && workItemRestApi.Links.Count > 0)
                {
                    operationResult = ValidateDuplicateWorkItems(workItemRestApi.Links, workItemRestApi.Id);
                    if (operationResult.OperationStatus == OperationStatusTypes.Failed)
                        break;
                }
            }
            DebugLogger.LogEnd("SmartDocsRepository", "ValidateDuplicateWorkItems");
            return operationResult;
        }

        /// <summary>
        /// Returns the requested ids that are missing from the server elements, joined with commas.
        /// Except also drops repeats and keeps first-seen order: [5, 7, 5, 9] with existing ids {7}
        /// gives "5,9". All found, empty input, or an exception gives an empty string.
        /// </summary>
        private string GetNotFoundWorkItemList(List<int> workidList, IServerElementBase[] serverElementBases)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetNotFoundWorkItemList");
            string workItemIdList = string.Empty;
            try
            {
                List<int> existingWorkitemIdList = new List<int>();
                foreach (IServerElementBase serverElementBase in serverElementBases)
                {
                    existingWorkitemIdList.Add(serverElementBase.Id);
                }
                workItemIdList = string.Join(",", workidList.Except(existingWorkitemIdList).ToList());
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetNotFoundWorkItemList");
            return workItemIdList;
        }

        /// <summary>
        /// Copies a stored section into a new meta-info node with an empty Children list. ParentId
        /// is recomputed from the section instead of being copied, and children are attached later
        /// by GenerateMetaInfoFromSection.
        /// </summary>
        private SmartDocsMetaInfo CreateMetaInfoFromSection(SmartDocsSection section)
        {
            DebugLogger.LogStart("SmartDocsRepository", "CreateMetaInfoFromSection");
            int parentId = CreateParentIdFromParentPath(section);
            DebugLogger.LogEnd("SmartDocsRepository", "CreateMetaInfoFromSection");

            return new SmartDocsMetaInfo()
            {
                UniqueId = section.UniqueId,
                Id = section.Id,
                RevisionId = section.RevisionId,
                TypeGuid = section.TypeGuid,
                Children = new List<SmartDocsMetaInfo>(),
                IndentString = section.IndentString,
                Index = section.Index,
                IsGhostLink = section.IsGhostLink,
                Level = section.Level,
                LinkType = section.LinkType,
                ParentId = parentId,
                ParentIndex = section.ParentIndex,
                ParentPath = section.ParentPath,
                ParentTypePath = section.ParentTypePath,
                RefName = section.RefName,
                Type = section.Type
            };
        }

        private int CreateParentIdFromParentPath(SmartDocsSection section)
        {
            try
            {
                DebugLogger.LogStart("SmartDocsRepository", "CreateParentIdFromParentPath");

                int parentIdFromParentPath = 0;
                // A non-zero ParentId is used as is. With ParentId 0, the id is parsed from
                // ParentPath only when the path has a single segment: "/123" has its last '/' at
                // 0, so the prefix is empty and "123" parses to 123. "/4/123" has the prefix "/4"
                // and stays 0, as does a segment that is not an integer. A non-empty path with no
                // '/' makes Substring throw, which is logged and rethrown.
                if (section.ParentId == 0)
                {
                    if (!string.IsNullOrEmpty(section.ParentPath) && string.IsNullOrEmpty(section.ParentPath.Substring(0, section.ParentPath.LastIndexOf('/'))))
                    {
                        var backSlashInParentPath = section.ParentPath.LastIndexOf('/');
                        var parentPathAfterBackSlash = section.ParentPath.Substring(backSlashInParentPath + 1);
                        int convertedValue;
                        bool isStringParseSuccess = int.TryParse(parentPathAfterBackSlash, out convertedValue);
                        DebugLogger.LogInfo("string parsing : " + isStringParseSuccess.ToString());
                        if (isStringParseSuccess)
                        {
                            parentIdFromParentPath = convertedValue;
                        }
                    }

                }
                else
                {
                    parentIdFromParentPath = section.ParentId;
                }
                DebugLogger.LogEnd("SmartDocsRepository", "CreateParentIdFromParentPath");

                return parentIdFromParentPath;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("SmartDocsRepository", "CreateParentIdFromParentPath");
                throw ex;
            }
        }

        /// <summary>
        /// Builds a meta-info tree from a section tree. A caller passing a metaInfo with Id 0
        /// receives the root node back through ref. With a non-zero Id, the new node is appended to
        /// metaInfo.Children, which must then be non-null. A null section adds nothing.
        /// </summary>
        private void GenerateMetaInfoFromSection(SmartDocsSection section, ref SmartDocsMetaInfo metaInfo)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GenerateMetaInfoFromSection");
            try
            {
                if (section != null)
                {

                    SmartDocsMetaInfo meta = CreateMetaInfoFromSection(section);

                    if (metaInfo.Id == 0)
                    {
                        metaInfo = meta;
                    }
                    else
                    {
                        metaInfo.Children.Add(meta);
                    }

                    if (section.Childrens != null && section.Childrens.Count > 0)
                    {
                        foreach (var childrenSection in section.Childrens)
                        {
                            // The new node is passed as the parent, and its Children list already
                            // exists from CreateMetaInfoFromSection, so each child section is
                            // appended under it in order.
                            GenerateMetaInfoFromSection(childrenSection, ref meta);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("SmartDocsRepository", "GenerateMetaInfoFromSection");
                throw ex;
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GenerateMetaInfoFromSection");
        }

        #endregion
    }
}
