/*
 * Applies batched field edits to work items on the persistence server and reads work items back as
 * lists of display properties. The batch edit loads the requested items, optionally rejecting the
 * whole batch if any revision is stale, edits each item, saves the edited ones in chunks, and then
 * marks each request entry as updated or failed from the save results. The read path collects HTML
 * fields and explicitly requested fields, renders test-case steps and parameters as HTML, formats
 * dates, and can substitute project configuration parameters. All methods go through the shared
 * mPersistenceServer, and the configuration-parameter and date settings need the current HTTP
 * request's "tokenkey" header.
 */
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Web;
using System.Web;

namespace torneTo.BAL
{
    /// <summary>
    /// ProjectRepository class
    /// </summary>
    public partial class ProjectRepository
    {
        #region Edit Work Item Methods

        /// <summary>
        /// Edits the items in place and returns the same editWorkItemInfo object, so callers read
        /// the outcome from each entry's IsWorkItemUpdated flag. When checkRevision is true, any
        /// revision mismatch aborts the batch with a fault before anything is saved. When
        /// getConfigParamValues is true, configuration parameter values are written into the HTML
        /// fields, but only for items that saved successfully.
        /// </summary>
        public EditWorkItemInfo EditWorkItemInBatch( EditWorkItemInfo editWorkItemInfo, bool checkRevision, bool getConfigParamValues)
        {
            DebugLogger.LogStart("ProjectRepository", "EditWorkItemInBatch");

            // Start time in ticks; the elapsed time logged just before returning is measured from
            // here, so it covers loading, editing and saving.
            long startTicks = DateTime.Now.Ticks;

            // Holds only the elements that were opened and edited without error. Requested ids the
            // server did not return, or whose edit came back null, never enter this list and are
            // never saved.
            List<IServerElement> serverElements = new List<IServerElement>();
            try
            {
                // A null request or null property set is only logged, and the method falls through
                // to return the input unchanged.
                if (editWorkItemInfo?.WorkItemInfo == null || editWorkItemInfo.WorkItemPropertiesForEditing == null)
                {
                    DebugLogger.LogInfo("editWorkItemInfo and properties for updation is null");
                }
                else
                {
                    // Project parameter proj id,proj name,proj workitem type
                    ConfigureParameterField configureParameterField = null;

                    // The project field lookup is keyed by the project tied to the request's
                    // "tokenkey" header plus the collection id and name from the server settings,
                    // so this branch needs a live HttpContext.
                    if (getConfigParamValues)
                    {
                        string tokenkey = HttpContext.Current.Request.Headers["tokenkey"];
                        string projId = mPersistenceServer.ConnectedProjectId(tokenkey);
                        string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                        string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                        configureParameterField = BalCommonUtility.GetConfigureParamProjectField(projId, collectionId, collectionName);
                    }


                    // Ids keep request order. For the revision-checked load below, this array must
                    // stay parallel to the revisions array built from the same list.
                    int[] ids = editWorkItemInfo.WorkItemInfo.Select(x => x.WorkItemId).ToArray();
                    if (ids.Length == 0)
                    {
                        DebugLogger.LogInfo("ids are empty");
                    }
                    else
                    {
                        List<IServerElementBase> serverElementsBase;

                        if (checkRevision)
                        {
                            int[] workItemsRev = editWorkItemInfo.WorkItemInfo.Select(x => x.WorkItemRev).ToArray();
                            // Asks the server for the specific revisions the client holds. The
                            // comparison at the item level below is what actually detects stale
                            // data.
                            serverElementsBase = mPersistenceServer.ServerElements.GetItems(ids, workItemsRev, true, true, false).ToList();
                        }
                        else
                        {
                            // Without a revision check, the items are loaded by id alone.
                            serverElementsBase = mPersistenceServer.ServerElements.Get(ids, true, true, true, null, false, true).ToList();
                        }

                        if (serverElementsBase.Count == 0)
                        {
                            DebugLogger.LogInfo("serverElementsBase is null or empty");
                        }
                        else
                        {
                            foreach (IServerElementBase serverElementBase in serverElementsBase)
                            {
                                // Entries that are not IServerElement are skipped without any log
                                // entry.
                                IServerElement serverElement = serverElementBase as IServerElement;

                                if (serverElement != null)
                                {
                                    // The element is opened before its properties are edited.
                                    serverElement.Open();

                                    // Matches the server element back to its request entry by id.
                                    // If the same id appears more than once, only the first entry
                                    // is found here.
                                    EditWorkItem editItem = editWorkItemInfo.WorkItemInfo.Find(x => x != null && x.WorkItemId == serverElement.Id);
                                    if (editItem == null)
                                    {
                                        DebugLogger.LogError("EditWorkItem is null");
                                        continue;
                                    }
                                    if (checkRevision)
                                    {
                                        // Example: the client sent revision 5 but the server holds
                                        // revision 6, so the fault below is thrown and the loop
                                        // ends before any item is edited further or saved.
                                        if (editItem.WorkItemRev == serverElement.Rev)
                                        {
                                            // EditServerElementProperties returns the element to
                                            // save, or null, in which case this item is dropped
                                            // from the save list.
                                            serverElement = EditServerElementProperties(editItem, editWorkItemInfo.WorkItemPropertiesForEditing, serverElement);
                                            if (serverElement == null)
                                            {
                                                DebugLogger.LogError("serverElement is null");
                                                continue;
                                            }
                                            serverElements.Add(serverElement);
                                        }
                                        else
                                        {
                                            // The fault carries the WorkItemIsOutOfSync status
                                            // with HTTP 500. The first catch below rethrows it, so
                                            // it reaches the caller and is not swallowed by the
                                            // general catch.
                                            ExceptionDetails exceptionDetails = new ExceptionDetails();
                                            exceptionDetails.Status = (Int32)WAStatusCode.WorkItemIsOutOfSync;
                                            throw new WebFaultException<ExceptionDetails>(exceptionDetails, System.Net.HttpStatusCode.InternalServerError);
                                        }
                                    }
                                    else
                                    {
                                        serverElement = EditServerElementProperties(editItem, editWorkItemInfo.WorkItemPropertiesForEditing, serverElement);
                                        if (serverElement == null)
                                        {
                                            DebugLogger.LogInfo("serverElement is null");
                                            continue;
                                        }
                                        serverElements.Add(serverElement);
                                    }

                                }
                            }

                            if (serverElements.Count > 0)
                            {
                                // Nothing is saved unless at least one request entry reports a
                                // changed field value. Otherwise no entry has IsWorkItemUpdated
                                // set by this method.
                                if (editWorkItemInfo.WorkItemInfo.Any(x => x.AnyWorkItemFieldValueUpdated))
                                {
                                    List<IServerElement> serverElementsToBeUpdated = new List<IServerElement>();
                                    // Rebuilds the save list in request order, taking only the
                                    // elements that were successfully edited above.
                                    for (int c = 0; c < editWorkItemInfo.WorkItemInfo.Count; c++)
                                    {
                                        EditWorkItem editItem = editWorkItemInfo.WorkItemInfo[c];

                                        IServerElement serverElement = serverElements.Find(x => editItem != null && x.Id == editItem.WorkItemId);
                                        if (serverElement != null)
                                        {
                                            serverElementsToBeUpdated.Add(serverElement);
                                        }
                                    }
                                    // Each result is tied back to its element through
                                    // OperationResult.Tag, so the request order here does not need
                                    // to match the order of the results.
                                    List<OperationResult> operationResultRequests = SaveBatchInChunks(serverElementsToBeUpdated, false);
                                    for (int t = 0; t < operationResultRequests.Count; t++)
                                    {
                                        OperationResult or = operationResultRequests[t];
                                        // If Tag is not an IServerElement, element is null, the
                                        // Find calls below match nothing, and for a failure only
                                        // the exception gets logged.
                                        IServerElement element = or.Tag as IServerElement;

                                        if (or.OperationStatus == OperationStatusTypes.Success)
                                        {
                                            EditWorkItem ei = editWorkItemInfo.WorkItemInfo.Find(x => element != null && x != null && x.WorkItemId == element.Id);
                                            if (ei != null)
                                            {
                                                // Configuration values are applied only to
                                                // successfully saved items, and only if the project
                                                // field lookup earlier returned a value.
                                                if (getConfigParamValues && configureParameterField != null)
                                                {
                                                    ei = SetConfigParameterValueInHtmlFields(ei, element, configureParameterField);
                                                }
                                                ei.IsWorkItemUpdated = true;
                                            }
                                        }
                                        else if (or.OperationStatus == OperationStatusTypes.Failed)
                                        {
                                            EditWorkItem ei = editWorkItemInfo.WorkItemInfo.Find(x => element != null && x != null && x.WorkItemId == element.Id);
                                            if (ei != null)
                                            {
                                                DebugLogger.LogInfo("Edit work item failed for work item id is:" + ei.WorkItemId + " work item properties for edit" + ei.UpdatedWorkItemProperties?.ToString());
                                                // Clearing the edited properties on failure keeps
                                                // callers from treating them as persisted. Results
                                                // with any status other than Success or Failed leave
                                                // the entry untouched.
                                                ei.UpdatedWorkItemProperties = null;
                                                ei.IsWorkItemUpdated = false;
                                            }
                                            DebugLogger.LogError(or.ExceptionObject);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (WebFaultException<ExceptionDetails> FaultEx)
            {
                // Out-of-sync faults are logged and rethrown so the service returns the fault
                // status to the client.
                DebugLogger.LogError(FaultEx.Message);
                throw FaultEx;
            }
            catch (Exception ex)
            {
                // Any other exception is only logged. The method still returns editWorkItemInfo,
                // and only entries handled before the failure carry an updated flag.
                DebugLogger.LogError(ex.Message);
            }
            // Example: 75 seconds elapsed logs as "1mint and 15secs". Elapsed.Minutes drops whole
            // hours.
            TimeSpan elapsed = new TimeSpan(DateTime.Now.Ticks - startTicks);
            DebugLogger.LogInfo("Time taken to EditWorkItemInBatch is: " + elapsed.Minutes + "mint and " + elapsed.Seconds + "secs.");
            DebugLogger.LogEnd("ProjectRepository", "EditWorkItemInBatch");
            return editWorkItemInfo;
        }


        #endregion

        #region Work Items with HTML Fields

        /// <summary>
        /// GetWorkItemWithFields
        /// </summary>
        /// <param name="requestData"></param>
        /// <returns>OperationResult</returns>
        public OperationResult GetWorkItemWithFields(UpdateWorkItemCollection requestData, bool getConfigureParam, float tzoffset=0.0f)
        {
            DebugLogger.LogDebug("ProjectRepository.GetWorkItemFields:: Start");
            // A null request returns null, not a failed OperationResult, so callers must check for
            // both.
            if (requestData == null)
            {
                DebugLogger.LogError("required data is/are null or empty");
                return null;
            }
            // Only the first entry of requestData is used. Its id, display properties and columns
            // feed a single-item read, and an empty collection gives id 0 and null lists.
            int workItemIds = requestData.Select(x => x.WorkItemId).FirstOrDefault();
            List<int> list = new List<int>();
            list.Add(workItemIds);
            List<WorkItemProperties> externalImportPropertyCollection = requestData.Select(x => x.WorkItemProperty).FirstOrDefault();
            List<WorkItemProperties> columns = requestData.Select(x => x.Columns).FirstOrDefault();

            // Passes getConfigureParam and tzoffset straight through to the shared HTML-field
            // reader.
            OperationResult operationResult = GetWorkItemWithHtmlFields(list, externalImportPropertyCollection, getConfigureParam, tzoffset, columns);

            DebugLogger.LogDebug("ProjectRepository.GetWorkItemFields:: End");
            return operationResult;
        }

        /// <summary>
        /// GetWorkItemWithHtmlFields
        /// </summary>
        /// <param name="workItemIds"></param>
        /// <returns>OperationResult object</returns>
        public OperationResult GetWorkItemWithHtmlFields(IList<int> workItemIds, List<WorkItemProperties> workItemPropertyLst, bool getProjConfigureParamValues = false, float tzoffset = 0.0f, List<WorkItemProperties> columns = null)
        {
            // Loads the items, fetches test-case details for every test case in one call, and
            // builds per item a sorted list of displayable fields followed by Title and Type, plus
            // a separate Columns list for the extra columns the caller asked for. The result wraps
            // an UpdateWorkItemCollection on success, a failure with details or the exception, or
            // null when the guard rejects the input.
            DebugLogger.LogDebug("ProjectRepository.GetWorkItemWithHtmlFields:: Start");
            // Missing ids or an unavailable server yields null rather than a failed result.
            if (workItemIds == null || workItemIds.Count == 0 || mPersistenceServer == null || mPersistenceServer.ServerElements == null)
            {
                DebugLogger.LogError("required object(s) is/are null or empty");
                return null;
            }

            UpdateWorkItemCollection updateWorkItemCollection = new UpdateWorkItemCollection();
            OperationResult operationResult = null;
            try
            {
                int[] ids = workItemIds.ToArray();
                IServerElementBase[] serverElements = mPersistenceServer.ServerElements.Get(ids, true, true, true, null, true, true);
                TestCaseDetailedCollection testCaseDetailedCollection = null;
                TestCaseDetailedInfo testCaseDetailedInfo = null;
                if (serverElements != null && serverElements.Count() > 0)
                {
                    // Null entries are removed first, so the empty check further down also covers
                    // a server reply made up entirely of nulls.
                    serverElements = serverElements.Where(x => x != null).ToArray();
                    if (serverElements != null && serverElements.Count() > 0)
                    {
                        List<IServerElement> serverElementTemp = serverElements.Cast<IServerElement>().ToList();
                        if (serverElementTemp != null && serverElementTemp.Count > 0)
                        {
                            // Only test cases need the detailed step and parameter data.
                            // Collecting their ids lets all details be fetched in a single
                            // GetTestCaseCollection call.
                            serverElementTemp = serverElementTemp.FindAll(x => string.Compare(x.Type, CONST_TEST_CASE_WI_TYPE, StringComparison.CurrentCulture) == 0);

                            if (serverElementTemp != null && serverElementTemp.Count > 0)
                            {
                                List<int> TestCaseIds = serverElementTemp.Select(x => x.Id).ToList();
                                testCaseDetailedCollection = mPersistenceServer.ServerElements.GetTestCaseCollection(TestCaseIds, null, true);
                            }

                        }
                    }
                }

                // No usable elements produces a Failed result with ItemDoesnotExists status
                // instead of an empty success.
                if (serverElements == null || serverElements.Count() == 0)
                {
                    ExceptionDetails exceptionDetails = new ExceptionDetails();
                    exceptionDetails.Details = "Workitem doesnot exist on server";
                    exceptionDetails.Status = (int)WAStatusCode.ItemDoesnotExists;
                    operationResult = new OperationResult(OperationStatusTypes.Failed, exceptionDetails);
                    DebugLogger.LogError("this.mPersistenceServer.ServerElements.GetByQuery returns null or empty value");
                }
                else
                {
                    IServerElement sElement = null;
                    // Project, date format, timestamp setting and configuration field are resolved
                    // once per call and shared by every element in the loop.
                    string tokenkey = HttpContext.Current.Request.Headers["tokenkey"];
                    string projId = mPersistenceServer.ConnectedProjectId(tokenkey);
                    string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                    string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                    string dateTimeFormat = CommonUtility.GetDateTimePattern(collectionId, collectionName);
                    bool showTimeStamp = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);
                    ConfigureParameterField configureParameterProjectField = BalCommonUtility.GetConfigureParamProjectField(projId, collectionId, collectionName);

                    for (int i = 0; i < serverElements.Length; i++)
                    {
                        sElement = serverElements[i] as IServerElement;

                        if (sElement != null)
                        {
                            // The configuration parameter values for this element are taken before
                            // PartialOpen and are used later only when getProjConfigureParamValues
                            // is true.
                            ConfigureParameterFieldValues configureParameterFieldValues = BalCommonUtility.GetConfigureParameterFieldValues(sElement, configureParameterProjectField);
                            sElement.PartialOpen();

                            // Prefers the server's cached definition for the type and falls back
                            // to the element's own definition.
                            IServerElementDefinition serverElementDefinition = mPersistenceServer.ServerElements.GetDefinition(sElement.Type);

                            if (serverElementDefinition == null)
                            {
                                serverElementDefinition = sElement.GetDefinition();
                            }

                            IServerElementPropertyCollection serverElementPropertyCollection = sElement.Properties;
                            WorkItemPropertiesCollection workItemPropertiesCollection = new WorkItemPropertiesCollection();
                            WorkItemPropertiesCollection columnsPropertiesCollection = new WorkItemPropertiesCollection();
                            WorkItemPropertiesCollection additionalColumnsPropertiesCollection = new WorkItemPropertiesCollection();

                            if (serverElementPropertyCollection == null)
                            {
                                DebugLogger.LogError("serverElementPropertyCollection is null");
                            }
                            else
                            {
                                int fieldCount = serverElementDefinition.FieldDefinitions.Count;
                                // Test-case details are looked up by element id so the Steps and
                                // Parameters fields can be rendered from them.
                                if (sElement.Type == CONST_TEST_CASE_WI_TYPE)
                                {
                                    if ((testCaseDetailedCollection != null) && (testCaseDetailedCollection.Count > 0))
                                    {
                                        testCaseDetailedInfo = testCaseDetailedCollection.Find(x => x.TestCaseID == sElement.Id);
                                    }
                                }

                                for (int j = 0; j < fieldCount; j++)
                                {
                                    // The field type is lower-cased before being compared with
                                    // CONST_HTML.
                                    string localFieldType = serverElementDefinition.FieldDefinitions[j].FieldType.ToString().ToLower();
                                    string refName = serverElementDefinition.FieldDefinitions[j].ReferenceName;
                                    bool propExistInDisplayProp = workItemPropertyLst != null && workItemPropertyLst.Exists(x => x.ReferenceName == refName);
                                    // A field counts as shown if the caller listed it or the
                                    // element marks it visible on the UI definition.
                                    bool isShowing = propExistInDisplayProp || sElement.CheckVisibleOnUiOfDefinition(refName);
                                    DebugLogger.LogDebug("propExistInDisplayProp " + propExistInDisplayProp + " refName : " + refName + " isShowing : " + isShowing);
                                    // Example: a visible HTML description is included, and a
                                    // caller-listed integer field is included even though it is
                                    // not HTML. A hidden HTML field that was not listed goes to
                                    // the else branch instead.
                                    if ((isShowing && (string.Compare(localFieldType, CONST_HTML, StringComparison.CurrentCulture) == 0)) || propExistInDisplayProp)
                                    {
                                        if (serverElementPropertyCollection.Contains(refName))
                                        {
                                            // Label precedence is the type definition label, then
                                            // the field label, then the raw property name below.
                                            string propertyName = sElement.GetLabelOfDefinition(sElement.Type, refName);
                                            if (string.IsNullOrEmpty(propertyName))
                                            {
                                                propertyName = sElement.GetLabelOfField(refName);
                                                DebugLogger.LogDebug("label : " + propertyName);
                                            }

                                            IServerElementProperty serverElementProperty = serverElementPropertyCollection[refName];
                                            if (serverElementProperty != null)
                                            {
                                                if (string.IsNullOrEmpty(propertyName))
                                                {
                                                    propertyName = serverElementProperty.Name;
                                                }

                                                string propertyValue = string.Empty;
                                                try
                                                {
                                                    // Test-case Steps and Parameters are rendered as
                                                    // HTML from the detailed test-case info. Without
                                                    // that info they stay empty strings.
                                                    if (refName == "Microsoft.VSTS.TCM.Steps")
                                                    {
                                                        if (testCaseDetailedInfo != null)
                                                        {
                                                            propertyValue = CommonUtility.GetHtmlOfTestCaseField(testCaseDetailedInfo);
                                                        }
                                                    }
                                                    else if (refName == "Microsoft.VSTS.TCM.Parameters")
                                                    {
                                                        if (testCaseDetailedInfo != null)
                                                        {
                                                            propertyValue = CommonUtility.GenerateHtmlOfTestCaseParameterField(testCaseDetailedInfo);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // If the value is null, ToString throws and the
                                                        // catch below drops only this field.
                                                        propertyValue = serverElementProperty.Value.ToString();
                                                        DebugLogger.LogDebug("propertyValue : " + propertyValue);
                                                    }

                                                    // Dates are converted from the raw value, not the
                                                    // string, then formatted with the collection's
                                                    // pattern, the client's offset and the timestamp
                                                    // setting. An empty value stays empty.
                                                    if (serverElementProperty.FieldType == "DateTime")
                                                    {
                                                        if (string.IsNullOrEmpty(propertyValue))
                                                        {
                                                            propertyValue = string.Empty;
                                                        }
                                                        else
                                                        {
                                                            DateTime propertyDateTime = Convert.ToDateTime(serverElementProperty.Value);
                                                            bool isDateToUtcApplyValue = CommonUtility.GetIsDateToUtcApplyValue(propertyDateTime.Kind);
                                                            propertyValue = CommonUtility.GetFormattedDateTimePattern(propertyDateTime, dateTimeFormat, tzoffset, isDateToUtcApplyValue, showTimeStamp);
                                                        }
                                                    }

                                                    // Substitution runs only on non-empty values and
                                                    // only when the caller asked for configuration
                                                    // values.
                                                    if (getProjConfigureParamValues && !string.IsNullOrEmpty(propertyValue) && configureParameterFieldValues != null)
                                                    {
                                                        propertyValue = BalCommonUtility.ReplaceConfigParamsInHtml(propertyValue, configureParameterFieldValues);
                                                    }

                                                    // IsReadOnly is the inverse of the server's editable
                                                    // flag.
                                                    bool checkIsEditable = serverElementProperty.IsEditable;
                                                    columnsPropertiesCollection.Add(new WorkItemProperties()
                                                    {
                                                        PropertyValue = propertyValue,
                                                        PropertyName = propertyName,
                                                        ReferenceName = refName,
                                                        DataType = localFieldType,
                                                        IsReadOnly = !checkIsEditable
                                                    });
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failure while building one field is logged, and
                                                    // the loop continues with the next field.
                                                    DebugLogger.LogError(ex);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // Fields that are not displayed but match a requested
                                            // column go to the separate Columns list, unformatted
                                            // and without date or configuration handling.
                                            if (columns != null && columns.Count>0)
                                            {
                                                if (refName != null && columns.Exists(x => x.ReferenceName == refName))
                                                {
                                                    
                                                    additionalColumnsPropertiesCollection.Add(new WorkItemProperties()
                                                    {
                                                        PropertyValue = serverElementPropertyCollection[refName].Value.ToString(),
                                                        PropertyName = serverElementPropertyCollection[refName].Name,
                                                        ReferenceName = refName,
                                                        DataType = serverElementPropertyCollection[refName].FieldType,
                                                    });
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A property missing from the collection throws here,
                                            // and only that column is skipped.
                                            DebugLogger.LogError(ex);
                                        }
                                    }
                                }

                                //sort the WorkItemPropertiesCollection
                                columnsPropertiesCollection.Sort(delegate(WorkItemProperties x, WorkItemProperties y)
                                {
                                    // The displayed fields are ordered by label using
                                    // String.Compare. Title and Type are appended after the sort,
                                    // so they always end the list.
                                    return String.Compare(x.PropertyName, y.PropertyName);
                                }
                                );

                                workItemPropertiesCollection.AddRange(columnsPropertiesCollection);
                            }


                            // Title and Type are always added, even when the property collection
                            // was null, so every item carries at least these two entries.
                            workItemPropertiesCollection.Add(new WorkItemProperties()
                            {
                                PropertyValue = sElement.Title,
                                PropertyName = CONST_WORKITEM_PROPERTY_TITLE,
                                ReferenceName = CONST_WORKITEM_PROPERTY_TITLE,
                                DataType = CONST_STRING_TYPE
                            });

                            workItemPropertiesCollection.Add(new WorkItemProperties()
                            {
                                PropertyValue = sElement.Type,
                                PropertyName = CONST_WORKITEM_PROPERTY_TYPE,
                                ReferenceName = CONST_WORKITEM_PROPERTY_TYPE,
                                DataType = CONST_STRING_TYPE
                            });

                            if (columns != null && columns.Count > 0)
                            {
                                List<string> existingColumns = additionalColumnsPropertiesCollection.Select((x) => x.ReferenceName).ToList();
                                // Requested columns not already filled from hidden fields are
                                // copied from the displayed list, which includes Title and Type.
                                // Columns found in neither list are left out.
                                foreach (var column in columns.Where(column => !existingColumns.Contains(column.ReferenceName)).ToList())
                                {
                                    WorkItemProperties workItemProperties = workItemPropertiesCollection.FirstOrDefault(x => x.ReferenceName == column.ReferenceName);
                                    if (workItemProperties != null)
                                    {
                                        additionalColumnsPropertiesCollection.Add(new WorkItemProperties()
                                        {
                                            PropertyValue = workItemProperties.PropertyValue,
                                            PropertyName = workItemProperties.PropertyName,
                                            ReferenceName = workItemProperties.ReferenceName,
                                            DataType = workItemProperties.DataType,
                                        });
                                    }
                                }
                            }

                            // The revision is returned so a later EditWorkItemInBatch call with
                            // checkRevision can detect concurrent changes.
                            updateWorkItemCollection.Add(new UpdateWorkItemInfo()
                            {
                                WorkItemId = sElement.Id,
                                WorkItemType = sElement.Type,
                                WorkItemProperty = workItemPropertiesCollection,
                                WorkItemRev = sElement.Rev,
                                Columns = additionalColumnsPropertiesCollection,
                            });
                        }
                    }
                    // Success is reported even if some elements were skipped for not being
                    // IServerElement.
                    operationResult = new OperationResult(OperationStatusTypes.Success, updateWorkItemCollection);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // Any exception is returned as a Failed result holding the exception, not
                // rethrown.
                operationResult = new OperationResult(OperationStatusTypes.Failed, ex);
            }

            DebugLogger.LogDebug("ProjectRepository.GetWorkItemWithHtmlFields:: End");
            return operationResult;

        }
        #endregion

        #region For Importing work item

        /// <summary>
        /// Builds import rows from elements the caller has already loaded, reading only the named
        /// properties as plain strings with no HTML, date or configuration processing. The
        /// workItemIds list is checked only for being non-empty.
        /// </summary>
        public UpdateWorkItemCollection GetWorkItemWithHtmlFieldsAndValue(IServerElementBase[] serverElements, IList<int> workItemIds, List<string> workItemPropertyLst)
        {
            DebugLogger.LogDebug("ProjectRepository.GetWorkItemWithHtmlFieldsAndValue:: Start");
            if (workItemIds == null || workItemIds.Count == 0 || mPersistenceServer == null || mPersistenceServer.ServerElements == null)
            {
                DebugLogger.LogError("Required object(s) is/are null or empty");
                return null;
            }
            UpdateWorkItemCollection updateWorkItemCollection = new UpdateWorkItemCollection();
            try
            {

                int[] ids = workItemIds.ToArray();
                // Missing elements are logged, and an empty collection is returned rather than
                // null.
                if (serverElements == null || serverElements.Length == 0)
                {
                    DebugLogger.LogError("this.mPersistenceServer.ServerElements.GetByIds returns null or empty value");
                }
                else
                {
                    // The foreach casts each entry to IServerElement. An entry of another type
                    // throws, and the outer catch returns the rows collected so far.
                    foreach (IServerElement sElement in serverElements)
                    {
                        if (sElement != null)
                        {
                            WorkItemPropertiesCollection workItemPropertiesCollection = new WorkItemPropertiesCollection();
                            foreach (string property in workItemPropertyLst)
                            {
                                // Properties not found on the element give null here and are left
                                // out of the row.
                                IServerElementProperty serverElementProperty = sElement.Properties[property];
                                if (serverElementProperty != null)
                                {
                                    string propertyName = serverElementProperty.Name;
                                    string propertyValue = string.Empty;
                                    try
                                    {
                                        // A null value throws on ToString, and only that property
                                        // is skipped.
                                        propertyValue = serverElementProperty.Value.ToString();
                                        DebugLogger.LogDebug("propertyValue : " + propertyValue);
                                        workItemPropertiesCollection.Add(new WorkItemProperties()
                                        {
                                            PropertyValue = propertyValue,
                                            PropertyName = propertyName,
                                            ReferenceName = property,
                                            DataType = serverElementProperty.FieldType,
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        DebugLogger.LogError(ex);
                                    }
                                }

                            }

                            // Import rows carry no revision or Columns, unlike the rows built by
                            // GetWorkItemWithHtmlFields.
                            updateWorkItemCollection.Add(new UpdateWorkItemInfo()
                            {
                                WorkItemId = sElement.Id,
                                WorkItemType = sElement.Type,
                                WorkItemProperty = workItemPropertiesCollection,
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, and any rows already added are still returned.
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ProjectRepository.GetWorkItemWithHtmlFieldsAndValue:: End");
            return updateWorkItemCollection;

        }



        #endregion
    }
}
