/*
 * Builds display tree nodes for SmartDocs templates, flattens section trees, searches metadata and
 * section trees, removes work item links and rewrites type paths. GetRootTemplateDataItem and
 * GetBasicTemplateDataItem each make a root node whose links hold one child per template item or
 * per work item type. SetTemplateNestedItems and SetTemplateDataItem convert a single level or a
 * single item, so callers can expand deeper levels one at a time. The Find* methods share one
 * pattern: check the root, then its direct children, then search the subtree depth-first. Every
 * tree node picks its color from the colorCodes dictionary, falling back to the default color key.
 */
namespace torneTo.BAL.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using torneTo.Web.Common;
    using torneTo.Web.Persistence;
    using torneTo.Web.Common.Interfaces;
    using Aspose.Words;
    using Aspose.Words.Reporting;
    using Aspose.Words.Tables;
    using Newtonsoft.Json;
    using System.IO;
    using torneTo.Web.Common.Interfaces.Mongo;
    using Newtonsoft.Json.Linq;

    public partial class SmartDocsRepository : IDisposable, ISaveAsTemplateComponent, IVersionManagement, ICopyFile, IRollback, IIndexableMongoMeta
    {
        #region SmartDocs Template Comparison
        /// <summary>
        /// Gets root template data item
        /// </summary>
        /// <param name="colorCodes">Color Codes</param>
        /// <param name="smartDocsTemplateItems">smart docs template items</param>
        /// <param name="defaultNumbering">default numbering</param>
        /// <returns>SmartDocsTemplateDataItem</returns>
        private SmartDocsTemplateDataItem GetRootTemplateDataItem(Dictionary<string, string> colorCodes, List<SmartDocsTemplateItem> smartDocsTemplateItems, Numbering defaultNumbering)
        {
            // The root node holds no item data of its own and only serves as the container for one
            // child per template item.
            var smartDocsTemplateDataItemRoot = new SmartDocsTemplateDataItem
            {
                TemplateType = CONST_TEMPLATE_CUSTOM_TYPE
            };

            // Items are converted in input order. Only the first level is converted here; deeper
            // levels stay in each child's links for SetTemplateNestedItems to handle.
            foreach (var item in smartDocsTemplateItems)
            {
                // links is created on the first pass, so an empty smartDocsTemplateItems list
                // returns a root whose links is still null, not an empty collection. Callers must
                // allow for that.
                if (smartDocsTemplateDataItemRoot.links == null)
                {
                    smartDocsTemplateDataItemRoot.links = new SmartDocsTemplateItemCollection();
                }

                // Fields are assigned straight from the source item with no copy made here. A
                // displayPropsNumbering of 0 means unset and falls back to defaultNumbering. The
                // icon is set only for items whose refName is the diagram reference.
                var smartDocsTemplateDataItem = new SmartDocsTemplateDataItem()
                {
                    TemplateType = CONST_TEMPLATE_CUSTOM_TYPE,
                    isRecursive = item.isRecursive,
                    label = item.label,
                    links = item.links,
                    ColorCode = string.Empty,
                    linkTypes = item.linkTypes,
                    props = item.props,
                    wiType = item.wiType,
                    wiTypeGuid = item.wiTypeGuid,
                    displayProps = item.displayProps,
                    displayPropsNumbering = item.displayPropsNumbering == 0 ? defaultNumbering : item.displayPropsNumbering,
                    refName = item.refName,
                    icon = item.refName == CONST_MR_DIAGRAM_REF ? CONST_MR_DIAGRAM_IMG_PATH : string.Empty,
                    isGhostLink = item.isGhostLink,
                };

#pragma warning disable S3358 // Ternary operators should not be nested
                // Color lookup is by work item type name. A null colorCodes leaves ColorCode as
                // the empty string. A null wiType with a non-null dictionary makes ContainsKey
                // throw, and nothing here catches it.
                if (colorCodes != null && colorCodes.ContainsKey(item.wiType))
                {
                    smartDocsTemplateDataItem.ColorCode = colorCodes[item.wiType];
                }
                else if (colorCodes != null)
                {
                    // An unknown type falls back to the entry under the default-color key. That
                    // key must be present whenever colorCodes is non-null, or the indexer throws
                    // KeyNotFoundException.
                    smartDocsTemplateDataItem.ColorCode = colorCodes[CONST_SMART_DOC_WI_DEFAULT_COLOR];
                }
#pragma warning restore S3358 // Ternary operators should not be nested

                // Each converted item is appended in order, so child order matches the order of
                // smartDocsTemplateItems.
                smartDocsTemplateDataItemRoot.links.Add(smartDocsTemplateDataItem);
            }

            return smartDocsTemplateDataItemRoot;
        }

        /// <summary>
        /// Get basic template data item
        /// </summary>
        /// <param name="smartDocsTemplate">smart docs template</param>
        /// <param name="colorCodes">color codes</param>
        /// <param name="workitemTypes">work item types</param>
        /// <param name="parentTypePath">parent type path</param>
        /// <returns>SmartDocsTemplateDataItem</returns>
        private SmartDocsTemplateDataItem GetBasicTemplateDataItem(SmartDocsTemplate smartDocsTemplate, Dictionary<string, string> colorCodes, ICollection<string> workitemTypes, string parentTypePath)
        {
            // Picks the numbering for the root. The template's displayPropsNumbering wins unless
            // it is 0, which counts as unset.
            var numbering = smartDocsTemplate.displayPropsNumbering;

            // For example, displayPropsNumbering 0 with Numbering set to some style gives the root
            // that Numbering style. A nonzero displayPropsNumbering is used as is.
            if (numbering == 0)
            {
                numbering = smartDocsTemplate.Numbering;
            }

            var smartDocsTemplateDataItemRoot = new SmartDocsTemplateDataItem
            {
                TemplateType = CONST_TEMPLATE_BASIC_TYPE,
                displayPropsNumbering = numbering
            };

            // displayProps and props go only on the top-level node, whose parentTypePath is
            // exactly "/". Nested basic nodes keep both null. The comparison is culture-based but
            // needs an exact match with "/".
            if (string.Compare(parentTypePath, "/", StringComparison.CurrentCulture) == 0)
            {
                // A null template collection is replaced with a new empty one, so the top-level
                // node never carries null displayProps or props.
                smartDocsTemplateDataItemRoot.displayProps = smartDocsTemplate.displayProps != null ? smartDocsTemplate.displayProps : new SmartDocDisplayPropsCollection();
                smartDocsTemplateDataItemRoot.props = smartDocsTemplate.props != null ? smartDocsTemplate.props : new SmartDocspropCollection();
            }

            // The types are copied to a list before sorting, so the caller's collection is never
            // reordered. A null workitemTypes throws here. Sort uses the default string comparer,
            // so children appear in alphabetical order for the current culture.
            var sortedWorkItemTypes = workitemTypes.ToList();
            sortedWorkItemTypes.Sort();

            // One child node is created for each work item type. Duplicate names in workitemTypes
            // give duplicate children.
            foreach (var wiType in sortedWorkItemTypes)
            {
                // As in GetRootTemplateDataItem, links is created lazily, so an empty type set
                // leaves it null.
                if (smartDocsTemplateDataItemRoot.links == null)
                {
                    smartDocsTemplateDataItemRoot.links = new SmartDocsTemplateItemCollection();
                }

                // Child nodes take smartDocsTemplate.Numbering directly, not the
                // displayPropsNumbering fallback used for the root above. Root and children can
                // therefore number differently.
                var smartDocsTemplateDataItem = CreateSmartDocTemplateDataItem(colorCodes, wiType, smartDocsTemplate);
                smartDocsTemplateDataItemRoot.links.Add(smartDocsTemplateDataItem);
            }

            return smartDocsTemplateDataItemRoot;
        }

        /// <summary>
        /// Get all nested items
        /// </summary>
        /// <param name="colorCodes">color codes</param>
        /// <param name="smartDocsTemplateItem">smart docs template item</param>
        /// <param name="defaultNumbering">default numbering</param>
        private void SetTemplateNestedItems(Dictionary<string, string> colorCodes, SmartDocsTemplateDataItem smartDocsTemplateItem, Numbering defaultNumbering)
        {
            // Builds a new list and then replaces dataItemLinks whole, so any earlier
            // dataItemLinks are dropped, not merged. A null links throws at the foreach below and
            // nothing here catches it.
            var dataItemLink = new List<SmartDocsTemplateDataItem>();

            // Each entry in links becomes one data item at the same position. Only this one level
            // is converted; the entries' own links are carried over unchanged.
            foreach (var item in smartDocsTemplateItem.links)
            {
                // Same field mapping and numbering fallback as GetRootTemplateDataItem. The
                // inherit-parent fields that SetTemplateDataItem copies are not set on these
                // items.
                var smartDocsTemplateDataItem = new SmartDocsTemplateDataItem()
                {
                    TemplateType = CONST_TEMPLATE_CUSTOM_TYPE,
                    isRecursive = item.isRecursive,
                    label = item.label,
                    links = item.links,
                    ColorCode = string.Empty,
                    linkTypes = item.linkTypes,
                    props = item.props,
                    wiType = item.wiType,
                    wiTypeGuid = item.wiTypeGuid,
                    displayProps = item.displayProps,
                    displayPropsNumbering = item.displayPropsNumbering == 0 ? defaultNumbering : item.displayPropsNumbering,
                    refName = item.refName,
                    icon = item.refName == CONST_MR_DIAGRAM_REF ? CONST_MR_DIAGRAM_IMG_PATH : string.Empty,
                    isGhostLink = item.isGhostLink,
                };

#pragma warning disable S3358 // Ternary operators should not be nested
                // Same color rule as the other builders: the type's own color, else the
                // default-color entry, else the empty string when colorCodes is null.
                if (colorCodes != null && colorCodes.ContainsKey(item.wiType))
                {
                    smartDocsTemplateDataItem.ColorCode = colorCodes[item.wiType];
                }
                else if (colorCodes != null)
                {
                    // The default-color key must exist in a non-null colorCodes, or this lookup
                    // throws.
                    smartDocsTemplateDataItem.ColorCode = colorCodes[CONST_SMART_DOC_WI_DEFAULT_COLOR];
                }
#pragma warning restore S3358 // Ternary operators should not be nested                

                dataItemLink.Add(smartDocsTemplateDataItem);
            }

            // dataItemLinks is written on the node passed in, so the caller's tree changes in
            // place. links is left as it was.
            smartDocsTemplateItem.dataItemLinks = dataItemLink;
        }

        /// <summary>
        /// Get template item data
        /// </summary>
        /// <param name="colorCodes">color codes</param>
        /// <param name="templateItem">template item</param>
        /// <param name="defaultNumbering">default numbering</param>
        /// <returns>SmartDocsTemplateDataItem</returns>
        private SmartDocsTemplateDataItem SetTemplateDataItem(Dictionary<string, string> colorCodes, SmartDocsTemplateItem templateItem, Numbering defaultNumbering)
        {
            // A null templateItem returns null and is never converted, so callers must check the
            // result.
            SmartDocsTemplateDataItem smartDocsTemplateDataItem = null;

            if (templateItem != null)
            {
                // Same mapping as GetRootTemplateDataItem, plus the three inherit-parent settings.
                // Use this builder when those settings must survive the conversion.
                smartDocsTemplateDataItem = new SmartDocsTemplateDataItem()
                {
                    TemplateType = CONST_TEMPLATE_CUSTOM_TYPE,
                    isRecursive = templateItem.isRecursive,
                    label = templateItem.label,
                    links = templateItem.links,
                    ColorCode = string.Empty,
                    linkTypes = templateItem.linkTypes,
                    props = templateItem.props,
                    wiType = templateItem.wiType,
                    wiTypeGuid = templateItem.wiTypeGuid,
                    displayProps = templateItem.displayProps,
                    displayPropsNumbering = templateItem.displayPropsNumbering == 0 ? defaultNumbering : templateItem.displayPropsNumbering,
                    refName = templateItem.refName,
                    icon = templateItem.refName == CONST_MR_DIAGRAM_REF ? CONST_MR_DIAGRAM_IMG_PATH : string.Empty,
                    isGhostLink = templateItem.isGhostLink,
                    inheritParentItemPropsCollection=templateItem.inheritParentItemPropsCollection,
                    isInheritParentWiProp = templateItem.isInheritParentWiProp,
                    preferDefaultPropOverInheritParentWiProp = templateItem.preferDefaultPropOverInheritParentWiProp
                };

#pragma warning disable S3358 // Ternary operators should not be nested
                // Color resolution follows the same order as the other builders. A missing default
                // key throws when colorCodes is non-null.
                if (colorCodes != null && colorCodes.ContainsKey(templateItem.wiType))
                {
                    smartDocsTemplateDataItem.ColorCode = colorCodes[templateItem.wiType];
                }
                else if (colorCodes != null)
                {
                    smartDocsTemplateDataItem.ColorCode = colorCodes[CONST_SMART_DOC_WI_DEFAULT_COLOR];
                }
#pragma warning restore S3358 // Ternary operators should not be nested
            }

            return smartDocsTemplateDataItem;
        }

        /// <summary>
        /// Create smart doc template data item
        /// </summary>
        /// <param name="colorCodes">color codes</param>
        /// <param name="type">type</param>
        /// <param name="smartDocsTemplate">smart docs template</param>
        /// <returns>SmartDocsTemplateDataItem</returns>
        private SmartDocsTemplateDataItem CreateSmartDocTemplateDataItem(Dictionary<string, string> colorCodes, string type, SmartDocsTemplate smartDocsTemplate)
        {
            // Makes a basic-type leaf whose label and wiType are both the type name. Numbering
            // always comes from smartDocsTemplate.Numbering, and displayPropsNumbering is ignored
            // here.
            var smartDocsTemplateDataItem = new SmartDocsTemplateDataItem()
            {
                label = type,
                wiType = type,
                TemplateType = CONST_TEMPLATE_BASIC_TYPE,
                displayPropsNumbering = smartDocsTemplate.Numbering
            };

#pragma warning disable S3358 // Ternary operators should not be nested
            // The type name is the lookup key, with the same default-key fallback and the same
            // empty-string result for a null dictionary.
            if (colorCodes != null && colorCodes.ContainsKey(type))
            {
                smartDocsTemplateDataItem.ColorCode = colorCodes[type];
            }
            else if (colorCodes != null)
            {
                smartDocsTemplateDataItem.ColorCode = colorCodes[CONST_SMART_DOC_WI_DEFAULT_COLOR];
            }
#pragma warning restore S3358 // Ternary operators should not be nested
            return smartDocsTemplateDataItem;
        }
        #endregion SmartDocs Template Comparison


        #region SmartDocs Data Recursive Methods
        /// <summary>
        /// To get smart docs meta information collection recursively
        /// </summary>
        /// <param name="smartDocsSection">smart docs section</param>
        /// <param name="smartDocsSections">smart docs sections</param>
        /// <param name="dateTimeFormat">date time format</param>
        /// <param name="tzoffset">timezone offset</param>
        /// <param name="isDateFormatApply">is date format apply</param>
        /// <param name="isTimeStampShow">is timestamp show</param>
        private void GetSmartDocsSectionCollectionRecursively(SmartDocsSection smartDocsSection, ref SmartDocsSectionCollection smartDocsSections, string dateTimeFormat = null, float tzoffset = 0, bool isDateFormatApply = false, bool isTimeStampShow = true)
        {
            // Flattens a section tree into smartDocsSections in pre-order: each parent is added
            // before its children. With root R, children A and B, and A having child C, the list
            // gets R, A, C, B.
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, "GetSmartDocsMetaInfoCollectionRecursively");
            try
            {
                // A null section adds nothing, so a null root leaves the collection unchanged.
                if (smartDocsSection != null)
                {
                    // Formatting rewrites PropertyValue on the section itself. The sections in the
                    // tree and in the collection are the same objects and both show the formatted
                    // text.
                    if (isDateFormatApply)
                    {
                        this.UpdateDateTimePropertiesOfSmartDocsSection(smartDocsSection, dateTimeFormat, tzoffset, isTimeStampShow);
                    }

                    // The section is added after formatting and before its children are visited.
                    // That order is what gives the pre-order result.
                    smartDocsSections.Add(smartDocsSection);

                    if (smartDocsSection.Childrens != null && smartDocsSection.Childrens.Count > 0)
                    {
                        foreach (var itemSection in smartDocsSection.Childrens)
                        {
                            // Each recursive call has its own try/catch. An exception inside one
                            // child's subtree is logged there, and the loop here goes on with the
                            // next sibling.
                            this.GetSmartDocsSectionCollectionRecursively(itemSection, ref smartDocsSections, dateTimeFormat, tzoffset, isDateFormatApply, isTimeStampShow);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, "GetSmartDocsMetaInfoCollectionRecursively");
        }

        /// <summary>
        /// To update date time properties of smart docs section
        /// </summary>
        /// <param name="smartDocsSection">smart docs section</param>
        /// <param name="dateTimeFormat">date time format</param>
        /// <param name="tzoffset">timezone offset</param>
        /// <param name="isTimeStampShow">time stamp visibility</param>
        private void UpdateDateTimePropertiesOfSmartDocsSection(SmartDocsSection smartDocsSection, string dateTimeFormat, float tzoffset, bool isTimeStampShow)
        {
            // Formats DateTime properties in place using the given format, time zone offset and
            // timestamp visibility. A null Properties collection throws inside the try, so it is
            // logged and nothing changes.
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, nameof(UpdateDateTimePropertiesOfSmartDocsSection));
            try
            {
                // The try wraps the whole loop. If one value fails to parse, the properties after
                // it in the list are left unformatted.
                foreach (var property in smartDocsSection.Properties)
                {
                    // Only properties whose DataType is exactly "DateTime" and whose value is
                    // non-empty are touched. Every other property keeps its raw value.
                    if (property.DataType == "DateTime" && !string.IsNullOrEmpty(property.PropertyValue))
                    {
                        // Convert.ToDateTime parses with the current culture, so the stored text
                        // must be readable in that culture. Otherwise a FormatException goes to
                        // the catch below.
                        DateTime tempDatetime = Convert.ToDateTime(property.PropertyValue);
                        // The parsed value is turned back into text by the shared formatter, which
                        // takes the format string, the offset and the timestamp flag. The result
                        // replaces the stored value.
                        property.PropertyValue = CommonUtility.GetFormattedDateTimePattern(tempDatetime, dateTimeFormat, tzoffset, true, isTimeStampShow);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, nameof(UpdateDateTimePropertiesOfSmartDocsSection));
        }


        /// <summary>
        /// Get parent Item Parent Path
        /// </summary>
        /// <param name="itemParentPath">item parent paech</param>
        /// <returns>Parent Path</returns>
        private string GetParentItemParentPath(string itemParentPath)
        {
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, nameof(GetParentItemParentPath));
            // Returns the path with its last "/" segment cut off. Any failure leaves the empty
            // string.
            string returnParentParent = string.Empty;
            try
            {
                // For example, "/a/b/c" has its last slash at index 4, and Remove(4) leaves
                // "/a/b". "/a" gives "". A path with no slash gives -1, Remove(-1) throws, and the
                // catch keeps the empty result. A null path throws as well and returns "".
                int index = itemParentPath.LastIndexOf($"/");
                returnParentParent = itemParentPath.Remove(index);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, nameof(GetParentItemParentPath));
            return returnParentParent;
        }


        /// <summary>
        /// Find Parent
        /// </summary>
        /// <param name="smartDocsSection">smart docs section</param>
        /// <param name="smartDocsMetaInfo">smart docs meta info</param>
        /// <returns>Find Parent</returns>
        private SmartDocsMetaInfo FindParent(SmartDocsSection smartDocsSection, SmartDocsMetaInfo smartDocsMetaInfo)
        {
            // Finds the metadata node that is smartDocsSection's parent. A match needs the node's
            // Id to equal the section's ParentId, and its adjusted parent path to equal the
            // section's ParentPath with the last segment removed.
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, nameof(FindParent));

            SmartDocsMetaInfo returnMetaInfoItem = null;
            // The root's Id, as a string, is passed to every GetCompatibleParentPath call. Nodes
            // at any depth are therefore compared relative to the same root.
            string rootItemId = smartDocsMetaInfo.Id.ToString();

            // The section's ParentPath ends with its parent's own position, so the parent's
            // ParentPath is that path minus the last segment. For example, "/1/5" gives "/1".
            string parentItemParentPath = GetParentItemParentPath(smartDocsSection.ParentPath);



            // The root is tested first. Matching on both Id and path keeps an item that appears
            // more than once in the tree from matching the wrong occurrence.
            if (smartDocsMetaInfo.Id == smartDocsSection.ParentId && GetCompatibleParentPath(smartDocsMetaInfo.ParentPath, rootItemId) == parentItemParentPath)
            {
                return smartDocsMetaInfo;
            }
            else if (smartDocsMetaInfo.Children != null && smartDocsMetaInfo.Children.Count > 0)
            {
                // Direct children are checked before the deep search, which settles the common
                // one-level case without recursion.
                SmartDocsMetaInfo currentItem = smartDocsMetaInfo.Children.Find(meta => meta.Id == smartDocsSection.ParentId && GetCompatibleParentPath(meta.ParentPath, rootItemId) == parentItemParentPath);

                if (currentItem != null)
                {
                    return currentItem;
                }

                // The depth-first search starts again at the same root, so it repeats the
                // direct-children check before going deeper. A null result means no parent
                // matched.
                returnMetaInfoItem = FindParentRecursively(smartDocsSection, smartDocsMetaInfo, parentItemParentPath, rootItemId);
            }

            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, nameof(FindParent));

            return returnMetaInfoItem;
        }

        /// <summary>
        /// Find meta info item
        /// </summary>
        /// <param name="smartDocsSection">smart docs section</param>
        /// <param name="smartDocsMetaInfo">smart docs meta info</param>
        /// <returns>SmartDocsMetaInfo</returns>
        private SmartDocsMetaInfo FindMetaInfoItem(SmartDocsSection smartDocsSection, SmartDocsMetaInfo smartDocsMetaInfo)
        {
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, nameof(FindMetaInfoItem));

            SmartDocsMetaInfo returnMetaInfoItem = null;

            // The root matches on Id alone. Every other node must match both Id and the exact
            // ParentPath string, with no path adjustment.
            if (smartDocsMetaInfo.Id == smartDocsSection.Id)
            {
                return smartDocsMetaInfo;
            }
            else if (smartDocsMetaInfo.Children != null && smartDocsMetaInfo.Children.Count > 0)
            {
                // Requiring the same ParentPath tells apart copies of one item that sit under
                // different parents.
                SmartDocsMetaInfo currentItem = smartDocsMetaInfo.Children.Find(meta => meta.Id == smartDocsSection.Id && meta.ParentPath == smartDocsSection.ParentPath);

                if (currentItem != null)
                {
                    return currentItem;
                }
                else
                {
                    // Searches the whole subtree depth-first, returning null when nothing matches
                    // or when the root has no children.
                    returnMetaInfoItem = FindItemRecursively(smartDocsSection, smartDocsMetaInfo);
                }
            }

            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, nameof(FindMetaInfoItem));

            return returnMetaInfoItem;
        }

        /// <summary>
        /// Find parent recursively
        /// </summary>
        /// <param name="smartDocsSection">smart docs section</param>
        /// <param name="smartDocsMetaInfo">smart docs meta info</param>
        /// <param name="sectionParentPath">section parent path</param>
        /// <param name="rootItemId">root item id</param>
        /// <returns>parent recursively</returns>
        private SmartDocsMetaInfo FindParentRecursively(SmartDocsSection smartDocsSection, SmartDocsMetaInfo smartDocsMetaInfo, string sectionParentPath, string rootItemId)
        {
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, nameof(FindParentRecursively));

            try
            {
                // Depth-first, pre-order. Each child is tested before its subtree, and the first
                // match found wins.
                foreach (var itemSection in smartDocsMetaInfo.Children)
                {
                    // Uses the same Id-and-adjusted-path rule as FindParent, with
                    // sectionParentPath already cut back by one segment.
                    if (itemSection.Id == smartDocsSection.ParentId && GetCompatibleParentPath(itemSection.ParentPath, rootItemId) == sectionParentPath)
                    {
                        return itemSection;
                    }
                    else
                    {
                        // A child with null Children makes the recursive foreach throw. That call
                        // logs the error and returns null, and the search goes on with the next
                        // sibling.
                        SmartDocsMetaInfo foundItem = FindParentRecursively(smartDocsSection, itemSection, sectionParentPath, rootItemId);

                        if (foundItem != null)
                        {
                            return foundItem;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, nameof(FindParentRecursively));

            // Reached when no node in this subtree matched.
            return null;
        }

        /// <summary>
        /// Find item recursively
        /// </summary>
        /// <param name="smartDocsSection">smart docs section</param>
        /// <param name="smartDocsMetaInfo">smart docs meta info</param>
        /// <returns>SmartDocsMetaInfo</returns>
        private SmartDocsMetaInfo FindItemRecursively(SmartDocsSection smartDocsSection, SmartDocsMetaInfo smartDocsMetaInfo)
        {
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, nameof(FindParentRecursively));

            try
            {
                // Same depth-first walk as FindParentRecursively, but it matches the item itself
                // by Id and exact ParentPath.
                foreach (var itemSection in smartDocsMetaInfo.Children)
                {
                    // The path comparison is an exact string compare with no
                    // GetCompatibleParentPath adjustment, unlike the parent searches.
                    if (itemSection.Id == smartDocsSection.Id && itemSection.ParentPath == smartDocsSection.ParentPath)
                    {
                        return itemSection;
                    }
                    else
                    {
                        SmartDocsMetaInfo foundItem = FindItemRecursively(smartDocsSection, itemSection);

                        if (foundItem != null)
                        {
                            return foundItem;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, nameof(FindParentRecursively));

            return null;
        }

        /// <summary>
        /// Find the Section Parent
        /// </summary>
        /// <param name="smartDocsSection">Section to find the parent for</param>
        /// <param name="hierarchicalContent">Content to find the parent</param>
        /// <returns>Found section section</returns>
        private SmartDocsSection FindSectionParent(SmartDocsSection smartDocsSection, SmartDocsSection hierarchicalContent)
        {
            // Does the same job as FindParent, on a tree of SmartDocsSection linked through
            // Childrens rather than a metadata tree. The root's Id is the reference for path
            // adjustment.
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, nameof(FindSectionParent));
            SmartDocsSection returnMetaInfoItem = null;
            string rootItemId = hierarchicalContent.Id.ToString();
            string parentItemParentPath = GetParentItemParentPath(smartDocsSection.ParentPath);

            // The root qualifies when its Id equals the section's ParentId and its adjusted
            // ParentPath equals the section's path minus its last segment.
            if (hierarchicalContent.Id == smartDocsSection.ParentId && GetCompatibleParentPath(hierarchicalContent.ParentPath, rootItemId) == parentItemParentPath)
            {
                return hierarchicalContent;
            }
            else if (hierarchicalContent.Childrens != null && hierarchicalContent.Childrens.Count > 0)
            {
                // A direct-child match is returned before any recursion.
                SmartDocsSection currentItem = hierarchicalContent.Childrens.Find(meta => meta.Id == smartDocsSection.ParentId && GetCompatibleParentPath(meta.ParentPath, rootItemId) == parentItemParentPath);

                if (currentItem != null)
                {
                    return currentItem;
                }

                // Deep search from the same root. Null means no parent section was found.
                returnMetaInfoItem = FindParentSectionRecursively(smartDocsSection, hierarchicalContent, parentItemParentPath, rootItemId);
            }

            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, nameof(FindSectionParent));

            return returnMetaInfoItem;
        }

        /// <summary>
        /// Find section parent recursively
        /// </summary>
        /// <param name="smartDocsSection">section to find the parent for</param>
        /// <param name="hierarchicalContent">content to search in</param>
        /// <param name="sectionParentPath">parent path for the current search</param>
        /// <param name="rootItemId">root item id </param>
        /// <returns>found section</returns>
        private SmartDocsSection FindParentSectionRecursively(SmartDocsSection smartDocsSection, SmartDocsSection hierarchicalContent, string sectionParentPath, string rootItemId)
        {
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, nameof(FindParentSectionRecursively));

            try
            {
                // Pre-order depth-first over Childrens. A null Childrens at any level is caught
                // inside that call, which returns null for that branch.
                foreach (var itemSection in hierarchicalContent.Childrens)
                {
                    if (itemSection.Id == smartDocsSection.ParentId && GetCompatibleParentPath(itemSection.ParentPath, rootItemId) == sectionParentPath)
                    {
                        return itemSection;
                    }
                    else
                    {
                        SmartDocsSection foundSection = FindParentSectionRecursively(smartDocsSection, itemSection, sectionParentPath, rootItemId);

                        if (foundSection != null)
                        {
                            return foundSection;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, nameof(FindParentSectionRecursively));

            return null;
        }

        /// <summary>
        /// Find section item
        /// </summary>
        /// <param name="smartDocsSection">section to find</param>
        /// <param name="hierarchicalContent">content to search</param>
        /// <returns>SmartDocsSection</returns>
        private SmartDocsSection FindSectionItem(SmartDocsSection smartDocsSection, SmartDocsSection hierarchicalContent)
        {
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, nameof(FindSectionItem));

            SmartDocsSection returnMetaInfoItem = null;

            // The root matches on Id alone; descendants also need the exact ParentPath.
            if (hierarchicalContent.Id == smartDocsSection.Id)
            {
                return hierarchicalContent;
            }
            else if (hierarchicalContent.Childrens != null && hierarchicalContent.Childrens.Count > 0)
            {
                // The same item can appear under several parents, so ParentPath picks out the
                // intended copy.
                SmartDocsSection currentItem = hierarchicalContent.Childrens.Find(meta => meta.Id == smartDocsSection.Id && meta.ParentPath == smartDocsSection.ParentPath);

                if (currentItem != null)
                {
                    return currentItem;
                }
                else
                {
                    returnMetaInfoItem = FindSectionItemRecursively(smartDocsSection, hierarchicalContent);
                }
            }

            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, nameof(FindSectionItem));

            return returnMetaInfoItem;
        }

        /// <summary>
        /// Find section item recursively
        /// </summary>
        /// <param name="smartDocsSection">section to find</param>
        /// <param name="hierarchicalContent">section to search in</param>
        /// <returns>found SmartDocsSection</returns>
        private SmartDocsSection FindSectionItemRecursively(SmartDocsSection smartDocsSection, SmartDocsSection hierarchicalContent)
        {
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, nameof(FindSectionItemRecursively));

            try
            {
                // Walks Childrens depth-first and returns the first section whose Id and
                // ParentPath both match.
                foreach (var itemSection in hierarchicalContent.Childrens)
                {
                    if (itemSection.Id == smartDocsSection.Id && itemSection.ParentPath == smartDocsSection.ParentPath)
                    {
                        return itemSection;
                    }
                    else
                    {
                        SmartDocsSection foundItem = FindSectionItemRecursively(smartDocsSection, itemSection);

                        if (foundItem != null)
                        {
                            return foundItem;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, nameof(FindSectionItemRecursively));

            return null;
        }


        /// <summary>
        /// To remove work item link
        /// </summary>
        /// <param name="smartDocsSection">smart docs section</param>
        /// <param name="metaInfo">meta information</param>
        /// <param name="nonGhostParent">the SmartDocsMetaInfo non ghosle parent</param>
        /// <param name="parentServerElements">parent server elements</param>
        /// <returns>true on successful removal, false otherwise</returns>
        private bool RemoveWorkItemLink(SmartDocsSection smartDocsSection, SmartDocsMetaInfo metaInfo, SmartDocsMetaInfo nonGhostParent = null, IServerElementBase[] parentServerElements=null)
        {
            // Removes the link between a section's work item and its parent, and returns true only
            // if the removal or the follow-up save reports Success. Any exception is logged and
            // gives false.
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, nameof(RemoveWorkItemLink));
            List<int> idsToRemove = new List<int>();
            bool returnStatus = false;
            // The link category starts as the child link type and is replaced below by
            // metaInfo.LinkType when that value is non-empty.
            var removeLinkCategory = CONST_CHILD_WI_LINK_TYPE;

            try
            {
                if (smartDocsSection != null)
                {
                    if (metaInfo != null && !string.IsNullOrEmpty(metaInfo.LinkType))
                    {
                        removeLinkCategory = metaInfo.LinkType;
                    }

                    // Callers may pass parents they have already loaded. Otherwise the parent is
                    // loaded here by Id: nonGhostParent's Id if given, else the section's
                    // ParentId.
                    if (parentServerElements == null)
                    {
                        int[] parentIds;
                        if (nonGhostParent != null)
                        {
                            parentIds = new int[] { nonGhostParent.Id };
                        }
                        else
                        {
                            parentIds = new int[] { smartDocsSection.ParentId };
                        }

                        // Loads exactly one parent element, so only index 0 of the result is used
                        // below.
                        parentServerElements = mPersistenceServer.ServerElements.Get(parentIds, true, true, true, null, false, true);
                    }

                    // An empty result leaves returnStatus false with no delete attempted.
                    if (parentServerElements.Count() > 0)
                    {
                        // An element that does not implement IServerElement cannot delete links,
                        // so the method returns false.
                        var parentServerElement = parentServerElements[0] as IServerElement;

                        if (parentServerElement != null)
                        {
                            // Only the section's own Id is removed from the parent's links.
                            idsToRemove.Add(smartDocsSection.Id);
                            OperationResult or;

                            // Metadata with an empty LinkType deletes links without a category.
                            // Null metadata, or metadata with a LinkType, deletes using
                            // removeLinkCategory, which is the child type when metadata is null.
                            if (metaInfo != null && string.IsNullOrEmpty(metaInfo.LinkType))
                            {
                                or = parentServerElement.DeleteLinks(idsToRemove);
                            }
                            else
                            {
                                or = parentServerElement.DeleteLinks(idsToRemove, removeLinkCategory);
                            }

                            // A PartialSuccess result leads to one more delete with the related
                            // link type. That second result replaces the first.
                            if (or.OperationStatus == OperationStatusTypes.PartialSuccess)
                            {
                                or = parentServerElement.DeleteLinks(idsToRemove, CONST_RELATED_WI_LINK_TYPE);
                            }

                            // Success from a delete counts as done without an explicit save here.
                            if (or.OperationStatus == OperationStatusTypes.Success)
                            {
                                returnStatus = true;
                            }
                            else if (or.OperationStatus == OperationStatusTypes.PartialSuccess)
                            {
                                // A PartialSuccess after the second delete is followed by a save
                                // of the parent. The method reports true only if that save returns
                                // Success.
                                or = parentServerElement.Save(true);

                                if (or.OperationStatus == OperationStatusTypes.Success)
                                {
                                    returnStatus = true;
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

            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, nameof(RemoveWorkItemLink));

            return returnStatus;
        }






        /// <summary>
        /// Update change type meta info and thier children parent path
        /// </summary>
        /// <param name="changedItemMetaInfo">changed item meta info</param>
        /// <param name="newType">new type</param>
        /// <param name="newTypeIndexInPath">new type index in path</param>
        /// <param name="updatedItemsMetaInfo">updated items meta info</param>
        private void UpdateChangeTypeMetaInfoAndThierChildrenParentTypePath(SmartDocsMetaInfo changedItemMetaInfo, string newType, int newTypeIndexInPath, ref List<SmartDocsMetaInfo> updatedItemsMetaInfo)
        {
            // Rewrites one segment of ParentTypePath for a node and every descendant, and collects
            // each rewritten node in updatedItemsMetaInfo in pre-order.
            DebugLogger.LogStart(typeof(SmartDocsRepository).Name, nameof(UpdateChangeTypeMetaInfoAndThierChildrenParentTypePath));

            try
            {
                if (changedItemMetaInfo != null)
                {
                    // Splitting a path with a leading slash yields an empty first element. For
                    // example, "/Epic/Feature" splits into "", "Epic", "Feature", so real type
                    // names start at index 1.
                    var parentTypePath = changedItemMetaInfo.ParentTypePath.Split('/').ToList();
                    // With newTypeIndexInPath 2 and newType "Story", the path becomes
                    // "/Epic/Story". An index past the end throws, the catch logs it, and this
                    // node and its subtree are left unchanged and are not added.
                    parentTypePath[newTypeIndexInPath] = newType;

                    var parentTypePathString = string.Join("/", parentTypePath);
                    changedItemMetaInfo.ParentTypePath = parentTypePathString;

                    // The node is added after its path is changed and before its children, so the
                    // list order runs parent first.
                    updatedItemsMetaInfo.Add(changedItemMetaInfo);

                    // Descendants carry the same ancestor segments, so the same index is replaced
                    // in each of their paths.
                    if (changedItemMetaInfo.Children != null && changedItemMetaInfo.Children.Count > 0)
                    {
                        foreach (var child in changedItemMetaInfo.Children)
                        {
                            // Each child is handled in its own call with its own try/catch. A
                            // failure in one branch does not stop its siblings.
                            this.UpdateChangeTypeMetaInfoAndThierChildrenParentTypePath(child, newType, newTypeIndexInPath, ref updatedItemsMetaInfo);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }

            DebugLogger.LogEnd(typeof(SmartDocsRepository).Name, nameof(UpdateChangeTypeMetaInfoAndThierChildrenParentTypePath));
        }


        #endregion
    }

}
