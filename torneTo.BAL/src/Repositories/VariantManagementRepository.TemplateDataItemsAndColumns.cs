/*
 * Builds a tree of template data items from a template's work item type mappings, and fills the
 * per-section column values shown in a document. GetChildrenHierarchy is the entry point for the
 * tree. It picks one of three builders: a basic item made from plain work item type names when the
 * template has no mappings, a root item that lists every top-level mapping when the path is "/",
 * or a custom item found by walking the path segment by segment through the nested links. Each
 * builder copies mapping fields into new data items and resolves colours and numbering the same
 * way. SetColumnsDataInSmartDocsSections uses the connected persistence server's collection
 * settings to format column values for each section.
 */
using HtmlAgilityPack;
using torneTo.BAL.Models.VariantManagement;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web;
using System.Web.Configuration;

namespace torneTo.BAL.Repositories
{
    public partial class VariantManagementRepository : IContentModel, ISaveAsTemplateComponent, IVersionManagement, IRollback, IIndexableMongoMeta, ISyncToSourceControl
    {
        #region Private Methods

        /// <summary>
        /// Returns the data item for parentTypePath, or null when the path is empty, the template
        /// is null or no builder applies. When the template has no mappings, workitemTypes is used
        /// to build a basic item instead. For "/" it returns a root item that also carries the
        /// template's own displayProps, props and numbering. Any other path is resolved through the
        /// mapped links. The time taken is logged on every exit except the early basic-item return.
        /// </summary>
        SmartDocsTemplateDataItem GetChildrenHierarchy(string parentTypePath, SmartDocsTemplate smartDocsTemplate, Dictionary<string, string> colorCodes = null, string typeGuid = "", ICollection<string> workitemTypes = null)
        {
            DebugLogger.LogStart(this.GetType().Name, nameof(GetChildrenHierarchy));
            // Start tick for the elapsed time logged before returning.
            var sw = DateTime.Now.Ticks;
            SmartDocsTemplateDataItem result = null;
            try
            {
                // An empty path or a null template skips all building, so null is returned.
                if (!string.IsNullOrEmpty(parentTypePath) && smartDocsTemplate != null)
                {
                    // With no mappings the tree can only come from the raw type names. If
                    // workitemTypes is also null, the code continues to the mapping-based branches
                    // below.
                    if (smartDocsTemplate.WIMappings == null || smartDocsTemplate.WIMappings.Count == 0) {
                        if (workitemTypes != null) {
                            return GetBasicTemplateDataItem(smartDocsTemplate, colorCodes, workitemTypes, parentTypePath);
                        }
                    }

                    Numbering defaultNumbering = smartDocsTemplate.Numbering;
                    List<SmartDocsTemplateItem> SmartDocsTemplateItemList = smartDocsTemplate.WIMappings.ToList();
                    // An ordinal-style exact match on "/" selects the root level. Any other
                    // string, including "" after the check above, goes down the custom path.
                    if (string.Compare(parentTypePath, "/", StringComparison.CurrentCulture) == 0)
                    {
                        result = GetRootTemplateDataItem(colorCodes, SmartDocsTemplateItemList, defaultNumbering);
                        if (result.displayProps == null)
                        {
                            result.displayProps = new SmartDocDisplayPropsCollection();
                        }
                        if (result.props == null)
                        {
                            result.props = new SmartDocspropCollection();
                        }

                        // The root item ends up holding the template's own collections, taken over
                        // from the template by reference.
                        result.displayProps = smartDocsTemplate.displayProps;
                        result.props = smartDocsTemplate.props;
                        // Numbering.None means "not set", so the template-wide Numbering is used
                        // instead. For example, None with a template Numbering of Decimal-style
                        // yields the template's value.
                        if (smartDocsTemplate.displayPropsNumbering == Numbering.None)
                        {
                            result.displayPropsNumbering = smartDocsTemplate.Numbering;
                        }
                        else
                        {
                            result.displayPropsNumbering = smartDocsTemplate.displayPropsNumbering;
                        }

                    }
                    else
                    {
                        // Non-root paths such as "/Epic/Feature" are resolved segment by segment
                        // against the mapping tree.
                        result = GetCustomTemplateDataItem(parentTypePath, colorCodes, typeGuid, SmartDocsTemplateItemList, defaultNumbering);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged. Execution carries on to the timing log and returns
                // result as it stood when the error occurred.
                DebugLogger.LogError(ex);
            }

            // The elapsed ticks are read as a DateTime, so the log prints only the minute, second
            // and millisecond parts of the duration.
            sw = DateTime.Now.Ticks - sw;
            DebugLogger.LogInfo("***Time taken to perform GetChildrenHierarchy: " + new DateTime(sw).Minute.ToString() + "mins and " + new DateTime(sw).Second.ToString() + "secs and " + new DateTime(sw).Millisecond.ToString() + " milliseconds.");
            DebugLogger.LogEnd(this.GetType().Name, nameof(GetChildrenHierarchy));
            return result;
        }

        /// <summary>
        /// This method is used to get Custom Template Data Item for variant management
        /// </summary>
        /// <param name="parentTypePath">Parent type path</param>
        /// <param name="colorCodes">Color codes</param>
        /// <param name="typeGuid">Type Guid</param>
        /// <param name="smartDocsTemplateItems">Smart docs template items</param>
        /// <param name="defaultNumbering">Default numbering</param>
        /// <returns>Returns smart docs template data item</returns>
        private SmartDocsTemplateDataItem GetCustomTemplateDataItem(string parentTypePath, Dictionary<string, string> colorCodes, string typeGuid, List<SmartDocsTemplateItem> smartDocsTemplateItems, Numbering defaultNumbering)
        {
            SmartDocsTemplateDataItem result = null;
            List<SmartDocsTemplateItem> SmartDocsTemplateItemList = smartDocsTemplateItems;
            // For "/Epic/Feature" this gives ["", "Epic", "Feature"]. The leading slash yields an
            // empty first entry.
            string[] hierarchyArr = parentTypePath.Split(new char[] { '/' });
            // Starts at 1 to skip the empty entry before the first slash.
            for (int count = 1; count < hierarchyArr.Count(); count++)
            {
                string parent = hierarchyArr[count];
                // Empty segments, such as those produced by a doubled or trailing slash, are
                // skipped, and the candidate list stays unchanged.
                if (!string.IsNullOrEmpty(parent) && SmartDocsTemplateItemList != null)
                {
                    // All mappings at the current level whose wiType equals the segment. Several
                    // mappings may share a type and differ only by guid.
                    List<SmartDocsTemplateItem> smartDocsTempList = SmartDocsTemplateItemList.FindAll(item => string.Compare(item.wiType, parent, StringComparison.CurrentCulture) == 0);
                    SmartDocsTemplateItemCollection smartDocsTemplateItemCollection = null;
                    foreach (SmartDocsTemplateItem smartDocsTemplateItem in smartDocsTempList)
                    {
                        // When a typeGuid is supplied, only the mapping with that exact wiTypeGuid
                        // becomes the result.
                        if (!string.IsNullOrEmpty(typeGuid))
                        {
                            if (smartDocsTemplateItem.wiTypeGuid == typeGuid)
                            {
                                result = SetTemplateDataItem(colorCodes, smartDocsTemplateItem, defaultNumbering);
                                if (result != null)
                                {
                                    SetTemplateNestedItems(colorCodes, result, defaultNumbering);
                                }
                                // The first guid match ends the scan of this segment. Its links
                                // are not merged into the next-level list, because the break comes
                                // before that step.
                                break;
                            }
                        }
                        else
                        {
                            // Without a typeGuid every match is built in turn, so the last
                            // matching mapping at this level becomes the result.
                            result = SetTemplateDataItem(colorCodes, smartDocsTemplateItem, defaultNumbering);
                            if (result != null)
                            {
                                SetTemplateNestedItems(colorCodes, result, defaultNumbering);
                            }
                        }

                        // The links of each mapping reached here are gathered to form the
                        // candidate list for the next segment.
                        if (smartDocsTemplateItemCollection == null)
                        {
                            smartDocsTemplateItemCollection = new SmartDocsTemplateItemCollection();
                        }
                        smartDocsTemplateItemCollection.AddRange(smartDocsTemplateItem.links);
                    }
                    // The search only moves down a level when links were gathered. Otherwise the
                    // next segment is searched in the same list. For "/Epic/Feature", "Feature" is
                    // looked up among the Epic mapping's links.
                    if (smartDocsTemplateItemCollection != null && smartDocsTemplateItemCollection.Count > 0)
                    {
                        SmartDocsTemplateItemList = smartDocsTemplateItemCollection;
                    }
                }
            }

            // Holds the item for the deepest segment that matched. If later segments find nothing,
            // the earlier match is returned. If no segment matched, null is returned.
            return result;
        }

        /// <summary>
        /// This method is used to get child data item and added the child in smart docs template data item
        /// </summary>
        /// <param name="colorCodes">Colors codes</param>
        /// <param name="smartDocsTemplateItem">Smart doc templateitem</param>
        /// <param name="defaultNumbering">Default numbering</param>
        private void SetTemplateNestedItems(Dictionary<string, string> colorCodes, SmartDocsTemplateDataItem smartDocsTemplateItem, Numbering defaultNumbering)
        {
            // Converts only the direct links of the item into data items. The links of those
            // children stay as raw mappings in their own links field.
            List<SmartDocsTemplateDataItem> childItems = new List<SmartDocsTemplateDataItem>();
            foreach (SmartDocsTemplateItem childLink in smartDocsTemplateItem.links)
            {
                // Same field mapping as GetRootTemplateDataItem. Numbering.None falls back to
                // defaultNumbering, and the diagram refName gets the diagram image as its icon.
                SmartDocsTemplateDataItem result = new SmartDocsTemplateDataItem()
                {
                    isRecursive = childLink.isRecursive,
                    label = childLink.label,
                    links = childLink.links,
                    ColorCode = "",
                    linkTypes = childLink.linkTypes,
                    props = childLink.props,
                    TemplateType = CONST_TEMPLATE_CUSTOM_TYPE,
                    wiType = childLink.wiType,
                    wiTypeGuid = childLink.wiTypeGuid,
                    displayProps = childLink.displayProps,
                    displayPropsNumbering = childLink.displayPropsNumbering == Numbering.None ? defaultNumbering : childLink.displayPropsNumbering,
                    refName = childLink.refName,
                    icon = childLink.refName == CONST_MR_DIAGRAM_REF ? CONST_MR_DIAGRAM_IMG_PATH : string.Empty,
                    isGhostLink = childLink.isGhostLink
                };
                // The type's own colour is used when the dictionary has one. A null dictionary
                // leaves the colour as the empty string.
                if (colorCodes != null && colorCodes.ContainsKey(childLink.wiType))
                {
                    result.ColorCode = colorCodes[childLink.wiType];
                }
                else if (colorCodes != null)
                {
                    // Types without their own colour use the default-colour entry. That key must
                    // exist in colorCodes, or the Dictionary indexer throws KeyNotFoundException.
                    result.ColorCode = colorCodes[CONST_SMART_DOC_WI_DEFAULT_COLOR];
                }
                childItems.Add(result);
            }
            // The children list replaces any previous dataItemLinks on the item, even when there
            // are no links and the list is empty.
            smartDocsTemplateItem.dataItemLinks = childItems;
        }

        /// <summary>
        /// This method is used to get template data item type Custom
        /// </summary>
        /// <param name="colorCodes">Color codes</param>
        /// <param name="templateItem">Smart doc template item</param>
        /// <param name="defaultNumbering">Default numbering</param>
        /// <returns>Returns smart doc tempalate data item</returns>
        private SmartDocsTemplateDataItem SetTemplateDataItem(Dictionary<string, string> colorCodes, SmartDocsTemplateItem templateItem, Numbering defaultNumbering)
        {
            SmartDocsTemplateDataItem result = null;
            // A null mapping yields a null result, which callers check before adding nested items.
            if (templateItem != null)
            {
                // Besides the fields the other builders copy, this one also carries the three
                // inherit-parent property settings over from the mapping.
                result = new SmartDocsTemplateDataItem()
                {
                    isRecursive = templateItem.isRecursive,
                    label = templateItem.label,
                    links = templateItem.links,
                    ColorCode = "",
                    linkTypes = templateItem.linkTypes,
                    props = templateItem.props,
                    TemplateType = CONST_TEMPLATE_CUSTOM_TYPE,
                    wiType = templateItem.wiType,
                    wiTypeGuid = templateItem.wiTypeGuid,
                    displayProps = templateItem.displayProps,
                    displayPropsNumbering = templateItem.displayPropsNumbering == Numbering.None ? defaultNumbering : templateItem.displayPropsNumbering,
                    refName = templateItem.refName,
                    icon = templateItem.refName == CONST_MR_DIAGRAM_REF ? CONST_MR_DIAGRAM_IMG_PATH : string.Empty,
                    isGhostLink = templateItem.isGhostLink,
                    inheritParentItemPropsCollection = templateItem.inheritParentItemPropsCollection,
                    isInheritParentWiProp = templateItem.isInheritParentWiProp,
                    preferDefaultPropOverInheritParentWiProp = templateItem.preferDefaultPropOverInheritParentWiProp,
                };

                // Colour lookup follows the same order as the other builders: own type, then the
                // default-colour key, then the empty string when colorCodes is null.
                if (colorCodes != null && colorCodes.ContainsKey(templateItem.wiType))
                {
                    result.ColorCode = colorCodes[templateItem.wiType];
                }
                else if (colorCodes != null)
                {
                    result.ColorCode = colorCodes[CONST_SMART_DOC_WI_DEFAULT_COLOR];
                }
            }
            return result;
        }

        /// <summary>
        /// This method is used to get Root template data item type Custom
        /// </summary>
        /// <param name="colorCodes">Color codes</param>
        /// <param name="smartDocsTemplateItems">Smart doc template items</param>
        /// <param name="defaultNumbering">Default numbering</param>
        /// <returns>Returns smart doc tempalate data item</returns>
        private SmartDocsTemplateDataItem GetRootTemplateDataItem(Dictionary<string, string> colorCodes, List<SmartDocsTemplateItem> smartDocsTemplateItems, Numbering defaultNumbering)
        {
            // The root has no type of its own. Its links are one data item per top-level mapping,
            // in mapping order.
            SmartDocsTemplateDataItem result = new SmartDocsTemplateDataItem() { TemplateType = CONST_TEMPLATE_CUSTOM_TYPE };
            foreach (SmartDocsTemplateItem smartDocsTemplateItem in smartDocsTemplateItems)
            {
                // Links are created on the first mapping, so an empty mapping list leaves the
                // root's links null rather than empty.
                if (result.links == null)
                {
                    result.links = new SmartDocsTemplateItemCollection();
                }

                // Each top-level mapping keeps its nested links as raw mappings. Only this level
                // is turned into data items.
                SmartDocsTemplateDataItem resultItem = new SmartDocsTemplateDataItem()
                {
                    isRecursive = smartDocsTemplateItem.isRecursive,
                    label = smartDocsTemplateItem.label,
                    links = smartDocsTemplateItem.links,
                    ColorCode = "",
                    linkTypes = smartDocsTemplateItem.linkTypes,
                    props = smartDocsTemplateItem.props,
                    TemplateType = CONST_TEMPLATE_CUSTOM_TYPE,
                    wiType = smartDocsTemplateItem.wiType,
                    wiTypeGuid = smartDocsTemplateItem.wiTypeGuid,
                    displayProps = smartDocsTemplateItem.displayProps,
                    displayPropsNumbering = smartDocsTemplateItem.displayPropsNumbering == Numbering.None ? defaultNumbering : smartDocsTemplateItem.displayPropsNumbering,
                    refName = smartDocsTemplateItem.refName,
                    icon = smartDocsTemplateItem.refName == CONST_MR_DIAGRAM_REF ? CONST_MR_DIAGRAM_IMG_PATH : string.Empty,
                    isGhostLink = smartDocsTemplateItem.isGhostLink
                };

                if (colorCodes != null && colorCodes.ContainsKey(smartDocsTemplateItem.wiType))
                {
                    resultItem.ColorCode = colorCodes[smartDocsTemplateItem.wiType];
                }
                else if (colorCodes != null)
                {
                    resultItem.ColorCode = colorCodes[CONST_SMART_DOC_WI_DEFAULT_COLOR];
                }
                // Data items are stored in the links collection, so SmartDocsTemplateDataItem must
                // be usable as a SmartDocsTemplateItem.
                result.links.Add(resultItem);
            }
            return result;
        }

        /// <summary>
        /// This method is used to get the basic template data item from work item types
        /// </summary>
        /// <param name="smartDocsTemplate">Smart docs template</param>
        /// <param name="colorCodes">Color codes</param>
        /// <param name="workitemTypes">Work item types</param>
        /// <param name="parentTypePath">parent type path</param>
        /// <returns>Returns smart docs template data item</returns>
        private SmartDocsTemplateDataItem GetBasicTemplateDataItem(SmartDocsTemplate smartDocsTemplate, Dictionary<string, string> colorCodes, ICollection<string> workitemTypes, string parentTypePath)
        {
            // The template's display numbering is preferred, and Numbering.None falls back to the
            // template-wide Numbering.
            Numbering defaultNumbering = smartDocsTemplate.displayPropsNumbering;
            if (defaultNumbering == Numbering.None)
            {
                defaultNumbering = smartDocsTemplate.Numbering;
            }
            SmartDocsTemplateDataItem result = new SmartDocsTemplateDataItem() { TemplateType = CONST_TEMPLATE_BASIC_TYPE, displayPropsNumbering = defaultNumbering };
            // Only the root path gets the template's displayProps and props, with empty
            // collections replacing nulls. Deeper paths leave both unset.
            if (string.Compare(parentTypePath, "/", StringComparison.CurrentCulture) == 0)
            {
                result.displayProps = smartDocsTemplate.displayProps != null ? smartDocsTemplate.displayProps : new SmartDocDisplayPropsCollection();
                result.props = smartDocsTemplate.props != null ? smartDocsTemplate.props : new SmartDocspropCollection();
            }

            List<string> WiTypeList = workitemTypes.ToList();
            // Sorting by name gives alphabetical children regardless of the order workitemTypes
            // arrives in. An empty set leaves links null.
            WiTypeList.Sort();
            foreach (string workitemType in WiTypeList)
            {
                if (result.links == null)
                {
                    result.links = new SmartDocsTemplateItemCollection();
                }
                // Each child here uses the template's Numbering, not the display numbering chosen
                // for the root above.
                SmartDocsTemplateDataItem resultItem = CreateSmartDocTemplateDataItem(colorCodes, workitemType, smartDocsTemplate);
                result.links.Add(resultItem);
            }
            return result;
        }

        /// <summary>
        /// This method is used to create SmartDoc template data item
        /// </summary>
        /// <param name="colorCodes">Color codes</param>
        /// <param name="type">Type</param>
        /// <param name="smartDocsTemplate">Smart docs template</param>
        /// <returns>Returns smart docs template data item</returns>
        private SmartDocsTemplateDataItem CreateSmartDocTemplateDataItem(Dictionary<string, string> colorCodes, string type, SmartDocsTemplate smartDocsTemplate)
        {
            // Basic items carry only the type name as both label and wiType, with no props, links
            // or guid.
            SmartDocsTemplateDataItem result = new SmartDocsTemplateDataItem() { label = type, wiType = type, TemplateType = CONST_TEMPLATE_BASIC_TYPE, displayPropsNumbering = smartDocsTemplate.Numbering };
            if (colorCodes != null && colorCodes.ContainsKey(type))
            {
                result.ColorCode = colorCodes[type];
            }
            else if (colorCodes != null)
            {
                // Falls back to the default-colour entry, which must be present in colorCodes when
                // it is given.
                result.ColorCode = colorCodes[CONST_SMART_DOC_WI_DEFAULT_COLOR];
            }
            return result;
        }

        /// <summary>
        /// This method is used to get the respective heading class name for the section level 
        /// </summary>
        /// <param name="level">section level</param>
        /// <returns>String containing heading class name</returns>
        private string GetHeadingLevelClassName(int level)
        {
            // Levels below -1 match no branch and return the empty string.
            string result = string.Empty;
            if (level == 0)
            {
                result = CONST_HEADING_LEVEL_CLASS_ZERO;
            }
            else
            if (level == 1)
            {
                result = CONST_HEADING_LEVEL_CLASS_ONE;
            }
            else
            if (level == 2)
            {
                result = CONST_HEADING_LEVEL_CLASS_TWO;
            }
            else
            if (level == 3)
            {
                result = CONST_HEADING_LEVEL_CLASS_THREE;
            }
            else
            if (level == 4)
            {
                result = CONST_HEADING_LEVEL_CLASS_FOUR;
            }
            else
            if (level == 5)
            {
                result = CONST_HEADING_LEVEL_CLASS_FIVE;
            }
            else
            if (level == 6)
            {
                result = CONST_HEADING_LEVEL_CLASS_SIX;
            }
            else
            if (level == 7)
            {
                result = CONST_HEADING_LEVEL_CLASS_SEVEN;
            }
            else
            if (level == 8)
            {
                result = CONST_HEADING_LEVEL_CLASS_EIGHT;
            }
            else
            if (level == 9)
            {
                result = CONST_HEADING_LEVEL_CLASS_NINE;
            }
            else
            if (level > 9 || level == -1)
            {
                result = CONST_HEADING_LEVEL_CLASS_NINE;
            }

            return result;
        }   

        /// <summary>
        /// Get work item properties collection
        /// </summary>
        /// <param name="workItemInfo">Workitem info</param>
        /// <param name="displayProps">Display properties</param>
        /// <param name="displayPropsNumbering">Numbering of properties</param>
        /// <returns>WorkItemPropertiesCollection</returns>
        private WorkItemPropertiesCollection GetWorkItemPropertiesCollection(RevWorkItemInfo workItemInfo, SmartDocDisplayPropsCollection displayProps, Numbering displayPropsNumbering, string dateTimeFormat=null, bool isTimeStampShow = true, float tzOffset = 0f)
        {
            // The result follows the work item's field order, not the order of displayProps. A
            // null displayProps gives an empty collection.
            WorkItemPropertiesCollection workItemPropertiesCollection = new WorkItemPropertiesCollection();
            // Assumes workItemInfo and its FieldValues.Fields are non-null.
            workItemInfo.FieldValues.Fields.ForEach(prop =>
            {
                // A field is kept only when displayProps has an entry with the same display Name.
                // Title is always excluded.
                if (displayProps != null && displayProps.Find(props => props.Name == prop.Name) != null && prop.Name != "Title")
                {
                    WorkItemProperties revItemProperties = new WorkItemProperties()
                    {
                        ReferenceName = prop.ReferenceName,
                        DataType = prop.Type,
                        PropertyName = prop.Name,
                        PropertyValue = prop.Value,
                        Numbering = displayPropsNumbering
                    };

                    // Date and time values are rewritten with the collection's format, timestamp
                    // setting and offset before the property is added.
                    VariantManagementUtility.UpdateDateTimePropValueToFormattedValue(revItemProperties, dateTimeFormat, isTimeStampShow, tzOffset);
                    workItemPropertiesCollection.Add(revItemProperties);
                }
            });
            return workItemPropertiesCollection;
        }

        /// <summary>
        /// Sets the columns data in smart docs sections.
        /// </summary>
        /// <param name="smartDocsSections">The smart docs sections.</param>
        /// <param name="liveServerElements">The live server elements.</param>
        /// <param name="liveTestCaseDetailedCollection">The live test case detailed collection.</param>
        /// <param name="lockServerElements">The lock server elements.</param>
        /// <param name="lockTestCaseDetailedCollection">The lock test case detailed collection.</param>
        /// <param name="accessTokenKey">The access token key.</param>
        /// <param name="tzoffset">The timezone offset.</param>
        /// <param name="columnsList">The columns list.</param>
        private void SetColumnsDataInSmartDocsSections(ref SmartDocsSectionCollection smartDocsSections, List<IServerElement> liveServerElements, TestCaseDetailedCollection liveTestCaseDetailedCollection = null,
            List<IServerElement> lockServerElements = null, TestCaseDetailedCollection lockTestCaseDetailedCollection = null, string accessTokenKey = "", float tzoffset = 0, SmartDocDisplayPropsCollection columnsList = null)
        {
            DebugLogger.LogStart(this.GetType().Name, nameof(SetColumnsDataInSmartDocsSections));
            var sw = System.DateTime.Now.Ticks;
            // The persistence server is bound to the token's project first, because the collection
            // settings read next come from it.
            mPersistenceServer.ConnectedProjectId(accessTokenKey);
            // The collection id and name select which collection's date pattern and timestamp
            // setting are applied to column values.
            string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
            string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();

            //Get CollectionDate format form Collection Setting(TFS/Azure DevOps), it will be used to format the Time in properties
            var dateTimeFormat = CommonUtility.GetDateTimePattern(collectionId, collectionName);

            //Get Timestamp ShowSetting form Collection Setting(TFS/Azure DevOps), it will be used to Show/Hide TimeStamp field in properties
            bool isTimeStampShow = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);

            // With no sections nothing is matched, and the elapsed time is not logged.
            if (smartDocsSections.Count > 0)
            {
                for (int j = 0; j < smartDocsSections.Count; j++)
                {
                    SmartDocsSection item = smartDocsSections[j];
                    IServerElement serverElement = null;
                    TestCaseDetailedInfo testCaseDetailedInfo = null;
                    // Deleted sections and sections without a tag are never matched, so their
                    // existing Columns stay untouched.
                    if (item != null && item.IsDeleted == false && item.TagSection != null)
                    {
                        RevWorkItemInfo workItemInfo = item.TagSection.WorkItemInfo;
                        if (workItemInfo != null)
                        {
                            // Live work items are matched on the current server state. Locked ones
                            // are matched on a specific revision.
                            if (workItemInfo.IsLive)
                            {
                                if (liveServerElements != null)
                                {
                                    // Live matching compares the server element's Id with the
                                    // section's own Id, not the work item id.
                                    serverElement = liveServerElements.Find(ele => ele != null && ele.Id == item.Id);
                                    if (serverElement != null && liveTestCaseDetailedCollection != null)
                                    {
                                        // The detailed test case data is looked up only after a
                                        // server element is found, using that element's id.
                                        testCaseDetailedInfo = liveTestCaseDetailedCollection.Find(x => x.TestCaseID == serverElement.Id);
                                    }
                                }
                            }
                            else
                            {
                                // A locked section without lock data gets no server element, so
                                // its columns are left as they were.
                                if (lockServerElements != null)
                                {
                                    // Both the id and the revision must match, so a locked section
                                    // shows the values from its pinned revision.
                                    serverElement = lockServerElements.Find(ele => ele != null && ele.Id == workItemInfo.WorkItemId && ele.Revision == workItemInfo.WorkItemRev);
                                    if (serverElement != null && lockTestCaseDetailedCollection != null)
                                    {
                                        // The test case details are narrowed to the same id and
                                        // revision as the server element.
                                        testCaseDetailedInfo = lockTestCaseDetailedCollection.Find(x => x.TestCaseID == workItemInfo.WorkItemId && x.RevisionID == workItemInfo.WorkItemRev);
                                    }
                                }
                            }
                        }
                    }

                    // Sections with no matching server element are skipped. IsColumnsDataSet is
                    // not changed for them.
                    if (serverElement != null)
                    {
                        var columnPropertiesCollection = new WorkItemPropertiesCollection();

                        // An empty or null column list leaves every section's Columns and flag
                        // untouched.
                        if (columnsList != null && columnsList.Count > 0)
                        {
                            foreach (SmartDocDisplayProps column in columnsList)
                            {
                                // One property per requested column, in column order, built from
                                // the server element, the section and any test case details. The
                                // details are null when none were found.
                                var column_to_display = GetWorkItemProperty(serverElement, item, column, testCaseDetailedInfo,null, dateTimeFormat, tzoffset, isTimeStampShow);
                                columnPropertiesCollection.Add(column_to_display);
                            }
                            // The section's Columns are replaced wholesale and marked as set. The
                            // sections are changed in place within the passed collection.
                            item.Columns = columnPropertiesCollection;
                            item.IsColumnsDataSet = true;
                        }
                    }

                }

                // Same tick-based timing as GetChildrenHierarchy, printing only minutes, seconds
                // and milliseconds.
                sw = System.DateTime.Now.Ticks - sw;
                DebugLogger.LogInfo("***Time taken to SetColumnsDataInSmartDocsSections: " + new DateTime(sw).Minute.ToString() + "mins and " + new DateTime(sw).Second.ToString() + "secs and " + new DateTime(sw).Millisecond.ToString() + " milliseconds.");
            }
            // The end marker is logged whether or not any sections were processed.
            DebugLogger.LogEnd(this.GetType().Name, nameof(SetColumnsDataInSmartDocsSections));
        }

        #endregion
    }
}
