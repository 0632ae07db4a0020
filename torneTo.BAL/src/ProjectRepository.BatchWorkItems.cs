/*
 * Reads, creates and updates work items on the persistence server reached through
 * mPersistenceServer. Reads run a stored query or an id list and turn the returned server elements
 * into client collections, through BalCommonUtility or GetWorkItemWithHtmlFieldsAndValue. Writes
 * go the other way: client values are copied into server element properties, then saved with a
 * single Save or a batch save, and update paths re-read the saved items through
 * GetWorkItemWithHtmlFields so callers get the stored state back.
 * SetConfigParameterValueInHtmlFields walks the UpdatedWorkItemProperties list that
 * EditServerElementProperties fills, so it has nothing to act on unless that helper has already
 * run on the same object. Some methods log and swallow failures and return null or a partly filled
 * result; UpdateServerElementProperty, CreateBatchWorkItems and UpdateBatchWorkItem rethrow
 * instead.
 */
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;

namespace torneTo.BAL
{
    public partial class ProjectRepository
    {
        /// <summary>
        /// Runs the stored query queryId on the server and converts the returned elements into a
        /// WorkItemInfoCollection. The flags are passed through to the server fetch, except
        /// getAssignedToDisplayNames, which decides whether assigned-to users are looked up before
        /// conversion.
        /// </summary>
        public WorkItemInfoCollection GetWorkItems(Guid queryId, bool transformToList = true, bool getAssignedToDisplayNames = true, bool shouldGetUpdateId = true, bool useCacheUpdates = true)
        {
            // Stays null when the query returns nothing or the fetch throws, so callers must
            // handle a null return as well as an empty one.
            WorkItemInfoCollection workItemInfoCollection = null;
            // Start mark for the fetch timing. The variable is reused: first it holds a start
            // time, then an elapsed span, then a new start time.
            long timeInTicks = DateTime.Now.Ticks;
            try
            {
                // The team guid comes from the server settings under the key "connectedteamguid".
                // A missing key would throw here, and the catch below would log it and return
                // null.
                string teamGuid = mPersistenceServer.ServerSettings.Settings["connectedteamguid"].ToString();
                IServerElementBase[] serverElements = mPersistenceServer.ServerElements.Get(queryId, transformToList,
                                                                                            false, teamGuid, shouldGetUpdateId, useCacheUpdates);
                // Elapsed ticks are logged by building a DateTime from them and reading its Minute
                // and Second. For example, 150 seconds is 1,500,000,000 ticks, which logs as 2
                // Mins and 30 secs. Any whole hours are dropped from the figure.
                timeInTicks = DateTime.Now.Ticks - timeInTicks;
                Utility.Log(LogLevel.Debug, "Time taken From Tfs Lib to get work items from query with guid: (" + queryId + ") is: "
                                    + new DateTime(timeInTicks).Minute.ToString() + "Mins and "
                                    + new DateTime(timeInTicks).Second.ToString() + "secs.");
                timeInTicks = DateTime.Now.Ticks;

                // An empty result is logged as an error and leaves the return value null rather
                // than an empty collection.
                if (serverElements == null || serverElements.Length == 0)
                {
                    DebugLogger.LogError("Server element is Null");
                }
                else
                {
                    workItemInfoCollection = new WorkItemInfoCollection();
                    //Query is processed the entries are there.
                    List<TfsUserInfo> users = null;
                    // Display names are first gathered from the elements' assigned-to values and
                    // then resolved in one server call. When the flag is false, users stays null
                    // and the conversion gets no user list.
                    if (getAssignedToDisplayNames)
                    {
                        List<string> tfsDisplayNames = new List<string>();
                        BalCommonUtility.GetAssignedToNamesFromWorkitems(serverElements, tfsDisplayNames);
                        users = mPersistenceServer.GetTfsUsersByDisplayNames(tfsDisplayNames.ToArray());
                    }
                    // Conversion fills workItemInfoCollection in place, using fetch level Tags and
                    // the resolved users.
                    BalCommonUtility.ConvertToWorkItemInfo(serverElements, workItemInfoCollection, users, null, ServerElementFetchLevel.Tags);
                }

                timeInTicks = DateTime.Now.Ticks - timeInTicks;
                Utility.Log(LogLevel.Debug, "Time taken of conversion in Persistance is: "
                                            + new DateTime(timeInTicks).Minute.ToString() + "Mins and "
                                            + new DateTime(timeInTicks).Second.ToString() + "secs.");
            }
            catch (Exception ex)
            {
                // If this throws after the collection was created, the partly filled collection is
                // still returned below.
                DebugLogger.LogError(ex);
            }
            return workItemInfoCollection;
        }

