/*
 * Builds a page, group and field description of a work item type's form, and also reads work item
 * links as of a point in time, creates unsaved work items by type, replaces a test case's steps,
 * resolves field labels and reports round-trip counters. The layout comes from the type's form
 * XML. That is the REST XmlForm when WorkItemTypesRest is loaded, and the client object model
 * DisplayForm otherwise. The parsed XML is cached per requested type name in mTypeBasedFormLayout,
 * and multivalue custom controls from GetCustomControlInfo are then merged into it. Most errors
 * are logged and swallowed. GetLabelOfField and TeamRoomUrl block on background tasks before
 * reading their fields.
 */
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml;

namespace Integration.TFS.TFS2017.Implementation
{
    partial class WIProject : IWIProject
    {
        /// <summary>
        /// Fetches the given ids as they were at asof, with all expansions, and maps each returned
        /// work item id to a list of (relation "name" attribute, target id) pairs. AttachedFile and
        /// Hyperlink relations are left out. The target id is the last URL segment, so a URL ending
        /// in /42 gives 42. Unauthorized errors are rethrown. Any other error yields a Failed
        /// result with no payload.
        /// </summary>
        public OperationResult GetWorkItemLinksByAsOf(Int32[] ids, DateTime asof)
        {
            OperationResult result = null;
            try
            {
                Dictionary<Int32, List<Tuple<string, Int32>>> linkedWorkItems = new Dictionary<int, List<Tuple<string, int>>>();
                var client = new WorkItemTrackingHttpClient(new Uri(this.TfsClient.ServerUri), this.TfsClient.GetVssCredentials());
                // .Result blocks until the REST call finishes. The project Id must parse as a
                // Guid. Otherwise the constructor throws and the generic catch returns Failed.
                var wiList = client.GetWorkItemsAsync(new Guid(this.Id), ids, null, asof, WorkItemExpand.All).Result;
                wiList.ForEach(wi =>
                {
                    // Every returned item gets an entry, even one with no relations, which maps to
                    // an empty list.
                    var wis = new List<Tuple<string, Int32>>();
                    if (wi.Relations != null)
                    {
                        wi.Relations.ToList().ForEach(rel =>
                        {
                            if (rel.Rel != "AttachedFile" && rel.Rel != "Hyperlink")
                            {
                                var s = rel.Url.Split('/');
                                // A relation without a "name" attribute throws. That exception
                                // fails the whole call, not just that item. A URL whose last
                                // segment is not an integer is skipped.
                                if (Int32.TryParse(s[s.Length - 1], out int targetId))
                                    wis.Add(new Tuple<string, Int32>(rel.Attributes["name"].ToString(), targetId));
                            }
                        });
                    }
                    // Dictionary.Add throws if the same id comes back twice, and a null Id throws
                    // on .Value. Either one turns the whole call into a Failed result.
                    linkedWorkItems.Add(wi.Id.Value, wis);
                });
                // The dictionary travels back to the caller as the result's payload.
                result = new OperationResult(OperationStatusTypes.Success, linkedWorkItems);
            }
            catch (Microsoft.TeamFoundation.TeamFoundationServerUnauthorizedException tfse)
            {
                DebugLogger.LogError(tfse);
                // Authorization failures propagate to the caller instead of becoming a Failed
                // result.
                throw;
            }

            catch (Exception ex)
            {
                // Here the result carries a null payload, so callers must check the status before
                // reading it.
                result = new OperationResult(OperationStatusTypes.Failed, null, ex);
                DebugLogger.LogError(ex);
            }
            return result;
        }

        /// <summary>
        /// Resolves lazily. The first read blocks on _teamRoomUrlTask and stores its result. The
        /// task is then cleared, so later reads return the stored value without waiting.
        /// </summary>
        public string TeamRoomUrl
        {
            get
            {
                if (_teamRoomUrlTask != null)
                {
                    _teamRoomUrl = _teamRoomUrlTask.Result;
                    _teamRoomUrlTask = null;
                }
                return _teamRoomUrl;
            }
        }

