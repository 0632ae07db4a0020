/*
 * Builds the flat, ordered list of document sections that a smart document shows, from its stored
 * meta entries, the work items fetched from the persistence server, and the document template.
 * GetSmartDocsSectionCollection loads the known work item types and hands everything to
 * GenerateSmartDocsSectionCollection. That method walks the meta entries in order and asks
 * GetChildrenHierarchy, and through it GetCustomTemplateDataItem, which template node governs each
 * entry. It then fills one section per entry with title, description, properties, parent path and
 * heading class. Collection id and name from the server settings select the date pattern, the
 * time-stamp setting and the configure-parameter feature. Each public or private step logs and
 * swallows its own exceptions, so callers get null or a partly built result instead of an
 * exception.
 */
#region NameSpaces

using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using SFUtility;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Collections;
using HtmlAgilityPack;
#endregion

namespace torneTo.BAL.Repositories
{
    public partial class SmartDocsRepository : IDisposable,
        ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, IIndexableMongoMeta
    {
        #region Public Methods

        #region Private Methods

        /// <summary>
        /// Resolves every section of a document in one pass. The workitem type names are fetched
        /// first because GetChildrenHierarchy needs them to build a basic template item when the
        /// template has no mappings. Any failure here is logged and the result stays null, while
        /// failures inside GenerateSmartDocsSectionCollection are caught there and give back an
        /// empty or partial collection.
        /// </summary>
        private SmartDocsSectionCollection GetSmartDocsSectionCollection(SmartDocsTemplate smartDocsTemplate, List<SmartDocsMetaInfo> metaInfos, IServerElementBase[] serverElementBases, bool getDisplayFields, bool isReadOnly = false, TestCaseDetailedCollection testCaseDetailedCollection = null, bool setConfigureFields = true)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetSmartDocsSectionCollection");
            SmartDocsSectionCollection smartDocsSectionCollection = null;
            try
            {
                // get all the availble workitem types
                ICollection<string> workitemTypes = mPersistenceServer.GetWorkitemTypes(null);
                // get the smartdocs section collection
                smartDocsSectionCollection = GenerateSmartDocsSectionCollection(metaInfos, serverElementBases, smartDocsTemplate, workitemTypes, isReadOnly, getDisplayFields, testCaseDetailedCollection, setConfigureFields);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetSmartDocsSectionCollection");
            return smartDocsSectionCollection;
        }

        /// <summary>
        /// Fetches the work items whose ids the caller has already made distinct, in one call to
        /// the persistence server. An empty id array makes no server call and returns null, as does
        /// any exception, which is only logged.
        /// </summary>
        private IServerElementBase[] GetSmartDocsServerElementCollection(int[] disinctIds)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetSmartDocsServerElementCollection");
            IServerElementBase[] serverElementBases = null;
            try
            {
                if (disinctIds.Length > 0)
                {
                    serverElementBases = mPersistenceServer.ServerElements.Get(disinctIds, true, true, true, null, false, true);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetSmartDocsServerElementCollection");
            return serverElementBases;
        }

        /// <summary>
        /// Flattens a section tree into one list by recursing from the given section, passing along
        /// the date pattern and the time-stamp setting read for the current collection. A null
        /// section gives null. The collection is created before the recursion starts, so an
        /// exception during it returns whatever sections were added before the failure.
        /// </summary>
        public SmartDocsSectionCollection GetSmartDocsSectionFlatCollectionFromHierarchy(SmartDocsSection smartDocsSection, float tzoffset = 0, bool isDateFormatApply = false)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetSmartDocsSectionFlatCollectionFromHierarchy");
            SmartDocsSectionCollection smartDocsSectionCollection = null;
            try
            {
                // Both settings are read before the null check on the section, so a missing key
                // throws and is logged even when there is nothing to flatten.
                string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                string dateTimePattern = CommonUtility.GetDateTimePattern(collectionId, collectionName);
                bool isShowTimeStamp = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);

                if (smartDocsSection != null)
                {
                    smartDocsSectionCollection = new SmartDocsSectionCollection();
                    GetSmartDocsSectionCollectionRecursively(smartDocsSection, ref smartDocsSectionCollection, dateTimePattern, tzoffset, isDateFormatApply, isShowTimeStamp);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GetSmartDocsSectionFlatCollectionFromHierarchy");
            return smartDocsSectionCollection;
        }

        /// <summary>
        /// Turns meta entries into sections, one per entry, keeping the meta order. Entries whose
        /// work item is missing become deleted, read-only placeholders, and their descendants are
        /// dropped. Entries whose type the template does not cover get a fixed title and no
        /// properties. Both lists must be non-empty, or the result is an empty collection. The
        /// first section added acts as the document root, because later parent paths are rebuilt
        /// against its id.
        /// </summary>
        private SmartDocsSectionCollection GenerateSmartDocsSectionCollection(List<SmartDocsMetaInfo> smartDocsMetaInfos, IServerElementBase[] serverElementBases, SmartDocsTemplate smartDocsTemplate, ICollection<string> workitemTypes, bool isReadOnly = false, bool getDisplayProp = false, TestCaseDetailedCollection testCaseDetailedCollection = null, bool setConfigureFields = true, float tzoffset = 0, List<ReviewItemInfo> reviewItemInfos = null)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GenerateSmartDocsSectionCollection");
            SmartDocsSectionCollection smartDocsSectionCollection = new SmartDocsSectionCollection();

            // Loaded outside the try block, so a failure while reading the color mapping is not
            // caught here and reaches the caller.
            Dictionary<string, string> colorCodes = LoadColorCodeMappingXml();
            try
            {
                // The request header token selects the connected project, which is needed only
                // when configure parameters are enabled. This line requires a live HTTP request
                // context.
                string token = HttpContext.Current.Request.Headers["tokenkey"];
                string ProjectId = mPersistenceServer.ConnectedProjectId(token);

                string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();

                // Configure-parameter substitution happens only when the collection enables it and
                // the caller passes setConfigureFields as true. Both flags are checked again
                // before the description is built.
                bool isEnableConfigureField = BalCommonUtility.IsEnableConfigureParameter(collectionName, collectionId);

              
                string dateTimePattern = CommonUtility.GetDateTimePattern(collectionId, collectionName);
                bool isShowTimeStamp = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);

                if (smartDocsMetaInfos.Count > 0 && serverElementBases.Count() > 0)
                {
                    // Holds the indexes of meta entries that belong under a missing work item. The
                    // loop skips such an index once and removes it from the list when it reaches
                    // it.
                    List<int> tobeDeletedIndex = new List<int>();
                    // Start of a timing measurement that is written to the log after the loop.
                    long ticks = DateTime.Now.Ticks;
                    for (int i = 0; i < smartDocsMetaInfos.Count; i++)
                    {
                        if (tobeDeletedIndex.Count > 0 && tobeDeletedIndex.Contains(i))
                        {
                            tobeDeletedIndex.Remove(i);
                            continue;
                        }
                        // The lookup converts the element array to a list on every iteration and
                        // returns the first non-null element with the same id.
                        SmartDocsMetaInfo metaInfo = smartDocsMetaInfos[i];
                        // search for server element with id=metaInfo.id
                        IServerElementBase element = serverElementBases.ToList().Find(ele => ele != null && ele.Id == metaInfo.Id);

                        // if empty, it has been moved or deleted
                        if (element == null)
                        {
                            // Placeholder for a work item that no longer resolves. It keeps the
                            // meta position fields so numbering and indentation still line up, and
                            // it is marked deleted and read-only so it cannot be edited.
                            SmartDocsSection section = new SmartDocsSection()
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
                                HeadingLevelClass = GetHeadingLevelClassName(metaInfo.Level),
                                IsDeleted = true,
                                IsReadOnly = true,
                                Type = metaInfo.Type,
                                RevisionId = metaInfo.RevisionId,
                                IsGhostLink = metaInfo.IsGhostLink,
                                ChangedWorkItemTypeId = metaInfo.ChangedWorkItemTypeId
                            };

                            smartDocsSectionCollection.Add(section);

                            // if element is null and it has children get descendents and remove them when loop hits them
                            // in this loop if has children, get all of them and add to the list for loop to ignore these ids
                            if (metaInfo.Children != null && metaInfo.Children.Count > 0)
                            {
                                List<SmartDocsMetaInfo> childSmartDocsMetaInfos = new List<SmartDocsMetaInfo>();
                                // Gathers every descendant of the missing item. Each descendant is
                                // mapped back to its position in the flat meta list by id, using
                                // the first match, so the loop skips those positions too. For
                                // example, if entry 4 is missing and its children sit at 5 and 6,
                                // then 5 and 6 are queued and later skipped.
                                SmartDocRepoUtility.GetSmartDocsMetaInfoCollectionRecursively(metaInfo, ref childSmartDocsMetaInfos);
                                int indextoRemove = -1;
                                foreach (SmartDocsMetaInfo info in childSmartDocsMetaInfos)
                                {
                                    indextoRemove = smartDocsMetaInfos.FindIndex(x => x.Id == info.Id);
                                    if (indextoRemove > -1)
                                    {
                                        tobeDeletedIndex.Add(indextoRemove);
                                    }
                                }
                            }
                        }
                       
                        if (element != null)
                        {
                            IServerElement smartDocElement = element as IServerElement;
                            if (null != smartDocElement)
                            {
                                //get childrens from template
                                SmartDocsTemplateDataItem templateDataItem = GetChildrenHierarchy(metaInfo.ParentTypePath, smartDocsTemplate, colorCodes, metaInfo.TypeGuid, workitemTypes);
                                WorkItemPropertiesCollection workItemPropertiesCollection = new WorkItemPropertiesCollection();
                                WorkItemPropertiesCollection beforeRenderingProps = new WorkItemPropertiesCollection();
                                ConfigureParameterFieldValues configureParameterFieldValues = null;
                                // Configure-parameter values are read from the work item against
                                // the project's configured field. They feed both the property
                                // rendering and the description replacement below.
                                if (isEnableConfigureField && setConfigureFields)
                                {
                                    ConfigureParameterField configureParameterField = BalCommonUtility.GetConfigureParamProjectField(ProjectId, collectionId, collectionName);
                                    configureParameterFieldValues = BalCommonUtility.GetConfigureParameterFieldValues(smartDocElement, configureParameterField);
                                }
                                // Property Match Check
                                // 2nd condition is for excluding properties of workitems which are not present in template                                   
                                if (getDisplayProp && templateDataItem != null && metaInfo.WorkItemTypeExistInTemplate)
                                {
                                    // Template-driven properties are built only when the caller
                                    // wants display fields, a template node exists, and the meta
                                    // entry says its type is in the template. Otherwise review
                                    // data is used when it is supplied.
                                    workItemPropertiesCollection = GetWorkItemProperties(smartDocElement, templateDataItem.displayProps, false, templateDataItem.displayPropsNumbering, ref beforeRenderingProps, null, testCaseDetailedCollection, configureParameterFieldValues, dateTimePattern, tzoffset, isShowTimeStamp);
                                }
                                else if (reviewItemInfos != null)
                                {
                                    // Takes the stored properties of the first review entry for
                                    // this item id. When there is none, the section gets an empty
                                    // property collection.
                                    var reviewItems = reviewItemInfos.Where(x => x.ItemId == metaInfo.Id).Select(x => x.ItemProperties).FirstOrDefault();
                                    if (reviewItems == null)
                                    {
                                        workItemPropertiesCollection = new WorkItemPropertiesCollection();
                                    }
                                    else
                                    {
                                        workItemPropertiesCollection = GetWorkItemPropertiesForSmartDocView(reviewItems, configureParameterFieldValues, dateTimePattern, tzoffset, isShowTimeStamp);
                                    }

                                }

                                string desc = string.Empty;
                                // The description is the raw work item description, except that
                                // configure parameters in its HTML are replaced when the feature
                                // is on and parameter pairs exist. An empty description stays
                                // empty.
                                if (isEnableConfigureField && setConfigureFields)
                                {
                                    if (!string.IsNullOrEmpty(smartDocElement.Description))
                                    {
                                        desc = smartDocElement.Description;
                                        if (configureParameterFieldValues == null)
                                        {
                                            desc = smartDocElement.Description;
                                        }
                                        else if (configureParameterFieldValues.ConfigureParamsPair != null)
                                        {
                                            desc = BalCommonUtility.ReplaceConfigParamsInHtml(smartDocElement.Description, configureParameterFieldValues);
                                        }
                                    }
                                }
                                else
                                {
                                    desc = smartDocElement.Description;
                                }
                                string title = string.Empty;
                                string description = string.Empty;
                                bool showWorkItemContent = metaInfo.WorkItemTypeExistInTemplate;


                                SmartDocsSection section = new SmartDocsSection();
                                if (showWorkItemContent)
                                {
                                    title = smartDocElement.Title;

                                    // The description goes into the section only when the template
                                    // node shows no display properties. When display properties
                                    // are configured, the content comes through the properties
                                    // instead and the description is left empty.
                                    description = templateDataItem == null || templateDataItem.displayProps == null || templateDataItem.displayProps.Count == 0 ? desc : string.Empty;
                                }
                                else
                                {
                                    DebugLogger.LogInfo("Work Item Type is Not Exists in Template");

                                    // Handling Mismatched WorkItem Type
                                    if (templateDataItem != null && !string.IsNullOrEmpty(templateDataItem.wiType) && (string.Compare(templateDataItem.wiType.ToLower(), metaInfo.Type.ToLower(), StringComparison.CurrentCulture) == 0))
                                    {
                                        DebugLogger.LogInfo("Smart Docs Template Item is Not Empty OR Null And Its WorkItem Type and MetaInfo Type is matched");
                                        showWorkItemContent = true;
                                        title = smartDocElement.Title;
                                        description = templateDataItem == null || templateDataItem.displayProps == null || templateDataItem.displayProps.Count == 0 ? desc : string.Empty;
                                        section.IsWorkItemTypedExistintemplateCaseInsensitive = true;
                                    }
                                    else
                                    {
                                        DebugLogger.LogInfo("Smart Docs Template Item is Empty OR Null And Its WorkItem Type and MetaInfo Type is Mismatched");
                                        // The entry keeps a fixed title and, because
                                        // showWorkItemContent stays false, gets no properties.
                                        title = CONST_WORKITEM_NOT_EXIST_IN_META_TEMPLATE_MSG;
                                    }

                                }

                                section.UniqueId = metaInfo.UniqueId;
                                section.Id = metaInfo.Id;
                                section.Description = description;
                                section.Index = metaInfo.Index;
                                section.ParentId = metaInfo.ParentId;
                                // Child entries have their stored path rebuilt so its first
                                // segment is the id of the first section in this collection. For
                                // example, "/5/7" with root 3 becomes "/3/5". Top-level entries
                                // keep their path as stored.
                                section.ParentPath = metaInfo.ParentId > 0 ? GetCompatibleParentPath(metaInfo.ParentPath, smartDocsSectionCollection[0].Id.ToString()) : metaInfo.ParentPath;
                                section.Title = title;
                                section.Type = metaInfo.Type;
                                section.IndentString = metaInfo.IndentString;
                                section.Level = metaInfo.Level;
                                // The unique id of the last child, or "0" when there are no
                                // children or the children list is null.
                                section.LastChildId = metaInfo.Children == null ? "0" : metaInfo.Children.Count > 0 ? metaInfo.Children[metaInfo.Children.Count - 1].UniqueId : "0";
                                section.ParentIndex = metaInfo.ParentIndex;
                                section.ParentTypePath = metaInfo.ParentTypePath;
                                section.SectionHierarchy = metaInfo.WorkItemTypeExistInTemplate ? templateDataItem : null;
                                section.HeadingLevelClass = GetHeadingLevelClassName(Int32.Parse(metaInfo.Level.ToString()));
                                // Entries whose type is outside the template are always read-only,
                                // whatever the caller asked for.
                                section.IsReadOnly = metaInfo.WorkItemTypeExistInTemplate ? isReadOnly : true;
                                section.TypeGuid = metaInfo.TypeGuid;
                                section.RefName = metaInfo.RefName;
                                section.Properties = showWorkItemContent ? workItemPropertiesCollection : null;
                                // A revision stored in the meta entry wins. Zero or a negative
                                // value falls back to the work item's current revision.
                                section.RevisionId = metaInfo.RevisionId > 0 ? metaInfo.RevisionId : smartDocElement.Rev;
                                section.IsGhostLink = metaInfo.IsGhostLink;
                                section.IsWiTypeChange = metaInfo.IsWiTypeChange;
                                section.IsWiTypeChangeExistInTemplate = metaInfo.WorkItemTypeExistInTemplate;
                                section.ChangedWorkItemTypeId = metaInfo.ChangedWorkItemTypeId;
                                // The change marker is copied to the section first and then
                                // cleared on the caller's meta entry, so the meta list passed in
                                // is modified by this method.
                                if (metaInfo.ChangedWorkItemTypeId > 0)
                                {
                                    // make this id=zero, prevent data saving with property value above change revision id = provider work item id.
                                    metaInfo.ChangedWorkItemTypeId = 0;
                                } 
                                // get if this section is having parent with it excluded
                                if (section.ParentId > 0)
                                {
                                    // A parent appears earlier in the meta order, so it is already
                                    // in the collection when its child is reached. An excluded
                                    // parent makes the child show the same excluded title, while
                                    // its properties and read-only state stay as already set.
                                    SmartDocsSection parentSection = smartDocsSectionCollection.FirstOrDefault(x => x.Id == section.ParentId);
                                    if (parentSection != null)
                                    {
                                        if (string.Compare(parentSection.Title, CONST_WORKITEM_NOT_EXIST_IN_META_TEMPLATE_MSG, StringComparison.CurrentCulture) == 0)
                                        {
                                            // Change this section title as excluded not supported in template
                                            section.Title = CONST_WORKITEM_NOT_EXIST_IN_META_TEMPLATE_MSG;
                                        }
                                    }
                                }
                                smartDocsSectionCollection.Add(section);
                            }
                        }
                    }
                    ticks = (DateTime.Now.Ticks) - ticks;
                    // The elapsed ticks are shown as the minute, second and millisecond parts of a
                    // DateTime built from them.
                    DebugLogger.LogInfo("***Time taken to perform for loop for SmartDocsMetaInfo: " + new DateTime(ticks).Minute.ToString() + "mins and " + new DateTime(ticks).Second.ToString() + "secs and " + new DateTime(ticks).Millisecond.ToString() + " milliseconds.");
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("SmartDocsRepository", "GenerateSmartDocsSectionCollection");
            return smartDocsSectionCollection;
        }

        /// <summary>
        /// Prepares stored review properties for display by changing the given collection in place
        /// and returning the same instance. DateTime values are reformatted with the collection
        /// pattern and time zone offset, but only when a pattern is given. Html and History values
        /// are HTML-decoded and, when parameter pairs exist, have configure parameters replaced.
        /// Null values and names become empty strings. If an exception occurs partway, the items
        /// already processed keep their changes.
        /// </summary>
        private WorkItemPropertiesCollection GetWorkItemPropertiesForSmartDocView(WorkItemPropertiesCollection workItemPropertiesCollection, ConfigureParameterFieldValues configureParameterFieldValues = null, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            try
            {
                if (workItemPropertiesCollection != null)
                {
                    foreach (WorkItemProperties item in workItemPropertiesCollection)
                    {
                        if (item.DataType == "DateTime")
                        {
                            if (dateTimeFormat != null)
                            {
                                // Uses the current culture's parsing of the stored text. A value
                                // that cannot be parsed throws, and that ends the loop through the
                                // catch block.
                                DateTime d = Convert.ToDateTime(item.PropertyValue);
                                item.PropertyValue = CommonUtility.GetFormattedDateTimePattern(d, dateTimeFormat, tzoffset, true, isTimeStampShow);
                            }
                        }
                       else if (item.DataType == "Html" || item.DataType == "History")
                        {
                            string propertyValue = System.Web.HttpUtility.HtmlDecode(item.PropertyValue);
                            if (!string.IsNullOrEmpty(propertyValue) && configureParameterFieldValues != null && configureParameterFieldValues.ConfigureParamsPair != null)
                            {
                                propertyValue = BalCommonUtility.ReplaceConfigParamsInHtml(propertyValue, configureParameterFieldValues);
                            }

                            item.PropertyValue = propertyValue;

                        }

                        if (item.PropertyValue == null)
                        {
                            item.PropertyValue = string.Empty;
                        }

                        if (item.PropertyName == null)
                        {
                            item.PropertyName = string.Empty;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            return workItemPropertiesCollection;
        }

        /// <summary>
        /// Re-roots a slash-separated parent path under rootItemId while keeping its depth. Null or
        /// empty paths are returned unchanged. A one-character path such as "/" becomes "/" plus
        /// the root id. If the first segment is empty, the root id is inserted there, so "//7" with
        /// root 3 becomes "/3/7". If the first segment is another id, the root is put in front and
        /// the last segment is dropped, so "/5/7" becomes "/3/5". A path that already starts with
        /// the root is returned as is.
        /// </summary>
        private string GetCompatibleParentPath(string parentPath, string rootItemId)
        {
            string returnValue = parentPath;
            if (!string.IsNullOrEmpty(returnValue))
            {
                if (returnValue.Length > 1)
                {
                    string[] splitParentIdsArr = returnValue.Split('/');
                    if (splitParentIdsArr.Length > 0)
                    {
                        // update root item id under new Root project
                        if (string.IsNullOrEmpty(splitParentIdsArr[1]))
                        {
                            returnValue = returnValue.Insert(1, rootItemId);
                        }
                        else if (splitParentIdsArr[1] != rootItemId)
                        {
                            // Adding "/root" at the front and then cutting at the last slash
                            // removes the final segment, so the path keeps the same number of
                            // segments.
                            returnValue = returnValue.Insert(0, "/" + rootItemId);
                            int index = returnValue.LastIndexOf("/");
                            returnValue = returnValue.Remove(index);
                        }
                    }
                }
                else
                {
                    returnValue = "/" + rootItemId;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Maps a section level to its heading CSS class. Levels 0 through 9 each have their own
        /// constant, and levels above 9 or equal to -1 share the level-nine class. Any other
        /// negative level returns an empty string.
        /// </summary>
        private string GetHeadingLevelClassName(int level)
        {
            string cssClass = string.Empty;
            if (level == 0)
            {
                cssClass = CONST_HEADING_LEVEL_CLASS_ZERO;
            }
            else if (level == 1)
            {
                cssClass = CONST_HEADING_LEVEL_CLASS_ONE;
            }
            else if (level == 2)
            {
                cssClass = CONST_HEADING_LEVEL_CLASS_TWO;
            }
            else if (level == 3)
            {
                cssClass = CONST_HEADING_LEVEL_CLASS_THREE;
            }
            else if (level == 4)
            {
                cssClass = CONST_HEADING_LEVEL_CLASS_FOUR;
            }
            else if (level == 5)
            {
                cssClass = CONST_HEADING_LEVEL_CLASS_FIVE;
            }
            else if (level == 6)
            {
                cssClass = CONST_HEADING_LEVEL_CLASS_SIX;
            }
            else if (level == 7)
            {
                cssClass = CONST_HEADING_LEVEL_CLASS_SEVEN;
            }
            else if (level == 8)
            {
                cssClass = CONST_HEADING_LEVEL_CLASS_EIGHT;
            }
            else if (level == 9)
            {
                cssClass = CONST_HEADING_LEVEL_CLASS_NINE;
            }
            else if (level > 9 || level == -1)
            {
                cssClass = CONST_HEADING_LEVEL_CLASS_NINE;
            }

            return cssClass;
        }

        /// <summary>
        /// Chooses the template node that governs items at the given type path. It returns null
        /// when the path is empty, the template is null, or an error is logged. A template without
        /// mappings gives a basic item built from the workitem type names. The root path "/" gives
        /// the root item with the template-level display settings, and any other path is resolved
        /// level by level by GetCustomTemplateDataItem.
        /// </summary>
        private SmartDocsTemplateDataItem GetChildrenHierarchy(string parentTypePath, SmartDocsTemplate smartDocsTemplate, Dictionary<string, string> colorCodes = null, string typeGuid = "", ICollection<string> workitemTypes = null)
        {
            DebugLogger.LogStart("SmartDocsRepository", "GetChildrenHierarchy");
            long ticks = DateTime.Now.Ticks;
            SmartDocsTemplateDataItem dataItem = null;
            try
            {
                if (!string.IsNullOrEmpty(parentTypePath) && null != smartDocsTemplate)
                {
                    // The basic item is returned only when type names are supplied. Otherwise
                    // execution continues to the mapping list below.
                    if (smartDocsTemplate.WIMappings == null || smartDocsTemplate.WIMappings.Count == 0)
                    {
                        if (workitemTypes != null)
                        {
                            return GetBasicTemplateDataItem(smartDocsTemplate, colorCodes, workitemTypes, parentTypePath);
                        }
                    }

                    Numbering defaultNumbering = smartDocsTemplate.Numbering;
                    // Order wise Template hit so previously getting the order of ChildWorkItemTypes has been stored accordingly
                    List<SmartDocsTemplateItem> smartDocsTemplateItems = smartDocsTemplate.WIMappings.ToList();
                    if (string.Compare(parentTypePath, "/", StringComparison.CurrentCulture) == 0)
                    {
                        dataItem = GetRootTemplateDataItem(colorCodes, smartDocsTemplateItems, defaultNumbering);
                        if (dataItem.displayProps == null)
                        {
                            dataItem.displayProps = new SmartDocDisplayPropsCollection();
                        }

                        if (dataItem.props == null)
                        {
                            dataItem.props = new SmartDocspropCollection();
                        }
                        // The template-level display properties and props replace whatever the
                        // root item carried.
                        dataItem.displayProps = smartDocsTemplate.displayProps;
                        dataItem.props = smartDocsTemplate.props;
                        // Numbering for display properties falls back to the template's general
                        // numbering when it is set to None.
                        if (smartDocsTemplate.displayPropsNumbering == Numbering.None)
                        {
                            dataItem.displayPropsNumbering = smartDocsTemplate.Numbering;
                        }
                        else
                        {
                            dataItem.displayPropsNumbering = smartDocsTemplate.displayPropsNumbering;
                        }

                    }
                    else
                    {
                        dataItem = GetCustomTemplateDataItem(parentTypePath, colorCodes, typeGuid, smartDocsTemplateItems, defaultNumbering);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            ticks = (DateTime.Now.Ticks) - ticks;
            DebugLogger.LogInfo("***Time taken to perform GetChildrenHierarchy: " + new DateTime(ticks).Minute.ToString() + "mins and " + new DateTime(ticks).Second.ToString() + "secs and " + new DateTime(ticks).Millisecond.ToString() + " milliseconds.");
            DebugLogger.LogEnd("SmartDocsRepository", "GetChildrenHierarchy");
            return dataItem;
        }

        /// <summary>
        /// Walks the path one segment at a time, skipping the empty segment before the first slash,
        /// and narrows the search set at each level. At each level the items whose wiType equals
        /// the segment, ignoring case, are examined. With a type guid, only the item carrying that
        /// guid is chosen, after which the loop stops. Without a guid, every match is built in
        /// turn, so the last match wins. The links of the items processed before any break become
        /// the search set for the next segment. For example, "/Epic/Feature" looks for Feature only
        /// among the links of the Epic items. The node chosen at the deepest level that produced
        /// one is returned, or null.
        /// </summary>
        private SmartDocsTemplateDataItem GetCustomTemplateDataItem(string parentTypePath, Dictionary<string, string> colorCodes, string typeGuid, List<SmartDocsTemplateItem> smartDocsTemplateItems, Numbering defaultNumbering)
        {
            var dataItem = default(SmartDocsTemplateDataItem);
            List<SmartDocsTemplateItem> dataItems = smartDocsTemplateItems;
            // iterate through all the levels
            string[] splitPaths = parentTypePath.Split('/');
            for (int i = 1; i < splitPaths.Count(); i++)
            {
                string parent = splitPaths[i];
                if (!string.IsNullOrEmpty(parent) && dataItems != null)
                {
                    // find all the items with workitem type with parentparth and iterate throug finding the typeguids
                    List<SmartDocsTemplateItem> childDataItems = dataItems.FindAll(item => string.Compare(item.wiType.ToLower(), parent.ToLower()) == 0);
                    SmartDocsTemplateItemCollection tempData = default(SmartDocsTemplateItemCollection);
                    foreach (SmartDocsTemplateItem item in childDataItems)
                    {
                        if (!string.IsNullOrEmpty(typeGuid))
                        {
                            if (item.wiTypeGuid == typeGuid)
                            {
                                // Builds the data item for the chosen mapping and then fills its
                                // nested items. If no data item can be built, the nested step is
                                // skipped.
                                dataItem = SetTemplateDataItem(colorCodes, item, defaultNumbering);
                                if (dataItem == null)
                                {
                                    break;
                                }
                                SetTemplateNestedItems(colorCodes, dataItem, defaultNumbering);

                                break;
                            }
                        }
                        else
                        {
                            dataItem = SetTemplateDataItem(colorCodes, item, defaultNumbering);
                            if (dataItem != null)
                            {
                                SetTemplateNestedItems(colorCodes, dataItem, defaultNumbering);
                            }
                        }

                        if (tempData == null)
                        {
                            tempData = new SmartDocsTemplateItemCollection();
                        }

                        // Links are gathered only from items the loop reaches past the guid check.
                        // An item chosen by guid exits the loop before this line.
                        tempData.AddRange(item.links);
                    }

                    // When no links were gathered, the next segment is matched against the same
                    // set again, so a path can still resolve when a level has no links.
                    dataItems = tempData != null && tempData.Count > 0 ? tempData : dataItems;
                }
            }
            return dataItem;
        }

        #endregion
       
        #endregion
    }
}
