/*
 * Rewrites the property values of report data items and builds a nested link tree for report
 * parameters. The virtual-entity pass replaces each linked-work-item request, which is stored as
 * JSON in a property value, with a serialized list of property lists, one list per linked work
 * item. It finds the linked work items from update-id link records when a matching record exists,
 * and otherwise from revision link records. The shared step and test result passes use per-id
 * format objects to fill test result, steps and parameters fields. Each pass walks one list,
 * recurses into every item's Links, and logs failures per item so the remaining items are still
 * processed.
 */
using SFUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using MongoDB.Bson;

namespace torneTo.BAL
{
    internal partial class SmartReportUtility
    {
            #region "Set SmartReport Report detail funtion"

            /// <summary>
            /// Sets the VirtualEntityLinkedWI 
            /// </summary>
            /// <param name="dataSource"></param>
            /// <returns></returns>
            private List<SmartReportData> SetVirtualEntityLinkedWIPropertiesInDataSource(List<SmartReportData> dataSource)
            {
                // Nothing to resolve when there are no items or the VirtualEntityLinkedWorkItem
                // collection is empty, so the same list comes back unchanged.
                if (dataSource == null || dataSource.Count == 0 || VirtualEntityLinkedWorkItem == null || VirtualEntityLinkedWorkItem.Count == 0)
                    return dataSource;

                SmartReportData workItemData = null;
                for (int itemCount = 0; itemCount < dataSource.Count; itemCount++)
                {
                    // Null entries are skipped rather than removed, so positions in the list stay
                    // the same.
                    if (dataSource[itemCount] == null)
                        continue;

                    workItemData = dataSource[itemCount];
                    // This check uses exact name equality. Items without the linked-work-item
                    // property are not changed themselves, but their Links may still hold items
                    // that have it.
                    if (workItemData.Properties == null || workItemData.Properties.Count == 0 || !workItemData.Properties.Exists(x => x.Name == SmartReportServerElementHierarchy.CONST_REF_VIRTUALENTITY_LINKEDWI))
                    {
                        if (workItemData.Links != null && workItemData.Links.Count > 0)
                        {
                            // The return value is ignored because the call edits the link items in
                            // place.
                            SetVirtualEntityLinkedWIPropertiesInDataSource(workItemData.Links);
                        }
                        continue;
                    }
                    try
                    {
                        // This lookup ignores case, so every casing of the linked-work-item name
                        // is collected and rewritten, not only the exact name that passed the
                        // check above.
                        List<PropertyPair> linkedproperties = workItemData.Properties.FindAll(x => String.Equals(x.Name, SmartReportServerElementHierarchy.CONST_REF_VIRTUALENTITY_LINKEDWI, StringComparison.CurrentCultureIgnoreCase));

                        PropertyPair temp = workItemData.Properties.Find(x => String.Equals(x.Name, SmartReportServerElementHierarchy.CONST_REF_TESTCASEID, StringComparison.OrdinalIgnoreCase));

                        List<PropertyPair> linkedWIprop = null;

                        // For a test point, linked work items are looked up under the test case id
                        // stored in its properties rather than under the item's own id. A
                        // non-numeric value makes Convert.ToInt32 throw; the catch below logs it
                        // and leaves the item as it is.
                        if (String.Equals(workItemData.WorkItemType, SmartReportServerElementHierarchy.CONST_WI_TYPE_TESTPOINT, StringComparison.OrdinalIgnoreCase) && temp != null && temp.Value != null)
                        {
                            linkedWIprop = GetVirtualEntityLinkedWorkItem(Convert.ToInt32(temp.Value), linkedproperties, workItemData.RevisionId, workItemData.UpdateId);
                        }
                        else
                        {
                            linkedWIprop = GetVirtualEntityLinkedWorkItem(workItemData.WorkItemId, linkedproperties, workItemData.RevisionId, workItemData.UpdateId);
                        }


                        // GetVirtualEntityLinkedWorkItem edits and returns the same PropertyPair
                        // objects that FindAll collected. Removing them and adding them back
                        // leaves the values updated and moves the pairs to the end of the property
                        // list.
                        workItemData.Properties.RemoveAll(x => String.Equals(x.Name, SmartReportServerElementHierarchy.CONST_REF_VIRTUALENTITY_LINKEDWI, StringComparison.CurrentCultureIgnoreCase));
                        if (linkedWIprop != null && linkedWIprop.Count > 0)
                            workItemData.Properties.AddRange(linkedWIprop);
                        if (workItemData.Links != null && workItemData.Links.Count > 0)
                        {
                            List<SmartReportData> links = workItemData.Links;
                            // The recursion edits the nested items in place. The result is then
                            // copied into a new SmartReportDataSource so that Links keeps that
                            // collection type.
                            links = SetVirtualEntityLinkedWIPropertiesInDataSource(links);

                            if (links != null && links.Count > 0)
                            {
                                var linksDataSource = new SmartReportDataSource();
                                linksDataSource.AddRange(links);
                                workItemData.Links = linksDataSource;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failure on one item is logged and the loop moves on to the next item.
                        // Its properties may already be partly rewritten by then.
                        DebugLogger.LogError(ex, "SetVirtualEntityLinkedWIPropertiesInDataSource");
                    }
                }
                return dataSource;
            }

            /// <summary>
            /// Each property value holds a JSON request with optional comma-separated work item
            /// types and link types and a properties map whose keys name the fields to read. The
            /// value is overwritten with a serialized list of lists: one inner list of name/value
            /// pairs per linked work item that passes the filters. A request that cannot be
            /// resolved becomes an empty string. revisionId is accepted but not read here.
            /// </summary>
            private List<PropertyPair> GetVirtualEntityLinkedWorkItem(int parentWIID, List<PropertyPair> properties, int revisionId = -1,int updateId = -1 )
            {
                if (properties == null || properties.Count == 0)
                    return null;

                // Without a valid parent id no links can be found, so every requested value is
                // blanked and the same list is returned.
                if (parentWIID <= 0)
                {
                    properties.ForEach(x => { x.Value = string.Empty; });
                    return properties;
                }



                string workItemURL = string.Empty;
                List<PropertyPair> innerlist = new List<PropertyPair>();
                List<List<PropertyPair>> finalList = new List<List<PropertyPair>>();
                // The type filters default to "any", and a split result replaces them for that
                // property only; properties that leave the field empty get "any" again.
                List<string> wiTypes = new List<string>() { SmartReportServerElementHierarchy.CONST_TYPE_ANY };
                // The link type definitions are fetched once for all properties. They map the link
                // type names stored in update-id records to the reference names used in requests.
                List<string> linkTypes = new List<string>() { SmartReportServerElementHierarchy.CONST_TYPE_ANY };
                List<LinkTypeInfo> linkDefs = mPersistenceServer.ServerElements.GetAllLinkTypesDefinition();
                for (int count = 0; count < properties.Count; count++)
                {
                    // Empty requests are left empty and skipped.
                    if (properties[count] == null || string.IsNullOrEmpty(properties[count].Value))
                        continue;

                    try
                    {
                        // Malformed JSON throws. The catch at the end of the loop logs it and
                        // leaves that property holding its original request text.
                        smartReportLinkedWorkitem values = Newtonsoft.Json.JsonConvert.DeserializeObject<smartReportLinkedWorkitem>(properties[count].Value);

                        // A request that names no properties to read cannot produce output, so it
                        // is blanked.
                        if (values == null || values.properties == null || values.properties.Count == 0 || values.properties.Keys == null || values.properties.Keys.Count == 0)
                        {
                            properties[count].Value = string.Empty;
                            continue;
                        }

                        wiTypes = new List<string>() { SmartReportServerElementHierarchy.CONST_TYPE_ANY };
                        if (!string.IsNullOrEmpty(values.workItemType))
                        {
                            // Split keeps any surrounding spaces. For example, "Bug,Task" gives
                            // ["Bug","Task"], but "Bug, Task" gives " Task", and that entry must
                            // match a work item type exactly.
                            wiTypes = values.workItemType.Split(',').ToList();
                        }
                        bool isAnyWIType = wiTypes.Contains(SmartReportServerElementHierarchy.CONST_TYPE_ANY);

                        linkTypes = new List<string>() { SmartReportServerElementHierarchy.CONST_TYPE_ANY };
                        if (!string.IsNullOrEmpty(values.linkType))
                        {
                            linkTypes = values.linkType.Split(',').ToList();
                        }
                        bool isAnyLinkType = linkTypes.Contains(SmartReportServerElementHierarchy.CONST_TYPE_ANY);

                        List<int> finalWIIDToAppend = null;
                        List<IServerElementLinkDetail> currentWILinksWithRevisionId = null;
                        bool tryFromWIUpdateList = false;
                        // The update-id source is used only when that list has entries and either
                        // an update id was passed or the manual map has entries. Otherwise control
                        // goes straight to the revision link fallback.
                        if (mVirtualEntityWIUpdateIdList != null&& mVirtualEntityWIUpdateIdList.Count>0)
                        {
                            if (updateId > 0 || (mVirtualLinkedManualWIUpdateIds != null && mVirtualLinkedManualWIUpdateIds.Count > 0))
                            {
                                // With no update id passed, the manual map entry for the parent
                                // supplies one through Item2, but only when that value is
                                // positive. Otherwise updateId stays as passed and is unlikely to
                                // match any record.
                                if (updateId <= 0 && mVirtualLinkedManualWIUpdateIds != null && mVirtualLinkedManualWIUpdateIds.Count > 0)
                                {
                                    var mapRevision = mVirtualLinkedManualWIUpdateIds[parentWIID];
                                    if(mapRevision != null && mapRevision.Item2 > 0)
                                    {
                                        updateId = mapRevision.Item2;
                                    }
                                }
                                // A record must match both the parent id and the update id. When
                                // none matches, tryFromWIUpdateList stays false and the revision
                                // link records are used instead.
                                WorkItemUpdateIdCollection currentUpdateLinks =
                                 mVirtualEntityWIUpdateIdList.Where(x => x.WorkItemId == parentWIID && x.WorkItemUpdateId == updateId).FirstOrDefault();
                                if (currentUpdateLinks != null)
                                {
                                    tryFromWIUpdateList = true;
                                    List<WorkItemUpdateIdLinkCollection> linkCol = currentUpdateLinks.WorkItemUpdateIdLinkCollection;
                                    // A matching record with no links means the parent had no
                                    // links at that update, so the value is blanked.
                                    if (linkCol == null || linkCol.Count == 0)
                                    {
                                        properties[count].Value = string.Empty;
                                        continue;
                                    }
                                    if (isAnyLinkType)
                                    {
                                        // With any link type allowed, every linked id is taken
                                        // once, in first-seen order.
                                        finalWIIDToAppend = linkCol.Select(x => x.WorkItemId).Distinct().ToList();
                                    }
                                    else
                                    {
                                        LinkTypeInfo linkDef = null;
                                        finalWIIDToAppend = new List<int>();
                                        for (int i = 0; i < linkCol.Count; i++)
                                        {
                                            if (linkCol[i] != null && !string.IsNullOrEmpty(linkCol[i].LinkType))
                                            {
                                                // Update-id records store the link type by its
                                                // display name. This lookup finds the definition so
                                                // that its ReferenceName can be compared with the
                                                // requested link types. Names with no definition are
                                                // dropped.
                                                linkDef = linkDefs.FirstOrDefault(x => string.Equals(x.Name, linkCol[i].LinkType, StringComparison.InvariantCultureIgnoreCase));
                                                // The Contains check keeps each target id once, even
                                                // when several qualifying links point to it.
                                                if (linkDef != null && linkTypes.Contains(linkDef.ReferenceName) && !finalWIIDToAppend.Contains(linkCol[i].WorkItemId))
                                                {
                                                    finalWIIDToAppend.Add(linkCol[i].WorkItemId);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The fallback reads revision link records whose SourceId is the parent,
                        // and filters them directly on LinkTypeReferenceName.
                        if (!tryFromWIUpdateList)
                        {
                            if (mVirtualEntityWILinkInfo != null && mVirtualEntityWILinkInfo.Count > 0)
                            {
                                currentWILinksWithRevisionId = mVirtualEntityWILinkInfo.Where(x => x.SourceId == parentWIID).ToList();
                                if (!isAnyLinkType)
                                {
                                    currentWILinksWithRevisionId = currentWILinksWithRevisionId.Where(x => linkTypes.Contains(x.LinkTypeReferenceName)).ToList();
                                }
                                // No qualifying revision links blanks the value. If the revision
                                // link list is itself empty, finalWIIDToAppend stays null and the
                                // value becomes a serialized empty list instead.
                                if (currentWILinksWithRevisionId == null || currentWILinksWithRevisionId.Count == 0)
                                {
                                    properties[count].Value = string.Empty;
                                    continue;
                                }
                                finalWIIDToAppend = currentWILinksWithRevisionId.Select(x => x.TargetId).Distinct().ToList();
                            }
                        }

                        // The list is rebuilt for each property so that results never carry over
                        // from one request to the next.
                        finalList = new List<List<PropertyPair>>();
                        if (finalWIIDToAppend != null && finalWIIDToAppend.Count > 0)
                        {
                            SmartReportData selectedWorkItem = null;
                            foreach (int selectedWorkItemId in finalWIIDToAppend)
                            {
                                innerlist = new List<PropertyPair>();
                                // The first linked item with this id whose type passes the filter
                                // is used. Ids with no such item, or whose item has no type or no
                                // properties, add nothing to the output.
                                selectedWorkItem = mVirtualEntityLinkedWI.FirstOrDefault(x => x.WorkItemId == selectedWorkItemId && (isAnyWIType || wiTypes.Contains(x.WorkItemType)));

                                if (selectedWorkItem == null || string.IsNullOrEmpty( selectedWorkItem.WorkItemType) || selectedWorkItem.Properties == null || selectedWorkItem.Properties.Count == 0)
                                    continue;

                                string propValue = string.Empty;
                                foreach (string propName in values.properties.Keys.ToList())
                                {
                                    // Names are matched exactly. A requested field that the linked
                                    // item lacks is left out of its inner list, so inner lists can
                                    // differ in length.
                                    int propertyIndex = selectedWorkItem.Properties.FindIndex(x => x.Name == propName);
                                    if (!string.IsNullOrEmpty(propName) && propertyIndex >= 0)
                                    {
                                        propValue = selectedWorkItem.Properties[propertyIndex].Value;
                                        innerlist.Add(new PropertyPair() { Name = propName, Value = propValue });
                                    }
                                }

                                // The URL entry is added only when System.Id is requested. The
                                // placeholder text is replaced with the id, so for work item 42
                                // every "openedWorkItemId" in the template becomes "42".
                                if (!string.IsNullOrEmpty(mDefaultWorkItemURL) && values.properties.Keys.Contains("System.Id"))
                                {
                                    workItemURL = mDefaultWorkItemURL.Replace("openedWorkItemId", selectedWorkItem.WorkItemId.ToString());
                                    innerlist.Add(new PropertyPair() { Name = "workItemUrl", Value = workItemURL });
                                }
                                finalList.Add(innerlist);
                            }
                        }
                        // When ids were found but none passed the type filter, this still writes a
                        // serialized empty list, not an empty string.
                        properties[count].Value = CommonUtility.Serialize<List<List<PropertyPair>>>(finalList);
                    }
                    catch (Exception ex)
                    {
                        // On failure the property keeps whatever value it had when the exception
                        // was thrown, and the loop continues with the next request.
                        DebugLogger.LogError(ex, "GetVirtualEntityLinkedWorkItem parentWIID:" + parentWIID.ToString());
                    }
                }
                return properties;
            }

        /// <summary>
        /// Sets the SharedSteps properties in data source.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <returns></returns>
            private List<SmartReportData> SetSharedStepsPropertiesInDataSource(List<SmartReportData> dataSource)
            {
                // Each entry in SharedStepsFormat supplies the details for one shared step id.
                // With no entries there is nothing to apply.
                if (dataSource == null || dataSource.Count == 0 || SharedStepsFormat == null || SharedStepsFormat.Count == 0)
                    return dataSource;

                List<SmartReportData> workItemData = null;
                // The ids are copied first so that the loop can index them alongside the format
                // count.
                List<int> wihashCode = SharedStepsFormat.Select(item => item.ID).ToList();
                int itemCount = SharedStepsFormat.Count;
                int workItemId;
                SmartReportTestCaseFormat smartReportTestCaseFormat = null;
                for (int count = 0; count < itemCount; count++)
                {
                    try
                    {
                        workItemId = wihashCode[count];
                        // A null detail means that id has nothing to apply, so items with it are
                        // left unchanged.
                        smartReportTestCaseFormat = GetSharedStepsDetail(workItemId);
                        if (smartReportTestCaseFormat == null)
                            continue;

                        // Every item in this level with the id and the shared step type gets the
                        // same details, so duplicates are all updated.
                        workItemData = dataSource.FindAll(x => x.WorkItemId == workItemId && String.Equals(x.WorkItemType, SmartReportServerElementHierarchy.CONST_WI_TYPE_SHAREDSTEP, StringComparison.CurrentCultureIgnoreCase));
                        if (workItemData == null || workItemData.Count == 0)
                            continue;
                        for (int workCounter = 0; workCounter < workItemData.Count; workCounter++)
                        {
                            if (workItemData[workCounter] != null)
                            {
                                // Test results are not set for shared steps, and passing true for
                                // the shared step flag keeps sub shared steps out of the steps
                                // output.
                                workItemData[workCounter].Properties = SetSmartReportTestCaseDetail(workItemData[workCounter].Properties, smartReportTestCaseFormat, false, true, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception stops work on the current format only. Matching items after
                        // the failing one keep their old values, and the next format is still
                        // processed.
                        DebugLogger.LogError(ex);
                    }
                }


                // This second pass runs after the current level is done. Each nested level goes
                // through the whole format list again.
                for (int itemcount = 0; itemcount < dataSource.Count; itemcount++)
                {
                    SmartReportData dataSourceItem = dataSource[itemcount];
                    if (dataSourceItem != null && dataSourceItem.Links != null && dataSourceItem.Links.Count != 0)
                    {
                        List<SmartReportData> links = new List<SmartReportData>();
                        links.AddRange(dataSourceItem.Links);
                        // The links are copied into a plain list, processed, then wrapped in a new
                        // SmartReportDataSource that replaces the item's Links.
                        links = SetSharedStepsPropertiesInDataSource(links);
                        var linksDataSource = new SmartReportDataSource();
                        linksDataSource.AddRange(links);
                        dataSourceItem.Links = linksDataSource;
                    }
                }

                return dataSource;
            }

            /// <summary>
            /// Sets test results property based on user selection 
            /// </summary>
            /// <param name="dataSource"></param>
            private List<SmartReportData> SetTestResultPropertyInDataSource(List<SmartReportData> dataSource)
            {
                // Each entry in TestCaseFormat supplies the details for one test case id. With no
                // entries the data is returned unchanged.
                if (dataSource == null || dataSource.Count == 0 || TestCaseFormat == null || TestCaseFormat.Count == 0)
                    return dataSource;

                List<SmartReportData> workItemData = null;
                List<int> wihashCodeEnumerator = TestCaseFormat.Select(item => item.ID).ToList();
                int itemCount = TestCaseFormat.Count;
                int workItemID;
                SmartReportTestCaseFormat smartReportTestCaseFormat = null;
                for (int count = 0; count < itemCount; count++)
                {
                    try
                    {
                        workItemID = wihashCodeEnumerator[count];
                        // A null detail for an id skips it, and items with that id keep their
                        // current values.
                        smartReportTestCaseFormat = GetTestCaseDetail(workItemID);
                        if (smartReportTestCaseFormat == null)
                            continue;

                        // Test points are matched on WorkItemId too, so a test point whose
                        // WorkItemId equals a test case id gets that test case's results and
                        // steps.
                        workItemData = dataSource.FindAll(x => x.WorkItemId == workItemID && (String.Equals(x.WorkItemType, SmartReportServerElementHierarchy.CONST_WI_TYPE_TESTCASE, StringComparison.OrdinalIgnoreCase) || String.Equals(x.WorkItemType, SmartReportServerElementHierarchy.CONST_WI_TYPE_TESTPOINT, StringComparison.OrdinalIgnoreCase)));
                        if (workItemData == null || workItemData.Count == 0)
                            continue;
                        for (int workCounter = 0; workCounter < workItemData.Count; workCounter++)
                        {
                            if (workItemData[workCounter] != null)
                            {
                                // Both test results and steps are applied. The shared step flag
                                // stays false, so the stored request decides whether sub shared
                                // steps are included.
                                workItemData[workCounter].Properties = SetSmartReportTestCaseDetail(workItemData[workCounter].Properties, smartReportTestCaseFormat, true, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // As in the shared steps pass, a failure ends the current format's loop
                        // and processing resumes with the next format.
                        DebugLogger.LogError(ex);
                    }
                }

                // Every item's links are processed recursively against the full format list, after
                // the current level.
                for (int itemcount = 0; itemcount < dataSource.Count; itemcount++)
                {
                    SmartReportData dataSourceItem = dataSource[itemcount];
                    if (dataSourceItem != null && dataSourceItem.Links != null && dataSourceItem.Links.Count != 0)
                    {
                        List<SmartReportData> links = new List<SmartReportData>();
                        links.AddRange(dataSourceItem.Links);
                        links = SetTestResultPropertyInDataSource(links);
                        var linksDataSource = new SmartReportDataSource();
                        linksDataSource.AddRange(links);
                        dataSourceItem.Links = linksDataSource;
                    }
                }

                return dataSource;
            }

            /// <summary>
            /// Sets the Smart Report test case detail based on user selection
            /// </summary>
            /// <param name="properties"></param>
            /// <param name="smartReportTestCaseFormat"></param>
            /// <param name="setTestResults"></param>
            /// <param name="setSteps"></param>
            /// <returns></returns>
            private List<PropertyPair> SetSmartReportTestCaseDetail(List<PropertyPair> properties, SmartReportTestCaseFormat smartReportTestCaseFormat, bool setTestResults, bool setSteps, bool isSharedStepWIType = false)
            {
                // Returns at once when neither output is requested, since no property would
                // change.
                if (properties == null || properties.Count == 0 || !(setTestResults || setSteps) || smartReportTestCaseFormat == null)
                    return properties;

                smartReportStepsDetail stepDetails = null;
                bool isPreviewAttachment = false;
                bool isIncludeSubSharedSteps = false;
                bool isIncludeParameterValues = false;
                bool isIncludeSharedParameters = false;
                for (int count = 0; count < properties.Count; count++)
                {
                    if (properties[count] == null)
                        continue;

                    // A test result field is set straight to the format's TestResults, replacing
                    // whatever request it held.
                    if (setTestResults && String.Equals(properties[count].Name, SmartReportServerElementHierarchy.CONST_REF_TESTRESULT, StringComparison.OrdinalIgnoreCase))
                    {
                        properties[count].Value = smartReportTestCaseFormat.TestResults;
                        continue;
                    }

                    else if (setSteps && String.Equals(properties[count].Name, "Microsoft.VSTS.TCM.Steps", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the preview and sub shared step flags are reset for each steps
                        // field. The two parameter flags keep values set by earlier fields in the
                        // same list when the stored request is null or fails to deserialize.
                        isPreviewAttachment = false;
                        isIncludeSubSharedSteps = false;
                        try
                        {
                            // The steps field holds a serialized options request. A
                            // deserialization failure is swallowed, and the steps are still
                            // written using the current flags.
                            stepDetails = CommonUtility.Deserialize<smartReportStepsDetail>(properties[count].Value);
                            if (stepDetails != null)
                            {
                                isPreviewAttachment = stepDetails.isPreviewAttachment;
                                // Shared step items never include their sub shared steps, whatever
                                // the request asks for.
                                isIncludeSubSharedSteps = !isSharedStepWIType && stepDetails.isIncludeSubSharedSteps;
                                isIncludeParameterValues = stepDetails.isIncludeParameterValues;
                                isIncludeSharedParameters = stepDetails.isIncludeSharedParameters;
                            }
                        }
                        catch (Exception) { }
                        // The request is replaced by the rendered steps.
                        properties[count].Value = smartReportTestCaseFormat.GetSteps(isPreviewAttachment, isIncludeSubSharedSteps, isIncludeParameterValues, isIncludeSharedParameters);
                    }
                    else if (setTestResults && String.Equals(properties[count].Name, "Microsoft.VSTS.TCM.Parameters", StringComparison.OrdinalIgnoreCase))
                    {
                        // Parameters are handled only when test results are requested. A
                        // deserialization exception here is not caught locally, so it ends
                        // processing for the current format in the caller.
                        smartReportParametersDetail parameters = CommonUtility.Deserialize<smartReportParametersDetail>(properties[count].Value);

                        // The parameters field always asks for values. Only the shared parameters
                        // flag comes from the stored request, and a null result from deserializing
                        // leaves that flag off.
                        isIncludeParameterValues = true;
                        isIncludeSharedParameters = parameters != null && parameters.isIncludeSharedParameters;

                        List<SmartReportMultipleFieldCollection> smartReportTestCaseFormatParameters = smartReportTestCaseFormat.GetTestParameters(isIncludeSharedParameters, isIncludeParameterValues);

                        // The parameter collections are serialized back into the same field.
                        properties[count].Value = CommonUtility.Serialize<List<SmartReportMultipleFieldCollection>>(smartReportTestCaseFormatParameters);
                    }
                }
                return properties;
            }
        #endregion

        #region "Getting links recursively"

            /// <summary>
            /// Gets the Links structure recursive, runs maximum of 8 levels.
            /// </summary>
            /// <param name="linkedIds">The linked ids.</param>
            /// <param name="workItemInfos">The work item infos.</param>
            /// <param name="parentParam">The parent parameter.</param>
            /// <param name="levelCount">The level count.</param>
            /// <param name="parentId">The parent id.</param>
            /// <param name="cateredIds">The catered ids.</param>
            private void GetLinksStructureRecursive(int[] linkedIds, SmartReportParamCollection workItemInfos, SmartReportParam parentParam, ref int levelCount, int parentId, StringBuilder cateredIds, DateTime fileCreationTime, List<IServerElement> allworkitemsObjects)
            {
                // The depth cap counts descents along the current branch; levelCount is passed by
                // ref and restored after each child call, so siblings start from the same depth.
                if (levelCount > 8)
                {
                    // Returning here leaves parentParam.Links as it was, so nodes beyond the cap
                    // have no children attached.
                    return;
                }
                // A new list is built on each call and replaces parentParam.Links at the end, even
                // when nothing matched.
                List<SmartReportParam> links = new List<SmartReportParam>();
                SmartReportParam param = null;

                if (allworkitemsObjects.Count == 0)
                    return;

                foreach (IServerElement workItem in allworkitemsObjects)
                {
                    if (workItem == null)
                    {
                        continue;
                    }

                    // cateredIds is one dash-separated record of every id added so far, shared
                    // across the whole recursion. For example, "12-40-" splits into "12", "40" and
                    // "". A work item therefore appears once in the tree, under the first parent
                    // that reaches it.
                    if (!cateredIds.ToString().Split('-').Contains(workItem.Id.ToString()) && linkedIds.Contains(workItem.Id))
                    {
                        param = new SmartReportParam();
                        // The revision id comes from the matching entry in WorkItemList. Only ids
                        // that exist there are passed down as children.
                        var detail = workItemInfos.WorkItemList.Find(info => info.WorkItemId == workItem.Id);
                        param = new SmartReportParam()
                        {
                            WorkItemRevisionId = detail.WorkItemRevisionId,
                            WorkItemId = workItem.Id
                        };
                        // The id is recorded before descending, so a cycle of links cannot bring
                        // the walk back to this item.
                        cateredIds.Append(workItem.Id.ToString()).Append("-");
                        links.Add(param);
                        int[] linkedWorkItemIds = null;
                        // The links are read for the file creation time passed in.
                        var linkCollection = BalCommonUtility.GetWorkItemLinkInfoCollection(workItem, fileCreationTime);
                        if (linkCollection.Count > 0)
                        {
                            linkedWorkItemIds = new int[linkCollection.Count];
                            int i = 0;
                            foreach (LinkInfo link in linkCollection)
                            {
                                // The link back to the parent and links to items outside
                                // WorkItemList are skipped. The array is sized for all links, so
                                // skipped links leave zero slots at the end.
                                if (link.RelatedWorkItemId != parentId && workItemInfos.WorkItemList.Exists(item => item.WorkItemId == link.RelatedWorkItemId))
                                {
                                    linkedWorkItemIds[i] = link.RelatedWorkItemId;
                                    i++;
                                }
                            }
                        }
                        // An item with no links still joins the tree as a leaf with no Links set.
                        if (linkedWorkItemIds == null || linkedWorkItemIds.Length == 0)
                            continue;

                        // The depth is raised only for this child's descent and lowered
                        // afterwards, so the next sibling is checked at the same depth.
                        levelCount = levelCount + 1;
                        GetLinksStructureRecursive(linkedWorkItemIds, workItemInfos, param, ref levelCount, workItem.Id, cateredIds, fileCreationTime, allworkitemsObjects);
                        levelCount = levelCount - 1;

                    }
                }
                // The children are attached only after every candidate is processed, in
                // allworkitemsObjects order.
                parentParam.Links = links;
            }
            #endregion

    }
}