        /// <summary>
        /// Creates one new, unsaved work item per requested type name and wraps each in a Success
        /// result, in input order. The wrapper is built with -1 and true as they stand. If a type
        /// lookup or creation throws anything other than an unauthorized error, the error is logged
        /// and the list built so far is returned. The remaining types get no entry at all, not even
        /// a Failed one.
        /// </summary>
        public List<OperationResult> BatchCreate(List<string> elementTypes, IDictionary<string, string> defaultValues)
        {
            List<OperationResult> result = new List<OperationResult>();
            try
            {
                foreach (string elementType in elementTypes)
                {
                    Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemType wit = _project.WorkItemTypes[elementType];
                    Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem = wit.NewWorkItem();
                    IWorkItem wir = new WorkItem(workItem, this, _teamProjectCollection.Credentials, -1, true);
                    OperationResult local_result = new OperationResult(OperationStatusTypes.Success, wir);
                    result.Add(local_result);
                }
            }
            catch (Microsoft.TeamFoundation.TeamFoundationServerUnauthorizedException tfse)
            {
                DebugLogger.LogError(tfse);
                throw;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return result;
        }

        public OperationResult CreateTestCaseStep(Int32 wiId, List<TestCasesStep> testCasesSteps)
        {
            // Starts as Failed, so only a run that reaches Save reports Success.
            OperationResult loresult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // Replaces every action of test case wiId with testCasesSteps and then saves. If
                // Find returns null, the first access to Actions throws and the catch returns
                // Failed.
                var testCase = TestManagementProject.TestCases.Find(wiId);

                Microsoft.TeamFoundation.TestManagement.Client.ITestStep tstep;
                List<Microsoft.TeamFoundation.TestManagement.Client.ITestAction> stepsForRemove = new List<Microsoft.TeamFoundation.TestManagement.Client.ITestAction>();
                // The actions are copied into a separate list first. Removing them while walking
                // the live collection by index would shift the entries and skip every other one.
                for (int ii = 0; ii < testCase.Actions.Count; ii++)
                {
                    stepsForRemove.Add(testCase.Actions[ii]);
                }

                foreach (var step in stepsForRemove)
                {
                    testCase.Actions.Remove(step);
                }

                foreach (var s in testCasesSteps)
                {
                    Microsoft.TeamFoundation.TestManagement.Client.ISharedStep sharedStep = null;
                    // A shared step reference is only tried when the step is flagged and has a
                    // positive id. A failed lookup is logged and leaves sharedStep null, so the
                    // entry falls through and becomes a plain step built from Action and
                    // ExpectedResult.
                    if (s.isSharedStep && s.SharedStepId > 0)
                    {
                        try
                        {
                            sharedStep = TestManagementProject.SharedSteps.Find(s.SharedStepId);
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }
                    }

                    if (sharedStep != null)
                    {
                        Microsoft.TeamFoundation.TestManagement.Client.ISharedStepReference sr = testCase.CreateSharedStepReference();
                        sr.SharedStepId = sharedStep.Id;
                        testCase.Actions.Add(sr);
                    }
                    else
                    {
                        tstep = testCase.CreateTestStep();
                        tstep.Title = s.Action;
                        tstep.ExpectedResult = s.ExpectedResult;

                        // Each attachment is downloaded through _tfsClient. A failed download or a
                        // payload that is not a Stream is skipped silently, and the step is still
                        // added without that file.
                        if (s.Attachments != null && s.Attachments.Count > 0)
                        {
                            for (int ii = 0; ii < s.Attachments.Count; ii++)
                            {

                                torneTo.Web.Common.Entities.AttachmentInfo aif = s.Attachments[ii];
                                OperationResult ores = _tfsClient.DownloadFileAsStream(aif.Uri);
                                if (ores.OperationStatus == OperationStatusTypes.Success)
                                {
                                    var stream = ores.Tag as System.IO.Stream;
                                    if (stream != null)
                                    {
                                        // The download is copied into memory and rewound at the
                                        // Seek below before being written out, so the source
                                        // stream is read exactly once.
                                        using (System.IO.MemoryStream sourceStream = new System.IO.MemoryStream())
                                        {
                                            stream.CopyTo(sourceStream);

                                            // GetFileName keeps only the last path segment, so the
                                            // file lands directly in the temp folder.
                                            // FileMode.Create overwrites any earlier file with the
                                            // same name, including one written for a previous
                                            // attachment.
                                            string fileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetFileName(aif.FileName ?? String.Empty));
                                            using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
                                            {
                                                sourceStream.Seek(0, System.IO.SeekOrigin.Begin);
                                                sourceStream.CopyTo(fs);
                                                fs.Flush();
                                            }
                                            // CreateAttachment is given the local temp path, so
                                            // the file must be fully written and its FileStream
                                            // closed first. The using block above ensures this.
                                            tstep.Attachments.Add(tstep.CreateAttachment(fileName));
                                        }
                                    }
                                }
                            }
                        }
                        testCase.Actions.Add(tstep);
                    }
                }

                // The removals and additions above only reach the server here. An exception
                // earlier in the method leaves the stored test case as it was.
                testCase.Save();

                loresult = new OperationResult(OperationStatusTypes.Success);
            }
            catch (Exception ex)
            {
                // Unlike the link and batch methods, this catch also absorbs unauthorized errors
                // and returns them as a Failed result carrying the exception.
                Helper.Log(LogLevel.Error, ex);
                loresult = new OperationResult(OperationStatusTypes.Failed, ex);
            }
            return loresult;
        }

