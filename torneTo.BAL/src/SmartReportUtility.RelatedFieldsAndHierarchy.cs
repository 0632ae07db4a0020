/*
 * Turns server work items and the report's XML hierarchy into a tree of SmartReportData for a
 * smart report. GenerateSmartReportHierarchy builds a SmartReportServerElementHierarchy and starts
 * background queries for test cases, shared steps and linked work items. It then flattens each
 * element's properties into name/value pairs through GetSmartReportRelatedFields, shapes the
 * result by relationship, waits for the queries, and filters and de-duplicates the tree.
 * InsertVirualWiInWorkItemInfos and GetChildrenVirtualWI separately extend a SmartReportParam tree
 * with virtual child items. The methods share instance fields such as mSmartReportServerElements,
 * mWiServerElementLinkCol, mApplyLinkTypeFilter, mIsVirtualEntityLinkedWITypeRevBased and
 * cachedDataSource, so each report build overwrites the state left by the previous one.
 */
using HtmlAgilityPack;
using Newtonsoft.Json;
using SFUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using Azure.AI.OpenAI;
using SharpToken;
using Integration.Mongo;

namespace torneTo.BAL
{
    partial class SmartReportUtility
    {
        /// <summary>
        /// Method to get all the properties of a list of workItems to be displayed in Smart Report
        /// </summary>
        /// <param name="srElement"></param>
        /// <returns></returns>
        private SmartReportData GetSmartReportRelatedFields(SmartReportServerElement srElement, bool applySorting = false, ConfigureParameterField configField = null, bool isConfigLinkType = false, float tzoffset = 0f, string dateTimeFormat = null, bool isTimeStampShow = true, Dictionary<int, Dictionary<string, string>> versionProperties = null, FileType fileType=FileType.None)
        {
            #region Step 1: Variables
            // Returns null rather than a partial record when the element, its server item or its
            // XML hierarchy node is missing, so every caller of this method has to accept a null
            // result.
            if (srElement == null || srElement.ServerElement == null || srElement.XmlWiHierarchy == null)
            {
                return null;
            }
            // The collection name and id are read once per element and used only to decide whether
            // configure-parameter placeholders are replaced inside HTML fields.
            string projectName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
            string projectId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();

            ConfigureParameterFieldValues configValues = null;
            if (configField != null)
            {
                // Configure-parameter values are resolved once for the whole element, not once per
                // property; they stay null when no configField is passed, which turns off
                // placeholder replacement below.
                configValues = BalCommonUtility.GetConfigureParameterFieldValues(srElement.ServerElement, configField);
            }

            string hyperlinkUrl = string.Empty;
            SmartReportData smartReportDetails = null;

            // The record starts with the identity fields (id, type, revision and update id) and an
            // empty property list that the loop below fills.
            smartReportDetails = new SmartReportData();
            smartReportDetails.WorkItemId = srElement.ServerElement.Id;
            smartReportDetails.WorkItemType = srElement.ServerElement.Type;
            smartReportDetails.RevisionId = srElement.RevisionId;
            smartReportDetails.UpdateId = srElement.UpdateId;
            smartReportDetails.Properties = new List<PropertyPair>();
            #endregion
            if (srElement.XmlWiHierarchy.properties != null && srElement.XmlWiHierarchy.properties.Count > 0)
            {
                // Property names come from Item1 of the hierarchy tuples and are ordered with the
                // default string comparer, so fields appear sorted by name. Example: tuples for
                // System.Title, Steps and Steps give the order Microsoft.VSTS.TCM.Steps,
                // Microsoft.VSTS.TCM.Steps, System.Title.
                List<string> propertyNameSortedIndexCol = srElement.XmlWiHierarchy.properties.Select(x => x.Item1).ToList();
                string propertyName = string.Empty;
                string propertyValue = string.Empty;
                bool propertyIsHtml = false;
                bool propertyAppend = false;

                propertyNameSortedIndexCol.Sort();
                for (int propCol = 0; propCol < propertyNameSortedIndexCol.Count; propCol++)
                {
                    IServerElementProperty lProp = null;
                    propertyName = propertyNameSortedIndexCol[propCol];
                    // The value and flags are reset on every pass, so nothing from the previous
                    // field carries over into the next pair.
                    propertyValue = string.Empty;
                    propertyIsHtml = false;
                    propertyAppend = false;

                    if (!string.IsNullOrEmpty(propertyName))
                    {
                        // Adding check to only add properties once, the properties which is referenced multiple time should be out
                        // added once because of string.Format("{" + cnt + "}"
                        if (!smartReportDetails.Properties.Any(x => string.Equals(x.Name, propertyName, StringComparison.OrdinalIgnoreCase)))
                        {
                            PropertyPair workItemFields = null;
                            try
                            {
                                #region Step 2: Versioning Details
                                Dictionary<string, string> itemDictionary = null;
                                string versionPropertyValue = string.Empty;
                                // With a version map, an element that has no entry in it gets no
                                // field pairs at all, because of the continue below. For an
                                // element that does have an entry, a versioned value replaces the
                                // live one. A field that is absent from the version entry is
                                // marked propertyAppend. It then gets a fixed placeholder for
                                // review or SmartDocs files, or stays empty otherwise.
                                if (versionProperties != null && versionProperties.Count > 0)
                                {
                                    if (versionProperties.ContainsKey(srElement.ServerElement.Id))
                                    {
                                        itemDictionary = versionProperties[srElement.ServerElement.Id];
                                        if (itemDictionary != null && itemDictionary.Count > 0)
                                        {
                                            if (itemDictionary.ContainsKey(propertyName))
                                            {
                                                versionPropertyValue = itemDictionary[propertyName];
                                            }
                                            else if (fileType != FileType.None)
                                            {
                                                // propertyAppend blocks the live-field branch below,
                                                // so a field that is missing from the version
                                                // snapshot never shows the current server value.
                                                propertyAppend = true;
                                                if (fileType == FileType.ExploratoryReview)
                                                {
                                                    versionPropertyValue = CONST_REVIEW_PROPERTY_VALUE;
                                                }
                                                else if (fileType == FileType.SmartDocs)
                                                {
                                                    versionPropertyValue = CONST_SMART_DOCS_PROPERTY_VALUE;
                                                }
                                                
                                            }
                                            else
                                            {
                                                propertyAppend = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Leaves the try without reaching the generic add at the
                                        // end of the loop body, so this field produces no pair for
                                        // this element.
                                        continue;
                                    }
                                }
                                #endregion

                                #region Step 3: VSTS Properties
                                // The versioned value is set up front, so it survives whenever the
                                // live-field branch below is not taken or does not overwrite it.
                                if (!string.IsNullOrEmpty(versionPropertyValue))
                                {
                                    propertyValue = versionPropertyValue;
                                }

                                // A field the server item lacks comes back null. Its type and name
                                // are logged, and the field can still be produced by the
                                // virtual-entity, attachment or UpdateId branches.
                                lProp = srElement.ServerElement.Properties[propertyName];
                                if (lProp == null && srElement.ServerElement != null && srElement.ServerElement.Type != null && propertyName != null)
                                {
                                    DebugLogger.LogInfo("type: " + srElement.ServerElement.Type + ", field name: " + propertyName);
                                }
                                // The live value is used only when it is non-null, renders as a
                                // non-empty string, and the field was not marked as missing from
                                // the version snapshot.
                                if (lProp != null && lProp.Value != null && !string.IsNullOrEmpty(lProp.Value.ToString()) && !propertyAppend)
                                {
                                    TfsUserInfo lUser = null;

                                    if (string.Equals("Microsoft.VSTS.TCM.Steps", propertyName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Every tuple named as test steps becomes its own pair
                                        // holding the step detail serialized to JSON. An entry
                                        // whose payload is not a smartReportStepsDetail becomes a
                                        // pair with an empty value, not a skipped one.
                                        foreach (smartReportStepsDetail stepDetail in srElement.XmlWiHierarchy.properties.FindAll(x => string.Equals(x.Item1, "Microsoft.VSTS.TCM.Steps", StringComparison.OrdinalIgnoreCase)).Select(x => x.Item2 as smartReportStepsDetail).ToList())
                                        {
                                            if (stepDetail == null)
                                            {
                                                propertyValue = string.Empty;
                                            }
                                            else
                                            {
                                                propertyValue = JsonConvert.SerializeObject(stepDetail);
                                            }
                                            smartReportDetails.Properties.Add(new PropertyPair()
                                            {
                                                Name = "Microsoft.VSTS.TCM.Steps",
                                                Value = propertyValue,
                                            });
                                        }
                                        // Skips the generic add below, so the steps field is not
                                        // stored a second time as a plain value.
                                        continue;
                                    }
                                    else if (string.Equals("Microsoft.VSTS.TCM.Parameters", propertyName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Test parameters follow the same pattern as steps: one
                                        // JSON pair per matching tuple, and an empty value when
                                        // the payload is not a smartReportParametersDetail.
                                        foreach (smartReportParametersDetail paramDetail in srElement.XmlWiHierarchy.properties.FindAll(x => string.Equals(x.Item1, "Microsoft.VSTS.TCM.Parameters", StringComparison.OrdinalIgnoreCase)).Select(x => x.Item2 as smartReportParametersDetail).ToList())
                                        {
                                            if (paramDetail == null)
                                            {
                                                propertyValue = string.Empty;
                                            }
                                            else
                                            {
                                                propertyValue = JsonConvert.SerializeObject(paramDetail);
                                            }
                                            smartReportDetails.Properties.Add(new PropertyPair()
                                            {
                                                Name = "Microsoft.VSTS.TCM.Parameters",
                                                Value = propertyValue,
                                            });
                                        }
                                        continue;
                                    }
                                    else if (mPersistenceServer.GetTfsUserByWIFieldProperty(lProp.Value, out lUser))
                                    {
                                        propertyValue = lUser.DisplayName;
                                    }
                                    else
                                    {
                                        // Plain fields take the versioned value when there is one.
                                        // Newlines and "^p" become spaces, HTML fields pass
                                        // through RemoveExtraDiv and image rewriting, and text
                                        // fields are HTML-encoded. Example: plain "a\nb<c" becomes
                                        // "a b&lt;c".
                                        propertyValue = lProp.Value.ToString();
                                        if (!string.IsNullOrEmpty(versionPropertyValue))
                                        {
                                            propertyValue = versionPropertyValue;
                                        }
                                        propertyValue = propertyValue.Replace("\n", " ");
                                        propertyValue = propertyValue.Replace("^p", " ");
                                        if (lProp.IsHtml)
                                        {
                                            propertyValue = RemoveExtraDiv(propertyValue);
                                        }
                                        // Placeholder replacement needs three things: the project
                                        // feature switched on, configure values resolved, and an
                                        // HTML field. In this branch IsHtml is always true, so the
                                        // ternary that follows always takes the image-rewriting
                                        // path.
                                        if ((BalCommonUtility.IsEnableConfigureParameter(projectName, projectId)) && configValues != null && lProp.IsHtml)
                                        {
                                            propertyValue = BalCommonUtility.ReplaceConfigParamsInHtml(propertyValue, configValues);
                                            propertyValue = (lProp.IsHtml) ? EditWorkItemImageHtml(propertyValue) : WebUtility.HtmlEncode(propertyValue);
                                        }
                                        else
                                        {
                                            propertyValue = (lProp.IsHtml) ? EditWorkItemImageHtml(propertyValue) : WebUtility.HtmlEncode(propertyValue);
                                        }
                                    }
                                    propertyIsHtml = lProp.IsHtml;
                                    // Date fields are reformatted from the live lProp.Value, not
                                    // from the processed text. The requested format, time-zone
                                    // offset and timestamp setting are applied, and UTC conversion
                                    // depends on the DateTimeKind of the parsed value.
                                    if (lProp.FieldType == "DateTime")
                                    {
                                        if (string.IsNullOrEmpty(propertyValue))
                                        {
                                            propertyValue = string.Empty;
                                        }
                                        else
                                        {
                                            DateTime dateTimeValue = Convert.ToDateTime(lProp.Value);
                                            bool applyUTC = CommonUtility.GetIsDateToUtcApplyValue(dateTimeValue.Kind);
                                            propertyValue = CommonUtility.GetFormattedDateTimePattern(dateTimeValue, dateTimeFormat, tzoffset, applyUTC, isTimeStampShow);
                                        }
                                    }
                                }
                                else if (string.Equals(SmartReportServerElementHierarchy.CONST_REF_VIRTUALENTITY_LINKEDWI, propertyName, StringComparison.OrdinalIgnoreCase))
                                {
                                    foreach (smartReportLinkedWorkitem virEntLinkedWI in srElement.XmlWiHierarchy.properties.FindAll(x => string.Equals(x.Item1, SmartReportServerElementHierarchy.CONST_REF_VIRTUALENTITY_LINKEDWI, StringComparison.OrdinalIgnoreCase)).Select(x => x.Item2 as smartReportLinkedWorkitem).ToList())
                                    {
                                        if (virEntLinkedWI != null)
                                        {
                                            propertyValue = JsonConvert.SerializeObject(virEntLinkedWI);
                                            smartReportDetails.Properties.Add(new PropertyPair()
                                            {
                                                Name = SmartReportServerElementHierarchy.CONST_REF_VIRTUALENTITY_LINKEDWI,
                                                Value = propertyValue,
                                            });
                                        }
                                    }
                                    continue;
                                }
                                else if (string.Equals(SmartReportServerElementHierarchy.CONST_ATTACHMENT, propertyName, StringComparison.OrdinalIgnoreCase))
                                {
                                    // The extension check lowercases the attachment's extension
                                    // first, so ".PNG" matches ".png".
                                    string[] imageExtensions = new string[] { ".jpg", ".png", ".jpeg", ".tiff", ".psd", ".eps", ".ai", ".raw" };
                                    propertyIsHtml = true;
                                    int cnt = srElement.ServerElement.AttachedFileCount;
                                    if (cnt > 0)
                                    {
                                        IServerElementAttachmentCollection attachments = srElement.ServerElement.Attachments;
                                        // Two passes build the HTML: first a download tag for
                                        // every attachment, then an image tag only for image
                                        // extensions. Example: a.PNG and b.pdf give download(a),
                                        // download(b), image(a).
                                        for (int i = 0; i < cnt; i++)
                                        {
                                            IServerElementAttachment attachedFile = attachments[i];
                                            propertyValue += PrepareDownloadTag(attachedFile, attachedFile.Uri.ToString(), "");
                                        }
                                        for (int j = 0; j < cnt; j++)
                                        {
                                            IServerElementAttachment attachedFile = attachments[j];
                                            if (imageExtensions.Contains(attachedFile.Extension.ToLower()))
                                            {
                                                propertyValue += PrepareImageTag(attachedFile);
                                            }
                                        }
                                    }
                                }
                                else if (string.Equals("UpdateId", propertyName, StringComparison.OrdinalIgnoreCase))
                                {
                                    // UpdateId is not treated as a normal field. It is read from
                                    // the server element itself whenever the live branch above was
                                    // not taken for it.
                                    if ((srElement != null) && (srElement.ServerElement != null))
                                    {
                                        propertyValue = srElement.ServerElement.UpdateId.ToString();
                                    }
                                }
                                #endregion
                            }
                            catch (Exception) // Dont skip the wi fields if any error on extract occurred
                            {
                                DebugLogger.LogDebug(string.Format("GetSmartReportRelatedFields: Unable to fetch property \"{0}\" of wiID-\"{1}\" ", propertyName, smartReportDetails.WorkItemId));
                            }

                            // This generic pair is reached by every field except those that leave
                            // early through continue (the steps, parameters, linked work items and
                            // unversioned-element paths).
                            workItemFields = new PropertyPair()
                            {
                                Name = propertyName,
                                Value = propertyValue,
                                IsHtml = propertyIsHtml,
                            };
                            smartReportDetails.Properties.Add(workItemFields);
                        }
                    }
                }
            }

            #region Step 4: Hyper Link
            // The default work item URL is treated as a template in which the token
            // openedWorkItemId is replaced by this element's id. Without a template the value
            // stays empty.
            if (!string.IsNullOrEmpty(mDefaultWorkItemURL))
            {
                hyperlinkUrl = mDefaultWorkItemURL.Replace("openedWorkItemId", srElement.ServerElement.Id.ToString());
            }

            // The workItemUrl pair is always added after the field loop, whether or not a template
            // exists.
            PropertyPair workItemURLProp = new PropertyPair();
            workItemURLProp.Name = "workItemUrl";
            workItemURLProp.Value = hyperlinkUrl;
            smartReportDetails.Properties.Add(workItemURLProp);
            #endregion

            #region Step 5: Linked items
            // Linked children are converted through the overload that takes a whole hierarchy of
            // elements, passing the same formatting and version settings down. The only thing not
            // passed down is applySorting, which is sent as false.
            var relationship = srElement.Links;
            if (relationship != null && relationship.SmartReportServerElements != null && relationship.SmartReportServerElements.Count > 0)
            {
                SmartReportDataSource lSmartReportDataSource = GetSmartReportRelatedFields(relationship, false, configField, isConfigLinkType, tzoffset, dateTimeFormat, isTimeStampShow, versionProperties, fileType);
                // When applySorting is requested, only this element's direct children are ordered
                // here, by ascending WorkItemId, before they are attached as Links.
                if (applySorting && lSmartReportDataSource != null && lSmartReportDataSource.Count > 0)
                {
                    lSmartReportDataSource.Sort(delegate (SmartReportData d1, SmartReportData d2) {
                        return d1.WorkItemId.CompareTo(d2.WorkItemId);
                    });
                }
                smartReportDetails.Links = lSmartReportDataSource;
            }
            #endregion

            return smartReportDetails;
        }

        /// <summary>
        /// Method to fetch the workItem additional info like System.LinkType, childrenId, TestSuite members which are not available in orginal WI fields
        /// </summary>
        /// <param name="serverElements"></param>
        /// <param name="workItemInfos"></param>
        public void InsertVirualWiInWorkItemInfos(List<IServerElement> serverElements, List<SmartReportParam> workItemInfos)
        {
            #region Step 1: Variables
            DebugLogger.LogStart("SmartReportUtility", "InsertVirualWiInWorkItemInfos");
            IServerElement serverElement = null;
            #endregion
            if (workItemInfos != null)
            {
                foreach (SmartReportParam param in workItemInfos)
                {
                    // An element is matched by its real Id first and by TemporaryId second. This
                    // lets virtual items, which carry a temporary id as their WorkItemId, be found
                    // as well.
                    serverElement = serverElements.FirstOrDefault(x => x != null && x.Id == param.WorkItemId) ?? serverElements.FirstOrDefault(x => x != null && x.TemporaryId == param.WorkItemId);

                    #region Step 2: Recursion
                    if (serverElement == null)
                    {
                        // An unmatched entry is not dropped: its own links are still walked, so
                        // deeper items can gain virtual children.
                        InsertVirualWiInWorkItemInfos(serverElements, param.Links);
                    }
                    else
                    {
                        bool linksWalked = false;
                        // The type with its spaces removed is looked up by name in VType, so a
                        // type "A B" is checked as "AB". Elements that are not of a virtual type
                        // have their existing links walked first, and linksWalked records that so
                        // they are not walked twice.
                        if (!Enum.IsDefined(typeof(VType), serverElement.Type.Replace(" ", string.Empty)))
                        {
                            InsertVirualWiInWorkItemInfos(serverElements, param.Links);
                            linksWalked = true;
                        }

                        #region Step 3: Test suite/Parameters
                        // An entry with no links gets its element's virtual children as its links.
                        // The recursion then continues into those new entries.
                        if (param.Links == null || param.Links.Count == 0)
                        {
                            serverElement = serverElements.FirstOrDefault(x => x != null && x.Id == param.WorkItemId) ?? serverElements.FirstOrDefault(x => x != null && x.TemporaryId == param.WorkItemId);
                            if (serverElement != null)
                            {
                                List<SmartReportParam> virtualWorkItems = GetChildrenVirtualWI(serverElement.Children);

                                if (param.Links == null)
                                {
                                    param.Links = virtualWorkItems;
                                }
                                else
                                {
                                    param.Links.AddRange(virtualWorkItems);
                                }

                                InsertVirualWiInWorkItemInfos(serverElements, param.Links);
                            }
                        }
                        else
                        {
                            serverElement = serverElements.FirstOrDefault(x => x != null && x.Id == param.WorkItemId) ?? serverElements.FirstOrDefault(x => x != null && x.TemporaryId == param.WorkItemId);
                            // Entries that already have links gain virtual children only when the
                            // element's type equals CONST_TEST_SUITE, compared exactly under
                            // current culture.
                            if ((serverElement != null) && string.Compare(serverElement.Type, CONST_TEST_SUITE, StringComparison.CurrentCulture) == 0)
                            {
                                List<SmartReportParam> lvirtualWorkItems = GetChildrenVirtualWI(serverElement.Children);

                                if (param.Links == null)
                                {
                                    param.Links = lvirtualWorkItems;
                                }
                                else
                                {
                                    param.Links.AddRange(lvirtualWorkItems);
                                }

                                // If the existing links were already walked above, only the new
                                // virtual entries are recursed into. Example: a suite with links
                                // [5] walks [5], appends [T1, T2], then walks only [T1, T2].
                                InsertVirualWiInWorkItemInfos(serverElements, linksWalked ? lvirtualWorkItems : param.Links);
                            }
                            else
                            {
                                // Non-suite entries with links are walked here unless the earlier
                                // step already walked them.
                                if (!linksWalked)
                                {
                                    InsertVirualWiInWorkItemInfos(serverElements, param.Links);
                                }
                            }
                        }
                        #endregion
                    }
                    #endregion
                }
            }
            DebugLogger.LogEnd("SmartReportUtility", "InsertVirualWiInWorkItemInfos");
        }

        /// <summary>
        /// Get children VirtualWItems
        /// </summary>
        /// <param name="serverElements"></param>
        /// <returns></returns>
        private List<SmartReportParam> GetChildrenVirtualWI(IServerElementBase[] serverElements)
        {
            DebugLogger.LogStart("SmartReportUtility", "GetChildrenVirtualWI");
            List<SmartReportParam> virtualWorkItems = new List<SmartReportParam>();
            SmartReportParam param = null;
            IServerElement serverElement = null;

            // Returns an empty list, never null, when there are no children. Children that are not
            // IServerElement, or whose type (spaces removed) is not a VType name, are skipped.
            if (serverElements != null && serverElements.Length > 0)
            {
                foreach (IServerElementBase serverElementBase in serverElements)
                {
                    serverElement = serverElementBase as IServerElement;
                    if (serverElement != null)
                    {
                        if (Enum.IsDefined(typeof(VType), serverElement.Type.Replace(" ", string.Empty)))
                        {
                            param = new SmartReportParam();
                            // Virtual children are identified by TemporaryId. The element lookup
                            // in InsertVirualWiInWorkItemInfos falls back to TemporaryId, which is
                            // how it finds them again.
                            param.WorkItemId = serverElement.TemporaryId;
                            virtualWorkItems.Add(param);
                        }
                    }
                }
            }
            DebugLogger.LogEnd("SmartReportUtility", "GetChildrenVirtualWI");
            return virtualWorkItems;
        }

        /// <summary>
        /// Generate SmartReportHierarchy
        /// </summary>
        /// <param name="serverElements"></param>
        /// <param name="xmlHierarchy"></param>
        /// <param name="workItemInfos"></param>
        /// <param name="applySorting"></param>
        /// <param name="configField"></param>
        /// <param name="tzoffset"></param>
        /// <returns></returns>
        private SmartReportDataSource GenerateSmartReportHierarchy(List<IServerElement> serverElements, List<XMLStrct> xmlHierarchy, List<SmartReportParam> workItemInfos, bool applySorting, bool isReportForRevisionWIIds=false, ConfigureParameterField configField = null, float tzoffset = 0f, Dictionary<int, Dictionary<string, string>> versionProperties = null, FileType fileType = FileType.None, bool sortingAsPerXml = true)
        {
            #region Step 1: Variables
            DebugLogger.LogStart("SmartReportUtility", "GenerateSmartReportHierarchy");
            // The link-type filter state is cleared at the start of each build, so a filter result
            // from an earlier report never applies to this one.
            mApplyLinkTypeFilter = false;
            mWiServerElementLinkCol = null;
            if (serverElements == null || serverElements.Count == 0 || xmlHierarchy == null || xmlHierarchy.Count== 0)
            {
                DebugLogger.LogEnd("SmartReportUtility", "GenerateSmartReportHierarchy");
                return null;
            }

            bool isDefaultLinkType = false;
            bool isReturnDefinedLink = false;
            // This dictionary is filled only on the revision path, by GetWorkitemIdDetails, and is
            // then handed to the revision-based linked work item query.
            Dictionary<int, Tuple<int, int>> wiUpdateIdDic = new Dictionary<int, Tuple<int, int>>(); //Present in first index and Present in second index
            // The first hierarchy node decides the link-type mode. When it is configured,
            // isReturnDefinedLink is the inverse of whether only default link types are defined;
            // otherwise both flags stay false.
            if (xmlHierarchy[0].isConfigLinkType)
            {
                isDefaultLinkType = IsDefaultLinkDefinedOnly(xmlHierarchy, SmartReportServerElementHierarchy.CONST_TYPE_ANY, false);
                isReturnDefinedLink = (isDefaultLinkType) ? false : true;
            }
            #endregion

            if (isReportForRevisionWIIds)
            {
                // Nothing in this method sets this field back to false. The non-revision
                // constructors below receive whatever value it currently holds on this instance.
                mIsVirtualEntityLinkedWITypeRevBased = true;
                bool lIsConfigLinkType = xmlHierarchy[0].isConfigLinkType;
                List<LinkTypeInfo> linkInfos = mPersistenceServer.ServerElements.GetAllLinkTypesDefinition();
                mSmartReportServerElements = new SmartReportServerElementHierarchy(xmlHierarchy, serverElements, mWiLinkTypeInfoDic, linkInfos, applyLinkTypeFIlter: lIsConfigLinkType, isLinkedWITypeRevisionBased: mIsVirtualEntityLinkedWITypeRevBased);
                mApplyLinkTypeFilter = false;
                GetWorkitemIdDetails(mSmartReportServerElements, workItemInfos, ref wiUpdateIdDic);                
            }
            else
            {
                if (workItemInfos != null && workItemInfos.Count > 0)
                {
                    // When explicit work item infos are given and a non-default link type is
                    // configured, links are queried for every server element id before the
                    // hierarchy is built, and the result is passed into its constructor.
                    if (xmlHierarchy[0].isConfigLinkType && !isDefaultLinkType)
                    {
                        List<int> lworkItemIds = serverElements.Select(wi => wi.Id).ToList();
                        mWiServerElementLinkCol = QueryForLinkTypeFilter(lworkItemIds);
                    }
                    mSmartReportServerElements = new SmartReportServerElementHierarchy(xmlHierarchy, serverElements, workItemInfos, mWiServerElementLinkCol, isReturnDefinedLink, sortingAsPerXml: sortingAsPerXml, isLinkedWITypeRevisionBased: mIsVirtualEntityLinkedWITypeRevBased);
                }
                else
                {
                    mSmartReportServerElements = new SmartReportServerElementHierarchy(xmlHierarchy, serverElements, isReturnDefinedLink, sortingAsPerXml: sortingAsPerXml, isLinkedWITypeRevisionBased: mIsVirtualEntityLinkedWITypeRevBased);
                    if ((mSmartReportServerElements != null) && (mSmartReportServerElements.SmartReportServerElements != null) && (mSmartReportServerElements.SmartReportServerElements.Count > 0) && (mSmartReportServerElements.WorkitemIDsLinked != null) && (mSmartReportServerElements.WorkitemIDsLinked.Count > 0))
                    {
                        if (!mSmartReportServerElements.IsLinkTypeFilterApplied && xmlHierarchy[0].isConfigLinkType && !isDefaultLinkType)
                        {
                            // lworkItemIds refers to the same list as WorkitemIDsLinked, so adding
                            // the top-level ids also extends the hierarchy's own WorkitemIDsLinked
                            // list.
                            List<int> lworkItemIds = mSmartReportServerElements.WorkitemIDsLinked;
                            lworkItemIds.AddRange(mSmartReportServerElements.WorkitemIDsTopLevel);
                            mWiServerElementLinkCol = QueryForLinkTypeFilter(lworkItemIds);

                            if (mWiServerElementLinkCol != null && mWiServerElementLinkCol.Count > 0)
                            {
                                // The filter is flagged as active only when the link query
                                // actually returned links; an empty result leaves it off.
                                mApplyLinkTypeFilter = true;
                            }
                        }
                    }
                }
            }

            // An empty hierarchy ends the build with null, before any settings are read or queries
            // are started.
            if (mSmartReportServerElements == null || mSmartReportServerElements.SmartReportServerElements == null || mSmartReportServerElements.SmartReportServerElements.Count == 0)
            {
                DebugLogger.LogEnd("SmartReportUtility", "GenerateSmartReportHierarchy");
                return null;
            }
            string lSetServerUri = mPersistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
            string projectName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
            string projectId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
            string lProjectName = mPersistenceServer.ServerSettings.Settings["SetProjectName"].ToString();
            // The date pattern and timestamp setting are per-project values, used for every
            // DateTime field in the report.
            string lDateFormat = CommonUtility.GetDateTimePattern(projectId, projectName);
            bool lTimeStampShow = CommonUtility.GetTimeStampShowSetting(projectId, projectName);

            string testCaseSharedParameterUrl = VstsHandler.GetServerCompatibleTestCaseSharedParameterUrl(lSetServerUri, projectName, lProjectName);
            SmartReportDataSource smartReportHierarchy = null;
            SmartReportDataSource dataSourceItem = null;

            // The detail queries below run on thread-pool tasks at the same time as the field
            // extraction that follows. All of them read the same mSmartReportServerElements
            // instance.
            List<System.Threading.Tasks.Task> taskCol = new List<System.Threading.Tasks.Task>();

            if (mSmartReportServerElements.AllTestCases.Count > 0 || mSmartReportServerElements.AllTestCaseParameters.Count > 0)
            {
                taskCol.Add(System.Threading.Tasks.Task.Factory.StartNew(() => QueryTestCaseDetail(mSmartReportServerElements, mSmartReportServerElements.AllTestCases, mSmartReportServerElements.IsAllHierarchyTestResultPropertyExist, mSmartReportServerElements.IsAllHierarchyTestStepsPropertyExist, mSmartReportServerElements.IsAllHierarchyTestStepsParameterValuesPropertyExist, false, mSmartReportServerElements.AllTestCaseParameters, testCaseSharedParameterUrl)));
            }

            if (mSmartReportServerElements.AllSharedSteps.Count > 0)
            {
                taskCol.Add(System.Threading.Tasks.Task.Factory.StartNew(() => QuerySharedStepsDetails(mSmartReportServerElements.AllSharedSteps, mSmartReportServerElements.IsAllHierarchyTestStepsParameterValuesPropertyExist)));
            }

            // The linked work item query starts only when there are parent ids and the linked-item
            // property list is non-empty. The revision-based variant also receives the update-id
            // dictionary.
            if (mSmartReportServerElements.AllVirtualEntityLinkedWIRevParentIDs.Count > 0 || mSmartReportServerElements.AllVirtualEntityLinkedWIUpdateParentIDs.Count > 0 || mSmartReportServerElements.AllVirtualEntityLinkedWIParentIDs.Count > 0)
            {
                if (mSmartReportServerElements.AllVirtualEntityLinkedWIProperty.properties != null && mSmartReportServerElements.AllVirtualEntityLinkedWIProperty.properties.Count > 0)
                {
                    if (mSmartReportServerElements.IsVirtualEntityLinkedWITypeRevisionBased)
                    {                
                        taskCol.Add(System.Threading.Tasks.Task.Factory.StartNew(() => QueryVirtualEntityLinkedWorkItem(mSmartReportServerElements, wiUpdateIdDic)));
                    }
                    else
                    {
                        taskCol.Add(System.Threading.Tasks.Task.Factory.StartNew(() => QueryVirtualEntityLinkedWorkItem(mSmartReportServerElements.AllVirtualEntityLinkedWIParentIDs, mSmartReportServerElements.AllVirtualEntityLinkedWIProperty)));
                    }
                }
            }

            // Field extraction uses the link-type mode of the first XML node, along with the
            // project date format and timestamp setting read above.
            smartReportHierarchy = GetSmartReportRelatedFields(mSmartReportServerElements, applySorting, configField, xmlHierarchy[0].isConfigLinkType, tzoffset,  lDateFormat, lTimeStampShow, versionProperties, fileType);
            smartReportHierarchy = CreateHierarchyAccordingToRelationship(smartReportHierarchy);

            #region Step 4: Attachments/parameters/test run/related fields
            // The tasks finish before the filtering steps below begin.
            if (taskCol != null && taskCol.Count > 0)
            {
                // The tasks are awaited whether or not the hierarchy has items. WaitAll rethrows a
                // failure from any task as an AggregateException.
                System.Threading.Tasks.Task.WaitAll(taskCol.ToArray());
            }
            #endregion

            #region Step 5: Filter
            dataSourceItem = new SmartReportDataSource();
            #region BAL_LOGIC
            SmartReportDataSource finalSmartReportHierarchy = new SmartReportDataSource();
            // The unfiltered hierarchy is kept on the instance in cachedDataSource, and that
            // cached copy is what the link-type filter reads from.
            cachedDataSource = smartReportHierarchy;

            if (xmlHierarchy[0].isConfigLinkType)
            {
                // In configured link-type mode, the filtered result is written into the empty
                // dataSourceItem. Otherwise the unfiltered hierarchy is used directly.
                ReadjustHierarchyToFilterValues(cachedDataSource, xmlHierarchy, dataSourceItem);
            }
            else
            {
                dataSourceItem = smartReportHierarchy;
            }
            #endregion

            // Null entries are dropped while the items are copied into a fresh list. Root
            // duplicates are then removed using both lists, and the copy becomes the working
            // result.
            for (int dCol = 0; dCol < dataSourceItem.Count; dCol++)
            {
                SmartReportData lResSource = dataSourceItem[dCol];
                if (lResSource != null)
                {
                    finalSmartReportHierarchy.Add(lResSource);
                }
            }
            ReadjustHierarchyToRemoveRootDuplicateItems(dataSourceItem, finalSmartReportHierarchy);
            dataSourceItem = finalSmartReportHierarchy;

            // Duplicate links are removed before custom properties are applied, and the result of
            // SetCustomProperties is what the method returns.
            RemoveDuplicateLinks(dataSourceItem);
            dataSourceItem = SetCustomProperties(dataSourceItem);

            #endregion

            DebugLogger.LogEnd("SmartReportUtility", "GenerateSmartReportHierarchy");
            return dataSourceItem;
        }
    }
}