        /// <summary>
        /// Fetches the work items whose ids are listed and converts them with only the fields named
        /// in refName. The result is an empty UpdateWorkItemCollection when nothing is found or the
        /// call fails.
        /// </summary>
        public UpdateWorkItemCollection GetWorkItemsDetails(List<int> workItemIds, List<string> refName)
        {
            DebugLogger.LogDebug("ProjectRepository.GetWorkItemsDetails:: Start");

            IServerElementBase[] serverElements = null;
            // Created up front so that the empty, null-result and exception paths all return a
            // non-null collection.
            UpdateWorkItemCollection updateWorkItemCollection = new UpdateWorkItemCollection();

            try
            {
                // Joins the ids with ", ", so [12, 7, 30] becomes "12, 7, 30". An empty list
                // leaves the string empty, and workItemIds itself must not be null.
                string strIds = string.Empty;
                if(workItemIds.Count > 0)
                {
                    strIds += workItemIds[0].ToString();

                    for (int i = 1; i < workItemIds.Count; i++)
                    {
                        strIds += ", " + workItemIds[i].ToString();
                    }
                }
                // Every occurrence of "@wIDs" in the query template is replaced by the joined id
                // list. The ids are ints, so only digits and separators go into the text.
                string qryStr = CONST_GET_WORKITEMINFO_COLLECTION_QRYSTR.Replace("@wIDs", string.Format("{0}", strIds));
                serverElements = mPersistenceServer.ServerElements.GetByQuery(qryStr,
                                                                              true,
                                                                              true);

                // No match is logged, and the empty collection created above is returned
                // unchanged.
                if (serverElements == null || serverElements.Length == 0)
                {
                    DebugLogger.LogError("Server element is Null");
                }
                else
                {
                    // The conversion gets the original id list and refName as well as the
                    // elements, and its result replaces the empty default.
                    updateWorkItemCollection = GetWorkItemWithHtmlFieldsAndValue(serverElements, workItemIds, refName);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogDebug("ProjectRepository.GetWorkItemsDetails:: Stop");

            return updateWorkItemCollection;
        }

        /// <summary>
        /// Fetches the workitems with queryId.
        /// checks the in memory cache if has, if has takes workitem form cache else gets from database
        /// </summary>
        /// <returns> Array of IServerElementBase </returns>
        public IServerElementBase[] GetWorkItemsServerElements(Guid queryId)
        {
            // Starts as an empty array, so a failed fetch returns zero elements and not null.
            IServerElementBase[] serverElements = new IServerElementBase[0];
            long timeInTicks = DateTime.Now.Ticks;
            try
            {
                // Fetches by query id with no team guid and no conversion, handing back the raw
                // elements.
                serverElements = mPersistenceServer.ServerElements.Get(queryId, true, false,
                                                                      null); // if it is only to get the server elements with query id

                // Only the fetch is timed. The second timing below covers no work between its two
                // marks.
                timeInTicks = DateTime.Now.Ticks - timeInTicks;
                Utility.Log(LogLevel.Debug, "Time taken From Tfs Lib to get work items from query with guid: (" + queryId + ") is: "
                                    + new DateTime(timeInTicks).Minute.ToString() + "Mins and "
                                    + new DateTime(timeInTicks).Second.ToString() + "secs.");
                timeInTicks = DateTime.Now.Ticks;

                //Query is processed the entries are there.
                timeInTicks = DateTime.Now.Ticks - timeInTicks;
                Utility.Log(LogLevel.Debug, "Time taken of conversion in Persistance is: "
                                            + new DateTime(timeInTicks).Minute.ToString() + "Mins and "
                                            + new DateTime(timeInTicks).Second.ToString() + "secs.");
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return serverElements;

        }

        /// <summary>
        /// Creates one server element for each entry, fills in its title, mandatory defaults and
        /// team field, saves them together, then writes the new ids back into the same entries. The
        /// input collection is returned, changed in place; nothing new is built.
        /// </summary>
        public WorkItemInfoCollection CreateBatchWorkItem(WorkItemInfoCollection workItemInfoCollection)
        {
            List<IServerElement> workItemCollection = new List<IServerElement>();
            WorkItemInfoCollection workItemsForConversion = new WorkItemInfoCollection();
            List<WorkItemInfo> committedWitInfos = new List<WorkItemInfo>();

            //1. Go through each work item info to create server elements in following steps.
            foreach (var witInfo in workItemInfoCollection)
            {
                //2. Create the appropriate server element.
                OperationResult workItemOR = mPersistenceServer.ServerElements.Create(witInfo.WorkItemType);

                //3. If creation is successful, check for mandatory fields.
                if (workItemOR.OperationStatus == OperationStatusTypes.Success)
                {
                    // Stays empty unless mandatory defaults are applied. A non-empty result from
                    // SetMandatoryFieldsOfWorkItem makes the status FieldsNotNull rather than
                    // Success.
                    string mandatoryFieldsNotNullCheck = string.Empty;

                    //4. Cast the OperationResult.Tag to IServerElement, if condition false then a corresponding reference was not found.
                    IServerElement workItem = workItemOR.Tag as IServerElement;
                    if (workItem == null)
                    {
                        witInfo.StatusCode = WAStatusCode.WorkItemTypeNotFoundOnServer;
                        workItemsForConversion.Add(witInfo);

                        // Skipping here leaves this entry out of both workItemCollection and
                        // committedWitInfos, so the positional pairing in step 14 still lines up.
                        continue;
                    }

                    //5. Set Title
                    workItem.Title = witInfo.WorkItemTitle;

                    //6. Check if mandatory fields were found, if were found not null check should happen by default on the server.
                    var mandatoryFields = workItem.Validate() as IList<IServerElementProperty>;
                    // Validate is expected to return the properties that fail validation. Defaults
                    // are filled only when it returns a non-empty list.
                    if (mandatoryFields != null && mandatoryFields.Count > 0)
                    {
                        //7. Set mandatory fields to default value literals so that not null constraint is not violated.
                        mandatoryFieldsNotNullCheck = workItem.SetMandatoryFieldsOfWorkItem();
                    }

                    //8. Set status to appropriate value based on not null constraint.
                    WAStatusCode statusCode = mandatoryFieldsNotNullCheck == string.Empty ?
                                                WAStatusCode.Success : WAStatusCode.FieldsNotNull;

                    //9. Make team setting for the CSI-API properties to specify CSI-API created work items.
                    mPersistenceServer.SetTeamFieldValue(workItem);

                    //10. Feed state and type back to web client.
                    witInfo.State = workItem.State;
                    // The type is taken back from the created element, so the client sees the type
                    // name the server used.
                    witInfo.WorkItemType = workItem.Type;
                    witInfo.RevisedDate = workItem.RevisedDate.ToString();
                    witInfo.RevisionNumber = workItem.Revision;

                    //11. Feed status code to clients.
                    witInfo.StatusCode = statusCode;

                    //12. Add the server element to a collection for commit.
                    workItemCollection.Add(workItem);
                    // This entry is added alongside the element in the same step, so index n in
                    // committedWitInfos always belongs to element n in workItemCollection.
                    committedWitInfos.Add(witInfo);
                }
                else
                {
                    // A failed Create gets the same status code as a missing type. The entry is
                    // not committed and keeps no id.
                    witInfo.StatusCode = WAStatusCode.WorkItemTypeNotFoundOnServer;
                    workItemsForConversion.Add(witInfo);

                }
            }

            //13. Commit all work items to server together
            List<OperationResult> workItemsSaved = SaveBatchInChunks(workItemCollection, true);

            //14. Re-feed work item ids and titles from commited server element
            using (List<WorkItemInfo>.Enumerator witInfoEnumerator = committedWitInfos.GetEnumerator())
            using (List<OperationResult>.Enumerator saveResultEnumerator = workItemsSaved.GetEnumerator())
            {
                // Pairs committed entries with save results by position and stops at the
                // shorter list. Entries that failed to create are not in the committed list,
                // so each result attaches to the entry whose element was committed.
                while (witInfoEnumerator.MoveNext() && saveResultEnumerator.MoveNext())
                {
                    WorkItemInfo witInfo = witInfoEnumerator.Current;
                    OperationResult saveResult = saveResultEnumerator.Current;

                    // Null results or null entries are skipped, and the entry keeps the status set
                    // before the save.
                    if (saveResult != null && witInfo != null)
                    {
                        // A failed save is reported with the same type-not-found status code used
                        // for failed creation. The earlier Success or FieldsNotNull value is
                        // overwritten.
                        if (saveResult.OperationStatus != OperationStatusTypes.Success)
                        {
                            witInfo.StatusCode = WAStatusCode.WorkItemTypeNotFoundOnServer;
                            workItemsForConversion.Add(witInfo);
                        }
                        else
                        {
                            // The id and title are copied only when the result's Tag is a server
                            // element; otherwise the entry keeps no id.
                            IServerElement workItemInfo = saveResult.Tag as IServerElement;
                            if (workItemInfo != null)
                            {
                                witInfo.WorkItemId = workItemInfo.Id;
                                witInfo.WorkItemTitle = workItemInfo.Title;
                            }
                        }
                    }
                }
            }

            // Returns the caller's collection. Each entry now carries its status code, and saved
            // entries also carry their ids.
            return workItemInfoCollection;
        }

        /// <summary>
        /// Creates one element per entry from its property name/value pairs, all of the first type
        /// in elementType, and batch saves them. It returns a new collection with one entry for
        /// each successful save, not each input. Exceptions are rethrown unchanged.
        /// </summary>
        public WorkItemInfoCollection CreateBatchWorkItems(List<string> elementType,WorkItemInfoCollection workItemInfoCollection)
        {
            try
            {
                WorkItemInfoCollection result= new WorkItemInfoCollection();
                List<OperationResult> workItemCollection = new List<OperationResult>();
                Dictionary<string, string> QuestionTitleDictionary = new Dictionary<string, string>();

                //1. Go through each work item info to create server elements in following steps.
                foreach (var witInfo in workItemInfoCollection)
                {
                    // ToDictionary throws when two properties share a PropertyName, and the catch
                    // below rethrows that to the caller.
                    Dictionary<string, string> workItemDictionary = witInfo.WorkItemPropertiesCollection.ToDictionary(x => x.PropertyName, y => y.PropertyValue);
                    string QuestionId;
                    // "QuestionId" is only a client tag. It is removed before creation so it is
                    // not sent as a field, and it is kept with the title to be matched again after
                    // the save.
                    if (workItemDictionary.TryGetValue("QuestionId", out QuestionId))
                    {
                        workItemDictionary.Remove("QuestionId");
                        if (workItemDictionary.ContainsKey("System.Title"))
                        {
                            // Dictionary.Add throws on a QuestionId already present, so two
                            // entries with the same QuestionId fail the whole call before anything
                            // is saved.
                            QuestionTitleDictionary.Add(QuestionId, workItemDictionary["System.Title"]);

                        }
                    }

                    // Every entry uses the first element type. An empty elementType list passes
                    // null as the type.
                    OperationResult workItemOR=
                        mPersistenceServer.ServerElements.Create(elementType.FirstOrDefault(),workItemDictionary);
                    workItemCollection.Add(workItemOR);
                }

                List<IServerElementBase> serverElementBaseCollection=new List<IServerElementBase>();

                // Only successful creations whose Tag is a server element go on to the save.
                // Failed ones drop out with no trace in the result.
                foreach (var witInfo in workItemCollection)
                {
                    if (witInfo.OperationStatus != OperationStatusTypes.Success)
                    {
                        continue;
                    }

                    IServerElementBase workItem = witInfo.Tag as IServerElementBase;
                    if (workItem != null) serverElementBaseCollection.Add(workItem);
                }

                // Cast throws InvalidCastException if any created element is not an
                // IServerElement.
                var serverElementCollection = serverElementBaseCollection.Cast<IServerElement>().ToList();
                var workItemsSaved = mPersistenceServer.ServerElements.BatchSave(serverElementCollection);

                foreach (var workItem in workItemsSaved)
                {
                    IServerElement workItemInfo = workItem.Tag as IServerElement;
                    // Failed saves are skipped, so the result can be shorter than the input and
                    // cannot be lined up with it by position.
                    if (workItem.OperationStatus!= OperationStatusTypes.Success) continue;

                    WorkItemInfo wi=new WorkItemInfo()
                    {
                        WorkItemId = workItemInfo.Id,
                        WorkItemTitle = workItemInfo.Title,
                        WorkItemType = workItemInfo.Type,
                        State = workItemInfo.State
                    };
                    // Once any input carried a QuestionId, every result gets a QuestionId
                    // property, even results whose title matched none.
                    if (QuestionTitleDictionary.Count > 0)
                    {

                        // The saved title is matched to a question by trimmed, case-sensitive
                        // comparison: a stored " Login " matches a saved "Login". If nothing
                        // matches, val is the default pair and the Key written below is null. If
                        // two questions share a title, the first one found wins.
                        var val = QuestionTitleDictionary.Where(x => x.Value.Trim().Equals(workItemInfo.Title.Trim())).FirstOrDefault();
                        if(wi.WorkItemPropertiesCollection == null)
                        wi.WorkItemPropertiesCollection=new WorkItemPropertiesCollection();

                        wi.WorkItemPropertiesCollection.Add(new WorkItemProperties()
                        {
                            PropertyName = "QuestionId",
                            PropertyValue = val.Key
                        });
                    }
                    // Results keep only id, title, type, state and the optional QuestionId; the
                    // other input properties are not echoed back.
                    result.Add(wi);
                }

                return result;
            }
            catch (Exception)
            {
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Copies each client property onto the matching field of serverElement, found by reference
        /// name, and returns the same element. Null inputs are only logged and the element comes
        /// back unchanged. Any exception is logged and rethrown.
        /// </summary>
        private IServerElement UpdateServerElementProperty(UpdateWorkItemInfo updateWorkItemInfo, IServerElement serverElement)
        {
            DebugLogger.LogDebug("ProjectRepository.UpdateServerElementProperty:: Start");

            try
            {
                if (updateWorkItemInfo == null || serverElement == null)
                {
                    DebugLogger.LogError("updateWorkItemInfo or serverElement is null");

                }
                else
                {
                    WorkItemPropertiesCollection updateWorkItemProperty = updateWorkItemInfo.WorkItemProperty;
                    IServerElementPropertyCollection serverElementPropertyCollection = serverElement.Properties;

                    if (serverElementPropertyCollection == null || updateWorkItemProperty == null)
                    {
                        DebugLogger.LogError("serverElementPropertyCollection or updateWorkItemProperty is null");
                    }
                    else
                    {
                        foreach (WorkItemProperties workitemProperty in updateWorkItemProperty)
                        {
                            if (workitemProperty == null)
                            {
                                DebugLogger.LogError("workitemProperty is null");
                            }
                            else
                            {
                                DebugLogger.LogDebug("workitemProperty.ReferenceName : " + workitemProperty.ReferenceName);
                                string refName = workitemProperty.ReferenceName;

                                if (!string.IsNullOrEmpty(refName))
                                {
                                    // Properties whose reference name is unknown to this element
                                    // are logged and skipped, so one payload can be sent to items
                                    // of different types.
                                    if (serverElementPropertyCollection.Contains(refName))
                                    {
                                        DebugLogger.LogDebug(workitemProperty.ReferenceName +
                                                                " is Exists in WI Properties.");

                                        // The collection is indexed by reference name to find the
                                        // field's Name, and the value is then written through that
                                        // Name. Both indexers must resolve to the same field.
                                        string propertyName = serverElementPropertyCollection[refName].Name;

                                        if (!string.IsNullOrEmpty(propertyName))
                                        {
                                            DebugLogger.LogDebug(serverElementPropertyCollection[refName].Name +
                                                             " Field Reference Name.");
                                            DebugLogger.LogDebug(serverElement.Properties[propertyName].Value?.ToString() +
                                                             " Old Value " + workitemProperty.PropertyValue +
                                                             " New Value.");
                                            // The value is assigned as a string. Whether it is
                                            // valid for the field is settled only when the element
                                            // is saved.
                                            serverElement.Properties[propertyName].Value = workitemProperty.PropertyValue;
                                        }
                                    }
                                    else
                                    {
                                        DebugLogger.LogDebug(workitemProperty.ReferenceName +
                                                                " is NOT Exists in WI Properties.");
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.Message);
                // Rethrown after logging, so UpdateBatchWorkItem sees the failure in its own
                // catch.
                throw ex;
            }
            
            DebugLogger.LogDebug("ProjectRepository.UpdateServerElementProperty:: End");

            return serverElement;
        }

        /// <summary>
        /// Loads the listed work items, applies each one's property changes, saves, and returns the
        /// re-read items. A null or empty input, or no matching items, returns the input collection
        /// unchanged. Web faults pass through to the caller; other exceptions are rethrown as a
        /// plain Exception carrying only the message.
        /// </summary>
        public UpdateWorkItemCollection UpdateBatchWorkItem(UpdateWorkItemCollection updateWorkItemCollection, bool checkRevision, bool getConfigParamValues)
        {
            DebugLogger.LogDebug("ProjectRepository.UpdateBatchWorkItem:: Start");

            List<IServerElement> serverElements = new List<IServerElement>();

            try
            {
                if (updateWorkItemCollection == null)
                {
                    DebugLogger.LogError("updateWorkItemCollection is null");
                }
                else
                {
                    // Ids are taken in input order. When checkRevision is true, revisions are
                    // taken in the same order, so ids[i] pairs with revs[i].
                    int[] ids = updateWorkItemCollection.Select(x => x.WorkItemId).ToArray();
                    if (ids.Length == 0)
                    {
                        DebugLogger.LogError("ids are empty");
                    }
                    else
                    {
                        List<IServerElementBase> serverElementsBase;

                        // With checkRevision true, items are fetched at the revisions the client
                        // last saw. A revision that no longer matches is then turned into a
                        // conflict fault below.
                        if (checkRevision)
                        {
                            int[] revs = updateWorkItemCollection.Select(x => x.WorkItemRev).ToArray();
                            serverElementsBase = mPersistenceServer.ServerElements.GetItems(ids, revs, true, true, true).ToList();
                        }
                        else
                        {
                            serverElementsBase = mPersistenceServer.ServerElements.Get(ids, true, true, true).ToList();
                        }

                        if (serverElementsBase == null || serverElementsBase.Count == 0)
                        {
                            DebugLogger.LogError("serverElementsBase is null or empty");
                        }
                        else
                        {
                            foreach (IServerElementBase serverElementBase in serverElementsBase)
                            {
                                IServerElement serverElement = serverElementBase as IServerElement;

                                if (serverElement != null)
                                {
                                    // Open is called on each element before any property is set on
                                    // it.
                                    serverElement.Open();

                                    // Matched by id, so the order returned by the server does not
                                    // matter. With duplicate ids in the input, Find takes the
                                    // first entry for that id.
                                    UpdateWorkItemInfo updateWorkItemInfo = updateWorkItemCollection.
                                        Find(x => x != null && x.WorkItemId == serverElement.Id);

                                    if (updateWorkItemInfo == null)
                                    {
                                        DebugLogger.LogError("updateWorkItemInfo is null");
                                    }
                                    else if (checkRevision)
                                    {
                                        // Only an exact revision match is applied. Any mismatch
                                        // stops the whole call with E_WorkItemConflict, and
                                        // nothing in the batch is saved.
                                        if (updateWorkItemInfo.WorkItemRev == serverElement.Rev)
                                        {
                                            serverElement = UpdateServerElementProperty(updateWorkItemInfo, serverElement);
                                            if (serverElement == null)
                                            {
                                                DebugLogger.LogError("serverElement is null");
                                            }
                                            else
                                            {
                                                serverElements.Add(serverElement);
                                            }
                                        }
                                        else
                                        {
                                            // Raised inside the try, caught by the
                                            // WebFaultException handler below and rethrown, so the
                                            // client gets this status and not the generic wrapper.
                                            throw new WebFaultException<ExceptionDetails>(new ExceptionDetails
                                            {
                                                Status = (int)WAStatusCode.E_WorkItemConflict
                                            }, System.Net.HttpStatusCode.InternalServerError);
                                        }
                                    }
                                    else
                                    {
                                        serverElement = UpdateServerElementProperty(updateWorkItemInfo, serverElement);
                                        if (serverElement == null)
                                        {
                                            DebugLogger.LogError("serverElement is null");
                                        }
                                        else
                                        {
                                            serverElements.Add(serverElement);
                                        }
                                    }
                                }
                            }

                            // Exactly one element is saved on its own so that a failed save can be
                            // reported as a mandatory-field fault. Zero or several elements go to
                            // the batch save below.
                            if (serverElements.Count == 1)
                            {
                                if (serverElements[0] != null)
                                {
                                    if (serverElements[0].Save(true).OperationStatus == OperationStatusTypes.Success)
                                    {
                                        List<int> updatedIds = new List<int>
                                        {
                                            serverElements[0].Id
                                        };
                                        // Re-reads the saved item so the returned collection shows
                                        // server values. The result replaces the caller's
                                        // collection, and is null if the Tag is not an
                                        // UpdateWorkItemCollection.
                                        updateWorkItemCollection = GetWorkItemWithHtmlFields(updatedIds, null, getConfigParamValues, 0)
                                                                        .Tag as UpdateWorkItemCollection;
                                    }
                                    else
                                    {
                                        DebugLogger.LogError("Failed to save serverElement " + serverElements[0].Id.ToString());

                                        // A failed single save is reported to the client as a
                                        // required-field fault with status
                                        // ProcessTemplateMandatoryWorkItemFields.
                                        throw new WebFaultException<ExceptionDetails>(new ExceptionDetails
                                        {
                                            Details = "A work item cannot be created/updated because it has required field(s) where default values are not allowed.",
                                            Status = (int)WAStatusCode.ProcessTemplateMandatoryWorkItemFields
                                        }, System.Net.HttpStatusCode.InternalServerError);
                                    }
                                }
                                else
                                {
                                    DebugLogger.LogError("serverElements is null");
                                }
                            }
                            else
                            {
                                // The batch save result is converted with ToList first, so the
                                // null check below only ever sees the list.
                                List<OperationResult> batchSaveResults = mPersistenceServer.ServerElements.BatchSave(serverElements).ToList();

                                if (batchSaveResults == null || batchSaveResults.Count == 0)
                                {
                                    DebugLogger.LogError("batchSaveResults are null or empty");
                                }
                                else
                                {
                                    // Failed items are left out rather than reported, so the
                                    // re-read below returns only the items that saved. For
                                    // example, three items with one failure come back as two.
                                    List<IServerElement> results = batchSaveResults.Select(x => x.Tag as IServerElement).Where(x => x != null).ToList();

                                    if (results == null || results.Count == 0)
                                    {
                                        DebugLogger.LogError("results are null or empty");
                                    }
                                    else
                                    {
                                        // Results with a null Tag, from a failed item in the
                                        // batch, were left out above.
                                        List<int> resultsIds = results.Select(x => x.Id).ToList();

                                        if (resultsIds == null || resultsIds.Count == 0)
                                        {
                                            DebugLogger.LogError("resultsIds are null or empty");
                                        }
                                        else
                                        {
                                            // As with the single save, the input collection is
                                            // replaced by the re-read items, which can be fewer
                                            // than were sent.
                                            updateWorkItemCollection = GetWorkItemWithHtmlFields(resultsIds, null, getConfigParamValues, 0)
                                                                        .Tag as UpdateWorkItemCollection;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (WebFaultException<ExceptionDetails> webFaultEx)
            {
                DebugLogger.LogError(webFaultEx.Message);
                // Keeps the fault's status and HTTP code for the client.
                throw webFaultEx;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.Message);
                // Wrapping leaves only the message; the original exception type and inner details
                // are not passed on.
                throw new Exception(ex.Message);
            }

            DebugLogger.LogDebug("ProjectRepository.UpdateBatchWorkItem:: End");

            // Returns the re-read collection when a save happened, otherwise the caller's own
            // collection.
            return updateWorkItemCollection;
        }

        
        /// <summary>
        /// Applies the properties in workItemPropertiesforUpdation to serverElement and records the
        /// ones it actually set in updateWorkItemInfo.UpdatedWorkItemProperties. It also sets
        /// AnyWorkItemFieldValueUpdated when at least one value was written. Exceptions are logged
        /// and swallowed, so edits made before a failure stay on the element.
        /// </summary>
        private IServerElement EditServerElementProperties(EditWorkItem updateWorkItemInfo,WorkItemPropertiesCollection workItemPropertiesforUpdation, IServerElement serverElement)
        {
            DebugLogger.LogStart("ProjectRepository", "EditServerElementProperties");
            // Only properties whose value was written are collected here. This list is what
            // SetConfigParameterValueInHtmlFields later iterates.
            WorkItemPropertiesCollection UpdatedWorkItemCollection = new WorkItemPropertiesCollection();
            try
            {
                if (updateWorkItemInfo == null || serverElement == null)
                {
                    DebugLogger.LogInfo("updateWorkItemInfo or serverElement is null");
                }
                else
                {
                    IServerElementPropertyCollection serverElementPropertyCollection = serverElement.Properties;
                    if (serverElementPropertyCollection == null || workItemPropertiesforUpdation == null)
                    {
                        DebugLogger.LogInfo("serverElementPropertyCollection or WorkItemProperties is null");
                    }
                    else
                    {
                        foreach (WorkItemProperties workitemProperty in workItemPropertiesforUpdation)
                        {
                            if (workitemProperty == null)
                            {
                                DebugLogger.LogInfo("workitemProperty is null");
                                continue;
                            }

                            string refName = workitemProperty.ReferenceName;

                            if (string.IsNullOrEmpty(refName))
                            {
                                DebugLogger.LogInfo("workitemProperty for edit refrenceName is null");
                                continue;
                            }

                            if (!serverElementPropertyCollection.Contains(refName))
                            {
                                continue;
                            }

                            string propertyName = serverElementPropertyCollection[refName].Name;

                            if (string.IsNullOrEmpty(propertyName))
                            {
                                DebugLogger.LogInfo("workitemProperty for edit propertyName is null");
                                continue;
                            }

                            // A read-only field is not written. Its input entry is marked
                            // IsReadOnly so the caller can see which fields were refused.
                            if (!serverElement.Properties[propertyName].IsEditable)
                            {
                                DebugLogger.LogInfo("Field is read only fieldname=" + propertyName + "of work item type=" + serverElement.Type);
                                workitemProperty.IsReadOnly = true;
                            }

                            else if (serverElement.Properties[propertyName].IsRequired)
                            {
                                // A required field given a null or empty value is skipped and
                                // keeps its current server value, since clearing it would fail the
                                // save.
                                if (string.IsNullOrEmpty(workitemProperty.PropertyValue))
                                {
                                    DebugLogger.LogInfo("Field value is required fieldname=" + propertyName + "of work item type=" + serverElement.Type);
                                    continue;
                                }
                                serverElement.Properties[propertyName].Value = workitemProperty.PropertyValue;
                                UpdatedWorkItemCollection.Add(workitemProperty);
                                updateWorkItemInfo.AnyWorkItemFieldValueUpdated = true;
                            }

                            else
                            {
                                // Optional fields are written as given, so an empty value clears
                                // the field.
                                serverElement.Properties[propertyName].Value = workitemProperty.PropertyValue;
                                UpdatedWorkItemCollection.Add(workitemProperty);
                                updateWorkItemInfo.AnyWorkItemFieldValueUpdated = true;

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            // Runs even after an exception or on null inputs. In those cases the recorded list is
            // empty or partial, never null.
            if (updateWorkItemInfo != null)
            {
                updateWorkItemInfo.UpdatedWorkItemProperties = UpdatedWorkItemCollection;
            }

            DebugLogger.LogEnd("ProjectRepository", "EditServerElementProperties");
            return serverElement;
        }

        /// <summary>
        /// Rewrites the values of HTML-typed fields in updateWorkItemInfo.UpdatedWorkItemProperties
        /// by substituting configuration parameter values taken from serverElement. Only the
        /// property entries are changed; the element's own field values are not touched here. The
        /// same object is returned, and exceptions are logged and swallowed.
        /// </summary>
        private EditWorkItem SetConfigParameterValueInHtmlFields(EditWorkItem updateWorkItemInfo,IServerElement serverElement,ConfigureParameterField configField)
        {
            DebugLogger.LogStart("ProjectRepository", "SetConfigParameterValueInHtmlFields");
            try
            {
                if (updateWorkItemInfo == null || serverElement == null)
                {
                    DebugLogger.LogInfo("updateWorkItemInfo or serverElement is null");
                }
                else
                {
                    IServerElementPropertyCollection serverElementPropertyCollection = serverElement.Properties;
                    if ( serverElementPropertyCollection == null)
                    {
                        DebugLogger.LogInfo("serverElementPropertyCollection or WorkItemProperties is null");
                    }
                    else
                    {
                        // Only properties already recorded by EditServerElementProperties are
                        // looked at. If that list is null, the foreach throws and the catch below
                        // logs it.
                        foreach (WorkItemProperties workitemProperty in updateWorkItemInfo.UpdatedWorkItemProperties)
                        {
                            if (workitemProperty == null)
                            {
                                DebugLogger.LogInfo("workitemProperty is null");
                                continue;
                            }

                            string refName = workitemProperty.ReferenceName;

                            if (string.IsNullOrEmpty(refName))
                            {
                                DebugLogger.LogInfo("workitemProperty for edit refrenceName is null");
                                continue;
                            }

                            if (!serverElementPropertyCollection.Contains(refName))
                            {
                                continue;
                            }

                            string propertyName = serverElementPropertyCollection[refName].Name;

                            if (string.IsNullOrEmpty(propertyName))
                            {
                                DebugLogger.LogInfo("workitemProperty for edit propertyName is null");
                                continue;
                            }

                            // The field type is lowercased before comparing, so only fields whose
                            // lowercased type equals CONST_HTML are rewritten.
                            if (String.Compare(serverElement.Properties[propertyName].FieldType.ToLower(), CONST_HTML, StringComparison.CurrentCulture) != 0)
                            {
                                continue;
                            }

                            // With no configField, every property is skipped and nothing changes.
                            if (configField == null)
                            {
                                continue;
                            }

                            // Parameter values are worked out again for each HTML property, from
                            // the same element and configField each time.
                            ConfigureParameterFieldValues configValues = BalCommonUtility.GetConfigureParameterFieldValues(serverElement,configField);
                            if (configValues == null)
                            {
                                continue;
                            }
                            
                            // The substituted text replaces PropertyValue on the entry, which is
                            // shared with UpdatedWorkItemProperties, so callers reading that list
                            // see the new value.
                            workitemProperty.PropertyValue = BalCommonUtility.ReplaceConfigParamsInHtml(workitemProperty.PropertyValue, configValues);
                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("ProjectRepository", "SetConfigParameterValueInHtmlFields");
            // Returns the caller's object, changed in place, or the null that was passed in.
            return updateWorkItemInfo;
        }
    }
}