        public Int32 GetRoundTripCount()
        {
            // Passes through the shared Diagnostics counter of server round trips.
            return Diagnostics.RoundTripCount;
        }

        public long GetRoundTripTime()
        {
            // Passes through the shared Diagnostics total of round-trip time, in whatever unit
            // Diagnostics records it.
            return Diagnostics.RoundTripTime;
        }

        /// <summary>
        /// Waits for the process template load to finish, then asks it for the field's label. If
        /// that label is empty, it falls back to a lookup by parent tag. It returns an empty string
        /// when no template is loaded or both lookups come back empty. A faulted load task makes
        /// Wait throw, and that exception is not caught here.
        /// </summary>
        public String GetLabelOfField(string workItemType, string name, XmlDocument xmlDocument = null)
        {
            String displayNameOfField = String.Empty;
            if (mNativeProcessTemplateTask != null)
            {
                mNativeProcessTemplateTask.Wait();
            }
            if (_nativeProcessTemplate != null)
            {
                displayNameOfField = _nativeProcessTemplate.GetLabelOfField(workItemType, name, xmlDocument);
                if (String.IsNullOrEmpty(displayNameOfField))
                {
                    displayNameOfField = _nativeProcessTemplate.GetLabelOfFieldByParentTag(workItemType, name, xmlDocument);
                }
            }

            return displayNameOfField;
        }

