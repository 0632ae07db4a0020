/*
 * Builds the nested rows of a horizontal traceability matrix by walking a flat list of work item
 * links recursively. Each call picks the links whose source is the current work item, or the root
 * links when there is none, and turns each link target into a HorizontalMatrixWIModel through a
 * local filter delegate. It then recurses into each accepted target to fill that target's links.
 * Three walkers share this shape: one driven by a QueryOutput, one by HorizontalMatrixCustomField
 * lists that can fetch uncached targets from the service, and one for query-based type fields.
 * Targets come from a cache of prebuilt models and are copied when one instance would be placed
 * twice; a traversal collection shared by the whole recursion records visited items.
 */
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi;
using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Configuration;
using System.Linq.Expressions;
using System.Security.Policy;
using Microsoft.TeamFoundation.Work.WebApi;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Integration.TFS.TFSVSO.Implementation
{
    internal partial class VsoQueryRunnerForTraceability : VsoQueryRunner
    {
        #region For Horizontal Matrix

        /// <summary>
        /// for horizontal martix report
        /// </summary>
        /// <param name="queryOutput"></param>
        /// <param name="current"></param>
        /// <param name="traversaDictionary"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        HorizontalMatrixDataSource WalkLinksForHorizontalMatrix(QueryOutput queryOutput, HorizontalMatrixWIModel current, Dictionary<int, HorizontalMatrixWIModel> traversaDictionary, int level)
        {
            // Unpacks the shared query output. customFields starts as the full custom field list
            // and is narrowed below when a current item exists.
            List<WorkItemLink> workItemLinks = queryOutput.WorkItemLinkInfos;
            var hmCustomFields = queryOutput.HmCustomFields;
            var wiCache = queryOutput.LinkedMatrixDataSource;
            var specificWIIDs = queryOutput.LinkedWorkItemIDs;
            var customFields = hmCustomFields;

            var customFieldsForQueryBasedType = queryOutput.HorizontalMatrixQueryBasedTypeFields;
            int currentId = 0;
            // A fresh dictionary is made only on the outermost call; recursive calls pass the same
            // instance, so every level shares it.
            if (traversaDictionary == null)
            {
                traversaDictionary = new Dictionary<int, HorizontalMatrixWIModel>();
            }
            if (current != null)
            {
                currentId = Convert.ToInt32(current.id);

                // A null HmCustomFields marks query-based mode, where the type field list is
                // narrowed for the current item instead. An empty result means no further column
                // exists, so the branch ends with null.
                if (hmCustomFields == null)
                {
                    customFieldsForQueryBasedType = GetFilterdWITypeListForQuryBasedType(current, queryOutput.HorizontalMatrixQueryBasedTypeFields);
                    if (customFieldsForQueryBasedType == null || customFieldsForQueryBasedType.Count == 0)
                    {
                        return null;
                    }
                }
                else
                {
                    // In custom field mode an empty narrowed list likewise ends this branch with
                    // null, which the caller stores as the item's links.
                    customFields = GetFilterdWITypeList(current, hmCustomFields);
                    if (customFields == null || customFields.Count == 0)
                    {
                        return null;
                    }
                }
                // Unlike the other overloads, a revisited item does not return early here. The
                // dictionary only records first visits and, while empty, marks the outermost call.
                if (!traversaDictionary.ContainsKey(current.id))
                {
                    traversaDictionary.Add(current.id, current);
                }
            }

            // Turns one link into a matrix row or null. The target must be in the cache and also
            // in LinkedWorkItemIDs; otherwise wiModel stays null and the link is dropped even if
            // its type passes.
            DelegateForHorizontalMatrixQueryBasedTypeFilter dele = (workItemLinks2, linkInfo2, customFieldList, customFieldListForQuery) =>
            {
                HorizontalMatrixWIModel wiModel = null;
                string wiType = string.Empty;
                foreach (HorizontalMatrixWIModel itemWiCache in wiCache)
                {
                    if (itemWiCache != null && linkInfo2.Target != null && itemWiCache.id == linkInfo2.Target.Id)
                    {
                        // A cached target outside LinkedWorkItemIDs is treated as not found.
                        if (!specificWIIDs.Contains(itemWiCache.id))
                        {

                            break;
                        }
                        wiModel = itemWiCache;
                        wiType = wiModel.wiType;
                        break;

                    }
                }

                // A link without a relation name passes by default. A named relation passes only
                // if the checks below accept it, so a named link whose link type or work item type
                // has no filter entry is rejected.
                bool bFilter = string.IsNullOrEmpty(linkInfo2.Rel) ? true : false;
                string linkName = string.Empty;
                string linkRefName = string.Empty;
                LinkTypeInfo linkType2 = null;
                if (!string.IsNullOrEmpty(linkInfo2.Rel))
                {
                    // Resolves the relation reference name to one of the project's link type ends;
                    // no match leaves linkType2 null and the link rejected.
                    linkType2 = (from x in WiProject.WorkItemLinkTypeEnds
                                 where string.Equals(x.ReferenceName, linkInfo2.Rel)
                                 select x).FirstOrDefault();
                }
                Dictionary<string, List<string>> wiLinkFilterItemsInCF = null;

                // The filter map is keyed by work item type and lists the link reference names
                // allowed for that type. The choice of builder follows the same custom field
                // versus query-based split as above.
                if (customFieldList == null)
                {
                    wiLinkFilterItemsInCF = GetWIBasedLinkTypeFiltersForQueryBasedType(customFieldListForQuery, true);
                }
                else
                {
                    wiLinkFilterItemsInCF = GetWIBasedLinkTypeFilters(customFieldList, true);
                }

                if (linkType2 != null && wiLinkFilterItemsInCF != null && wiLinkFilterItemsInCF.Count > 0 && wiLinkFilterItemsInCF.ContainsKey(wiType))
                {
                    List<string> linkTypeConditionInfo = wiLinkFilterItemsInCF[wiType];
                    if (linkTypeConditionInfo != null && linkTypeConditionInfo.Count > 0)
                    {
                        // The allow-all marker accepts every link type; otherwise the link's
                        // reference name must be listed. For example, an entry holding only
                        // reference name A accepts a link whose end is A and rejects one whose end
                        // is B.
                        bool bIsAllowAll = linkTypeConditionInfo.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL);
                        bFilter = bIsAllowAll;
                        linkName = linkType2.Name;
                        linkRefName = linkType2.ReferenceName;

                        if (!bIsAllowAll)
                        {
                            string refName = linkType2.ReferenceName;
                            bFilter = linkTypeConditionInfo.Contains(refName);
                        }
                    }
                }

                if (wiModel != null && bFilter)
                {
                    // A cached model that already carries a link type or child rows has been
                    // placed elsewhere in the tree. CreateCopy's result is used instead, so the
                    // assignments below do not change that placement.
                    if (!string.IsNullOrEmpty(wiModel.linkType) || (wiModel.links != null && wiModel.links.Count > 0))
                    {
                        wiModel = CreateCopy(wiModel, 0, null);
                    }
                }
                if (wiModel != null && bFilter)
                {
                    // An accepted link is taken out of the list copy, and the row is stamped with
                    // the depth and the link names resolved above.
                    workItemLinks2.Remove(linkInfo2);
                    // level is captured by the closure, so this stamps the value after the
                    // decrement below, not the value the method received.
                    wiModel.level = level;
                    wiModel.linkType = linkName;
                    wiModel.linkRefName = linkRefName;
                }
                else
                {
                    wiModel = null;
                }
                return wiModel;
            };

            // An incoming level of 0 yields an empty source. Otherwise level is decremented, and
            // children are called with level + 1, which is the value this call received. For
            // example, entering with 2, rows here are stamped 1 and children receive 2 again.
            if (level == 0)
            {
                return new HorizontalMatrixDataSource();
            }
            if (level > 0)
            {
                level--;
            }
            // With no current id (the root call), level is forced to 0, so root rows are stamped 0
            // and children are called with 1.
            if (currentId == 0)
            {
                level = 0;
            }

            // The delegate removes accepted links from this copy while the original list is being
            // enumerated; removing from the original during that enumeration would throw.
            List<WorkItemLink> workItemLinksForChildren = new List<WorkItemLink>(workItemLinks);
            List<HorizontalMatrixWIModel> matrixWIModels = null;
            // Outermost call with no current item: the roots are the cached models whose id is in
            // SourceWorkItemIDs and whose type matches the first configured column, ignoring case.
            // They bypass the link filter and keep their cached level and link fields.
            if (current == null && traversaDictionary.Count == 0)
            {
                //---for source
                string wiType = string.Empty;

                if (queryOutput.HmCustomFields == null)
                {
                    wiType = queryOutput.HorizontalMatrixQueryBasedTypeFields[0].QueryLabel;
                }
                else
                {
                    wiType = queryOutput.HmCustomFields[0].WiType;
                }

                matrixWIModels = wiCache.FindAll(
                    delegate (HorizontalMatrixWIModel wi)
                    {
                        return queryOutput.SourceWorkItemIDs.Contains(wi.id) && string.Compare(wiType, wi.wiType, StringComparison.CurrentCultureIgnoreCase) == 0;
                    });

                if (matrixWIModels == null || matrixWIModels.Count == 0)
                {
                    return null;
                }

                //--- update SourceWorkItemIDs
                queryOutput.SourceWorkItemIDs = matrixWIModels.Select(wi => wi.id).ToList();
            }
            else
            {
                // Otherwise each link whose source is the current id goes through the delegate.
                // When current is null but the dictionary is not empty, currentId is 0, so only
                // links with a source id of 0 match.
                matrixWIModels = workItemLinks
                    .Where(linkInfo => linkInfo.Source != null && linkInfo.Source.Id == currentId)
                    .Select(linkInfo => dele(workItemLinksForChildren, linkInfo, customFields, customFieldsForQueryBasedType)).ToList();
            }

            if (matrixWIModels != null && matrixWIModels.Count > 0)
            {
                // Rejected links come back as null and are dropped, so an item with no accepted
                // targets gets null rather than an empty source.
                matrixWIModels.RemoveAll(x => x == null);
            }

            if (matrixWIModels == null || matrixWIModels.Count == 0)
            {
                return null;
            }
            HorizontalMatrixWIModel childWiModel = null;

            // Children get a new QueryOutput that shares the cache, the id lists and the full
            // WorkItemLinkInfos, so links removed from workItemLinksForChildren are still seen by
            // the next level.
            QueryOutput childQueryOutput = new QueryOutput();
            childQueryOutput.LinkedWorkItemIDs = queryOutput.LinkedWorkItemIDs;
            childQueryOutput.IsSpecificWorkItems = queryOutput.IsSpecificWorkItems;
            childQueryOutput.LinkedMatrixDataSource = queryOutput.LinkedMatrixDataSource;
            childQueryOutput.WorkItemLinkInfos = queryOutput.WorkItemLinkInfos;

            // customFields is null only in query-based mode. Then the full type field list is
            // passed on and each child narrows it again for its own type; in custom field mode the
            // already narrowed list is passed.
            if (customFields == null)
            {
                childQueryOutput.HorizontalMatrixQueryBasedTypeFields = queryOutput.HorizontalMatrixQueryBasedTypeFields;
            }
            else
            {
                childQueryOutput.HmCustomFields = customFields;
            }
            for (int i = 0; i < matrixWIModels.Count; i++)
            {
                childWiModel = matrixWIModels[i];
                if (childWiModel != null)
                {
                    // Recursion ends when the narrowed field list runs out, when no link passes
                    // the filter, or when an item has no outgoing links.
                    childWiModel.links = WalkLinksForHorizontalMatrix(childQueryOutput, childWiModel, traversaDictionary, level + 1);
                }
            }
            HorizontalMatrixDataSource matrixDataSource = new HorizontalMatrixDataSource();
            matrixDataSource.AddRange(matrixWIModels);
            return matrixDataSource;
        }

        /// <summary>
        /// Returns the query-based columns that follow the current item's column, working on a
        /// shallow copy from GetRange. It finds the first entry whose QueryLabel equals the item's
        /// type (case-sensitive) and, when the item arrived by a named link, whose LinkTypes are
        /// null or hold the allow-all marker or that link. It then drops that entry and all before
        /// it. Example: labels [A, B, C] with an item of type B give [C]; type C gives an empty
        /// list.
        /// </summary>
        private List<HorizontalMatrixQueryBasedTypeField> GetFilterdWITypeListForQuryBasedType(HorizontalMatrixWIModel currentWI, List<HorizontalMatrixQueryBasedTypeField> hmCustomFields)
        {
            List<HorizontalMatrixQueryBasedTypeField> CustomFields2 = new List<HorizontalMatrixQueryBasedTypeField>();
            // A null item or empty input returns an empty list, which the walker treats as the end
            // of the branch.
            if (currentWI == null || hmCustomFields == null || hmCustomFields.Count == 0)
            {
                return CustomFields2;
            }
            CustomFields2 = hmCustomFields.GetRange(0, hmCustomFields.Count);
            string wiType = currentWI.wiType;
            string linkType = currentWI.linkRefName;

            int index = -1;
            if (string.IsNullOrEmpty(linkType))
            {
                index = CustomFields2.FindIndex(x => x.QueryLabel == wiType);
            }
            else
            {
                index = CustomFields2.FindIndex(x => x.QueryLabel == wiType && (x.LinkTypes == null || x.LinkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL) || x.LinkTypes.Contains(linkType)));
            }


            // With no matching entry the copy stays whole, so the next level sees every column
            // again.
            if (index > -1)
            {
                CustomFields2.RemoveRange(0, index + 1);
            }
            return CustomFields2;
        }

        /// <summary>
        /// for horizontal martix report
        /// </summary>
        /// <param name="workItemLinks"></param>
        /// <param name="hmCustomFields"></param>
        /// <param name="current"></param>
        /// <param name="wiCache"></param>
        /// <param name="level"></param>
        /// <param name="traversaDictionary"></param>
        /// <returns></returns>
        private HorizontalMatrixDataSource WalkLinksForHorizontalMatrix(List<WorkItemLink> workItemLinks, List<HorizontalMatrixCustomField> hmCustomFields, HorizontalMatrixWIModel current, HorizontalMatrixDataSource wiCache, int level, Dictionary<int, HorizontalMatrixWIModel> traversaDictionary = null, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            // Custom field overload whose date format, time zone offset and timestamp flag are
            // only passed through to row conversion. The dictionary is created once at the top and
            // shared by every recursive call.
            if (traversaDictionary == null)
            {
                traversaDictionary = new Dictionary<int, HorizontalMatrixWIModel>();
            }

            if (current != null)
            {
                // A work item already visited returns whatever links its stored instance holds at
                // that moment, which stops cycles. While that instance is still being walked, its
                // links may not be assigned yet.
                if (traversaDictionary.ContainsKey(current.id))
                {
                    return traversaDictionary[current.id].links;
                }
                traversaDictionary.Add(current.id, current);
            }

            // Unlike the QueryOutput overload, a target missing from the cache is not dropped. It
            // is fetched from the service with all fields expanded, blocking on the result, and
            // converted below.
            DelegateForHorizontalMatrixFilter dele = (workItemLinks2, linkInfo2, customFieldList) =>
            {
                HorizontalMatrixWIModel wiModel = null;
                string wiType = string.Empty;
                WorkItem targetWorkItem = null;
                foreach (HorizontalMatrixWIModel itemWiCache in wiCache)
                {
                    if (itemWiCache != null && itemWiCache.id == linkInfo2.Target.Id)
                    {
                        wiModel = itemWiCache;
                        wiType = wiModel.wiType;
                        break;
                    }
                }

                if (wiModel == null)// For dispalying extra links, check if the link exist in queries, if not get work item from TFS
                {
                    // A new client is built for each uncached target. The fetch happens before the
                    // link filter, so a target whose link is then rejected is still fetched and
                    // discarded.
                    targetWorkItem = new WorkItemTrackingHttpClient(mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam))
                        .GetWorkItemAsync(linkInfo2.Target.Id, expand: WorkItemExpand.All).Result;
                    wiType = targetWorkItem.GetWorkItemType();
                }

                // Any relation name that resolves to a project link type end is accepted. An
                // unresolved name leaves bFilter false, and a swallowed lookup exception has the
                // same effect.
                bool bFilter = string.IsNullOrEmpty(linkInfo2.Rel) ? true : false;
                string linkName = string.Empty;
                string linkRefName = string.Empty;
                if (!string.IsNullOrEmpty(linkInfo2.Rel))
                {
                    try
                    {
                        LinkTypeInfo linkType2 = (from x in _wiProject.WorkItemLinkTypeEnds
                                                  where string.Equals(x.ReferenceName, linkInfo2.Rel)
                                                  select x).FirstOrDefault();
                        if (linkType2 != null)
                        {
                            bFilter = true;//因為是從TFS讀的,所以必然會被選取
                            linkName = linkType2.Name;
                            linkRefName = linkType2.ReferenceName;
                        }
                    }
                    catch
                    {

                    }

                }
                // The fetched target is converted using the project's fields for its type and the
                // first custom field matching that type, ignoring case. For a named link, that
                // field must also allow the link's reference name or hold the allow-all marker.
                if (wiModel == null)
                {
                    HorizontalMatrixCustomField customField = null;
                    if (string.IsNullOrEmpty(linkRefName))
                    {
                        customField = (from x in customFieldList
                                       where string.Equals(x.WiType, wiType, StringComparison.InvariantCultureIgnoreCase)
                                       select x).FirstOrDefault();
                    }
                    else
                    {
                        customField = (from x in customFieldList
                                       where string.Equals(x.WiType, wiType, StringComparison.InvariantCultureIgnoreCase) && (x.LinkTypes.Contains(CONST_HORIZONTALMATRIX_LINKTYPE_FILTER_ALLOW_ALL) || x.LinkTypes.Contains(linkRefName))
                                       select x).FirstOrDefault();
                    }
                    /// 为了在header里显示output字段需要传入query相关参数
                    wiModel = ConvertToHorizontalMatrixWIModel(targetWorkItem, WiProject.GetWorkItemFields(wiType), customField, dateTimeFormat, tzoffset, isTimeStampShow);
                }
                else if (bFilter && !string.IsNullOrEmpty(wiModel.linkType))//For Cross Project link type, if same target work item linked with different source, wiModel should create copy
                {
                    wiModel = CreateCopy(wiModel, 0, null);
                }

                if (bFilter)
                {
                    // Removing the link from the children's list means descendant levels, which
                    // receive that list, do not place the same link again.
                    workItemLinks2.Remove(linkInfo2);
                    wiModel.level = level;
                    wiModel.linkType = linkName;
                    wiModel.linkRefName = linkRefName;
                }
                else
                {
                    wiModel = null;
                }
                return wiModel;
            };

            // Same level handling as the QueryOutput overload: the captured level is decremented
            // before the delegate runs, and children receive level + 1.
            if (level == 0)
                return new HorizontalMatrixDataSource();
            if (level > 0)
                level--;
            int currentId = 0;
            var customFields = hmCustomFields; //each level keep different hmCustomFields
            if (current != null)
            {
                currentId = Convert.ToInt32(current.id);
                // Only the field list used by this level's delegate is narrowed; children receive
                // the original hmCustomFields and narrow it for their own type.
                customFields = GetFilterdWITypeList(current, hmCustomFields);
            }
            if (currentId == 0)
            {
                level = 0;
            }

            List<WorkItemLink> workItemLinksForChildren = new List<WorkItemLink>(workItemLinks);

            List<HorizontalMatrixWIModel> matrixWIModels = null;
            // At the root, the rows are the query's top links, the ones without a source.
            if (currentId == 0)
            {
                matrixWIModels = workItemLinks
                    .Where(linkInfo => linkInfo.Source == null)

                    .Select(linkInfo =>
                    {
                        return dele(workItemLinksForChildren, linkInfo, customFields);
                    }).ToList();
            }
            else
            {
                matrixWIModels = workItemLinks
                    .Where(linkInfo => linkInfo.Source != null && linkInfo.Source.Id == currentId)

                    .Select(linkInfo =>
                    {
                        return dele(workItemLinksForChildren, linkInfo, customFields);
                    }).ToList();
            }
            // Null entries for rejected links stay in the list and are added to the result as they
            // are.
            if (matrixWIModels != null && matrixWIModels.Count > 0)
            {
                HorizontalMatrixWIModel childWiModel = null;
                for (int i = 0; i < matrixWIModels.Count; i++)
                {
                    childWiModel = matrixWIModels[i];
                    if (childWiModel != null)
                    {
                        var orignalHmCustomFields = hmCustomFields; //custom field should be filtered according to current's wiType
                        childWiModel.links = WalkLinksForHorizontalMatrix(workItemLinksForChildren, orignalHmCustomFields, childWiModel, wiCache, level + 1, traversaDictionary, 
                            dateTimeFormat, tzoffset, isTimeStampShow);
                    }
                }
            }
            HorizontalMatrixDataSource matrixDataSource = new HorizontalMatrixDataSource();
            matrixDataSource.AddRange(matrixWIModels);
            return matrixDataSource;
        }

        private HorizontalMatrixDataSource WalkLinksForHorizontalMatrixQueryBased(List<WorkItemLink> workItemLinks, List<HorizontalMatrixQueryBasedTypeField> hmCustomFields, HorizontalMatrixWIModel current, HorizontalMatrixDataSource wiCache, int level, HorizontalMatrixDataSource traversaDictionary = null, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {

            // The traversal record here is a HorizontalMatrixDataSource searched linearly by id,
            // not a dictionary. The whole walk runs inside a try block, so any exception is logged
            // and this call returns matrixDataSource.
            DebugLogger.LogInfo("VsoQueryRunnerForTraceability.WalkLinksForHorizontalMatrixQueryBased() Start");
            HorizontalMatrixDataSource matrixDataSource = new HorizontalMatrixDataSource();
            try
            {
                if (traversaDictionary == null)
                {
                    traversaDictionary = new HorizontalMatrixDataSource();
                }
                if (current != null)
                {
                    // A revisited item returns its stored links, as in the custom field overload;
                    // the same list instance is shared by all recursive calls.
                    HorizontalMatrixWIModel existCurrent = traversaDictionary.Find(x => x.id == current.id);
                    if (existCurrent == null)
                    {
                        traversaDictionary.Add(current);
                    }
                    else
                    {
                        return existCurrent.links;
                    }
                }

                // Selects as the custom field delegate does, but only the link name, not its
                // reference name, is stored on the row.
                DelegateForHorizontalMatrixQueryBasedFilter dele = (workItemLinks2, linkInfo2, customFieldListForQuery) =>
                 {
                     HorizontalMatrixWIModel wiModel = null;
                     string wiType = string.Empty;
                     foreach (HorizontalMatrixWIModel itemWiCache in wiCache)
                     {
                         if (itemWiCache != null && itemWiCache.id == linkInfo2.Target.Id)
                         {
                             wiModel = itemWiCache;
                             wiType = wiModel.wiType;
                             break;
                         }
                     }
                     // An empty relation passes. A named one passes only if it resolves to a
                     // project link type end, and a lookup exception leaves it rejected.
                     bool bFilter = string.IsNullOrEmpty(linkInfo2.Rel) ? true : false;
                     string linkName = string.Empty;
                     if (!string.IsNullOrEmpty(linkInfo2.Rel))
                     {
                         try
                         {
                             LinkTypeInfo linkType2 = (from x in _wiProject.WorkItemLinkTypeEnds
                                                       where string.Equals(x.ReferenceName, linkInfo2.Rel)
                                                       select x).FirstOrDefault();
                             if (linkType2 != null)
                             {
                                 bFilter = true;//Because it was read from RestApi, it will definitely be selected
                                 linkName = linkType2.Name;
                             }
                         }
                         catch (Exception ex)
                         {
                         }
                     }
                     // An uncached target is built from the query configuration and the link
                     // itself. A cached instance already placed by another link is copied first.
                     if (wiModel == null)
                     {
                         // Conversion runs before the bFilter check, so a rejected link is still
                         // converted and then discarded.
                         wiModel = ConvertToHorizontalMatrixWIModelForQueryBased(customFieldListForQuery, linkInfo2, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam), dateTimeFormat, tzoffset, isTimeStampShow);
                     }
                     else if (bFilter && (!string.IsNullOrEmpty(wiModel.linkType) || (wiModel.links != null && wiModel.links.Count > 0)))
                     {
                         wiModel = CreateCopy(wiModel, 0, null);
                     }

                     if (bFilter)
                     {
                         // Removing the accepted link from the shared children's list keeps
                         // descendants from placing it again.
                         workItemLinks2.Remove(linkInfo2);
                         wiModel.level = level;
                         wiModel.linkType = linkName;
                     }
                     else
                     {
                         wiModel = null;
                     }
                     return wiModel;
                 };

                // A level of 0 returns from inside the try block before any row is added.
                if (level == 0)
                    return new HorizontalMatrixDataSource();
                if (level > 0)
                    level--;
                int currentId = 0;
                var customFields = hmCustomFields; //each level keep different hmCustomFields
                if (current != null)
                {
                    currentId = Convert.ToInt32(current.id);
                    // The narrowed list is used only by this level's delegate; the loop below
                    // hands children the original list.
                    customFields = GetFilterdWITypeListForQueryBased(current, hmCustomFields);
                }

                if (currentId == 0)
                {
                    level = 0;
                }

                List<WorkItemLink> workItemLinksForChildren = new List<WorkItemLink>(workItemLinks);
                List<HorizontalMatrixWIModel> matrixWIModels = null;
                if (currentId == 0)
                {
                    matrixWIModels = workItemLinks
                        .Where(linkInfo => linkInfo.Source == null)
                        .Select(linkInfo =>
                        {
                            return dele(workItemLinksForChildren, linkInfo, customFields);
                        }).ToList();
                }
                else
                {
                    // The null-conditional makes a link without a source compare as not equal, so
                    // root links are excluded at this level.
                    matrixWIModels = workItemLinks
                        .Where(linkInfo => linkInfo.Source?.Id == currentId)
                        .Select(linkInfo =>
                        {
                            return dele(workItemLinksForChildren, linkInfo, customFields);
                        }).ToList();
                }
                if (matrixWIModels != null && matrixWIModels.Count > 0)
                {
                    HorizontalMatrixWIModel childWiModel = null;
                    for (int i = 0; i < matrixWIModels.Count; i++)
                    {
                        childWiModel = matrixWIModels[i];
                        if (childWiModel != null)
                        {
                            var orignalHmCustomFields = hmCustomFields; //custom field should be filtered according to current's wiType
                            childWiModel.links = WalkLinksForHorizontalMatrixQueryBased(workItemLinksForChildren, orignalHmCustomFields, childWiModel, wiCache, level + 1,
                                traversaDictionary, dateTimeFormat, tzoffset, isTimeStampShow);
                        }
                    }
                }

                // Rows are added only after every child has been walked, and rejected links stay
                // as null entries.
                matrixDataSource.AddRange(matrixWIModels);

            }
            catch (Exception ex)
            {
                // An exception anywhere above is logged and swallowed. The caller then gets an
                // empty source instead of a partial one, because rows are added only as the last
                // step.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogInfo("VsoQueryRunnerForTraceability.WalkLinksForHorizontalMatrixQueryBased() Start");
            return matrixDataSource;

        }

        #endregion//for horizontal matrix

    }
}
