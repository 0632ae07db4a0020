/*
 * Publishes a tree of backlog items, given as JSON, to the work item server and returns the
 * updated tree as JSON. PublishBacklogWorkItems deserializes the collection, reads the server's
 * work item type names once, and passes each top-level item to CreateWorkItemAndPropertyUpdate.
 * That method recurses through the children. A child with a type mapping becomes a new work item
 * linked under its parent, while a child with only a property mapping writes its title into a
 * property of the parent's work item. Results flow back through the same objects, which get
 * IsPublish and WiId set as each step succeeds. The remaining public members serve the template
 * interface: one checks that a template's type mappings exist on the server, and the others return
 * empty or unchanged values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.SmartDocs;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Persistence;
using Newtonsoft.Json;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Alice Bot Repository Class
    /// </summary>
    public class AliceBotRepository :ISaveAsTemplateComponent
    {
        #region Variables
        private ISourceControl mSourceControl;
        /// <summary>
        /// Server used for every work item read, create, link and save. The parameterless
        /// constructor leaves it unset, and the template-interface members below do not read it.
        /// </summary>
        private IPersistenceServer mPersistenceServer;
        private ResourceRepository mResourceRepository;
        /// <summary>
        /// Link type name passed to CreateLinkToExistingWorkItem, so each created item hangs under
        /// its parent as a child.
        /// </summary>
        private const string CONST_CHILD_WI_LINK_TYPE = "Child";
        #endregion Variables

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AliceBotRepository"/> class.
        /// </summary>
        public AliceBotRepository() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AliceBotRepository"/> class.
        /// </summary>		
        public AliceBotRepository(IPersistenceServer persistenceServer, string fileType)
        {
            this.mPersistenceServer = persistenceServer;
            mResourceRepository = new ResourceRepository(persistenceServer, fileType, null, null);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AliceBotRepository"/> class.
        /// </summary>
        /// <param name="persistenceServer"></param>
        public AliceBotRepository(IPersistenceServer persistenceServer)
        {
            mPersistenceServer = persistenceServer;
         
        }
        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Publish the back logs work items.
        /// </summary>
        /// <param name="backLogWorkItemCollection">The back log work item collection.</param>
        /// <returns>System.String.</returns>
        public string PublishBacklogWorkItems(string backLogWorkItemCollection)
        {
            DebugLogger.LogStart(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_PUBLISHBACKLOGWORKITEMS);

            // Stays empty when the input is null or empty, when any exception is caught below, or
            // when the result collection is null after the loop; callers get an empty string
            // rather than a failure JSON in those cases.
            string serializedResult = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(backLogWorkItemCollection))
                {
                    AliceBotBacklogWorkItemCollection aliceBotBacklogWorkItemCollection = JsonConvert.DeserializeObject<AliceBotBacklogWorkItemCollection>(backLogWorkItemCollection);
                    AliceBotBacklogWorkItem mainWorkItem = new AliceBotBacklogWorkItem();
                    AliceBotBacklogWorkItemCollection publishedWorkItemCollection = new AliceBotBacklogWorkItemCollection();
                    // Type names are fetched once per publish and passed down the whole recursion,
                    // so every item in the tree is checked against the same list without a server
                    // call per item.
                    IList<string> mPersistenceWorkItemList = mPersistenceServer.GetWorkitemTypes(Constants.CONST_TOKENKEY, false, false).ToList();

                    PublishedBackLogWorkItemResult publishedBackLogWorkItemResult = new PublishedBackLogWorkItemResult();
                    // Preset to failed and switched to passed after the loop; it is serialized
                    // only on the passed path.
                    publishedBackLogWorkItemResult.PublishBacklogWorkItemMessage = WAStatusCode.PublishBacklogWorkItemFailed;

                    // A JSON payload of "null" gives a null collection, so this loop throws; the
                    // catch below logs it and the method returns an empty string.
                    foreach (AliceBotBacklogWorkItem backlogWorkItem in aliceBotBacklogWorkItemCollection)
                    {
                        // Returns the same item instance after it and its descendants have been
                        // created or updated, carrying the new WiId and IsPublish values.
                        mainWorkItem = CreateWorkItemAndPropertyUpdate(backlogWorkItem, mPersistenceWorkItemList);
                        publishedWorkItemCollection.Add(mainWorkItem);
                        // Assigned inside the loop, so with an empty input collection this
                        // property keeps whatever value the result object was constructed with,
                        // and the check below depends on that.
                        publishedBackLogWorkItemResult.AliceBotBacklogWorkItemCollection = publishedWorkItemCollection;
                    }
                    if (publishedBackLogWorkItemResult.AliceBotBacklogWorkItemCollection != null)
                    {
                        publishedBackLogWorkItemResult.PublishBacklogWorkItemMessage = WAStatusCode.PublishBacklogWorkItemPassed;
                        serializedResult = JsonConvert.SerializeObject(publishedBackLogWorkItemResult);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the inner exception when there is one, since the wrapper often adds little.
                DebugLogger.LogError(ex.InnerException ?? ex);
                DebugLogger.LogEnd(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_PUBLISHBACKLOGWORKITEMS);
            }

            DebugLogger.LogEnd(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_PUBLISHBACKLOGWORKITEMS);


            return serializedResult;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Creates the work item and property update.
        /// </summary>
        /// <param name="aliceBotBacklogWorkItem">The alice bot backlog work item.</param>
        private AliceBotBacklogWorkItem CreateWorkItemAndPropertyUpdate(AliceBotBacklogWorkItem aliceBotBacklogWorkItem, IList<string> mPersistenceWorkItemList)
        {
            DebugLogger.LogStart(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_CREATEWORKITEMANDPROPERTYUPDATE);

            try
            {
                if (aliceBotBacklogWorkItem != null)
                {
                    // IsPublish marks an item that already exists on the server, so only its title
                    // may change; an unpublished item is created here instead.
                    if (aliceBotBacklogWorkItem.IsPublish)
                    {
                        if (aliceBotBacklogWorkItem.IsTitle && !string.IsNullOrEmpty(aliceBotBacklogWorkItem.MergedString))
                        {
                            IServerElement serverElement = GetServerElement(aliceBotBacklogWorkItem.WiId);
                            if (serverElement != null)
                            {
                                // Culture-sensitive and case-sensitive, so "Task" and "task" count
                                // as different and trigger a save; equal titles skip opening and
                                // saving entirely.
                                if (string.Compare(serverElement.Title, aliceBotBacklogWorkItem.MergedString, StringComparison.CurrentCulture) != 0)
                                {
                                    // The element is opened with PartialOpen before any field
                                    // changes and saved afterward, the same order
                                    // UpdateWorkItemPropertyMap uses.
                                    serverElement.PartialOpen();
                                    serverElement.Title = aliceBotBacklogWorkItem.MergedString;
                                    serverElement.Save(true);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Must run before the relation and the child loop: on success it stores
                        // the new server id in WiId, which both of those steps read.
                        CreateWorkItem(aliceBotBacklogWorkItem, mPersistenceWorkItemList);
                        // For nested items ParentWorkItemId was set by the parent's child loop;
                        // for top-level items it comes from the input JSON, and when it is empty
                        // no link is made.
                        CreateWorkItemRelation(aliceBotBacklogWorkItem.ParentWorkItemId, aliceBotBacklogWorkItem.WiId);
                    }
                    // Children are processed after this item, whichever branch ran above, so an
                    // already published parent can still gain new children and properties.
                    if (aliceBotBacklogWorkItem.Children != null && aliceBotBacklogWorkItem.Children.Count > 0)
                    {
                        foreach (AliceBotBacklogWorkItem backlogWorkItem in aliceBotBacklogWorkItem.Children)
                        {
                            // A child with a type mapping becomes its own work item. It gets this
                            // item's WiId as its parent id before the recursive call, so the link
                            // points at the work item just created or updated.
                            if (!string.IsNullOrEmpty(backlogWorkItem.WiTypeMap))
                            {
                                backlogWorkItem.ParentWorkItemId = aliceBotBacklogWorkItem.WiId;
                                CreateWorkItemAndPropertyUpdate(backlogWorkItem, mPersistenceWorkItemList);
                            }
                            else if (!string.IsNullOrEmpty(backlogWorkItem.PropertyMap))
                            {
                                // A child with only a property mapping creates no work item. Its
                                // title is written into a property of this parent's work item
                                // instead; children with neither mapping are skipped.
                                GetWorkItemPopertyAndUpdate(aliceBotBacklogWorkItem, backlogWorkItem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here stops the remaining children of this item, but the item is
                // still returned with whatever fields were already set.
                DebugLogger.LogError(ex.InnerException ?? ex);
                DebugLogger.LogEnd(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_CREATEWORKITEMANDPROPERTYUPDATE);
            }

            DebugLogger.LogEnd(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_CREATEWORKITEMANDPROPERTYUPDATE);

            return aliceBotBacklogWorkItem;
        }

        /// <summary>
        /// Gets the work item popert yand update.
        /// </summary>
        /// <param name="aliceBotBacklogWorkItem">The alice bot backlog work item.</param>
        /// <param name="backlogWorkItem">The backlog work item.</param>
        private void GetWorkItemPopertyAndUpdate(AliceBotBacklogWorkItem aliceBotBacklogWorkItem, AliceBotBacklogWorkItem backlogWorkItem)
        {
            DebugLogger.LogStart(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_GETWORKITEMPOPERTYANDUPDATE);
            try
            {
                // Reads the parent's id because the property lives on the parent's work item; the
                // child supplies only the property name and the value.
                if (aliceBotBacklogWorkItem.WiId != null)
                {
                    IServerElement serverElement = GetServerElement(aliceBotBacklogWorkItem.WiId);

                    if (serverElement != null)
                    {
                        IServerElementPropertyCollection properties = serverElement.Properties;

                        // The child's WiTitle is the value written, under the property named by
                        // the child's PropertyMap.
                        UpdateWorkItemPropertyMap(serverElement, backlogWorkItem, backlogWorkItem.WiTitle, properties);
                        if (!backlogWorkItem.IsPublish)
                        {
                            // Marking the child published means that republishing the returned
                            // JSON does not append the same value again, since
                            // UpdateWorkItemPropertyMap writes only for unpublished children. This
                            // happens once the parent element is found, whether or not a property
                            // name matched.
                            backlogWorkItem.IsPublish = true;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                DebugLogger.LogEnd(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_GETWORKITEMPOPERTYANDUPDATE);
            }
            DebugLogger.LogEnd(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_GETWORKITEMPOPERTYANDUPDATE);
        }

        /// <summary>
        /// Creates the work item.
        /// </summary>
        /// <param name="aliceBotBacklogWorkItem">The alice bot backlog work item.</param>
        private void CreateWorkItem(AliceBotBacklogWorkItem aliceBotBacklogWorkItem, IList<string> mPersistenceWorkItemList)
        {
            DebugLogger.LogStart(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_CREATEWORKITEM);

            try
            {
                // Case-insensitive match against the server's type names; an unknown type creates
                // nothing and leaves IsPublish false and WiId as it was.
                if (mPersistenceWorkItemList.Contains(aliceBotBacklogWorkItem.WiTypeMap, StringComparer.OrdinalIgnoreCase))
                {
                    OperationResult operationResult = mPersistenceServer.ServerElements.Create(aliceBotBacklogWorkItem.WiTypeMap);
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        IServerElement serverElement = operationResult.Tag as IServerElement;
                        if (serverElement != null)
                        {
                            // Title source: MergedString when IsTitle is set, otherwise WiTitle.
                            // If the chosen string is empty, no title is set, but the save is
                            // still attempted.
                            if (aliceBotBacklogWorkItem.IsTitle)
                            {
                                if (!string.IsNullOrEmpty(aliceBotBacklogWorkItem.MergedString))
                                {
                                    serverElement.Title = aliceBotBacklogWorkItem.MergedString;

                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(aliceBotBacklogWorkItem.WiTitle))
                                {
                                    serverElement.Title = aliceBotBacklogWorkItem.WiTitle;
                                }
                            }

                            if (serverElement.Save(true).OperationStatus == OperationStatusTypes.Success)
                            {

                                // Recording success on the input object lets the relation step and
                                // the children use the new id, and puts it in the JSON returned to
                                // the caller.
                                aliceBotBacklogWorkItem.IsPublish = true;
                                aliceBotBacklogWorkItem.WiId = serverElement.Id.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                DebugLogger.LogEnd(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_CREATEWORKITEM);
            }
            DebugLogger.LogEnd(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_CREATEWORKITEM);

        }

        /// <summary>
        /// Updates the work item property map.
        /// </summary>
        /// <param name="serverElement">The server element.</param>
        /// <param name="backlogWorkItem">The backlog work item.</param>
        /// <param name="propertyValue">The property value.</param>
        /// <param name="elementCollection">The element collection.</param>
        private void UpdateWorkItemPropertyMap(IServerElement serverElement, AliceBotBacklogWorkItem backlogWorkItem, string propertyValue, IServerElementPropertyCollection elementCollection)
        {
            DebugLogger.LogStart(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, "UpdateWorkItemPropertyMap");
            try
            {
                if (elementCollection.Count > 0)
                {
                    // Linear scan by position; the first property whose name matches is updated
                    // and the loop stops.
                    for (int index = 0; index < elementCollection.Count; index++)
                    {
                        IServerElementProperty serverElementProperty = elementCollection[index];
                        if (serverElementProperty != null)
                        {
                            // Names are lowered and then compared ignoring case, so "Description"
                            // matches a PropertyMap of "DESCRIPTION".
                            if (string.Compare(serverElementProperty.Name.ToLower(), backlogWorkItem.PropertyMap.ToLower(), StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                serverElement.PartialOpen();
                                // Concat builds an HTML ordered list with the property name as
                                // heading. Otherwise plain text is appended with a " ; "
                                // separator. Either way, nothing is written when the child is
                                // already published.
                                if (backlogWorkItem.Concat)
                                {
                                    if (!backlogWorkItem.IsPublish)
                                    {
                                        string sourceValue = OrderListInHtml(serverElementProperty.Name, propertyValue, serverElementProperty.Value.ToString());
                                        if (!string.IsNullOrEmpty(sourceValue))
                                        {
                                            serverElementProperty.Value = sourceValue;
                                        }
                                    }
                                }
                                else
                                {
                                    if (!backlogWorkItem.IsPublish)
                                    {
                                        string value = serverElementProperty.Value.ToString();
                                        if (!string.IsNullOrEmpty(value))
                                        {
                                            // Example: an existing value "A" and a new value "B"
                                            // give "A ; B"; an empty existing value is replaced by
                                            // "B" alone.
                                            string destination = string.Format("{0} ; {1}", value, propertyValue);
                                            serverElementProperty.Value = destination;
                                        }
                                        else
                                        {
                                            serverElementProperty.Value = propertyValue;
                                        }

                                    }
                                }
                                // Runs for any matching property, even when the published check
                                // skipped the write. The child then reports the id of the work
                                // item that holds its property.
                                backlogWorkItem.WiId = serverElement.Id.ToString();
                                serverElement.Save(true);
                                break;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                DebugLogger.LogEnd(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, "UpdateWorkItemPropertyMap");
            }
            DebugLogger.LogEnd(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, "UpdateWorkItemPropertyMap");
        }

        /// <summary>
        /// Orders the list in HTML.
        /// </summary>
        /// <param name="headingstring">The headingstring.</param>
        /// <param name="bulletstring">The bulletstring.</param>
        /// <param name="serverElementPropertyValue">The server element property value.</param>
        /// <returns>System.String.</returns>
        private string OrderListInHtml(string headingstring, string bulletstring, string serverElementPropertyValue)
        {
            DebugLogger.LogStart(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_ORDERLISTINHTML);
            string requiredvalue = string.Empty;
            // Both a heading and a bullet are needed to build list markup; otherwise the current
            // property value is returned unchanged, and the caller skips writing it when it is
            // null or empty.
            if (!string.IsNullOrEmpty(headingstring) && !string.IsNullOrEmpty(bulletstring))
            {
                if (!string.IsNullOrEmpty(serverElementPropertyValue))
                {
                    // Appends a new list item and then strips every "</ol>", re-adding a single
                    // one at the end. Example: "<b> Notes </b> \r\n <ol><li> a </li></ol>" plus
                    // bullet "b" becomes "<b> Notes </b> \r\n <ol><li> a </li> <li> b </li></ol>".
                    // Any other "</ol>" in the existing value is removed too.
                    requiredvalue = string.Format("{0} <li> {1} </li></ol>", serverElementPropertyValue, bulletstring).Replace("</ol>", "");
                    requiredvalue = requiredvalue + "</ol>";
                }
                else
                {
                    // First entry: a bold heading from the property name, followed by a new
                    // one-item ordered list.
                    requiredvalue = string.Format("<b> {0} </b> \r\n <ol><li> {1} </li></ol>", headingstring, bulletstring);
                }
            }
            else
            {
                requiredvalue = serverElementPropertyValue;
            }
            DebugLogger.LogEnd(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_ORDERLISTINHTML);
            return requiredvalue;
        }
        

        /// <summary>
        /// Gets the server element.
        /// </summary>
        /// <param name="workItemId">The work item id.</param>
        /// <returns>IServerElement.</returns>
        private IServerElement GetServerElement(string workItemId)
        {
            DebugLogger.LogStart(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_GETSERVERELEMENT);
            IServerElement serverElement = null;
            try
            {
                if (!string.IsNullOrEmpty(workItemId))
                {
                    // A non-numeric id throws a FormatException, which is caught below, so the
                    // method returns null; callers treat null as "not found".
                    int serverElementId = Convert.ToInt32(workItemId);
                    int[] serverElementsIds = { serverElementId };
                    IServerElementBase[] serverElementsBaseArray = mPersistenceServer.ServerElements.Get(serverElementsIds);
                    if (serverElementsBaseArray != null && serverElementsBaseArray.Count() > 0)
                    {
                        // Only the first returned element is used. If it is not an IServerElement,
                        // the cast yields null.
                        serverElement = serverElementsBaseArray[0] as IServerElement;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                DebugLogger.LogEnd(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_GETSERVERELEMENT);
            }
            DebugLogger.LogEnd(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_GETSERVERELEMENT);

            return serverElement;
        }

        /// <summary>
        /// Creates the work item relation.
        /// </summary>
        /// <param name="parentWorkItemId">The parent work item id.</param>
        /// <param name="childWorkItemId">The child work item id.</param>
        private void CreateWorkItemRelation(string parentWorkItemId, string childWorkItemId)
        {
            DebugLogger.LogStart(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_CREATEWORKITEMRELATION);
            try
            {
                // Both ids are needed; a top-level item with no parent id, or a child whose
                // creation failed before any id was set, gets no link.
                if (!string.IsNullOrEmpty(parentWorkItemId) && !string.IsNullOrEmpty(childWorkItemId))
                {
                    IServerElement parentServerElement = GetServerElement(parentWorkItemId);
                    IServerElement childServerElement = GetServerElement(childWorkItemId);
                    if (parentServerElement != null)
                    {
                        int[] linkToIds = { childServerElement.Id };

                        // The parent is saved only when the link operation succeeds, so a failed
                        // link leaves the parent unsaved.
                        if (parentServerElement.CreateLinkToExistingWorkItem(linkToIds, CONST_CHILD_WI_LINK_TYPE,string.Empty,false).OperationStatus == OperationStatusTypes.Success)
                        {
                            parentServerElement.Save(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                DebugLogger.LogEnd(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_CREATEWORKITEMRELATION);
            }
            DebugLogger.LogEnd(Constants.CONST_CLASS_ALICEBOT_REPOSITORY, Constants.CONST_METHOD_CREATEWORKITEMRELATION);
        }

        /// <summary>
        /// Check Alice Bot Template Enable
        /// </summary>
        /// <param name="fileContent"></param>
        /// <param name="workItemList"></param>
        private bool AliceBotTemplateEnable(string fileContent, IList<string> workItemList)
        {
            // Defaults to compatible. A template without responses that name unknown types passes,
            // and any exception, such as from malformed JSON, also leaves the result true.
            bool enableCustomTask = true;
            try
            {
                AliceBotTemplate deserializedTemplateFile = JsonConvert.DeserializeObject<AliceBotTemplate>(fileContent);
                if (deserializedTemplateFile != null)
                {
                    // Incompatible when any response has a non-empty type mapping absent from the
                    // server's type list; the comparison ignores case, and empty mappings are
                    // ignored.
                    if (deserializedTemplateFile.Configuration.Responses.ToList().Any(aliceBotTemplateResponse => (!string.IsNullOrEmpty(aliceBotTemplateResponse.Tfswitypemapping) && !workItemList.Contains(aliceBotTemplateResponse.Tfswitypemapping, StringComparer.OrdinalIgnoreCase))))
                    {
                        enableCustomTask = false;
                    }
                }
                return enableCustomTask;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return enableCustomTask;
            }

        }

        /// <summary>
        /// Returns no file content for this component.
        /// </summary>
        /// <param name="newFileName">Name of the file.</param>
        /// <param name="fileServerPath">The file server path.</param>
        /// <param name="excludeDeletedWIType"></param>
        /// <returns>System.String.</returns>
        public string GetFileContent(string newFileName, string fileServerPath, bool excludeDeletedWIType)
        {
            return null;
        }

        /// <summary>
        /// Returns no template stream for this component.
        /// </summary>
        /// <param name="templateName">Name of the template.</param>
        /// <param name="areaPath"></param>
        /// <param name="templateGuid"></param>
        /// <param name="isCalledFromTemplateDesigner"></param>
        /// <returns>Stream.</returns>
        public Stream GetTemplateFileContent(string templateName, string areaPath = null, string templateGuid = null, bool isCalledFromTemplateDesigner = false)
        {
            return null;
        }

        /// <summary>
        /// Checks the whether the template has custom task and whether the custom task is compatible with current WIT definition.
        /// </summary>
        /// <param name="fileContent">file content which needs to be validated.</param> 
        /// <param name="persistenceWorkItemList">list of WITs in the current Application server.</param> 
        public OperationResult CheckTemplateCompatiblity(string fileContent, IList<string> persistenceWorkItemList)
        {
            // Starts as failed and becomes success only when AliceBotTemplateEnable returns true.
            OperationResult isCompatible = new OperationResult(OperationStatusTypes.Failed);

            if (AliceBotTemplateEnable(fileContent, persistenceWorkItemList))
            {
                isCompatible = new OperationResult(OperationStatusTypes.Success);
            }

            return isCompatible;
        }

        /// <summary>
        /// Clears the template guid and returns the file content unchanged.
        /// </summary>
        /// <param name="fileContent">Content of the Document file after save as process.</param>
        /// <param name="isCalledFromTemplateDesigner">is called from the template designer.</param>
        /// <param name="withContent"></param>
        /// <param name="tempGuidId"></param>
        /// <param name="isMetaTemplate"></param>
        /// <param name="loadDocumentTemplateFiles"></param>
        public string BeforAddTemplateFile(string fileContent, bool isCalledFromTemplateDesigner, bool withContent, ref string tempGuidId, ref bool isMetaTemplate, bool loadDocumentTemplateFiles)
        {
            // Only the ref guid is cleared; isMetaTemplate and the content pass through untouched.
            tempGuidId = null;
            return fileContent;
        }

        /// <summary>
        /// Gets the templates information.
        /// </summary>
        /// <param name="filePaths">The file paths.</param>
        /// <returns>List&lt;SmartDoctemplateInfo&gt;.</returns>
        public List<SmartDoctemplateInfo> GetTemplatesInfo(List<string> filePaths)
        {
           // An empty list rather than null, so callers can iterate the result without a null
           // check.
           return new List<SmartDoctemplateInfo>();
        }

        /// <summary>
        /// Updates all template.
        /// </summary>
        /// <param name="filePaths">The file paths.</param>
        /// <returns>List&lt;UpdateTemplateStatus&gt;.</returns>
        public List<UpdateTemplateStatus> UpdateAllTemplate(List<string> filePaths)
        {
            // Also empty, meaning no template updates are reported for this component.
            return new List<UpdateTemplateStatus>();
        }

        /// <summary>
        /// Does nothing for this component.
        /// </summary>
        /// <param name="scItems">The sc items.</param>
        public void AddTemplateFileCopiesInBulkToMongo(ScItemCollection scItems)
        {
        }
        /// <summary>
        /// Interface member with an empty body: no work is done after a file is added.
        /// </summary>
        public void AfterAddFile(ScFileItem fileItem, string accessTokenKey = "", string newFileRelServerPath = "")
        {
        }
        #endregion Private Methods
    }
}