        /// <summary>
        /// Fills icon, color and state colors from the REST type. When withPagesInfo is set, it
        /// also groups the form's fields into pages and field groups. Any exception is logged and
        /// the partly filled object is returned, so callers cannot tell a failed build from a
        /// sparse form.
        /// </summary>
        public WorkItemLayoutInfo GetWorkItemLayoutInfo(string workItemType, Boolean withPagesInfo = false)
        {
            WorkItemLayoutInfo workItemTypeInfo = new WorkItemLayoutInfo();
            try
            {
                XmlDocument xmlDoc = null;
                Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemType witRest = null;
                if (WorkItemTypesRest != null)
                {
                    // Type names are matched case-insensitively here, while GetCustomControlInfo
                    // matches them exactly. A name that differs only in case gets colors but no
                    // custom controls.
                    Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models.WorkItemType wit = WorkItemTypesRest.Find(wi => wi.Name.ToLower() == workItemType.ToLower());
                    witRest = wit;
                    if (wit != null)
                    {
                        workItemTypeInfo.IconUrl = wit.Icon?.Url;

                        workItemTypeInfo.WorkItemTypeColor = wit.Color;

                        List<WorkItemStatesColorInfo> stateColors = new List<WorkItemStatesColorInfo>();
                        foreach (var item in wit.States)
                        {
                            try
                            {
                                // Each state is wrapped separately, so one failing state is logged
                                // and skipped without losing the rest.
                                stateColors.Add(new WorkItemStatesColorInfo() { Color = item.Color, Name = item.Name });
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.LogError(ex);
                            }
                        }
                        workItemTypeInfo.StateColors = stateColors;
                    }
                    else
                    {
                        // The REST list is loaded but has no such type. The icon becomes blank and
                        // the color white, StateColors is left as constructed, and no XML is
                        // cached, so xmlDoc stays null.
                        workItemTypeInfo.IconUrl = "";
                        workItemTypeInfo.WorkItemTypeColor = "FFFFFF";
                    }

                    // The cache is keyed by the exact requested string. The first call parses the
                    // XML and later calls reuse the same XmlDocument instance. The cache is shared
                    // with the branch below, so a layout cached from one source is reused even if
                    // the other source applies on a later call.
                    if (mTypeBasedFormLayout == null || !mTypeBasedFormLayout.ContainsKey(workItemType))
                    {
                        if (mTypeBasedFormLayout == null)
                            mTypeBasedFormLayout = new Dictionary<string, XmlDocument>();
                        if (wit != null)
                        {
                            xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(wit.XmlForm);
                            mTypeBasedFormLayout.Add(workItemType, xmlDoc);
                        }
                    }
                    else
                    {
                        xmlDoc = mTypeBasedFormLayout[workItemType];
                    }
                }
                else
                {
                    // Without REST types there is no icon, color or state data to report. Only the
                    // layout is read, from the client object model's DisplayForm.
                    workItemTypeInfo.IconUrl = "";
                    workItemTypeInfo.WorkItemTypeColor = "";
                    workItemTypeInfo.StateColors = new List<WorkItemStatesColorInfo>();

                    if (mTypeBasedFormLayout == null || !mTypeBasedFormLayout.ContainsKey(workItemType))
                    {
                        if (mTypeBasedFormLayout == null)
                            mTypeBasedFormLayout = new Dictionary<string, XmlDocument>();
                        Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemType wit = _project.WorkItemTypes[workItemType];
                        if (wit != null)
                        {
                            xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(wit.DisplayForm);
                            mTypeBasedFormLayout.Add(workItemType, xmlDoc);
                        }
                    }
                    else
                    {
                        xmlDoc = mTypeBasedFormLayout[workItemType];
                    }
                }

                // Pages are built only on request. Otherwise Pages keeps whatever value the
                // constructor gives it.
                if (withPagesInfo)
                {
                    List<(Page page, Section section, Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.Group group, Control control, String fieldName)> customControlInformation = GetCustomControlInfo(workItemType);
                    // witDef supplies the type and editability of each field. A field missing from
                    // it is left off the layout.
                    IWorkItemDefinition witDef = GetWorkItemDefinition(workItemType);

                    if (xmlDoc != null)
                    {
                        // Selects the nearest enclosing Group of every Control under a TabGroup or
                        // Page in the WebLayout. The XPath union yields each group node once, in
                        // document order, even when it holds several controls. For example, a
                        // group with three controls appears once.
                        XmlNodeList lstGroupNode = xmlDoc.SelectNodes("/FORM//WebLayout//TabGroup//Control/ancestor::Group[1] | /FORM//WebLayout//Page//Control/ancestor::Group[1]");
                        if (lstGroupNode.Count == 0)
                        {
                            // Only when the WebLayout section yields no groups does the legacy
                            // Layout section get read, using the same pattern.
                            lstGroupNode = xmlDoc.SelectNodes("/FORM//Layout//TabGroup//Control/ancestor::Group[1] | /FORM//Layout//Page//Control/ancestor::Group[1]");
                        }
                        workItemTypeInfo.Pages = new List<WorkItemPageInfo>();

                        foreach (XmlNode node in lstGroupNode)
                        {
                            try
                            {
                                // Groups without a Label attribute are skipped entirely, even if
                                // they contain fields.
                                if (node.Attributes["Label"] != null)
                                {
                                    XmlAttribute attTitle = node.Attributes["Label"];

                                    WorkItemFieldsGroupInfo fieldGroup = new WorkItemFieldsGroupInfo() { Title = attTitle.Value, Properties = new WorkItemPropertiesCollection() };

                                    // Gathers the group's Control descendants by the field-name
                                    // attribute constant. Each control is handled in its own try,
                                    // so one bad control does not drop the whole group.
                                    List<XmlNode> controlsInGroup = CommonUtility.GetDescendantsOfXmlNode(node, "Control", CONST_ATT_FIELD_NAME_FORM_LAYOUT_CONTROL, null);
                                    if (controlsInGroup != null)
                                    {
                                        foreach (XmlNode n in controlsInGroup)
                                        {
                                            try
                                            {
                                                string referenceName = String.Empty;
                                                if (n.Attributes[CONST_ATT_FIELD_NAME_FORM_LAYOUT_CONTROL] != null)
                                                {
                                                    referenceName = n.Attributes[CONST_ATT_FIELD_NAME_FORM_LAYOUT_CONTROL].Value;
                                                }
                                                if (String.IsNullOrEmpty(referenceName))
                                                    continue;

                                                // Only controls bound to a field present in the type
                                                // definition are kept. Controls without a field
                                                // name, or with a field the definition lacks, are
                                                // skipped.
                                                var fieldDef = witDef.FieldDefinitions[referenceName];

                                                if (fieldDef == null)
                                                    continue;

                                                string label = String.Empty;
                                                if (n.Attributes["Label"] != null)
                                                {
                                                    label = n.Attributes["Label"].Value;
                                                }
                                                // A control with no Label of its own takes the group
                                                // title. For example, an unlabeled control inside
                                                // group "Details" gets PropertyName "Details".
                                                if (String.IsNullOrEmpty(label))
                                                {
                                                    label = fieldGroup.Title;
                                                }
                                                string dataType = fieldDef.FieldType.ToString();

                                                bool isReadOnly = !fieldDef.IsEditable;
                                                fieldGroup.Properties.Add(new WorkItemProperties() { PropertyName = label, ReferenceName = referenceName, IsReadOnly = isReadOnly, DataType = dataType });
                                            }
                                            catch (Exception ex)
                                            {
                                                DebugLogger.LogError(ex);
                                            }
                                        }
                                    }
                                    // A group that ended up with no usable fields is not attached
                                    // to any page.
                                    if (fieldGroup.Properties.Count > 0)
                                    {
                                        // The page title comes from an ancestor Tab with a Label,
                                        // or failing that a Page. A group with neither ancestor is
                                        // dropped.
                                        XmlNode nodePage = CommonUtility.GetAncesstorOfXmlNode(node, "Tab", "Label", null);
                                        if (nodePage == null)
                                        {
                                            nodePage = CommonUtility.GetAncesstorOfXmlNode(node, "Page", "Label", null);
                                        }
                                        if (nodePage == null)
                                            continue;
                                        string pageTitle = nodePage.Attributes["Label"].Value;

                                        // Pages are merged by title. Two tabs with the same label
                                        // share one page entry, and their groups are appended in
                                        // document order.
                                        WorkItemPageInfo pageInfo = workItemTypeInfo.Pages.Find(p => p.Title == pageTitle);
                                        if (pageInfo == null)
                                        {
                                            pageInfo = new WorkItemPageInfo() { Title = pageTitle, FieldGroups = new List<WorkItemFieldsGroupInfo>() };
                                            workItemTypeInfo.Pages.Add(pageInfo);
                                        }
                                        pageInfo.FieldGroups.Add(fieldGroup);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                DebugLogger.LogError(ex);
                            }
                        }
                    }

                    // Merges the multivalue custom controls into the XML-derived pages, matching
                    // pages and groups by their labels and creating any that are missing. A field
                    // already present in the group, matched by reference name, is not added twice.
                    foreach (var info in customControlInformation)
                    {
                        WorkItemPageInfo pageInfo = workItemTypeInfo.Pages.Find(p => p.Title == info.page.Label);

                        if (pageInfo == null)
                        {
                            pageInfo = new WorkItemPageInfo() { Title = info.page.Label, FieldGroups = new List<WorkItemFieldsGroupInfo>() };
                            workItemTypeInfo.Pages.Add(pageInfo);
                        }

                        if (pageInfo != null)
                        {
                            WorkItemFieldsGroupInfo fieldGroup = pageInfo.FieldGroups.Find(g => g.Title == info.group.Label);

                            if (fieldGroup == null)
                            {
                                fieldGroup = new WorkItemFieldsGroupInfo() { Title = info.group.Label, Properties = new WorkItemPropertiesCollection() };
                                pageInfo.FieldGroups.Add(fieldGroup);
                            }

                            if (!fieldGroup.Properties.Exists(p => p.ReferenceName == info.fieldName))
                            {
                                // This lookup sits outside any inner try. An exception here ends
                                // the whole merge through the outer catch, leaving the remaining
                                // custom controls out.
                                Torrarix.TfsClients.Api.IFieldDefinition fieldDef = witDef.FieldDefinitions[info.fieldName];
                                if (fieldDef != null)
                                {
                                    // Custom controls take their display name from the field
                                    // definition's Label, not from the form.
                                    fieldGroup.Properties.Add(new WorkItemProperties() { PropertyName = fieldDef.Label, ReferenceName = info.fieldName, IsReadOnly = !fieldDef.IsEditable, DataType = fieldDef.FieldType.ToString() });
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
            return workItemTypeInfo;
        }

        /// <summary>
        /// Collects a (page, section, group, control, field name) tuple for every multivalue
        /// contribution control in the REST form layout of the named type. The layout is looked up
        /// by the type's reference name. An empty WorkItemFormLayouts dictionary hands the work to
        /// ExtractControlContributionDetails. A null dictionary, an unknown type or a missing
        /// layout yields an empty list.
        /// </summary>
        private List<(Page page, Section section, Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.Group group, Control control, String fieldName)> GetCustomControlInfo(string workItemType)
        {
            List<(Page page, Section section, Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.Group group, Control control, String fieldName)> bucket = new List<(Page page, Section section, Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.Group group, Control control, string fieldName)>();
            try
            {
                // This match is case-sensitive and needs WorkItemTypesRest to be loaded, otherwise
                // wit is null and the list stays empty.
                var wit = WorkItemTypesRest?.FirstOrDefault(x => x.Name == workItemType);

                if (wit != null)
                {
                    if (WorkItemFormLayouts != null)
                    {
                        if (WorkItemFormLayouts.Count == 0)
                        {
                            bucket = ExtractControlContributionDetails(workItemType);
                        }
                        else
                        {
                            if (WorkItemFormLayouts.TryGetValue(wit.ReferenceName, out FormLayout formLayout))
                            {
                                if (formLayout != null)
                                {
                                    // Null collections are treated as empty and null entries are
                                    // skipped at every level, so a partly populated layout is
                                    // walked without throwing.
                                    foreach (Page p in formLayout.Pages ?? Enumerable.Empty<Page>())
                                    {
                                        if (p != null)
                                        {
                                            foreach (Section s in p.Sections ?? Enumerable.Empty<Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.Section>())
                                            {
                                                if (s != null)
                                                {
                                                    foreach (Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.Group g in s.Groups ?? Enumerable.Empty<Microsoft.TeamFoundation.WorkItemTracking.Process.WebApi.Models.Group>())
                                                    {
                                                        if (g != null)
                                                        {
                                                            foreach (
                                                                Control c in
                                                                    g.Controls ??
                                                                    Enumerable.Empty<Control>())
                                                            {
                                                                // A control qualifies only if it is a contribution
                                                                // with exactly this contribution id and its inputs
                                                                // hold a non-null value under the field-name key.
                                                                // That value's string form becomes the field name.
                                                                if (c != null && c.IsContribution &&
                                                                    c.Contribution != null &&
                                                                    c.Contribution.ContributionId ==
                                                                    "ms-devlabs.vsts-extensions-multivalue-control.multivalue-form-control" &&
                                                                    c.Contribution.Inputs != null &&
                                                                    c.Contribution.Inputs.TryGetValue(
                                                                        CONST_ATT_FIELD_NAME_FORM_LAYOUT_CONTROL,
                                                                        out var fieldNameVal) &&
                                                                    fieldNameVal != null)
                                                                {
                                                                    bucket.Add((p, s, g, c, fieldNameVal.ToString()));
                                                                    DebugLogger.LogInfo(
                                                                        $"Custom control found with field name {fieldNameVal}");
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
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
            // The end marker is logged on both the normal path and the error path, since it sits
            // after the catch.
            DebugLogger.LogEnd("WIProject", "GetCustomControlInfo");
            return bucket;
        }
    }
}
