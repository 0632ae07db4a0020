/*
 * Converts work items from the work item tracking REST client into this program's traceability and
 * horizontal-matrix models, and copies shared-step details into test case collections that were
 * already built. For shared steps, GetSubSharedStepsAndUpdateModel fetches the shared-step work
 * items, turns each test step into a TestCasesStep through FormattedTestCaseSteps, and writes the
 * results into every matching step of the collection. For traceability, the instance overload that
 * takes WorkItemLink records resolves relation names through the mRelationTypes field. The static
 * overloads build each item's links from its own Relations through
 * ConvertToTraceabilityWiLinkCollection. For horizontal matrices, the data-source builders filter
 * work items, look up field definitions, and hand each item to a model converter, which passes a
 * list of field names to GetHorizontalCustomFields.
 */
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.WebApi;
using System;
using System.Collections.Generic;
using System.Linq;

using torneTo.Web.Common;
using torneTo.Web.Common.Entities;

namespace Integration.TFS.TFSVSO.Implementation
{
    internal partial class VsoQueryRunnerForTraceability : VsoQueryRunner
    {
        #region Shared steps
        /// <summary>
        /// Returns the same collection instance it was given, with matching shared-step rows
        /// updated in place. If an exception is thrown, it is logged and the collection is returned
        /// with whatever updates were applied before the failure.
        /// </summary>
        TestCaseDetailedCollection GetSubSharedStepsAndUpdateModel(List<int> sharedStepIds, TestCaseDetailedCollection collection)
        {
            DebugLogger.LogStart("VsoQueryRunnerForTraceability", "GetSubSharedStepsAndUpdateModel");
            try
            {
                // Removing duplicate IDs means each shared-step work item is fetched and applied
                // only once, even when many test cases reference it.
                sharedStepIds = sharedStepIds.Distinct().ToList<int>();

                List<WorkItem> sharedWorkItem = GetWorkItemsPageWise(sharedStepIds, WorkItemExpand.All);

                foreach (WorkItem wi in sharedWorkItem)
                {
                    TestBaseHelper helper = new TestBaseHelper();
                    ITestBase tb = helper.Create();

                    // The work item is turned into a test base so that its Actions list can be
                    // walked. The instance from helper.Create() is replaced here.
                    tb = LoadTestBase(wi);

                    if (tb.Actions != null)
                    {
                        List<TestCasesStep> lststeps = new List<TestCasesStep>();
                        TestCasesStep step = null;
                        // Only actions that are ITestStep become rows. Any other kind of action in
                        // the shared step is skipped, and so are steps for which
                        // FormattedTestCaseSteps returns null.
                        foreach (var action in tb.Actions)
                        {
                            if (action is ITestStep)
                            {
                                step = FormattedTestCaseSteps(action as ITestStep);
                                if (step != null)
                                {
                                    lststeps.Add(step);
                                }
                            }
                        }

                        // Scans every step of every test case for this shared-step work item, so
                        // the cost grows as shared items × test cases × steps. A test case can
                        // reference the same shared step more than once, and each such row is
                        // updated.
                        for (int i = 0; i < collection.Count; i++)
                        {
                            TestCaseDetailedInfo currentTestCase = collection[i];

                            for (int j = 0; j < currentTestCase.Steps.Count; j++)
                            {
                                // A row matches only when it is flagged as a shared step and its
                                // SharedStepId equals this work item's ID. Rows for other shared
                                // steps stay as they are until their own work item comes up in the
                                // outer loop.
                                if (currentTestCase.Steps[j].isSharedStep &&
                                    currentTestCase.Steps[j].SharedStepId == wi.Id)
                                {
                                    // The shared step's title is written to both the plain and
                                    // HTML action fields, so the row shows the shared step's name
                                    // and not its inner steps.
                                    collection[i].Steps[j].Action = wi.Fields[CONST_SYSTEM_TITLE].ToString();
                                    collection[i].Steps[j].ActionInnerHtml = wi.Fields[CONST_SYSTEM_TITLE].ToString();
                                    // The same lststeps list object is assigned to every matching
                                    // row across all test cases.
                                    collection[i].Steps[j].SharedSteps = lststeps;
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

            DebugLogger.LogEnd("VsoQueryRunnerForTraceability", "GetSubSharedStepsAndUpdateModel");

            return collection;
        }

        /// <summary>
        /// Returns null only for a null step. Otherwise it always returns a TestCasesStep, even if
        /// an exception cuts the filling short; in that case the fields set before the exception
        /// are kept and the rest keep their defaults.
        /// </summary>
        TestCasesStep FormattedTestCaseSteps(ITestStep testStep)
        {
            if (testStep == null)
            {
                return null;
            }

            TestCasesStep stepInfo = new TestCasesStep();
            try
            {
                //plain html to text
                stepInfo.Action = HtmlToPlainText(testStep.Title);
                // The raw title is kept next to its plain-text form, so the text can be shown and
                // the original markup can still be shown.
                stepInfo.ActionInnerHtml = testStep.Title.ToString();
                stepInfo.ExpectedResult = HtmlToPlainText(testStep.ExpectedResult);
                stepInfo.ExpectedResultInnerHtml = testStep.ExpectedResult.ToString();

                //separated the html values at this point.

                if (testStep.Attachments != null && testStep.Attachments.Count > 0)
                {
                    List<AttachmentInfo> attInfo = new List<AttachmentInfo>();
                    for (int j = 0; j < testStep.Attachments.Count; j++)
                    {
                        // Each attachment link is the attachment Url with "?fileName=" and the
                        // name appended. For example, Url ".../attachments/7" and Name "log.txt"
                        // give ".../attachments/7?fileName=log.txt". If the result is not a valid
                        // URI, the Uri constructor throws, the error is logged, and Attachments
                        // stays unset.
                        attInfo.Add(new AttachmentInfo
                        {
                            FileName = testStep.Attachments[j].Name,
                            Uri = new Uri(testStep.Attachments[j].Url + "?fileName=" + testStep.Attachments[j].Name)
                        });
                    }

                    stepInfo.Attachments = attInfo;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "FormatedTestCaseStep");
            }

            return stepInfo;
        }
        #endregion


        #region VsoTfsManager

        /// <summary>
        /// Builds one model per work item that has an ID. Its links come from a flat list of link
        /// records that are matched to the item by source ID, not from the item's own Relations.
        /// Items whose fields cannot be read are logged and left out, so the result can hold fewer
        /// entries than the input.
        /// </summary>
        TraceabilityWIModelCollection ConvertToTraceabilityWIModel(List<WorkItem> workItems,
            List<WorkItemLink> wiLinkInfo)
        {
            if (workItems == null || workItems.Count == 0)
            {
                return new TraceabilityWIModelCollection();
            }

            TraceabilityWIModelCollection traceabilityWIModelCollection = new TraceabilityWIModelCollection();
            // Maps a relation reference name (a link's Rel) to a pair: the key of that relation in
            // mRelationTypes, and the type's "topology" attribute. The mapping is built once so
            // the per-item loop below can look it up directly.
            Dictionary<string, Tuple<string, string>> mapping = new Dictionary<string, Tuple<string, string>>();

            bool isWorkItemLinkInfo = wiLinkInfo != null && wiLinkInfo.Count > 0;
            string key = string.Empty;
            string strTopology = string.Empty;
            Tuple<string, string> tup = null;

            if (isWorkItemLinkInfo)
            {
                // Distinct keeps mapping.Add from seeing the same Rel twice and throwing on a
                // duplicate key.
                List<string> lstSourceRefNames = wiLinkInfo.Select(x => x.Rel).Distinct().ToList();
                foreach (string refName in lstSourceRefNames)
                {
                    // The match on ReferenceName ignores case. When nothing matches,
                    // FirstOrDefault returns a default pair whose Key and Value are null, and the
                    // check below skips that Rel.
                    KeyValuePair<string, WorkItemRelationType> workItemRelation = mRelationTypes.FirstOrDefault(x =>
                    string.Equals(x.Value.ReferenceName, refName, StringComparison.OrdinalIgnoreCase));

                    if (string.IsNullOrEmpty(workItemRelation.Key) || workItemRelation.Value == null)
                    {
                        continue;
                    }

                    key = workItemRelation.Key;
                    strTopology = string.Empty;

                    if (workItemRelation.Value.Attributes.ContainsKey("topology"))
                    {
                        // When the attribute is present but is not a string, 'as' gives null, so
                        // the topology becomes null rather than empty.
                        strTopology = workItemRelation.Value.Attributes["topology"] as string;
                    }

                    tup = new Tuple<string, string>(key, strTopology);
                    mapping.Add(refName, tup);
                }
            }

            foreach (var wi in workItems)
            {
                // A work item with no ID cannot be matched to link sources, so it is skipped
                // rather than converted.
                if (wi == null || !wi.Id.HasValue)
                {
                    continue;
                }

                try
                {
                    TraceabilityWIModel wiModel = new TraceabilityWIModel
                    {
                        wiType = wi.Fields["System.WorkItemType"].ToString(),
                        areaPath = wi.Fields["System.AreaPath"].ToString(),
                        iteration = wi.Fields["System.IterationPath"].ToString(),
                        id = wi.Id.Value,
                        title = wi.Fields[CONST_SYSTEM_TITLE].ToString(),
                        state = wi.Fields["System.State"].ToString(),
                        links = new TraceabilityWILinkCollection()
                    };

                    if (isWorkItemLinkInfo)
                    {
                        // Links are picked by source ID, so a link whose source is not in
                        // workItems is never attached to any model.
                        List<WorkItemLink> lstWILinks = wiLinkInfo.FindAll(x=> x.Source.Id == wiModel.id);//get the links

                        string strTitle = string.Empty;
                        string strLinkType = string.Empty;
                        string strTemp = string.Empty;

                        for (int i=0; i<lstWILinks.Count;i++)//add links
                        {
                            strTemp = lstWILinks[i].Rel;

                            // A link whose Rel could not be resolved to a relation type is
                            // dropped. For a resolved link, linkTitle gets the relation key
                            // (Item1) and linkType gets the topology (Item2), the same assignment
                            // the static link converter uses.
                            if (mapping.ContainsKey(strTemp) && mapping[strTemp] != null)
                            {
                                strTitle = mapping[strTemp].Item1;
                                strLinkType = mapping[strTemp].Item2;

                                wiModel.links.Add(new TraceabilityWILink
                                {
                                    id = lstWILinks[i].Target.Id,
                                    linkType = strLinkType,
                                    linkTitle = strTitle
                                });
                            }
                        }
                    }

                    traceabilityWIModelCollection.Add(wiModel);
                }
                catch (Exception ex)
                {
                    Helper.Log(LogLevel.Error, ex);
                }

            }

            return traceabilityWIModelCollection;
        }

        /// <summary>
        /// Converts each item in order through the static single-item overload. A null item makes
        /// that overload return null, and the null is added to the result as it is.
        /// </summary>
        public TraceabilityWIModelCollection ConvertToTraceabilityWIModel(List<WorkItem> workItems,
            IDictionary<string, WorkItemRelationType> relationTypes, bool traverseLinks)
        {
            if (workItems == null || workItems.Count == 0)
            {
                return new TraceabilityWIModelCollection();
            }

            TraceabilityWIModelCollection traceabilityWIModelCollection = new TraceabilityWIModelCollection();

            for (int i=0; i<workItems.Count;i++)
            {
                traceabilityWIModelCollection.Add(ConvertToTraceabilityWIModel(workItems[i],relationTypes,traverseLinks));
            }
            
            return traceabilityWIModelCollection;
        }

        /// <summary>
        /// Reads the required system fields straight from the Fields dictionary and takes Id.Value,
        /// so a missing field or a missing ID throws to the caller. Links are built from the item's
        /// own Relations. The traverseLinks flag is not read here.
        /// </summary>
        public static TraceabilityWIModel ConvertToTraceabilityWIModel(WorkItem workItem, IDictionary<string, WorkItemRelationType> relationTypes
            , bool traverseLinks)
        {
            if (workItem == null)
            {
                return null;
            }

            TraceabilityWIModel traceabilityWIModel = new TraceabilityWIModel
            {
                //required
                wiType = workItem.Fields["System.WorkItemType"].ToString(),
                areaPath = workItem.Fields["System.AreaPath"].ToString(),
                iteration = workItem.Fields["System.IterationPath"].ToString(),

                //from db
                id = workItem.Id.Value,
                title = workItem.Fields[CONST_SYSTEM_TITLE].ToString(),
                state = workItem.Fields["System.State"].ToString(),

                //from rest
                links = ConvertToTraceabilityWiLinkCollection(workItem.Relations, relationTypes)
            };

            return traceabilityWIModel;
        }

        /// <summary>
        /// Loads the target work items of a set of relations in one call and converts each one.
        /// Items the call returns as null are skipped, so the result can be shorter than
        /// workItemRelations.
        /// </summary>
        public static TraceabilityWIModelCollection ConvertToTraceabilityWIModel(WorkItemTrackingHttpClient workItemTrackingHttpClient
            , IList<WorkItemRelation> workItemRelations, IDictionary<string, WorkItemRelationType> relationTypes, bool traverseLinks)
        {
            if (workItemRelations == null || workItemRelations.Count == 0)
            {
                return new TraceabilityWIModelCollection();
            }

            List<int> workItemIds = new List<int>();

            for (int i = 0; i < workItemRelations.Count; i++)
            {
                // Each relation is turned into a work item ID. The IDs are collected in order and
                // can repeat if several relations point at the same item.
                workItemIds.Add(workItemRelations[i].GetWorkItemId());
            }

            List<WorkItem> workItems = workItemTrackingHttpClient.GetWorkItemsAsyncCustom(workItemIds.ToArray(), WorkItemExpand.All, null);

            TraceabilityWIModelCollection traceabilityWiModelCollection = new TraceabilityWIModelCollection();

            for (int i = 0; i < workItems.Count; i++)
            {
                if(workItems[i] != null)
                {
                    traceabilityWiModelCollection.Add(ConvertToTraceabilityWIModel(workItems[i], relationTypes, traverseLinks));
                }
            }

            return traceabilityWiModelCollection;
        }

        /// <summary>
        /// Produces exactly one link for each relation, in input order, including relations whose
        /// type is not found in relationTypes.
        /// </summary>
        public static TraceabilityWILinkCollection ConvertToTraceabilityWiLinkCollection(IList<WorkItemRelation> links
            , IDictionary<string, WorkItemRelationType> relationTypes)
        {
            if (links == null || links.Count == 0)
            {
                return new TraceabilityWILinkCollection();
            }

            TraceabilityWILinkCollection traceabilityWiLinkCollection = new TraceabilityWILinkCollection();

            // linkType and topology are declared outside the loop and reset for each relation. A
            // relation with no matching type, or a matched type without topology, gets empty
            // values.
            string linkType = string.Empty;
            string topology = string.Empty;

            for (int i =0; i< links.Count; i++)
            {
                linkType = string.Empty;
                topology = string.Empty;

                // Scans relationTypes linearly for a ReferenceName that equals Rel when case is
                // ignored. The first match wins, and the loop breaks whether or not that type has
                // a topology attribute.
                foreach(string strKeyInfo in relationTypes.Keys)
                {
                    if(string.Compare(relationTypes[strKeyInfo].ReferenceName, links[i].Rel, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        linkType = strKeyInfo;
                        if(!relationTypes[strKeyInfo].Attributes.ContainsKey("topology"))
                        {
                            break;
                        }

                        topology = relationTypes[strKeyInfo].Attributes["topology"] as string;
                        break;
                    }
                }

                // The relation's key name goes to linkTitle and its topology goes to linkType. An
                // unmatched relation keeps both values empty.
                traceabilityWiLinkCollection.Add(new TraceabilityWILink()
                {
                    id = links[i].GetWorkItemId(),
                    linkTitle = linkType,
                    linkType = topology
                });
            }

            return traceabilityWiLinkCollection;
        }

        /// <summary>
        /// Builds a matrix for a single work item type. Items of other types are dropped, and field
        /// definitions are looked up once for the configured type and shared by every item.
        /// </summary>
        public HorizontalMatrixDataSource ConvertToHorizontalMatrixDataSource( List<WorkItem> workItems, HorizontalMatrixCustomField hmCustomField, string dateTimeFormat = null, float tzoffset = 0.0f, bool isTimeStampShow = true)
        {
            if(hmCustomField == null || workItems == null || workItems.Count == 0)
            {
                return new HorizontalMatrixDataSource();
            }

            HorizontalMatrixDataSource hmDataSource = new HorizontalMatrixDataSource();

            // The type name is compared with the current culture, ignoring case, so "bug" and
            // "Bug" are treated as the same type.
            List<WorkItem> workItemsFiltered = workItems.Select(wi => wi).Where(wi => string.Equals(wi.Fields["System.WorkItemType"].ToString(), hmCustomField.WiType, StringComparison.CurrentCultureIgnoreCase)).ToList();
            List<WorkItemField> wiFields = WiProject.GetWorkItemFields(hmCustomField.WiType);

            for (int i = 0; i < workItemsFiltered.Count; i++)
            {
                HorizontalMatrixWIModel hmWiModel = ConvertToHorizontalMatrixWIModel(workItemsFiltered[i], wiFields, hmCustomField, dateTimeFormat, tzoffset, isTimeStampShow);

                // The per-item converter returns null when conversion fails or the item is null,
                // and those entries are left out of the data source.
                if (hmWiModel != null)
                {
                    hmDataSource.Add(hmWiModel);
                }
            }

            return hmDataSource;
        }

        /// <summary>
        /// Keeps only the work items whose ID is in hmCustomField.WorkItemIds. Unlike the
        /// type-based builder, it fetches field definitions for each item's own type.
        /// </summary>
        public HorizontalMatrixDataSource ConvertToHorizontalMatrixQueryBasedTypeDataSource(List<WorkItem> workItems, HorizontalMatrixQueryBasedTypeField hmCustomField)
        {
            if (hmCustomField == null || workItems == null || workItems.Count == 0)
            {
                return new HorizontalMatrixDataSource();
            }

            HorizontalMatrixDataSource hmDataSource = new HorizontalMatrixDataSource();
            List<WorkItem> workItemsFiltered = new List<WorkItem>();

            foreach (var workItem in workItems)
            {
                // The lifted comparison between the list's ints and the nullable Id never matches
                // an item without an ID, so such an item is filtered out. The result keeps the
                // order of workItems, not the order of WorkItemIds.
                int indexWorkItem = hmCustomField.WorkItemIds.FindIndex(x => x == workItem.Id);
                if (indexWorkItem > -1)
                {
                    workItemsFiltered.Add(workItem);
                }
            }

            for(int i=0; i< workItemsFiltered.Count; i++)
            {
                List<WorkItemField> wiFields = WiProject.GetWorkItemFields(workItemsFiltered[i].GetWorkItemType());

                HorizontalMatrixWIModel hmWiModel = ConvertToHorizontalMatrixWIModelQueryBasedType(workItemsFiltered[i], wiFields, hmCustomField);

                if (hmWiModel != null)
                {
                    hmDataSource.Add(hmWiModel);
                }
            }

            return hmDataSource;
        }

        public HorizontalMatrixDataSource ConvertToHorizontalMatrixDataSource(List<WorkItem> workItems,
            VsoWIProject wiProject)
        {
            if (workItems == null || workItems.Count == 0)
            {
                return new HorizontalMatrixDataSource();
            }

            HorizontalMatrixDataSource hmDataSource = new HorizontalMatrixDataSource();

            for (int i = 0; i < workItems.Count; i++)
            {
                // The named argument hmCustomField: null selects the overload that takes a
                // HorizontalMatrixCustomField, so every item gets the default six system fields.
                // Its null results are added without filtering.
                hmDataSource.Add(ConvertToHorizontalMatrixWIModel(workItems[i], wiProject.GetWorkItemFields(workItems[i].GetWorkItemType()), hmCustomField: null, dateTimeFormat: null));
            }

            return hmDataSource;
        }

        /// <summary>
        /// When no list of field names is given, it falls back to the six standard system fields.
        /// Exceptions from reading Fields or Id are not caught here.
        /// </summary>
        public HorizontalMatrixWIModel ConvertToHorizontalMatrixWIModel(WorkItem workItem,
            List<WorkItemField> workItemFields, List<string> customFields, string dateTimeFormat = null, float tzoffset = 0.0f, bool isTimeStampShow = true)
        {
            if (workItem == null)
            {
                return null;
            }

            HorizontalMatrixWIModel hmWiModel = new HorizontalMatrixWIModel
            {
                wiType = workItem.Fields["System.WorkItemType"].ToString(),

                id = workItem.Id.Value,
                title = workItem.Fields[CONST_SYSTEM_TITLE].ToString(),
                state = workItem.Fields["System.State"].ToString(),
                areaPath = workItem.Fields["System.AreaPath"].ToString(),
                iteration = workItem.Fields["System.IterationPath"].ToString(),
                links = new HorizontalMatrixDataSource()
            };

            if (customFields == null)
            {
                //selected or custom field.
                customFields = new List<string>()
                {
                    "System.Id",
                    "System.State",
                    CONST_SYSTEM_TITLE,
                    "System.AreaPath",
                    "System.IterationPath",
                    "System.WorkItemType"
                };
            }

            //other custom field
            hmWiModel.customFields = GetHorizontalCustomFields(workItem, workItemFields, customFields, dateTimeFormat, tzoffset, isTimeStampShow);

            return hmWiModel;
        }

        /// <summary>
        /// Does the same as the list-based overload above, but passes no date format, offset or
        /// timestamp flag, so GetHorizontalCustomFields gets its own defaults for those.
        /// </summary>
        public HorizontalMatrixWIModel ConvertToHorizontalMatrixWIModelQueryBasedType(WorkItem workItem,
            List<WorkItemField> workItemFields, List<string> customFields)
        {
            if (workItem == null)
            {
                return null;
            }

            HorizontalMatrixWIModel hmWiModel = new HorizontalMatrixWIModel
            {
                wiType = workItem.Fields["System.WorkItemType"].ToString(),

                id = workItem.Id.Value,
                title = workItem.Fields[CONST_SYSTEM_TITLE].ToString(),
                state = workItem.Fields["System.State"].ToString(),
                areaPath = workItem.Fields["System.AreaPath"].ToString(),
                iteration = workItem.Fields["System.IterationPath"].ToString(),
                links = new HorizontalMatrixDataSource()
            };

            if (customFields == null)
            {
                //selected or custom field.
                customFields = new List<string>()
                {
                    "System.Id",
                    "System.State",
                    CONST_SYSTEM_TITLE,
                    "System.AreaPath",
                    "System.IterationPath",
                    "System.WorkItemType"
                };
            }

            //other custom field
            hmWiModel.customFields = GetHorizontalCustomFields(workItem, workItemFields, customFields);

            return hmWiModel;
        }

        /// <summary>
        /// The default six-field list applies only when no custom-field configuration is given;
        /// otherwise the configured CustomFields list is used as it is. Any exception is swallowed.
        /// The result is null if it happens while the model is being built, or a model without
        /// customFields if it happens later.
        /// </summary>
        public HorizontalMatrixWIModel ConvertToHorizontalMatrixWIModel(WorkItem workItem,
            List<WorkItemField> workItemFields, HorizontalMatrixCustomField hmCustomField = null, string dateTimeFormat = null, float tzoffset = 0.0f,  bool isTimeStampShow = true)
        {
            if (workItem == null)
            {
                return null;
            }

            HorizontalMatrixWIModel hmWiModel = null;
            try
            {
                hmWiModel = new HorizontalMatrixWIModel
                {
                    wiType = workItem.Fields["System.WorkItemType"].ToString(),

                    id = workItem.Id.Value,
                    title = workItem.Fields[CONST_SYSTEM_TITLE].ToString(),
                    state = workItem.Fields["System.State"].ToString(),
                    areaPath = workItem.Fields["System.AreaPath"].ToString(),
                    iteration = workItem.Fields["System.IterationPath"].ToString(),
                    links = new HorizontalMatrixDataSource()
                };

                // The default list is built first and then replaced, so a null hmCustomField still
                // yields the standard system fields.
                List<string> customFields = new List<string>()
                {
                    "System.Id",
                    "System.State",
                    CONST_SYSTEM_TITLE,
                    "System.AreaPath",
                    "System.IterationPath",
                    "System.WorkItemType"
                };

                ////selected or custom field
                if (hmCustomField != null)
                {
                    customFields = hmCustomField.CustomFields;
                }

                //other custom field
                hmWiModel.customFields = GetHorizontalCustomFields(workItem, workItemFields, customFields, dateTimeFormat, tzoffset, isTimeStampShow);
            }
            catch (Exception ex)
            {
            }

            return hmWiModel;
        }

        /// <summary>
        /// Unlike the type-based overload, the model's wiType carries the query's label and not the
        /// work item's type, so rows are grouped under the query that produced them. As in the
        /// overload above, exceptions make it return null or a partly filled model.
        /// </summary>
        public HorizontalMatrixWIModel ConvertToHorizontalMatrixWIModelQueryBasedType(WorkItem workItem,
            List<WorkItemField> workItemFields, HorizontalMatrixQueryBasedTypeField hmCustomField = null, string dateTimeFormat = null, float tzoffset = 0.0f, bool isTimeStampShow = true)
        {
            if (workItem == null)
            {
                return null;
            }

            HorizontalMatrixWIModel hmWiModel = null;
            try
            {
                hmWiModel = new HorizontalMatrixWIModel
                {
                    wiType = hmCustomField.QueryLabel,

                    id = workItem.Id.Value,
                    title = workItem.Fields[CONST_SYSTEM_TITLE].ToString(),
                    state = workItem.Fields["System.State"].ToString(),
                    areaPath = workItem.Fields["System.AreaPath"].ToString(),
                    iteration = workItem.Fields["System.IterationPath"].ToString(),
                    links = new HorizontalMatrixDataSource()
                };

                // This overload also falls back to the standard six system fields when no
                // custom-field configuration is given.
                List<string> customFields = new List<string>()
                {
                    "System.Id",
                    "System.State",
                    CONST_SYSTEM_TITLE,
                    "System.AreaPath",
                    "System.IterationPath",
                    "System.WorkItemType"
                };

                ////selected or custom field
                if (hmCustomField != null)
                {
                    customFields = hmCustomField.CustomFields;
                }

                //other custom field
                hmWiModel.customFields = GetHorizontalCustomFields(workItem, workItemFields, customFields, dateTimeFormat, tzoffset);
            }
            catch (Exception ex)
            {
            }

            return hmWiModel;
        }
        #endregion
    }
}
