/*
 * Turns stored document metadata and fetched work items into display sections and property lists
 * for a document editor. For each metadata entry, the section builder finds the matching work item
 * and resolves its template hierarchy. It then asks GetWorkItemProperties for field values, which
 * formats each field through GetWorkItemProperty and, for the linked-items field,
 * GetLinkedWorkItemsInfo. CacheDisplayPropertiesInRedis runs the same property path over existing
 * sections and stores the serialized results in Redis under a caller-supplied key. GetUpdateIds
 * asks the primary or secondary persistence server for current update ids, and the recursive meta
 * updater copies changed type data into a metadata tree. Except for the Redis caching method, each
 * method catches and logs its own exceptions and returns whatever it has built so far, or null.
 */
using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using System.Data;

namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, IIndexableMongoMeta
    {
        #region LatestSyncClickHandler
        /// <summary>
        /// Builds one section per metadata entry, in list order. Each section carries the entry's
        /// tree position fields plus a freshly resolved title, description, properties and template
        /// hierarchy. A null metadata list gives an empty collection. If any entry throws, the loop
        /// stops and the sections built up to that point are returned.
        /// </summary>
        private SmartDocsSectionCollection GetSectionCollectionUpdatedItems(IServerElementBase[] serverElementBases, TestCaseDetailedCollection testCaseDetailedCollection, List<SmartDocsMetaInfo> updateMetaItemList, SmartDocsTemplate smartDocsTemplate, ICollection<string> workitemTypes)
        {
            DebugLogger.LogStart(nameof(SmartDocsRepository), nameof(GetSectionCollectionUpdatedItems));
            SmartDocsSectionCollection updatedSmartDocsSections = new SmartDocsSectionCollection();
            try
            {
                if (updateMetaItemList != null)
                {
                    // Loaded once before the loop and reused for every entry's template lookup.
                    Dictionary<string, string> colorCodeMappingDetails = LoadColorCodeMappingXml();
                    for (int i = 0; i < updateMetaItemList.Count; i++)
                    {
                        SmartDocsMetaInfo metaInfo = updateMetaItemList[i];
                        IServerElement se = null;
                        // A null or empty element array leaves se null for every entry, so every
                        // in-template section comes out read-only with an empty title.
                        if (serverElementBases != null && serverElementBases.Length > 0)
                        {
                            // Matches by Id. The array is copied to a list for every entry, so
                            // each lookup is linear in the number of elements.
                            se = serverElementBases.ToList().Find(ele => ele != null && ele.Id == metaInfo.Id) as IServerElement;
                        }
                        SmartDocsTemplateDataItem template = null;
                        // Only entries whose type still exists in the template get a hierarchy;
                        // for the others, template stays null and no properties are built.
                        if (metaInfo.WorkItemTypeExistInTemplate)
                        {
                            template = this.GetChildrenHierarchy(metaInfo.ParentTypePath, smartDocsTemplate, colorCodeMappingDetails, metaInfo.TypeGuid, workitemTypes);
                        }
                        WorkItemPropertiesCollection displayPropertiesCollection = new WorkItemPropertiesCollection();
                        WorkItemPropertiesCollection columnsData = new WorkItemPropertiesCollection();
                        if (template is not null && metaInfo.WorkItemTypeExistInTemplate)
                        {
                            // columnsData is only a ref target here. With no list columns passed,
                            // GetWorkItemProperties adds nothing to it, and only the returned
                            // display property collection is used.
                            displayPropertiesCollection = GetWorkItemProperties(se, template.displayProps, false, template.displayPropsNumbering, 
                                ref columnsData, null, testCaseDetailedCollection);
                        }

                        string description = string.Empty;
                        string title = string.Empty;
                        // The raw work item description is used only when the template gives no
                        // display properties to show. Otherwise the content comes through
                        // Properties and Description stays empty.
                        if (metaInfo.WorkItemTypeExistInTemplate && se is not null) {
                            description = template is null || template.displayProps is null || template.displayProps.Count == 0 ? se.Description : string.Empty;
                        }
                        // If the type is in the template and the element is found, the section
                        // gets its title; if the element is missing, the title is empty. If the
                        // type is not in the template, the title is one of two message constants,
                        // chosen by whether the element was found.
                        if (metaInfo.WorkItemTypeExistInTemplate)
                        {
                            title = se is not null ? se.Title : string.Empty;
                        }
                        else {
                            title = se is null ? CONST_WORKITEM_DELETE_OR_MOVED_MSG : CONST_WORKITEM_NOT_EXIST_IN_META_TEMPLATE_MSG;
                        }
                        // LastChildId is "0" when Children is null or empty, otherwise the
                        // UniqueId of the last child; children with UniqueIds a, b, c give c.
                        // IsReadOnly is true whenever the type is missing from the template, and
                        // otherwise only when no work item was found.
                        SmartDocsSection sectionDetails = new SmartDocsSection()
                        {
                            UniqueId = metaInfo.UniqueId,
                            Id = metaInfo.Id,
                            Description = description,
                            Index = metaInfo.Index,
                            ParentId = metaInfo.ParentId,
                            ParentPath = metaInfo.ParentPath,
                            Title = title,
                            Type = metaInfo.Type,
                            IndentString = metaInfo.IndentString,
                            Level = metaInfo.Level,
                            LastChildId = metaInfo.Children == null ? "0" : metaInfo.Children.Count > 0 ? metaInfo.Children[metaInfo.Children.Count - 1].UniqueId : "0",
                            ParentIndex = metaInfo.ParentIndex,
                            ParentTypePath = metaInfo.ParentTypePath,
                            SectionHierarchy = template,
                            HeadingLevelClass = string.Empty,
                            IsReadOnly = metaInfo.WorkItemTypeExistInTemplate ? se == null : true,
                            TypeGuid = metaInfo.TypeGuid,
                            RefName = metaInfo.RefName,
                            Properties = displayPropertiesCollection,
                            RevisionId = metaInfo.RevisionId,
                            IsGhostLink = metaInfo.IsGhostLink,
                            IsWiTypeChange = metaInfo.IsWiTypeChange,
                            IsWiTypeChangeExistInTemplate = metaInfo.WorkItemTypeExistInTemplate,
                            ChangedWorkItemTypeId = metaInfo.ChangedWorkItemTypeId,
                        };
                        // The type-change id is copied onto the section first and then cleared on
                        // the metadata entry itself, so any later read of this entry sees 0.
                        if (metaInfo.ChangedWorkItemTypeId > 0)
                        {
                            metaInfo.ChangedWorkItemTypeId = 0;
                        }
                        updatedSmartDocsSections.Add(sectionDetails);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(SmartDocsRepository), nameof(GetSectionCollectionUpdatedItems));
            return updatedSmartDocsSections;
        }

        /// <summary>
        /// Walks a metadata tree depth-first from the given node. For each node whose UniqueId
        /// appears in updatedMetaInfoList, it copies the type-change flag, template-existence flag,
        /// type, type GUID and parent type path. Each recursive call has its own try block, so an
        /// exception in one child's subtree is logged and the walk continues with the remaining
        /// siblings. A null node ends that branch.
        /// </summary>
        private void UpdateSmartDocsMetaInfoCollectionRecursivelyForChangeType(SmartDocsMetaInfo smartDocsMetaInfo, List<SmartDocsMetaInfo> updatedMetaInfoList) {
            DebugLogger.LogStart(nameof(SmartDocsRepository), nameof(UpdateSmartDocsMetaInfoCollectionRecursivelyForChangeType));
            try {
                if (smartDocsMetaInfo != null) {
                    // The first match by UniqueId wins if the list holds duplicates, and each node
                    // does a linear search of the whole list.
                    SmartDocsMetaInfo changedMetaInfo = updatedMetaInfoList.Find(metaInfo => metaInfo.UniqueId == smartDocsMetaInfo.UniqueId);
                    if (changedMetaInfo != null) {
                        smartDocsMetaInfo.IsWiTypeChange = changedMetaInfo.IsWiTypeChange;
                        smartDocsMetaInfo.WorkItemTypeExistInTemplate = changedMetaInfo.WorkItemTypeExistInTemplate;
                        smartDocsMetaInfo.Type = changedMetaInfo.Type;
                        smartDocsMetaInfo.TypeGuid = changedMetaInfo.TypeGuid;
                        smartDocsMetaInfo.ParentTypePath = changedMetaInfo.ParentTypePath;
                    }
                    // Children are visited whether or not the node itself matched, so changes deep
                    // in the tree are applied even under unchanged parents.
                    if (smartDocsMetaInfo.Children != null && smartDocsMetaInfo.Children.Count > 0) {
                        foreach (SmartDocsMetaInfo metaInfo in smartDocsMetaInfo.Children) {
                            this.UpdateSmartDocsMetaInfoCollectionRecursivelyForChangeType(metaInfo, updatedMetaInfoList);
                        }
                    }
                }
            }
            catch (Exception ex) {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(SmartDocsRepository), nameof(UpdateSmartDocsMetaInfoCollectionRecursivelyForChangeType));
        }

        /// <summary>
        /// Function To Get Work Items that have been updated.This function is being use to get The list of updated work item ids.
        /// After getting the work item ids we fetch the updated information.
        /// function will return the dictionary of workIemIds and updateIds at the current rev
        /// </summary>
        /// <param name="wiIds"></param>
        /// <param name="isChangeProject"></param>
        /// <returns></returns>
        private Dictionary<int, int> GetUpdateIds(List<int> wiIds, bool isChangeProject)
        {
            DebugLogger.LogStart(nameof(SmartDocsRepository), nameof(GetUpdateIds));
            // Wall-clock ticks are taken only for the timing log line at the end.
            long start = DateTime.Now.Ticks;
            Dictionary<int, int> dictGetWiIdsAndUpdateIds = null;
            try
            {
                // A null or empty id list skips the server call, and the method returns null, as
                // it also does after a logged exception.
                if (wiIds != null && wiIds.Count > 0)
                {
                    List<Tuple<int, DateTime, int?, DateTime?>> workItemInfos = new List<Tuple<int, DateTime, int?, DateTime?>>();
                    // Each id is wrapped with a default DateTime and two null values, so only the
                    // id part of each tuple carries data.
                    wiIds.ForEach(id => workItemInfos.Add(new Tuple<int, System.DateTime, int?, DateTime?>(id, new DateTime(), null, null)));
                    DebugLogger.LogInfo("workItemInfos count is : " + workItemInfos.Count);
                    // isChangeProject selects the secondary persistence server instead of the
                    // primary one; both get the same list and false as the second argument.
                    if (isChangeProject)
                    {
                        dictGetWiIdsAndUpdateIds = this.mSecondaryPersistenceServer.ServerElements.GetWorkItemsUpdateIds(workItemInfos, false);
                    }
                    else
                    {
                        dictGetWiIdsAndUpdateIds = this.mPersistenceServer.ServerElements.GetWorkItemsUpdateIds(workItemInfos, false);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            var elapsedTicks = DateTime.Now.Ticks - start;
            // The elapsed tick count is turned into a DateTime only to read its minute, second and
            // millisecond parts for the log.
            DebugLogger.LogInfo("***Time taken to GetUpdateIds: " + new System.DateTime(elapsedTicks).Minute + "mins and " + new System.DateTime(elapsedTicks).Second + "secs and " + new System.DateTime(elapsedTicks).Millisecond + " milliseconds.");
            DebugLogger.LogEnd(nameof(SmartDocsRepository), nameof(GetUpdateIds));
            return dictGetWiIdsAndUpdateIds;
        }

        /// <summary>
        /// Computes display properties for every section that has a matching work item and stores
        /// the list, serialized as UpdateWorkItemInfo entries, under key in Redis. It has no try
        /// block, so exceptions from the settings reads or cache writes reach the caller.
        /// </summary>
        private void CacheDisplayPropertiesInRedis(string key, SmartDocsSectionCollection smartDocsSections, IServerElementBase[] serverElementBases, TestCaseDetailedCollection testCaseDetailedCollection = null, string accessTokenKey = "", float tzoffset = 0f, SmartDocDisplayPropsCollection listcolumns = null)
        {
            DebugLogger.LogStart(nameof(SmartDocsRepository), nameof(CacheDisplayPropertiesInRedis));
            List<UpdateWorkItemInfo> updatedList = new List<UpdateWorkItemInfo>();
            // Project and collection settings are read once per call and shared by every section.
            // The date pattern and timestamp visibility feed date formatting, and the
            // configure-parameter field drives parameter replacement in Html values. These reads
            // happen even when there is nothing to cache.
            string currentProjectId = this.mPersistenceServer.ConnectedProjectId(accessTokenKey);
            string collectionId = ((dynamic)this.mPersistenceServer.ServerSettings.Settings)["collectionId"].ToString();
            string collectionName = ((dynamic)this.mPersistenceServer.ServerSettings.Settings)["collectionName"].ToString();
            string datetimeformat = CommonUtility.GetDateTimePattern(collectionId, collectionName);
            bool viewMode = CommonUtility.GetTimeStampShowSetting(collectionId,collectionName);
            ConfigureParameterField configureParamProjectField = BalCommonUtility.GetConfigureParamProjectField(currentProjectId, collectionId, collectionName);
            // Nothing is computed or written to the cache when either the sections or the work
            // items are empty.
            if (smartDocsSections.Count > 0 && serverElementBases.Count() > 0)
            {
                long start = DateTime.Now.Ticks;
                int count = 0;
                for (int i = 0; i < smartDocsSections.Count; i++)
                {
                    SmartDocsSection section = smartDocsSections[i];
                    IServerElementBase seBase = null;
                    if (section != null)
                    {
                        // A section with no matching work item, or whose element is not an
                        // IServerElement, is skipped entirely and gets no entry in the cached
                        // list.
                        seBase = serverElementBases.ToList().Find(ele => ele != null && ele.Id == section.Id);
                    }
                    if (seBase != null)
                    {
                        IServerElement se = seBase as IServerElement;
                        if (se != null)
                        {
                            count = count + 1;
                            SmartDocsTemplateItem sectionHierarchy = section.SectionHierarchy;
                            WorkItemPropertiesCollection columns = new WorkItemPropertiesCollection();
                            WorkItemPropertiesCollection itemProperties = new WorkItemPropertiesCollection();
                            // With a template hierarchy, its display properties are built and any
                            // list columns are split out through the ref columns collection.
                            // Without one, only the list columns are built, by passing null
                            // display props and default numbering. When neither applies, the entry
                            // is still added with empty collections.
                            if (sectionHierarchy != null)
                            {
                                ConfigureParameterFieldValues configureParameterFieldValues = BalCommonUtility.GetConfigureParameterFieldValues(se, configureParamProjectField);
                                itemProperties = GetWorkItemProperties(se, sectionHierarchy.displayProps, false, sectionHierarchy.displayPropsNumbering, ref columns, listcolumns, testCaseDetailedCollection, configureParameterFieldValues, datetimeformat, tzoffset, viewMode);
                            }
                            else if (listcolumns != null && listcolumns.Count > 0)
                            {
                                ConfigureParameterFieldValues configureParameterFieldValues = BalCommonUtility.GetConfigureParameterFieldValues(se, configureParamProjectField);
                                itemProperties = GetWorkItemProperties(se, null, false, default(Numbering), ref columns, listcolumns, testCaseDetailedCollection, configureParameterFieldValues, datetimeformat, tzoffset, viewMode);
                            }
                            updatedList.Add(new UpdateWorkItemInfo()
                            {
                                WorkItemId = section.Id,
                                UniqueId = section.UniqueId,
                                WorkItemProperty = itemProperties,
                                Columns = columns
                            });
                            // count tracks matched items since the last save. Each time it reaches
                            // CONST_DISPLAY_PROP_FETCH_FROM_REDIS_LIMIT, the entire list built so
                            // far (not just the latest batch) is written under the same key with
                            // no expiry passed, so the cached value grows as the loop proceeds.
                            // With a limit of N, saves happen after N, 2N and so on.
                            if (count == CONST_DISPLAY_PROP_FETCH_FROM_REDIS_LIMIT)
                            {
                                count = 0;
                                RedisHelper.SaveInCache(key, CommonUtility.Serialize(updatedList));
                            }
                        }
                    }
                }
                // This final save runs after the loop whenever the guard passed. It stores the
                // complete list with a three-hour expiry and replaces any intermediate value.
                RedisHelper.SaveInCache(key, CommonUtility.Serialize(updatedList), TimeSpan.FromHours(3));
                var elapsedTicks = DateTime.Now.Ticks - start;
                DebugLogger.LogInfo("***Time taken to GetDisplayProperties: " + new System.DateTime(elapsedTicks).Minute + "mins and " + new System.DateTime(elapsedTicks).Second + "secs and " + new System.DateTime(elapsedTicks).Millisecond + " milliseconds. and Total Properties:" + updatedList.Count);
            }
            DebugLogger.LogEnd(nameof(SmartDocsRepository), nameof(CacheDisplayPropertiesInRedis));
        }
        #endregion

        #region Get Properties Logic
        /// <summary>
        /// Get display properties for associated work item.If there is a special field i.e., Description, Test Steps in the display properties then HTML processing is also done.
        /// For Test Steps, parameter and localdatasource field values will be extracted from serverElement obj and then Test Steps HTML is being generated to show in editor.
        /// </summary>
        /// <param name="serverElement">Server Element object</param>
        /// <param name="displayProps">Contains Reference name of properties and server Element object</param>
        /// <param name="embedImages">Determines whether image should be embeded or not</param>
        /// <returns></returns>
        private WorkItemPropertiesCollection GetWorkItemProperties(IServerElement serverElement, SmartDocDisplayPropsCollection displayProps, bool embedImages, Numbering displayPropsNumbering, ref WorkItemPropertiesCollection columnsData, SmartDocDisplayPropsCollection listcolumnsParam, TestCaseDetailedCollection testCaseDetailedCollection = null, ConfigureParameterFieldValues configureParameterFieldValues = null, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            DebugLogger.LogStart(nameof(SmartDocsRepository), nameof(GetWorkItemProperties));
            ProjectRepository projectRepository = new ProjectRepository(this.mPersistenceServer);
            WorkItemPropertiesCollection propertyCollection = new WorkItemPropertiesCollection();
            try
            {
                // A null element returns an empty collection and leaves columnsData untouched.
                if (serverElement != null)
                {
                    if (displayProps != null)
                    {
                        // Display properties keep template order and all share the template's
                        // numbering.
                        foreach (SmartDocDisplayProps item in displayProps)
                        {
                            WorkItemProperties displayProp = GetWorkItemProperty(serverElement, item, embedImages, displayPropsNumbering, testCaseDetailedCollection, configureParameterFieldValues, dateTimeFormat,tzoffset,isTimeStampShow);
                            propertyCollection.Add(displayProp);
                        }
                    }
                    SmartDocDisplayPropsCollection listColumns = new SmartDocDisplayPropsCollection();
                    // When display properties were built, a list column whose ReferenceName
                    // matches one of them is reused, and only the rest are computed below. For
                    // example, display props A and B with list columns B and C add B to
                    // columnsData here and C in the next loop, so reused columns come first.
                    if (propertyCollection.Count > 0 && listcolumnsParam != null)
                    {
                        foreach (SmartDocDisplayProps property in listcolumnsParam)
                        {
                            WorkItemProperties fieldDetail = propertyCollection.Find(prop => prop.ReferenceName == property.ReferenceName);
                            if (fieldDetail == null)
                            {
                                listColumns.Add(property);
                            }
                            else
                            {
                                columnsData.Add(fieldDetail);
                            }
                        }
                    }
                    else
                    {
                        // With no display properties built, or no list columns, every list column
                        // (if any) is computed fresh below.
                        listColumns = listcolumnsParam;
                    }

                    if (listColumns != null && listColumns.Count > 0)
                    {
                        foreach (SmartDocDisplayProps item in listColumns)
                        {
                            // List columns are built with numbering 0 rather than the template
                            // numbering.
                            WorkItemProperties displayProp = GetWorkItemProperty(serverElement, item, embedImages, 0, testCaseDetailedCollection, configureParameterFieldValues, dateTimeFormat,tzoffset, isTimeStampShow);
                            columnsData.Add(displayProp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(nameof(SmartDocsRepository), nameof(GetWorkItemProperties));

            // Only display properties are returned. List column values leave through the ref
            // columnsData, which is only added to and never cleared; the callers in this class
            // pass a new collection each time.
            return propertyCollection;
        }

        private WorkItemProperties GetWorkItemProperty(IServerElement serverElement, SmartDocDisplayProps displayProp, bool embedImages, Numbering displayPropsNumbering, TestCaseDetailedCollection testCaseDetailedCollection = null, ConfigureParameterFieldValues configureParameterFieldValues = null, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            // Starts empty and is returned as-is when displayProp or serverElement is null or an
            // exception occurs, so callers can get an item with no name or value.
            WorkItemProperties workitemProps = new WorkItemProperties();
            try
            {
                if (displayProp != null && serverElement != null)
                {
                    string localDataSource = string.Empty;
                    string parameters = string.Empty;
                    string steps = string.Empty;
                    // Three outcomes: the element has the field; the field is the
                    // MR.LinkedWorkitems entry, which the element lacks; or a placeholder N/A
                    // value.
                    if (displayProp.ReferenceName != null && serverElement.Properties.Contains(displayProp.ReferenceName))
                    {
                        object propertyValue = null;
                        if (displayProp.ReferenceName == CONST_WORK_ITEMS_DESCRIPTION_REF_NAME)
                        {
                            // Description goes through image-path replacement only when the
                            // configuration state flag is set and the caller asks for embedded
                            // images; an empty description passes through unchanged.
                            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.ShowImagesinExportsWithFontSizeReset) && embedImages)
                            {
                                propertyValue = string.IsNullOrEmpty(serverElement.Description) ? serverElement.Description : ExtractAndReplaceImagePathFromHtmlString(serverElement.Description);
                            }
                            else
                            {
                                propertyValue = serverElement.Description;
                            }
                        }
                        else if (displayProp.ReferenceName == "Microsoft.VSTS.TCM.Parameters")
                        {
                            // Parameters and Steps need the detailed test case record matched by
                            // work item Id. Without one, propertyValue stays null and the final
                            // value becomes an empty string.
                            if (testCaseDetailedCollection != null && testCaseDetailedCollection.Count > 0)
                            {
                                TestCaseDetailedInfo workitemTestCaseInfo = testCaseDetailedCollection.Find(x => x.TestCaseID == serverElement.Id);
                                if (workitemTestCaseInfo != null)
                                {
                                    // The raw Steps, Parameters and LocalDataSource values are
                                    // kept in TestCaseFields alongside the generated HTML.
                                    IServerElementProperty propSteps = serverElement.Properties["Microsoft.VSTS.TCM.Steps"];
                                    IServerElementProperty propParameters = serverElement.Properties["Microsoft.VSTS.TCM.Parameters"];
                                    IServerElementProperty propLocalDs = serverElement.Properties["Microsoft.VSTS.TCM.LocalDataSource"];
                                    if (propSteps != null)
                                    {
                                        steps = propSteps.Value.ToString();
                                    }
                                    if (propParameters != null)
                                    {
                                        parameters = propParameters.Value.ToString();
                                    }
                                    if (propLocalDs != null)
                                    {
                                        localDataSource = propLocalDs.Value.ToString();
                                    }
                                    propertyValue = CommonUtility.GenerateHtmlOfTestCaseParameterField(workitemTestCaseInfo);
                                }
                            }
                        }
                        else if (displayProp.ReferenceName == "Microsoft.VSTS.TCM.Steps")
                        {
                            if (testCaseDetailedCollection != null && testCaseDetailedCollection.Count > 0)
                            {
                                TestCaseDetailedInfo workitemTestCaseInfo = testCaseDetailedCollection.Find(x => x.TestCaseID == serverElement.Id);
                                if (workitemTestCaseInfo != null)
                                {
                                    // A test case with no steps gets an empty value and empty
                                    // steps text. Otherwise steps holds the whole test case record
                                    // serialized as indented JSON, not the raw field.
                                    if(workitemTestCaseInfo.Steps == null)
                                    {
                                        propertyValue = string.Empty;
                                    }
                                    else
                                    {
                                        propertyValue = CommonUtility.GetHtmlOfTestCaseField(workitemTestCaseInfo);
                                        steps = Newtonsoft.Json.JsonConvert.SerializeObject(workitemTestCaseInfo, Newtonsoft.Json.Formatting.Indented);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Any other field takes its raw value, with null becoming an empty
                            // string.
                            propertyValue = serverElement.Properties[displayProp.ReferenceName].Value ?? string.Empty;
                        }
                        IServerElementProperty ele = serverElement.Properties[displayProp.ReferenceName];
                        // DateTime fields override the value chosen above: an empty value yields
                        // an empty string, and a value is reformatted only when a date pattern is
                        // given. With no pattern, the earlier value is kept.
                        if (ele.FieldType == "DateTime")
                        {
                            object dateTime = ele.Value ?? string.Empty;
                            if (string.IsNullOrEmpty(dateTime.ToString()))
                            {
                                propertyValue = string.Empty;
                            }
                            else
                            {
                                if (dateTimeFormat != null)
                                {
                                    DateTime convertedDateTime = Convert.ToDateTime(dateTime);
                                    // Whether the value is shifted to UTC depends on its
                                    // DateTimeKind. The pattern, the caller's tzoffset and the
                                    // timestamp setting then shape the text.
                                    bool applySystemTimeToUtc = CommonUtility.GetIsDateToUtcApplyValue(convertedDateTime.Kind);

                                    propertyValue = CommonUtility.GetFormattedDateTimePattern(convertedDateTime, dateTimeFormat,
                                        tzoffset, applySystemTimeToUtc, isTimeStampShow );
                                }
                            }
                        }
                        string propValue = propertyValue == null ? "" : propertyValue.ToString();
                        // Configure parameter placeholders are replaced only for Html-typed
                        // display props that have a non-empty value and loaded parameter pairs.
                        if ((displayProp.Type == "Html") && !string.IsNullOrEmpty(propValue) && configureParameterFieldValues != null && configureParameterFieldValues.ConfigureParamsPair != null)
                        {
                            propValue = BalCommonUtility.ReplaceConfigParamsInHtml(propertyValue.ToString(), configureParameterFieldValues);
                        }

                        workitemProps.PropertyName = displayProp.Label;
                        workitemProps.PropertyValue = propValue;
                        workitemProps.ReferenceName = displayProp.ReferenceName;
                        workitemProps.DataType = displayProp.Type;
                        workitemProps.Numbering = displayPropsNumbering;
                        workitemProps.TestCaseFields = new TestCaseFields() { LocalDataSource = localDataSource ?? string.Empty, Parameters = parameters ?? string.Empty, Steps = steps ?? string.Empty };
                    }
                    else if (displayProp.ReferenceName == "MR.LinkedWorkitems")
                    {
                        // The display prop's Value carries a serialized LinkedWorkItemsFilter. The
                        // linked items go into LinkedWorkItemsInfo, and PropertyValue stays empty.
                        LinkedWorkItemsFilter linkWifilter = CommonUtility.Deserialize<LinkedWorkItemsFilter>(displayProp.Value);
                        LinkedWorkItemCollection linkedWorkitems = GetLinkedWorkItemsInfo(serverElement, linkWifilter);
                        workitemProps.PropertyName = displayProp.Label;
                        workitemProps.PropertyValue = string.Empty;
                        workitemProps.ReferenceName = displayProp.ReferenceName;
                        workitemProps.DataType = displayProp.Type;
                        workitemProps.Numbering = displayPropsNumbering;
                        workitemProps.LinkedWorkItemsInfo = linkedWorkitems;
                        workitemProps.TestCaseFields = new TestCaseFields() { LocalDataSource = string.Empty, Parameters = string.Empty, Steps = string.Empty };
                    }
                    else
                    {
                        workitemProps.PropertyName = displayProp.Label;
                        // Fields the element does not have show N/A, wrapped in a span for Html
                        // types; the type check ignores case through ToLower.
                        workitemProps.PropertyValue = displayProp?.Type.ToLower() == "html" ? "<span>N/A</span>" : "N/A";
                        workitemProps.ReferenceName = displayProp.ReferenceName;
                        workitemProps.DataType = displayProp.Type;
                        workitemProps.Numbering = displayPropsNumbering;
                        workitemProps.TestCaseFields = new TestCaseFields() { LocalDataSource = string.Empty, Parameters = string.Empty, Steps = string.Empty };
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            return workitemProps;
        }
        /// <summary>
        /// Returns id, update id, revision and title for up to 20 work items linked from
        /// serverElement that match the filter. It uses two server queries, one for link records
        /// and one for the target items. An element with no links, or an exception, gives an empty
        /// or partly filled collection.
        /// </summary>
        private LinkedWorkItemCollection GetLinkedWorkItemsInfo(IServerElement serverElement, LinkedWorkItemsFilter linkWifilter)
        {
            LinkedWorkItemCollection workitemInfo = new LinkedWorkItemCollection();

            List<int> limitedWorkItemIds = new List<int>();
            try
            {
                const int MAX_COUNT_TO_FETCH_LINKED_WORK_ITEM = 20;


                if (serverElement != null && serverElement.WorkItemLinks.Count > 0)
                {
                    string queryStringToFetchWiidsOfTargetForAllLinks = BalCommonUtility.GetQueryStringToFetchLinksInfo(serverElement.Id, linkWifilter);
                    OperationResult operationResult = this.mPersistenceServer.ServerElements.GetWorkItemLinkInfo(queryStringToFetchWiidsOfTargetForAllLinks);

                    List<int> workItemIds = new List<int>();
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        List<IServerElementLinkDetail> serverElementLinkDetailsList = operationResult.Tag as List<IServerElementLinkDetail>;
                        if (serverElementLinkDetailsList != null && serverElementLinkDetailsList.Count > 0)
                        {
                            // Targets are taken from links with a positive SourceId, de-duplicated
                            // and sorted ascending; targets 25, 7, 25, 3 become 3, 7, 25.
                            workItemIds = serverElementLinkDetailsList.FindAll(x => x != null && x.SourceId > 0).Select(x => x.TargetId).ToList<int>();
                            workItemIds = workItemIds.Distinct().ToList<int>();
                            workItemIds.Sort();
                        }
                    }
                    else
                    {
                        DebugLogger.LogInfo("Failed to get ServerElementLinkDetail");
                    }
                    // The cap keeps the 20 lowest ids after sorting; shorter lists are used whole.
                    if (workItemIds.Count >= MAX_COUNT_TO_FETCH_LINKED_WORK_ITEM)
                    {
                        limitedWorkItemIds = workItemIds.GetRange(0, MAX_COUNT_TO_FETCH_LINKED_WORK_ITEM);
                    }
                    else
                    {
                        limitedWorkItemIds = workItemIds;
                    }

                    // This query still runs with an empty id list when the link lookup failed or
                    // found nothing.
                    string queryStringToFetchLinkedWorkItems = BalCommonUtility.GetQueryStringToFetchWorkItems(limitedWorkItemIds, linkWifilter);
                    IServerElementBase[] serverElementBases = this.mPersistenceServer.ServerElements.GetByQuery(queryStringToFetchLinkedWorkItems, true, true, 0, false, true);
                    if (serverElementBases == null || serverElementBases.Length == 0)
                    {
                        DebugLogger.LogError("Server element is Null");
                    }
                    else
                    {
                        for (int i = 0; i < serverElementBases.Length; i++)
                        {
                            // Elements that are not IServerElement are skipped, so the result can
                            // hold fewer items than ids requested.
                            IServerElement linkedWI = serverElementBases[i] as IServerElement;
                            if (linkedWI is not null) {
                                workitemInfo.Add(new LinkedWorkItemInfo()
                                {
                                    id = linkedWI.Id,
                                    UpdateId = linkedWI.UpdateId,
                                    Revision = linkedWI.Revision,
                                    title = linkedWI.Title
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return workitemInfo;
        }
        #endregion
    }
}
