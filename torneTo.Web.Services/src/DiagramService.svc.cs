/*
 * Serves diagrams that are stored as server elements of the work item type whose names carry a
 * diagram prefix, together with an XML layout file per diagram kept in source control. It also
 * serves single element properties, work item links, default work item types per file type, and
 * image uploads. Each public method fetches the persistence server afresh through
 * BALCommon.GetPersistenceServer, logs its start, end and elapsed time, and keeps no state between
 * calls beyond two constants. The same dwid string indexes a server element and names that
 * diagram's layout file. Most methods catch and log their own exceptions and then return null or
 * an empty result.
 */
using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Exceptions that escape a service method are handed to the ErrorHandler type named here, and
    /// fault contracts are not enforced. This covers GetAllDiagrams and GetDiagram, which have no
    /// catch of their own, and the NotSupportedException stubs.
    /// </summary>
    [ErrorBehavior(EnforceFaultContract = false, ErrorHandlerType = typeof(torneTo.Web.Common.ErrorHandler))]
    public class DiagramService : IDiagramService
    {
        #region Constants
        /// <summary>
        /// Appended to a dwid to form the layout file name, so dwid "42" maps to "42.xml".
        /// GetDiagramFile and SaveDiagramFile both build the name this way, which is how a saved
        /// layout is found again.
        /// </summary>
        private const string CONST_DIAGRAMLAYOUT_FILE_EXTENSION = ".xml";
        /// <summary>
        /// Square brackets trimmed from both ends of the diagram prefix to produce each Diagram's
        /// Type. A prefix of "[X]" gives "X". Trim removes only leading and trailing brackets, not
        /// inner ones.
        /// </summary>
        private static char[] CONST_MODEL_TRIM_CHAR = new char[] { '[', ']' };
        #endregion

        /// <summary>
        /// Returns a Diagram for every element of the work item type whose name contains the
        /// diagram prefix. prop controls which element properties are copied through
        /// LoadProperties; a null or empty prop copies none.
        /// </summary>
        public DiagramCollection GetAllDiagrams(string prop, string startInd, string length)
        {
            DebugLogger.LogStart("DiagramService", "GetAllDiagrams");
            // Start of the elapsed-time measurement that is logged just before the method returns.
            long ticks = DateTime.Now.Ticks;

            BALCommon.LogRequestInfo();

            DiagramCollection diagramCol = new DiagramCollection();

            // A null server is logged and an empty collection is returned rather than an error.
            IPersistenceServer presistenceServer = BALCommon.GetPersistenceServer(null, null, null);

            if (presistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                // Fetches every element of WorkItemType. The prefix test below narrows these to
                // diagrams, so other work items of the same type are skipped.
                IServerElementBase[] elements = presistenceServer.ServerElements.Get(BALCommon.WorkItemType);
                DebugLogger.LogInfo("serverElements.count is::" + elements.Length);

                Diagram diagram;
                StringBuilder sb = new StringBuilder();

                foreach (IServerElement ele in elements)
                {
                    // The test uses Contains, not StartsWith, so a name with the prefix anywhere
                    // is accepted. GetOriginalModelName still cuts the first prefix-length
                    // characters from it.
                    if (ele.Name.Contains(BALCommon.GetDiagramPrefix()))
                    {
                        diagram = new Diagram();
                        diagram.Description = ele.Description;
                        // Convert.ToInt32 throws on a non-numeric id. Nothing here catches it, so
                        // it reaches the class-level error handler and no collection is returned.
                        diagram.Id = Convert.ToInt32(ele.Id);
                        diagram.Properties = new DiagramPropertyCollection();
                        diagram.Name = GetOriginalModelName(ele.Name);
                        diagram.Type = BALCommon.GetDiagramPrefix().Trim(CONST_MODEL_TRIM_CHAR);

                        // LoadProperties logs and swallows its own failures, so this diagram is
                        // still added with whatever properties were copied before the failure.
                        LoadProperties(prop, ele, diagram);

                        diagramCol.Add(diagram);
                        sb.AppendLine(diagram.Name + diagram.Id);
                        DebugLogger.LogInfo(diagram.Name + diagram.Id + Environment.NewLine);
                    }
                }
            }
            // Elapsed ticks since the start. The log line wraps them in a DateTime and prints only
            // its Second field, a value from 0 to 59.
            ticks = DateTime.Now.Ticks - ticks;
            DebugLogger.LogError("Time take to get all diagrams is " + new DateTime(ticks).Second + "secs.");
            DebugLogger.LogEnd("DiagramService", "GetAllDiagrams");
            return diagramCol;
        }

        /// <summary>
        /// Reverses the naming used in AddDiagram, which stores prefix + name. With a
        /// four-character prefix "ABCD", the name "ABCDreport" becomes "report". A name without the
        /// prefix gives an empty string. A null or empty name, or an empty prefix, returns the name
        /// unchanged.
        /// </summary>
        private string GetOriginalModelName(string name)
        {
            string originalName = string.Empty;
            string prefix = BALCommon.GetDiagramPrefix();
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(prefix))
            {
                return name;
            }
            if (name.Contains(prefix))
            {
                // Removes characters from position 0 for the prefix length, wherever Contains
                // actually found the prefix.
                originalName = name.Remove(0, prefix.Length);
            }
            return originalName;
        }

        /// <summary>
        /// Copies the requested element properties into diagram.Properties as display name and
        /// string value pairs. It does nothing when prop, element or diagram is null (prop may also
        /// be empty). Any exception is logged and swallowed, so properties added before the
        /// exception stay in the collection.
        /// </summary>
        private static void LoadProperties(string prop, IServerElement element, Diagram diagram)
        {
            DebugLogger.LogDebug("DiagramService.LoadProperties::Start");
            long ticks = DateTime.Now.Ticks;
            try
            {
                if (string.IsNullOrEmpty(prop) || element == null || diagram == null)
                {
                    DebugLogger.LogInfo("Invalid inpuate parameter(s)");
                }
                else
                {
                    IList<string> proprList = null;
                    // "all", matched case-insensitively under the current culture, selects the
                    // full list from AllWorkItemProperties. GetPropertiesName returns that same
                    // list.
                    if (string.Compare(prop, "all", StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        proprList = BALCommon.AllWorkItemProperties();
                    }
                    else
                    {
                        proprList = new List<string>();
                        // The split does not trim. "Title, State" looks up "Title" and " State",
                        // and "a,,b" also looks up an empty name.
                        if (prop.Contains(","))
                        {
                            string[] props = prop.Split(',');
                            foreach (string property in props)
                            {
                                proprList.Add(property);
                            }
                        }
                        else
                        {
                            proprList.Add(prop);
                        }
                    }

                    foreach (string p in proprList)
                    {
                        // A name the element lacks yields null and is skipped silently. A property
                        // whose Value is null makes ToString throw, which ends the loop through
                        // the catch below.
                        IServerElementProperty prpry = element.Properties[p];
                        if (prpry != null)
                        {
                            diagram.Properties.Add(new DiagramProperty { DisplayName = prpry.Name, Value = prpry.Value.ToString() });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            ticks = DateTime.Now.Ticks - ticks;
            DebugLogger.LogInfo("Time take to load all properties is " + new DateTime(ticks).Second + "secs.");
            DebugLogger.LogDebug("DiagramService.LoadProperties::End");
        }

        public DiagramCollection GetAllDiagramsWithoutParam()
        {
            // Passes a null prop, so the diagrams come back with empty property collections.
            return GetAllDiagrams(null, null, null);
        }

        public Diagram AddDiagramWithoutParam(Diagram diagram)
        {
            // Passes a null prop, so no properties are copied into the returned diagram.
            return AddDiagram(diagram, null);
        }

        /// <summary>
        /// Creates a new work item element named prefix + diagram.Name and returns a Diagram built
        /// from the saved element, with its server-assigned Id. The caller's diagram supplies only
        /// the name. Any failure, including a failed create, is logged and null is returned.
        /// </summary>
        public Diagram AddDiagram(Diagram diagram, string prop)
        {
            DebugLogger.LogStart("DiagramService", "AddDiagram");
            long ticks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();
            Diagram newDiagram = null;
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // On success the new element comes back in result.Tag, which is cast to
                    // IServerElement below.
                    OperationResult result = persistenceServer.ServerElements.Create(BALCommon.WorkItemType);
                    if (result.OperationStatus == OperationStatusTypes.Success)
                    {
                        string prefix = BALCommon.GetDiagramPrefix();
                        IServerElement newElement = result.Tag as IServerElement;
                        // The stored name carries the prefix, which makes the element pass
                        // GetAllDiagrams' filter and lets GetOriginalModelName strip it again.
                        newElement.Name = prefix + diagram.Name;
                        // Saved with an empty option dictionary before the Id and Description are
                        // read into the returned diagram.
                        newElement.Save(new Dictionary<string, object>());
                        newDiagram = new Diagram
                        {
                            Id = Convert.ToInt32(newElement.Id),
                            Description = newElement.Description,
                            Name = diagram.Name,
                            Type = prefix.Trim(CONST_MODEL_TRIM_CHAR),
                            Properties = new DiagramPropertyCollection()
                        };
                        DebugLogger.LogInfo(newDiagram.Name);
                        DebugLogger.LogInfo(newElement.Id);

                        // Properties are copied only when the caller named some. A null or empty
                        // prop leaves the collection empty.
                        if (!string.IsNullOrEmpty(prop))
                        {
                            LoadProperties(prop, newElement, newDiagram);
                        }
                    }
                    else
                    {
                        string message = "Failed to add diagram on server";
                        // With no exception object, the server's Message replaces the default
                        // text. Otherwise the exception message is appended straight after the
                        // default text with no separator.
                        if (result.ExceptionObject == null)
                        {
                            message = result.Message;
                        }
                        else
                        {
                            message += result.ExceptionObject.Message;
                        }
                        DebugLogger.LogError(message);
                        // The throw sits inside the try block, so the catch at the end of this
                        // method logs it and newDiagram stays null.
                        throw new CustomWebServiceException(WAStatusCode.ALREADY_EXISTS, message);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            ticks = DateTime.Now.Ticks - ticks;
            DebugLogger.LogInfo("Time take to add diagram is " + new DateTime(ticks).Second + "secs.");
            DebugLogger.LogEnd("DiagramService", "AddDiagram");
            return newDiagram;
        }
        public void UpdateDiagram(string dwid, Diagram diagram)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Looks up one diagram by dwid, but only when persistence is source control. The result
        /// carries no properties, and null is returned when the server is missing or no element
        /// matches.
        /// </summary>
        public Diagram GetDiagram(string dwid)
        {
            DebugLogger.LogStart("DiagramService", "GetDiagram");
            long ticks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            Diagram diagram = null;
            IPersistenceServer presistenceServer = BALCommon.GetPersistenceServer(null, null, null);

            if (presistenceServer != null && presistenceServer.Persistence.IsSourceControl)
            {
                // The as cast turns an entry that is not an IServerElement into null, which is
                // logged as not found.
                IServerElement element = presistenceServer.ServerElements[dwid] as IServerElement;
                if (element != null)
                {
                    string prefix = BALCommon.GetDiagramPrefix();
                    diagram = new Diagram
                    {
                        Id = Convert.ToInt32(element.Id),
                        Description = element.Description,
                        Name = GetOriginalModelName(element.Name),
                        Type = BALCommon.GetDiagramPrefix().Trim(CONST_MODEL_TRIM_CHAR),
                        Properties = new DiagramPropertyCollection()
                    };
                }
                else
                {
                    DebugLogger.LogInfo(string.Format("{0} Not found", "Server Element(" + dwid + ")"));
                }
            }
            else
            {
                // This message is also logged when the server exists but is not source control.
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            ticks = DateTime.Now.Ticks - ticks;
            DebugLogger.LogInfo("Time take to get diagram(" + dwid + ") is " + new DateTime(ticks).Second + "secs.");
            DebugLogger.LogEnd("DiagramService", "GetDiagram");
            return diagram;
        }

        public BindedElementCollection GetAllBindedElementsInDiagram(string dwid)
        {
            throw new NotSupportedException();
        }

        public UnBindedElementCollection GetAllUnBindedElementsInDiagram(string dwid)
        {
            throw new NotSupportedException();
        }

        public UnBindedElement GetUnBindedElement(string dwid, string ueuid)
        {
            throw new NotSupportedException();
        }

        public void BindUnBindedElement(string dwid, string ueuid, string bewid)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the diagram's layout file that SaveDiagramFile keeps; null when it has none.
        /// </summary>
        public Stream GetDiagramFile(string dwid)
        {
            DebugLogger.LogStart("DiagramService", "GetDiagramFile");
            long ticks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();

            Stream contentStream = null;
            try
            {
                // The layout file that SaveDiagramFile keeps, "<dwid>.xml".
                IPersistenceServer presistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (presistenceServer != null && presistenceServer.Persistence.IsSourceControl)
                {
                    // IsFileExists yields the file handle, or null when "<dwid>.xml" is absent, in
                    // which case null is returned.
                    ISourceControlFile controlFile = BALCommon.IsFileExists(presistenceServer.Persistence as ISourceControl, dwid + CONST_DIAGRAMLAYOUT_FILE_EXTENSION);
                    if (controlFile != null)
                    {
                        // Any status other than Success leaves contentStream null, the same result
                        // as a missing file.
                        OperationResult operationResult = controlFile.GetFileStream();
                        if (operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            contentStream = operationResult.Tag as Stream;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            ticks = DateTime.Now.Ticks - ticks;
            DebugLogger.LogInfo("Time take to get all diagrams is " + new DateTime(ticks).Second + "secs.");
            DebugLogger.LogEnd("DiagramService", "GetDiagramFile");
            return contentStream;
        }

        /// <summary>
        /// Stores the posted layout as "&lt;dwid&gt;.xml" in source control. An existing file is
        /// checked out if needed, updated and checked in. A missing file is added to the active
        /// root directory. Failures are logged and swallowed, and the caller gets no result.
        /// </summary>
        public void SaveDiagramFile(string dwid, Stream fileContents)
        {
            DebugLogger.LogStart("DiagramService", "SaveDiagramFile");
            long ticks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();
            try
            {
                using (MemoryStream memory = new MemoryStream())
                {
                    // The request stream is buffered so it can be rewound before writing. CopyTo
                    // leaves memory positioned at its end, which is why Position is reset before
                    // each write.
                    fileContents.CopyTo(memory);

                    string fileName = dwid + CONST_DIAGRAMLAYOUT_FILE_EXTENSION;
                    IPersistenceServer presistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                    if (presistenceServer != null && presistenceServer.Persistence.IsSourceControl)
                    {
                        ISourceControl sourceControl = presistenceServer.Persistence as ISourceControl;

                        // Whether the file already exists decides between updating it in place and
                        // adding it as a new file.
                        ISourceControlFile controlFile = BALCommon.IsFileExists(sourceControl, fileName);

                        if (controlFile != null)
                        {
                            DebugLogger.LogDebug(string.Format("File: {0} exists", controlFile.Path));
                            bool isCheckOut = false;
                            //get updated file infor from source control
                            controlFile.Refresh(true);
                            // Refresh(true) runs first, so this status is the server's current
                            // one. Statuses other than CheckedOut and CheckedIn leave isCheckOut
                            // false, and the file is not written.
                            if (controlFile.Status.ItemStatus == ItemStatuses.CheckedOut)
                            {
                                //already checkout 
                                DebugLogger.LogDebug("Already checkedout");
                                isCheckOut = true;
                            }
                            else if (controlFile.Status.ItemStatus == ItemStatuses.CheckedIn)
                            {
                                //get latest from the serve
                                OperationResult operationResult = controlFile.GetLatest();
                                // A failed GetLatest is only logged. The checkout below is still
                                // attempted.
                                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                                {
                                    DebugLogger.LogInfo("Failed GetLatest");
                                    if (operationResult.ExceptionObject != null)
                                    {
                                        DebugLogger.LogError(operationResult.ExceptionObject);
                                    }
                                }
                                operationResult = controlFile.CheckOut(new Dictionary<string, object>());
                                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                                {
                                    DebugLogger.LogInfo("Successfully checkout");
                                    isCheckOut = true;
                                }
                                else
                                {
                                    DebugLogger.LogInfo("Failed checkout");
                                    if (operationResult.ExceptionObject != null)
                                    {
                                        DebugLogger.LogError(operationResult.ExceptionObject);
                                    }
                                }
                            }

                            // The write happens only when the file is checked out, either already
                            // or by the checkout above.
                            if (isCheckOut)
                            {
                                //update file and checkin
                                memory.Position = 0;
                                OperationResult operationResult = controlFile.UpdateFile(memory, true);
                                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                                {
                                    DebugLogger.LogInfo("After Successful save, checkin in file");
                                    // operationResult is reused. The test below checks the
                                    // check-in result when the update succeeded and the update
                                    // result when it did not. Either failure discards the
                                    // checkout, so the file does not stay checked out.
                                    operationResult = controlFile.CheckIn(new Dictionary<string, object>());
                                }
                                if (operationResult.OperationStatus != OperationStatusTypes.Success)
                                {
                                    DebugLogger.LogInfo("ControlFile.UpdateFile::Failed");
                                    if (operationResult.ExceptionObject != null)
                                    {
                                        DebugLogger.LogError(operationResult.ExceptionObject);
                                    }
                                    //discard check out
                                    operationResult = controlFile.DiscardCheckOut(new Dictionary<string, object>());
                                    if (operationResult.OperationStatus != OperationStatusTypes.Success)
                                    {
                                        DebugLogger.LogInfo("ControlFile.DiscardCheckOut::Failed");
                                        if (operationResult.ExceptionObject != null)
                                        {
                                            DebugLogger.LogError(operationResult.ExceptionObject);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {                           
                            if (sourceControl.ActiveRootDirectory == null)
                            {
                                DebugLogger.LogInfo("sourceControl.ActiveRootDirectory is null");
                            }
                            memory.Position = 0; // Position is set to the end of stream To save this stream Position is neccessary.
                            // Adds the buffered content under fileName at the active root
                            // directory.
                            OperationResult operationResult = sourceControl.ActiveRootDirectory.AddFile(memory, fileName, "", "", "", null);

                            if (operationResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                // After a successful add, the element with the same dwid is saved,
                                // but only when both it and the returned file handle are present.
                                IServerElement element = presistenceServer.ServerElements[dwid] as IServerElement;
                                controlFile = operationResult.Tag as ISourceControlFile;

                                if (element != null && controlFile != null)
                                {
                                    element.Save(new Dictionary<string, object>());
                                }
                            }
                            else
                            {
                                // Chooses the logged text from whether the result carries a
                                // message.
                                string errorMessage = string.IsNullOrEmpty(operationResult.Message) ? "UploadFile: AddFile Failed." : "UploadFile: AddFile Failed::" + operationResult.ExceptionObject.Message;
                                DebugLogger.LogError(errorMessage);
                            }
                        }
                    }
                    else
                    {
                        DebugLogger.LogInfo("Persistance Server is Null.");
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            ticks = DateTime.Now.Ticks - ticks;
            DebugLogger.LogInfo("Time take to save diagram file is " + new DateTime(ticks).Second + "secs.");
            DebugLogger.LogEnd("DiagramService", "SaveDiagramFile");
        }

        /// <summary>
        /// Reads one named property of the element keyed by dwid, when persistence is source
        /// control. Null is returned when the server, element or property is missing, or when an
        /// exception is caught.
        /// </summary>
        public DiagramProperty GetProperty(string dwid, string propName)
        {
            DebugLogger.LogStart("DiagramService", "GetProperty");
            long ticks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();
            DiagramProperty prop = null;
            try
            {
                IPersistenceServer presistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                if (presistenceServer != null && presistenceServer.Persistence.IsSourceControl)
                {
                    IServerElement element = presistenceServer.ServerElements[dwid] as IServerElement;
                    if (element != null)
                    {
                        IServerElementProperty p = element.Properties[propName];
                        if (p != null)
                        {
                            // p.Value.ToString throws if Value is null. The catch below logs it
                            // and prop stays null.
                            prop = new DiagramProperty { DisplayName = p.Name, Value = p.Value.ToString() };
                        }
                        else
                        {
                            DebugLogger.LogInfo(string.Format("{0} Not found", "Property:(" + propName + ")"));
                        }
                    }
                    else
                    {
                        DebugLogger.LogInfo(string.Format("{0} Not found", "Server Element(" + dwid + ")"));
                    }
                }
                else
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            ticks = DateTime.Now.Ticks - ticks;
            DebugLogger.LogInfo("Time take to get proptery is " + new DateTime(ticks).Second + "secs.");
            DebugLogger.LogEnd("DiagramService", "GetProperty");
            return prop;
        }

        /// <summary>
        /// Returns the same property name list that LoadProperties uses for "all", so callers can
        /// offer valid prop values.
        /// </summary>
        public IList<string> GetPropertiesName()
        {
            DebugLogger.LogStart("DiagramService", "GetPropertiesName");
            long ticks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();
            IList<string> propList = BALCommon.AllWorkItemProperties();
            ticks = DateTime.Now.Ticks - ticks;
            DebugLogger.LogInfo("Time take to get proptery is " + new DateTime(ticks).Second + "secs.");
            DebugLogger.LogEnd("DiagramService", "GetPropertiesName");
            return propList;
        }

        /// <summary>
        /// This method will return all links.
        /// </summary>
        public AllLinkInfoParam GetAllLinks(string workItemId, bool isDescImage, FileType fileType, bool getLinksFromWorkItem)
        {
            DebugLogger.LogStart("DiagramService", "GetAllLinks");
            AllLinkInfoParam param = new AllLinkInfoParam();
            // Obtained outside the try block. The Convert.ToInt32 below throws on a non-numeric
            // workItemId inside it, and param is then returned empty.
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            try
            {
                WorkItemInfo source = null;
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    LinkInfoCollection linkCol = new LinkInfoCollection();
                    // Requests the single element by numeric id. Only the first returned entry is
                    // used, and an entry that is not an IServerElement leaves element null.
                    IServerElementBase[] elements = persistenceServer.ServerElements.Get(new int[] { Convert.ToInt32(workItemId) },
                        true, true, true, null, true, true);
                    IServerElement element = null;
                    if (elements != null && elements.Length > 0)
                    {
                        element = elements[0] as IServerElement;
                    }
                    // The flag picks the source of links: the work item's own links, or a linkable
                    // repository chosen by the request token and fileType.
                    if (getLinksFromWorkItem)
                    {
                        
                        if (element != null)
                        {
                            ILinkInfoCollection links = element.GetAllLinks(isDescImage, false);

                            WorkItemInfo wkInfo;
                            LinkInfo linkInfo;
                            foreach (ILinkInfo link in links)
                            {
                                // Source details come from the first link's WorkItemInfo, so with
                                // no links WorkItemInfo and LinkInfoCollection stay at their
                                // defaults. AssignedTo is read from the element's
                                // System.AssignedTo property and falls back to an empty string.
                                if (source == null)
                                {
                                    source = new WorkItemInfo
                                    {
                                        WorkItemId = link.WorkItemInfo.WorkItemId,
                                        WorkItemType = link.WorkItemInfo.WorkItemType,
                                        WorkItemTitle = link.WorkItemInfo.WorkItemTitle,
                                        State = link.WorkItemInfo.State,
                                        RevisedDate = link.WorkItemInfo.RevisedDate,
                                        RevisionNumber = link.WorkItemInfo.RevisionNumber,
                                        Iteration = link.WorkItemInfo.Iteration,
                                        AreaPath = link.WorkItemInfo.AreaPath,
                                        AssignedTo = element.Properties["System.AssignedTo"] != null && element.Properties["System.AssignedTo"].Value != null ? element.Properties["System.AssignedTo"].Value.ToString() : string.Empty,
                                        Attachements = (link.WorkItemInfo.Attachments),
                                        Tags = link.WorkItemInfo.Tags,
                                        Estimation = link.WorkItemInfo.Estimation
                                    };
                                    param.WorkItemInfo = source;
                                }
                                if (link.LinkedWorkItemInfo != null)
                                {
                                    wkInfo = new WorkItemInfo
                                    {
                                        WorkItemId = link.LinkedWorkItemInfo.WorkItemId,
                                        WorkItemTitle = link.LinkedWorkItemInfo.WorkItemTitle,
                                        WorkItemType = link.LinkedWorkItemInfo.WorkItemType,
                                        State = link.LinkedWorkItemInfo.State,
                                        RevisedDate = link.LinkedWorkItemInfo.RevisedDate,
                                        RevisionNumber = link.LinkedWorkItemInfo.RevisionNumber,
                                        Iteration = link.LinkedWorkItemInfo.Iteration,
                                        AreaPath = link.LinkedWorkItemInfo.AreaPath,
                                        Attachements = (link.LinkedWorkItemInfo.Attachments),
                                        Tags = link.LinkedWorkItemInfo.Tags,
                                        Estimation = link.LinkedWorkItemInfo.Estimation
                                    };
                                    // Only linked items with a positive id are kept. A link whose
                                    // linked info has id 0 is dropped.
                                    if (wkInfo.WorkItemId > 0)
                                    {
                                        linkInfo = new LinkInfo
                                        {
                                            LinkType = link.LinkType,
                                            LinkedWorkItemInfo = wkInfo
                                        };
                                        linkCol.Add(linkInfo);
                                    }
                                }
                                // Reassigns the same collection on every pass, so after the loop
                                // param holds all kept links.
                                param.LinkInfoCollection = linkCol;
                            }
                        }
                    }
                    else
                    {
                        // The "tokenkey" request header selects the linkable repository together
                        // with fileType.
                        string tokenKey = System.Web.HttpContext.Current.Request.Headers["tokenkey"];                     
                        ILinkableRepository basePath = BalCommonUtility.GetLinkableRepository(persistenceServer, tokenKey, fileType);
                        OperationResult operationResult = basePath != null ? basePath.GetAllLinks(Convert.ToInt32(workItemId)) : null;

                        if (operationResult != null && operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            var linkInfos = operationResult.Tag as string;
                            // A successful result carries the links as a serialized string in Tag,
                            // which is deserialized into a LinkInfoCollection. A missing
                            // repository or a failed call leaves the empty collection.
                            linkCol = CommonUtility.Deserialize<LinkInfoCollection>(linkInfos);
                        }
                        param.LinkInfoCollection = linkCol;
                    }

                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("DiagramService", "GetAllLinks");
            return param;
        }

        /// <summary>
        /// Returns the default workitem type for business requirement file and feature file
        /// </summary>
        public ProjectWorkItemTypeCollection GetDefaultWorkItemType(string fileType, string featureName = "")
        {
            DebugLogger.LogStart("DiagramService", "GetDefaultWorkItemType");
            ProjectWorkItemTypeCollection projectWorkItemTypeCollection = new ProjectWorkItemTypeCollection();
            // The token header is read before the try block, from the current HTTP request.
            string accessTokenKey = System.Web.HttpContext.Current.Request.Headers["tokenkey"];

            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    // Yields one entry per comma-separated piece, untrimmed. "a,b" gives two
                    // entries, each with the default type that GetWorkItemForType resolves for
                    // that piece and featureName.
                    projectWorkItemTypeCollection.AddRange(fileType.Split(',')
                                           .Select(item => new ProjectWorkItemType()
                                           {
                                               FileType = item,
                                               DefaultWorkItemType = BALCommon.GetWorkItemForType(item, persistenceServer, accessTokenKey, featureName)
                                           }));
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("DiagramService", "GetDefaultWorkItemType");
            return projectWorkItemTypeCollection;
        }

        /// <summary>
        /// Passes the posted image to a ResourceRepository created for type, which stores it for
        /// dwid under the decoded file name. Errors are logged, and the caller gets no result.
        /// </summary>
        public void SaveAsImage(Stream mockupImageStream, string dwid, string fileName, string type)
        {
            DebugLogger.LogStart("DiagramService", "SaveAsImage");
            long ticks = DateTime.Now.Ticks;
            BALCommon.LogRequestInfo();
            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)                {

                    DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                }
                else
                {
                    // The name arrives URL-encoded, so "my%20mockup.png" becomes "my mockup.png"
                    // before it is stored.
                    fileName = System.Web.HttpUtility.UrlDecode(fileName);
                    using (MemoryStream memory = new MemoryStream())
                    {
                        // Buffered and rewound so the repository reads the image from its first
                        // byte.
                        mockupImageStream.CopyTo(memory);

                        memory.Position = 0;
                        ResourceRepository projectRepository = new ResourceRepository(persistenceServer, type, null, null);
                        projectRepository.SaveAsImage(memory, dwid, fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            ticks = DateTime.Now.Ticks - ticks;
            DebugLogger.LogInfo("Time taken to SaveAsImage file is: " + new DateTime(ticks).Second + "secs.");
            DebugLogger.LogEnd("DiagramService", "SaveAsImage");
        }
    }
}
