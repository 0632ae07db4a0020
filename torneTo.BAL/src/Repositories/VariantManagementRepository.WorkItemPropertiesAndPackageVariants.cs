/*
 * Builds the values shown for work item fields, gathers linked work items, and carries out the
 * core variant package operations on the shared mPersistenceServer. GetWorkItemProperty turns one
 * display property of a server element into a WorkItemProperties record: it formats dates, renders
 * test case data as HTML and substitutes configure parameters. For the linked work items
 * pseudo-field it calls GetLinkedWorkItemsInfo, which fetches up to 20 linked items either live or
 * as of a stored update id. CreatePackageVariantCore checks the source and target through a
 * RevModelController, saves a copy, and only then links the two packages, because the link needs
 * the new package id. The type change checks walk root items and their link trees, and the variant
 * lookups query variant links in either direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using MongoDB.Bson;
using Newtonsoft.Json;
using System.Data;
using Integration.Mongo.RevisionLink;

using torneTo.Web.Common;
using torneTo.Web.Common.Utility;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Entities.RevisionLink;

using torneTo.Web.Persistence;

using torneTo.BAL.Models.VariantManagement;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Supports features of (re-use) variant management.
    /// </summary>
    public partial class VariantManagementRepository : IContentModel, ISaveAsTemplateComponent, IVersionManagement, IRollback, Web.Common.Interfaces.Mongo.IIndexableMongoMeta, ISyncToSourceControl
    {
        #region Protected Methods        

        /// <summary>
        /// Never throws: any exception is logged and the partly filled record is returned. There
        /// are three outcomes. If the element has the property, its value is used; if the reference
        /// name is MR.LinkedWorkitems, linked item info is gathered; otherwise an N/A placeholder
        /// is set.
        /// </summary>
        private WorkItemProperties GetWorkItemProperty(IServerElement serverElement, SmartDocsSection contextSmartDocsSection, SmartDocDisplayProps displayProp, TestCaseDetailedInfo testCaseDetailedInfo,
                                                       ConfigureParameterFieldValues configureParameterFieldValues = null, string dateTimeFormat = null, float tzoffset = 0, bool isTimeStampShow = true)
        {
            // Returned as is when displayProp or serverElement is null, so callers get a record
            // with default fields rather than null.
            WorkItemProperties OWorkItemProperties = new WorkItemProperties();
            // Numbering is never set to anything but None anywhere in this method.
            Numbering TfsNumbering = Numbering.None;
            try
            {
                if (displayProp != null && serverElement != null)
                {
                    //For test  cases
                    string localDataSource = string.Empty, parameters = string.Empty, testCaseSteps = string.Empty;                    
                    // The property must exist in the element's property bag; otherwise control
                    // falls through to the linked work items check and then the N/A branch.
                    if (displayProp.ReferenceName != null && serverElement.Properties.Contains(displayProp.ReferenceName))
                    {
                        object value = null;
                        // The description comes from the element's Description member rather than
                        // from the property bag entry.
                        if (displayProp.ReferenceName == CONST_WORK_ITEMS_DESCRIPTION_REF_NAME)
                        {
                            value = serverElement.Description;
                        }
                        else if (displayProp.ReferenceName == "Microsoft.VSTS.TCM.Parameters")
                        {
                            if (testCaseDetailedInfo != null)
                            {
                                // A null property leaves its matching string empty; these raw
                                // texts end up in TestCaseFields, while the shown value is built
                                // separately below.
                                IServerElementProperty stepsProperty = serverElement.Properties["Microsoft.VSTS.TCM.Steps"];
                                IServerElementProperty parametersProperty = serverElement.Properties["Microsoft.VSTS.TCM.Parameters"];
                                IServerElementProperty localDataSourceProperty = serverElement.Properties["Microsoft.VSTS.TCM.LocalDataSource"];

                                if (stepsProperty != null)
                                {
                                    testCaseSteps = stepsProperty.Value.ToString();
                                }

                                if (parametersProperty != null)
                                {
                                    parameters = parametersProperty.Value.ToString();
                                }                                

                                if (localDataSourceProperty != null)
                                {
                                    localDataSource = localDataSourceProperty.Value.ToString();
                                }

                                // The displayed value is HTML generated from the detailed test
                                // case info, not from the raw parameter field text read above.
                                value = CommonUtility.GenerateHtmlOfTestCaseParameterField(testCaseDetailedInfo);
                            }
                        }
                        else if (displayProp.ReferenceName == "Microsoft.VSTS.TCM.Steps")
                        {
                            if (testCaseDetailedInfo != null)
                            {
                                // With no steps, the value is an empty string and
                                // TestCaseFields.Steps stays empty.
                                if (testCaseDetailedInfo.Steps == null)
                                {
                                    value = string.Empty;
                                }
                                else
                                {
                                    value = CommonUtility.GetHtmlOfTestCaseField(testCaseDetailedInfo);
                                    // For the steps field, TestCaseFields.Steps holds indented
                                    // JSON of the whole detailed info object, not the raw steps
                                    // field.
                                    testCaseSteps = JsonConvert.SerializeObject(testCaseDetailedInfo, Newtonsoft.Json.Formatting.Indented);
                                }
                            }
                        }
                        else
                        {
                            // A null property value becomes an empty string, so the ToString call
                            // below has something to work on.
                            value = serverElement.Properties[displayProp.ReferenceName].Value ?? String.Empty;
                        }

                        // The field type is looked up for every branch above, so a DateTime field
                        // overrides whatever value that branch produced.
                        IServerElementProperty iServerElementProperty = serverElement.Properties[displayProp.ReferenceName];
                        if (iServerElementProperty.FieldType == "DateTime")
                        {
                            // Conversion reads the raw property value, not the value computed
                            // above; a null or empty raw value gives an empty result.
                            object valueForConversion = iServerElementProperty.Value ?? string.Empty;
                            // If dateTimeFormat is null and the raw value is not empty, value
                            // keeps the object set above, and its ToString form is shown.
                            if (string.IsNullOrEmpty(valueForConversion.ToString()))
                                value = string.Empty;
                            else if (dateTimeFormat != null)
                            {
                                // The value's Kind decides whether the formatter applies a UTC
                                // conversion; tzoffset and isTimeStampShow are passed straight
                                // through.
                                DateTime convertedValue = Convert.ToDateTime(valueForConversion);
                                bool isDateToUTCApply = CommonUtility.GetIsDateToUtcApplyValue(convertedValue.Kind);
                                value = CommonUtility.GetFormattedDateTimePattern(convertedValue, dateTimeFormat, tzoffset, isDateToUTCApply, isTimeStampShow);
                            }
                        }

                        string propertyValueString = value.ToString();
                        
                        // Configure parameters are replaced only for Html type properties with
                        // non-empty text and a configured parameter pair set.
                        if (displayProp.Type == "Html" && !string.IsNullOrEmpty(propertyValueString) && configureParameterFieldValues != null && configureParameterFieldValues.ConfigureParamsPair != null)
                        {
                            propertyValueString = BalCommonUtility.ReplaceConfigParamsInHtml(propertyValueString, configureParameterFieldValues);
                        }

                        OWorkItemProperties.PropertyName = displayProp.Label;
                        OWorkItemProperties.PropertyValue = propertyValueString;
                        OWorkItemProperties.ReferenceName = displayProp.ReferenceName;
                        OWorkItemProperties.DataType = displayProp.Type;
                        OWorkItemProperties.Numbering = TfsNumbering;
                        // The strings start out empty, so the ?? operators only guard against
                        // null.
                        OWorkItemProperties.TestCaseFields = new TestCaseFields()
                        {
                            LocalDataSource = localDataSource ?? string.Empty,
                            Parameters = parameters ?? string.Empty,
                            Steps = testCaseSteps ?? string.Empty
                        };
                    }
                    else if (displayProp.ReferenceName == "MR.LinkedWorkitems")
                    {
                        // The filter is stored as serialized text in the display property's Value;
                        // its link types choose which links count below.
                        LinkedWorkItemsFilter linkWifilter = CommonUtility.Deserialize<LinkedWorkItemsFilter>(displayProp.Value);

                        LinkedWorkItemCollection linkedWorkItemsInfo =  GetLinkedWorkItemsInfo(serverElement, contextSmartDocsSection, linkWifilter);

                        OWorkItemProperties.PropertyName = displayProp.Label;
                        // The text value is left empty because the content is carried in
                        // LinkedWorkItemsInfo.
                        OWorkItemProperties.PropertyValue = string.Empty;
                        OWorkItemProperties.ReferenceName = displayProp.ReferenceName;
                        OWorkItemProperties.DataType = displayProp.Type;
                        OWorkItemProperties.Numbering = TfsNumbering;
                        OWorkItemProperties.LinkedWorkItemsInfo = linkedWorkItemsInfo;
                        OWorkItemProperties.TestCaseFields = new TestCaseFields()
                        {
                            LocalDataSource = string.Empty,
                            Parameters = string.Empty,
                            Steps = string.Empty
                        };
                    }
                    else
                    {
                        OWorkItemProperties.PropertyName = displayProp.Label;
                        // The placeholder is wrapped in a span when the type is html, compared
                        // case-insensitively through ToLower.
                        OWorkItemProperties.PropertyValue = displayProp?.Type.ToLower() == "html" ? "<span>N/A</span>" : "N/A";
                        OWorkItemProperties.ReferenceName = displayProp.ReferenceName;
                        OWorkItemProperties.DataType = displayProp.Type;
                        OWorkItemProperties.Numbering = TfsNumbering;
                        OWorkItemProperties.TestCaseFields = new TestCaseFields()
                        {
                            LocalDataSource = string.Empty,
                            Parameters = string.Empty,
                            Steps = string.Empty
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the caller still receives OWorkItemProperties with
                // whatever fields were set before the failure.
                DebugLogger.LogError(ex);
            }
            return OWorkItemProperties;
        }

        /// <summary>
        /// Returns an empty collection when inputs are null, the element has no links, or a lookup
        /// fails. Otherwise it fetches linked work items in one of two modes. Live sections use
        /// current links; other sections use the links recorded at the section's stored update id.
        /// In both modes the ids are sorted and capped at 20.
        /// </summary>
        private LinkedWorkItemCollection GetLinkedWorkItemsInfo(IServerElement serverElement, SmartDocsSection contextSmartDocsSection, LinkedWorkItemsFilter linkWifilter)    
        {
            LinkedWorkItemCollection linkedWorkItemsInfo = new LinkedWorkItemCollection();
            IServerElementBase[] wis = null;
            List<int> workItemIds = new List<int>();
            // This cap limits the ids queried in live mode and, in the final loop, the number of
            // entries added in both modes.
            int maxWorkItems = 20;
            
            try
            {
                if (serverElement != null && contextSmartDocsSection != null)
                {
                    // An element with no links skips all queries and yields an empty collection.
                    if (serverElement.WorkItemLinks.Count > 0)
                    {
                        // get 20 WIs if latest
                        if (contextSmartDocsSection.TagSection.WorkItemInfo.IsLive)
                        {
                            // The query combines the element id with the filter, so link type
                            // filtering happens in the persistence query in live mode.
                            string queryString = BalCommonUtility.GetQueryStringToFetchLinksInfo(serverElement.Id, linkWifilter);
                            OperationResult operationResult = mPersistenceServer.ServerElements.GetWorkItemLinkInfo(queryString);
                            List<int> linkListIds = new List<int>();
                            if (operationResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                List<IServerElementLinkDetail> resultList = operationResult.Tag as List<IServerElementLinkDetail>;
                                if (resultList != null && resultList.Count > 0)
                                {
                                    // Entries must be non-null with SourceId above zero; their
                                    // TargetId values are collected, made unique and sorted
                                    // ascending. For example, targets 42, 7, 42, 15 become 7, 15,
                                    // 42, so the same first 20 are chosen every time.
                                    linkListIds = resultList.FindAll(x => x != null && x.SourceId > 0)
                                                                    .Select(x => x.TargetId).ToList();

                                    //return unique list
                                    linkListIds = linkListIds.Distinct().ToList();

                                    //Deterministic way to get the list - sort and get first few results
                                    linkListIds.Sort();
                                }
                            }
                            else
                            {
                                DebugLogger.LogInfo("Failed to get ServerElementLinkDetail");
                            }

                            // With 35 ids, GetRange keeps the 20 smallest; with exactly 20 or
                            // fewer, all are kept.
                            if (linkListIds.Count >= maxWorkItems)
                                workItemIds = linkListIds.GetRange(0, maxWorkItems); //restricted to 20
                            else
                                workItemIds = linkListIds;

                            // This runs even when the id list is empty, for example after a failed
                            // link query.
                            queryString = BalCommonUtility.GetQueryStringToFetchWorkItems(workItemIds, linkWifilter);
                            wis = mPersistenceServer.ServerElements.GetByQuery(queryString, true, true, 0, true, true);
                        }
                        else   // get upto 20 WIs if not latest (as per update id)
                        {
                            // A value of -1 or lower means no update id is stored; wis then stays
                            // null and the error at the end is logged.
                            int requiredUpdateId = contextSmartDocsSection.TagSection.WorkItemInfo.WorkItemUpdateId;
                            if (requiredUpdateId > -1)
                            {
                                // The stored update is resolved first, and its Id is paired with
                                // the element id to read the links as they were at that update.
                                UpdateInfo updateInfo = mPersistenceServer.ServerElements.GetUpdate(serverElement.Id, requiredUpdateId);
                                if (updateInfo == null)
                                    DebugLogger.LogInfo(string.Format("Failed to get update info {0} for work item {1}.", requiredUpdateId, serverElement.Id));
                                else
                                {
                                    // Only one element and update pair is requested, so only the
                                    // first returned collection is read.
                                    List<WorkItemUpdateIdCollection> workItemUpdateIdCollections = mPersistenceServer.ServerElements.GetWorkItemLinksByUpdateId(new List<Tuple<int, int>>() { new Tuple<int, int>(serverElement.Id, updateInfo.Id) });

                                    List<Tuple<string, int>> linkedWorkItems = new List<Tuple<string, int>>();
                                    if (workItemUpdateIdCollections.Count > 0)
                                        workItemUpdateIdCollections[0].WorkItemUpdateIdLinkCollection
                                            .ForEach(
                                                delegate (WorkItemUpdateIdLinkCollection collection)
                                                {
                                                    linkedWorkItems.Add(new Tuple<string, int>(collection.LinkType, collection.WorkItemId));
                                                });

                                    if (linkedWorkItems.Count > 0)
                                    {
                                        // An "[Any]" entry in the filter keeps every linked id
                                        // regardless of link type; otherwise only links whose type
                                        // name appears in the filter's list are kept.
                                        if (linkWifilter.LinkTypes.Contains("[Any]"))
                                        {
                                            workItemIds = linkedWorkItems.Select(x => x.Item2).ToList(); // linkedWorkItems (source (-1)/target (+1)) workItemIds list
                                        }
                                        else
                                        {
                                            for (int i = 0; i < linkedWorkItems.Count; i++)
                                            {
                                                var workitem = linkedWorkItems[i];
                                                if (workitem != null)
                                                {
                                                    if (linkWifilter.LinkTypes.Contains(workitem.Item1)) // linkedWorkItems (source (-1)/target (+1)) workItemIds list
                                                        workItemIds.Add(workitem.Item2);
                                                }
                                            }
                                        }
                                    }

                                    if (workItemIds.Count > 0)
                                    {
                                        // The ids are made unique and sorted as in the live path,
                                        // but not capped here; the loop at the end enforces the
                                        // limit of 20 instead.
                                        workItemIds = workItemIds.Distinct().ToList();
                                        workItemIds.Sort();
                                        string queryString = BalCommonUtility.GetQueryStringToFetchWorkItems(workItemIds, linkWifilter);

                                        wis = mPersistenceServer.ServerElements.GetByQuery(queryString, true, true, 0, true, true);
                                    }
                                }
                            }
                        }

                       
                        // An empty or missing result is logged as an error, and the empty
                        // collection is returned.
                        if (wis == null || wis.Length == 0)
                        {
                            DebugLogger.LogError("Server element is Null");
                        }
                        else
                        {                            
                            for (int i = 0; i < wis.Length; i++)
                            {
                                // Results that are not IServerElement are skipped and do not count
                                // toward the limit.
                                IServerElement wi = wis[i] as IServerElement;
                                if (wi != null)
                                    linkedWorkItemsInfo.Add(new LinkedWorkItemInfo() { id = wi.Id, UpdateId = wi.UpdateId, Revision = wi.Revision, title = wi.Title });
                                // Stops once 20 entries are added; for example, 30 matching ids in
                                // non-live mode yield the first 20 valid elements in query order.
                                if (maxWorkItems == linkedWorkItemsInfo.Count)
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return linkedWorkItemsInfo;
        }        

        /// <summary>
        /// Overwrites the stored revision and field values with the element's current ones. Which
        /// fields are kept depends on mRevWiFieldsDetailMode and the template item's display
        /// properties. All three arguments are dereferenced without null checks.
        /// </summary>
        private void UpdateLiveRevWorkItemInfo(RevWorkItemInfo revWorkItem, IServerElement serverElement, SmartDocsTemplateItem wiTypeTemplateItem)
        {
            revWorkItem.WorkItemRev = serverElement.Rev;
            revWorkItem.FieldValues = new RevWorkItemFieldValues()
            {
                Fields = VariantManagementUtility.GetWorkItemFieldsToSave(mRevWiFieldsDetailMode, serverElement, wiTypeTemplateItem.displayProps)
            };
        }

        /// <summary>
        /// Counts the dot-separated segments of an indent string: "1.2.3" gives 3 and "4" gives 1.
        /// Split always returns at least one element, so any non-null string, even an empty one,
        /// gives at least 1; only null gives -1.
        /// </summary>
        private int GetLevelFromIndentString(string indentString)
        {
            int level = -1;
            if (indentString != null)
            {
                char sep = '.';
                string[] levels = indentString.Split(sep);
                if (levels.Length > 0)
                {
                    level = levels.Length;
                }
            }
            return level;
        }
        #endregion

        #region Protected Methods implementing features sourced from other components
        /// <summary>
        /// Save active work item + all children up to two levels down as a new package of work items.
        /// The new package becomes a copy of the old package. The relationship is saved as a link.
        /// </summary>
        /// <param name="sourcePackageId">Source package id</param>
        /// <param name="packageName">Name of the new package</param>
        /// <param name="folder">Folder that will contain the new variant</param>
        /// <param name="comments">comments for link</param>
        /// <param name="propagationType">SingleCommit - default, MultiCommit - optional</param>
        /// <return>id of the new package</return>
        private RevVersionPackage CreatePackageVariantCore(string sourcePackageId, string packageName, string folder, string comments = "", RevPropagationType propagationType = RevPropagationType.SingleCommit)
        {
            // LogStart is paired with a LogEnd on both the success path and the error path.
            DebugLogger.LogStart("VariantManagementRepository","CreatePackageVariantCore");
            RevVersionPackage newPackage;
            try
            {
                // get source package details
                OperationResult operationResult = null;
                // The controller is built from the logged-in user and the collection id held in
                // server settings; Guid.Parse throws if that setting is not a GUID text.
                var modelController = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo,                                                                                
                                                                Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()),
                                                                string.Empty, string.Empty, string.Empty, string.Empty);

                // Looks up the package by id alone, with folder and name passed as null.
                operationResult = modelController.GetVersionPackage(null, null, sourcePackageId);
                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    string errorMsg = "Error: Failed to get source version package.";
                    DebugLogger.LogError(errorMsg);
                    throw new Exception(errorMsg);
                }
                // A successful call with no package in Tag means the id was not found.
                RevVersionPackage sourcePackage = operationResult.Tag as RevVersionPackage;
                if (sourcePackage == null)
                {
                    string errorMsg = "Error: Source Package with ID '" + sourcePackageId + "' does not exist.";
                    DebugLogger.LogError(errorMsg);
                    throw new Exception(errorMsg);
                }

                // check package to create in target folder does not already exist                
                operationResult = modelController.GetVersionPackage(folder, packageName);
                // This second lookup is by folder and name. A failed call aborts, and a successful
                // call that returns a package means the name is already taken.
                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    string errorMsg = "Error: Failed to get version package.";
                    DebugLogger.LogError(errorMsg);
                    throw new Exception(errorMsg);
                }

                if (operationResult.Tag != null)
                {
                    string errorMsg = "Error: Package with this name already exists in current folder.";
                    DebugLogger.LogError(errorMsg);
                    throw new Exception(errorMsg);
                }

                // get Template information
                SmartDocsTemplate template = VariantManagementUtility.GetSmartDocsTemplate(mPersistenceServer, sourcePackage.Template, sourcePackage.Id, modelController);
                // The template is resolved from the source package's template name and id; without
                // it no package root can be built.
                if (template == null)
                {
                    string errorMsg = "Error: Failed to get Smart Docs Template '" + sourcePackage.Template + "'.";
                    DebugLogger.LogError(errorMsg);
                    throw new Exception(errorMsg);
                }

                // create a work item info object
                RevWorkItemInfo packageRootWorkItem = this.CreatePackageRoot(packageName, template);

                // call persistence method
                operationResult = mPersistenceServer.VariantManagementPersistence.SaveAsVersionPackage(sourcePackageId, packageName, folder, packageRootWorkItem);
                // The persistence message and exception are carried into the thrown exception,
                // with the exception as the inner exception.
                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    throw new Exception("Save as version package failed: " + operationResult.Message, operationResult.ExceptionObject);
                }                

                // The new package's Id is needed for the link step that follows.
                newPackage = operationResult.Tag as RevVersionPackage;
                if (newPackage == null)
                {
                    throw new Exception("Save as version package failed.");
                }
                
                // create the link (need package IDs)                
                operationResult = mPersistenceServer.VariantManagementPersistence.CreateLinkFromPackageToPackage(sourcePackageId, newPackage.Id, CONST_PKG_LINK_VARIANT, comments, propagationType);
                // The link is created only after the save succeeds; if linking fails, the package
                // saved above is not removed by this method.
                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                {
                    throw new Exception("Failed to create link between packages.");
                }
            }
            catch (Exception ex)
            {
                // Logs and closes the log scope, then rethrows the original exception so callers
                // see the exact failure.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository","CreatePackageVariantCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository","CreatePackageVariantCore");
            return newPackage;
        }

        /// <summary>
        /// This method checks whether there are any work item type changes in the newly uploaded document.
        /// </summary>
        /// <param name="oldRevVersionPackage"> Origional persisted </param>
        /// <param name="updatedRevVersionPackage"> Modified one which is yet to persist - to be uploaded</param>
        /// <returns></returns>
        private bool CheckWorkItemTypeChange(RevVersionPackage oldRevVersionPackage, RevVersionPackage updatedRevVersionPackage)
        {
            // Returns true as soon as any type difference is found, starting with the package root
            // and then each root item and its descendants. Exceptions are logged and rethrown; on
            // that path LogEnd is not reached.
            DebugLogger.LogStart("VariantManagementRepository", "CheckWorkItemTypeChange");
            bool isTypeChanges = false;
            try
            {
                // If either package is null, no comparison is made and the result is false.
                if (oldRevVersionPackage != null && updatedRevVersionPackage != null)
                {
                    // The old package's PackageRoot is read without a null check whenever the
                    // updated root is present.
                    if (updatedRevVersionPackage.PackageRoot != null && updatedRevVersionPackage.PackageRoot.Type != oldRevVersionPackage.PackageRoot.Type)  //comparing Type rather than TypeName , to take care custom types which are available in multiple sources.
                    {
                        isTypeChanges = true;
                    }
                    else if (updatedRevVersionPackage.RootItems != null && updatedRevVersionPackage.RootItems.Count > 0)
                    {
                        // Only root items present in both packages, matched by WorkItemId, are
                        // compared; items added or removed in the upload do not count as type
                        // changes.
                        foreach (RevWorkItemInfo updatedRevWorkItem in updatedRevVersionPackage.RootItems)
                        {
                            RevWorkItemInfo originalWorkItem = oldRevVersionPackage.RootItems.FirstOrDefault(info => info.WorkItemId == updatedRevWorkItem.WorkItemId);
                            if (originalWorkItem != null)
                            {
                                // A change counts when the type differs, or when the type is the
                                // same but the flag saying whether the type exists in the template
                                // differs.
                                if (updatedRevWorkItem.Type != originalWorkItem.Type ||
                                    (updatedRevWorkItem.Type == originalWorkItem.Type && originalWorkItem.WorkItemTypeExistInTemplate != updatedRevWorkItem.WorkItemTypeExistInTemplate))  //comparing Type rather than TypeName , to take care custom types which are available in multiple sources.
                                {
                                    isTypeChanges = true;
                                    break;
                                }
                                else
                                {
                                    // Unchanged root items are checked further down their link
                                    // trees; the first change found ends the loop.
                                    isTypeChanges = CheckWorkItemTypeChangeRecursively(updatedRevWorkItem, oldRevVersionPackage, updatedRevVersionPackage);
                                    if (isTypeChanges)
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "CheckWorkItemTypeChange");
            return isTypeChanges;
        }


        /// <summary>
        /// To check for any work item type change in sub levels.
        /// </summary>
        /// <param name="revWorkItemInfo"></param>
        /// <param name="oldRevVersionPackage"></param>
        /// <param name="updatedRevVersionPackage"></param>
        /// <returns></returns>
        private bool CheckWorkItemTypeChangeRecursively(RevWorkItemInfo revWorkItemInfo, RevVersionPackage oldRevVersionPackage, RevVersionPackage updatedRevVersionPackage)
        {
            // Depth-first walk over the links that the updated package returns for this item,
            // recursing into each link's target item. It stops at the first type change, and
            // recursion ends at items with no links.
            bool isTypeChanges = false;
            try
            {
                RevLink[] updatedRevWorkItemLinks = updatedRevVersionPackage.GetLinksTo(revWorkItemInfo);
                if (updatedRevWorkItemLinks.Length > 0)
                {
                    foreach (RevLink updatedRevWorkItemLink in updatedRevWorkItemLinks)
                    {
                        // A link counts only if the old package has a link with the same source
                        // and target work item ids; links with no match are skipped rather than
                        // treated as changes.
                        RevLink originalWorkItemLink = oldRevVersionPackage.GetLinksTo(revWorkItemInfo)
                                                        .FirstOrDefault(link => link.FromWorkItem.WorkItemId == updatedRevWorkItemLink.FromWorkItem.WorkItemId && link.ToWorkItem.WorkItemId == updatedRevWorkItemLink.ToWorkItem.WorkItemId);
                        if (originalWorkItemLink != null)
                        {
                            // Uses the same two rules as the root comparison: a type change, or a
                            // change in whether the type exists in the template.
                            if (updatedRevWorkItemLink.ToWorkItem.Type != originalWorkItemLink.ToWorkItem.Type ||
                                    (updatedRevWorkItemLink.ToWorkItem.Type == originalWorkItemLink.ToWorkItem.Type && originalWorkItemLink.ToWorkItem.WorkItemTypeExistInTemplate != updatedRevWorkItemLink.ToWorkItem.WorkItemTypeExistInTemplate))  //comparing Type rather than TypeName , to take care custom types which are available in multiple sources
                            {
                                isTypeChanges = true;
                                break;
                            }
                            else
                            {
                                isTypeChanges = CheckWorkItemTypeChangeRecursively(updatedRevWorkItemLink.ToWorkItem, oldRevVersionPackage, updatedRevVersionPackage);
                                if (isTypeChanges)
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw;
            }
            return isTypeChanges;
        }


        /// <summary>
        /// Get all work items that are variants of the work item identified.
        /// 
        /// If the uniDirectional flag is set, then reverse links are also included.
        /// </summary>
        /// <param name="fromPackageId">source package id</param>
        /// <param name="uniDirectional">flag, reverse link to be fetched also when set.</param>
        /// <returns>collection of linked packages with root work items</returns>
        private List<RevVersionPackageLinkInfo> GetPackageVariantsCore(string fromPackageId, bool uniDirectional = false)
        {
            // Returns null when the forward lookup fails and reverse links are not requested.
            // Exceptions are logged, the log scope is closed, and the exception is rethrown.
            DebugLogger.LogStart("VariantManagementRepository", "GetPackageVariantsCore");
            List<RevVersionPackageLinkInfo> variants = null;
            try
            {
                RevModelController revModelController = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo,
                                                                                Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()),
                                                                                string.Empty, string.Empty, string.Empty, string.Empty);

                OperationResult operationResult = revModelController.GetLinkedPackages(fromPackageId, CONST_PKG_LINK_VARIANT);

                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // Tag is cast directly, so a successful result is expected to carry this list
                    // type.
                    variants = (List<RevVersionPackageLinkInfo>)operationResult.Tag;
                }
                
                // When the flag is true, packages linked in reverse are appended after the forward
                // ones; duplicates across the two lists are not removed.
                if(uniDirectional == true)
                {
                    operationResult = revModelController.GetLinkedPackagesReversed(fromPackageId, CONST_PKG_LINK_VARIANT);

                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        List<RevVersionPackageLinkInfo> variantsReverse_temp = (List<RevVersionPackageLinkInfo>)operationResult.Tag;

                        // The list is created here when the forward lookup failed, so reverse
                        // results can still be returned.
                        if (variants == null)
                        {
                            variants = new List<RevVersionPackageLinkInfo>();
                        }

                        variants.AddRange(variantsReverse_temp);
                    }
                }                
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "GetPackageVariantsCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetPackageVariantsCore");
            return variants;
        }

        /// <summary>
        /// Get all work items that are variants of the work item identified.
        /// </summary>
        /// <param name="toPackageId">target package id</param>
        /// <returns>collection of linked packages with root work items</returns>
        private List<RevVersionPackageLinkInfo> GetPackageVariantsReversedCore(string toPackageId)
        {
            // Looks up only packages that link to toPackageId as variants. It returns null when
            // the lookup does not succeed, and rethrows after logging on exceptions.
            DebugLogger.LogStart("VariantManagementRepository", "GetPackageVariantsReversedCore");
            List<RevVersionPackageLinkInfo> variants = null;
            try
            {
                RevModelController revModelController = new RevModelController(mPersistenceServer.TfsLoggedInUserInfo,
                                                                                Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()),
                                                                                string.Empty, string.Empty, string.Empty, string.Empty);

                OperationResult operationResult = revModelController.GetLinkedPackagesReversed(toPackageId, CONST_PKG_LINK_VARIANT);

                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // Tag is cast directly to the link info list, so a successful result is
                    // expected to carry this list type.
                    variants = (List<RevVersionPackageLinkInfo>)operationResult.Tag;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "GetPackageVariantsReversedCore");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetPackageVariantsReversedCore");
            return variants;
        }
        #endregion
    }
}
