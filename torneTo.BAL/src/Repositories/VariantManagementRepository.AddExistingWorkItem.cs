/*
 * Adds a batch of existing work items, each either live or pinned to a revision or update, under a
 * context section of a version package, then rebuilds the affected document sections. The input is
 * checked and de-duplicated first. Live items are then fetched in one call and pinned items one at
 * a time, along with test case details where the type is "Test Case". Each item is matched to a
 * template node, checked against the package's existing links and, for live-to-live pairs, linked
 * on the server. It is then added to the in-memory package as a root item or a link. The package
 * is locked, saved, optionally propagated and passed to the live generator, whose sections are
 * returned sorted.
 */
using torneTo.BAL.Models.VariantManagement;
using torneTo.Web.Common;
using Microsoft.VisualStudio.Services.Common;
using torneTo.Web.Common.Utility;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharpToken;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Security;
using System.Xml;
using Integration.Mongo.RevisionLink;
using static System.Net.Mime.MediaTypeNames;
using System.CodeDom.Compiler;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Repository containing business logic and direct repository interaction methods for smart docs generator functionality
    /// </summary>
    public partial class VariantManagementRepository : IContentModel, ISaveAsTemplateComponent, IVersionManagement, IRollback, IIndexableMongoMeta, ISyncToSourceControl
    {
        #region Private Methods

        /// <summary>
        /// Function to add existing Work Item of any type to package supported by working package
        /// </summary>
        /// <param name="contextSmartDocsSection">SmartDocs section in context for which operation is taking place</param>
        /// <param name="revWorkItemInfos">Work Item Info in Array types containing Work Item ID, Rev and Type.</param>
        /// <param name="columns">Columns determines all the properties of all the workitems that will be part of generated smartDocs. This will include every workitem of context workitem and all the workitems where context workitem is one of the link.</param>
        /// <param name="wiLinkComment">Work Item link comment in string format.</param>
        /// <param name="lastContextIndex">single Index in inter comma separated in string format.</param>
        /// <param name="wasContextLastChildOfParent">Bool depending on context of workitem in smartDocshierarchy.</param>
        /// <param name="firePropagationEvent">Boolean value to check that propagate should comes in action or not.</param>
        /// <returns>Returns Array of smartdocs sections in live format.</returns>
        private SmartDocsSectionCollection AddExistingWorkItemCore(SmartDocsSection contextSmartDocsSection, RevWorkItemInfo[] revWorkItemInfos, SmartDocDisplayPropsCollection columns, String wiLinkComment = null, int lastContextIndex = -1,  bool? wasContextLastChildOfParent = null, bool firePropagationEvent = false, float tzOffset = 0f)
        {

            // The start and end log calls must stay paired: the catch block logs the end itself
            // before rethrowing, and the normal path logs it just before returning.
            DebugLogger.LogStart(typeof(VariantManagementRepository).Name, MethodBase.GetCurrentMethod().Name);
            #region Variable and Paramter Declaration

            // Starts empty and is filled only after the package has been saved and the generator
            // has run, so any exception before that leaves nothing to return.
            SmartDocsSectionCollection finalSection = new SmartDocsSectionCollection();
            // Any exception in the block is logged and rethrown unchanged. Changes already made in
            // memory to the package or context tag, and server links created earlier in the loop,
            // are not undone here.
            try
            {
                //Check User did not enter revision work item info
                EnumerableExtensions.ForEach(revWorkItemInfos, (info) =>
                {
                    // Each info must name a pinned state (a revision or an update id other than
                    // -1) or be live. For example, Rev -1, UpdateId -1 and IsLive false fails here
                    // and aborts the whole batch before any fetch.
                    if (info.WorkItemRev == -1 && info.WorkItemUpdateId == -1 && !info.IsLive)
                        throw new Exception("Either (Revision ID & AsOfDate) or isLive set to True is required to continue operation.");

                    // A live item may not also carry a revision or update id. For example, IsLive
                    // true with Rev 5 is rejected, so live and pinned requests never mix in one
                    // entry.
                    if (info.IsLive)
                        if (info.WorkItemRev != -1 || info.WorkItemUpdateId != -1)
                            throw new Exception("Locked Work Item data not allowed when live is set to true.");

                    // The return only ends this lambda's pass for the current info. The validation
                    // loop continues with the next entry.
                    return;
                });


                // The tag carries the package id, the context's own work item info, the root flag
                // and the child counter that this method updates.
                RevSmartSectionTag contextSectionTag = contextSmartDocsSection.TagSection;
                if (contextSectionTag == null)
                    throw new Exception("Context section tag not found.");


                // Fetches the context work item as a single-element array and takes element 0. The
                // null check below therefore covers only a result that is not an IServerElement,
                // not an empty array.
                IServerElement contextWorkItemRefreshed = mPersistenceServer.ServerElements.Get(new int[] { contextSmartDocsSection.Id }, true, true, true, null, false, true)[0] as IServerElement;
                if (contextWorkItemRefreshed == null)
                    throw new Exception($"Failed to get context WorkItem with ID: {contextSmartDocsSection.Id}");

                // Only a live, non-root context is refreshed here. A pinned context keeps the
                // state it was fetched at, and the package root has no work item info of its own
                // to check.
                if (!contextSectionTag.IsPackageRoot)
                {
                    if (contextSectionTag.WorkItemInfo.IsLive == true)
                    {
                        contextWorkItemRefreshed.Refresh();
                    }
                }

                // Maps each input info to its fetched element. It is filled in a third pass so
                // that the order of the input array is kept for the per-item loop below.
                Dictionary<RevWorkItemInfo, IServerElement> linkedServerElements = new Dictionary<RevWorkItemInfo, IServerElement>();
                // Collects the test case details of the linked items, matched by work item id in
                // the third pass. It is searched again when the saved field values are built.
                TestCaseDetailedCollection linkedTestCaseDetailedInfos = new TestCaseDetailedCollection();



                // Live ids are fetched together in one batch call. A repeated id is rejected below
                // rather than merged.
                List<Int32> liveWorkIdsToGet = new List<Int32>();
                // Pinned requests are keyed by the triple (id, revision, update id). The same id
                // at two different revisions is allowed, but an identical triple is a duplicate.
                List<Tuple<Int32, Int32, Int32>> revWorkIdsToGet = new List<Tuple<Int32, Int32, Int32>>();

                //Check for duplicates and live/revision work items
                EnumerableExtensions.ForEach(revWorkItemInfos, (info) =>
                {
                    if (info.IsLive)
                    {
                        // List.Contains makes this check linear per item, which is fine for the
                        // small selections this method receives. It throws on the second
                        // occurrence of any live id.
                        if (liveWorkIdsToGet.Contains(info.WorkItemId))
                            throw new Exception($"Duplicate live Work Item ID: {info.WorkItemId} found in input.");

                        liveWorkIdsToGet.Add(info.WorkItemId);
                    }
                    else
                    {
                        // Find returns null when no equal triple exists yet. In that case the
                        // triple is recorded, otherwise the duplicate aborts the call.
                        if (revWorkIdsToGet.Find((tuple) =>
                        {
                            return tuple.Item1 == info.WorkItemId && tuple.Item2 == info.WorkItemRev && tuple.Item3 == info.WorkItemUpdateId;
                        }) == null)
                            revWorkIdsToGet.Add(new Tuple<int, int, int>(info.WorkItemId, info.WorkItemRev, info.WorkItemUpdateId));
                        else
                            throw new Exception($"Duplicate Work Item ID: {info.WorkItemId} with Revision: {info.WorkItemRev} and Update ID: {info.WorkItemUpdateId} found in input.");
                    }
                });








                // Here we will have two different type of workitem objects as live work items and
                // revision/update based workitems are not same in structure. So we will get work items
                // one by one and then process later after getting from server

                Dictionary<Int32, IServerElementBase> liveWorkItems = new Dictionary<Int32, IServerElementBase>();
                // Keyed by the same Tuple instances held in revWorkIdsToGet. Tuple also compares
                // by value, so the lookup in the third pass matches either way.
                Dictionary<Tuple<Int32, Int32, Int32>, IServerElementBase> asOfWorkItems = new Dictionary<Tuple<Int32, Int32, Int32>, IServerElementBase>();

                //Work items list to get workitemattachment file id
                List<Int32> testCaseLiveWiToGet = new List<Int32>();
                // Kept parallel to testCaseLiveWiToGet: position i holds the revision for the id
                // at position i, and -1 is used for every live entry.
                List<Int32> testCaseLiveWiRevToGet = new List<Int32>();

                // Ids and revisions of pinned test cases, kept parallel in the same way as the
                // live lists.
                List<Int32> testCaseRevWiToGet = new List<Int32>();
                // Holds the pinned revision when it is positive and -1 otherwise, position for
                // position with testCaseRevWiToGet.
                List<Int32> testCaseRevWiRevToGet = new List<Int32>();


                // Both detail collections start empty, so the Find calls in the third pass return
                // null when no test cases were requested.
                TestCaseDetailedCollection testCaseDetailedInfosLive = new TestCaseDetailedCollection();
                TestCaseDetailedCollection testCaseDetailedInfosAsOf = new TestCaseDetailedCollection();



                // Live work items
                if (liveWorkIdsToGet.Count > 0)
                {
                    // A single batch fetch for every live id. Each returned element is indexed by
                    // its own Id, which is what the third pass looks up.
                    var wisLive = mPersistenceServer.ServerElements.Get(liveWorkIdsToGet.ToArray(), true, true, true);
                    EnumerableExtensions.ForEach(wisLive, (wi) =>
                    {
                        if (wisLive != null)
                        {
                            // Dictionary.Add would throw if the server returned the same id twice.
                            // Input duplicates have already been rejected above.
                            liveWorkItems.Add(wi.Id, wi);

                            // Only elements whose Type is exactly "Test Case" get detailed test
                            // case info, which later feeds the field values saved for that item.
                            if ((wi as IServerElement).Type == "Test Case")
                            {
                                testCaseLiveWiToGet.Add(wi.Id);
                                // -1 stands for the current revision and keeps the revision list
                                // aligned with the id list.
                                testCaseLiveWiRevToGet.Add(-1);
                            }
                        }
                    });
                    // Test case details are requested only when at least one live test case was
                    // found, which avoids an empty call.
                    if (testCaseLiveWiToGet.Count > 0)
                    {
                        testCaseDetailedInfosLive = mPersistenceServer.ServerElements.GetTestCaseCollection(testCaseLiveWiToGet, testCaseLiveWiRevToGet, true);
                    }
                }


                // Pinned items come back in a different shape from live ones, so they are fetched
                // singly and stored apart in asOfWorkItems.
                if (revWorkIdsToGet.Count > 0)
                {
                    // Shared across lambda calls and overwritten on each tuple. Only its value
                    // within the current iteration is used.
                    IServerElement linkedServerElement = null;
                    // Revision/UpdateID based work items
                    revWorkIdsToGet.ForEach((tuple) =>
                    {
                        // Pinned items are fetched one at a time by id and revision. An item pinned by
                        // its update id alone takes the revision of that update.
                        int revision = tuple.Item2 == -1 ? mPersistenceServer.ServerElements.GetUpdate(tuple.Item1, tuple.Item3).Rev : tuple.Item2;
                        // Fetches the element at the resolved revision. For example, (id 42, rev
                        // -1, update 7) loads revision GetUpdate(42, 7).Rev of item 42.
                        linkedServerElement = mPersistenceServer.ServerElements.Get(tuple.Item1, revision, true, true) as IServerElement;
                        // Stored under the request triple, not the resolved revision, so the third
                        // pass finds it with the caller's original values.
                        asOfWorkItems.Add(tuple, linkedServerElement);

                        // Pinned test cases are collected for detail lookup at their resolved
                        // revision.
                        if (linkedServerElement.Type == "Test Case")
                        {
                            testCaseRevWiToGet.Add(linkedServerElement.Id);
                            // A resolved revision of 0 or less is sent as -1, the same marker the
                            // live path uses.
                            if (revision > 0)
                            {
                                testCaseRevWiRevToGet.Add(revision);
                            }
                            else
                            {
                                testCaseRevWiRevToGet.Add(-1);
                            }
                        }
                        // Runs inside the loop with the lists accumulated so far. The assignment
                        // after the last tuple therefore covers every pinned test case gathered.
                        testCaseDetailedInfosAsOf = mPersistenceServer.ServerElements.GetTestCaseCollection(testCaseRevWiToGet, testCaseRevWiRevToGet, true);

                    });
                }


                // The third pass walks the original input in order and pairs each info with its
                // fetched element and, if any, its test case details.
                EnumerableExtensions.ForEach(revWorkItemInfos, (info) =>
                {
                    TestCaseDetailedInfo tcDetails = null;

                    // A live info is looked up by id alone, because a live entry can never carry a
                    // revision.
                    if (info.IsLive)
                    {
                        // A miss means the batch fetch did not return this id, and the whole
                        // operation stops with that id in the message.
                        if (liveWorkItems.TryGetValue(info.WorkItemId, out IServerElementBase linkedServerElementBase))
                        {
                            linkedServerElements.Add(info, linkedServerElementBase as IServerElement);
                        }
                        else
                        {
                            throw new Exception($"Failed to get live WorkItem with ID: {info.WorkItemId}");
                        }
                        // Non-test-case items simply find nothing here and add no details.
                        tcDetails = testCaseDetailedInfosLive.Find(x => x.TestCaseID.Equals(info.WorkItemId));
                        if (tcDetails != null)
                            linkedTestCaseDetailedInfos.Add(tcDetails);
                    }
                    else
                    {
                        // The triple is found again by value from the input info. It is the same
                        // instance stored as the asOfWorkItems key.
                        Tuple<Int32, Int32, Int32> tuple = revWorkIdsToGet.Find((t) =>
                        {
                            return t.Item1 == info.WorkItemId && t.Item2 == info.WorkItemRev && t.Item3 == info.WorkItemUpdateId;
                        });
                        // A miss here aborts with the id, revision and update id named in the
                        // message.
                        if (asOfWorkItems.TryGetValue(tuple, out IServerElementBase linkedServerElementBase))
                        {
                            linkedServerElements.Add(info, linkedServerElementBase as IServerElement);
                        }
                        else
                        {
                            throw new Exception($"Failed to get revision WorkItem with ID: {info.WorkItemId} with Revision: {info.WorkItemRev} Update ID: {info.WorkItemUpdateId}");
                        }

                        // Details are matched by TestCaseID only. If two pinned revisions of one
                        // test case are requested, the first match found is taken for both.
                        tcDetails = testCaseDetailedInfosAsOf.Find(x => x.TestCaseID.Equals(info.WorkItemId));
                        if (tcDetails != null)
                        {
                            linkedTestCaseDetailedInfos.Add(tcDetails);
                        }
                    }
                });



                //Get details from mongoDb

                Integration.Mongo.RevisionLink.RevModelController targetServerController = new Integration.Mongo.RevisionLink.RevModelController(
                                                                                                        mPersistenceServer.TfsLoggedInUserInfo,
                                                                                                        Guid.Parse(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()),
                                                                                                        string.Empty, string.Empty, string.Empty, string.Empty
                                                                                                   );
                //Get Version Package Info
                var packageInfoOR = targetServerController.GetVersionPackage(null, null, contextSectionTag.PackageId);
                // Three checks must pass before anything is written: the lookup succeeded, its tag
                // is a RevVersionPackage, and the package is not locked.
                if (packageInfoOR.OperationStatus != OperationStatusTypes.Success)
                    throw new Exception("Failed to get Version Package ID: " + contextSectionTag.PackageId);

                RevVersionPackage package = packageInfoOR.Tag as RevVersionPackage;
                if (package == null)
                    throw new Exception("Unable to find Version Package with ID: " + contextSectionTag.PackageId);

                // A locked package aborts the call here. Nothing has been linked or written to the
                // package yet at this point.
                if (package.Locked)
                    throw new Exception("Package with ID: " + contextSectionTag.PackageId + " is locked.");


                //Get Smardocs Template
                var template = VariantManagementUtility.GetSmartDocsTemplate(mPersistenceServer, package.Template, package.Id, targetServerController);
                // The template supplies the alternate link types, the numbering used by the
                // generator and the node names passed to LockRevWorkItems.
                if (template == null)
                    throw new Exception("Failed to get template: " + package.Template);

                // Split on commas only. Each entry is used as-is, both as a link name compared
                // with existing server links and as a type to create.
                string[] alternateLinkTypes = template.AlternateLinkType.Split(',');




                // Propagation is deferred until the package has been saved successfully. Each
                // entry pairs the added item with the link type it was given.
                List<Tuple<RevWorkItemInfo, String>> propagationEvents = new List<Tuple<RevWorkItemInfo, string>>();
                List<RevLink> packageRevLinks = new List<RevLink>();
                // The context's current linked items in the package, read once before the loop.
                // The duplicate check below compares every incoming item against this snapshot.
                RevLinksDTO packageRevLinksDTO = GetLinkedWorkItemsInPackageCore(contextSmartDocsSection);
                List<SmartDocsGeneratorItem> nextGenIterationItems = new List<SmartDocsGeneratorItem>();
                // Running child index for new sections. It starts at the caller's index and is
                // resolved from the child count on first use when negative.
                int nextLastContextChildIndex = lastContextIndex;



                // Both collections are created empty and passed to LockRevWorkItems. They are read
                // again afterwards for the column fill.
                Dictionary<Int32, IServerElement> dependentWis = new Dictionary<int, IServerElement>();
                TestCaseDetailedCollection dependentTestCaseDetailedInfo = new TestCaseDetailedCollection();

                // Only items matched to a template node are recorded here. Unmatched items added
                // in the else branch are not passed on for locking.
                Dictionary<RevWorkItemInfo, SmartDocsTemplateItem> actualSmartDocsTemplateItems = new Dictionary<RevWorkItemInfo, SmartDocsTemplateItem>();



                // Iterates the dictionary built in input order. Each element either goes through
                // the matched-template path or the unmatched fallback path.
                foreach (RevWorkItemInfo info in linkedServerElements.Keys)
                {
                    SmartDocsTemplateItem selectedSmartDocsTemplateItem = null;
                    IServerElement linkedServerElement = linkedServerElements[info];
                    Boolean foundInSmartDocsHierarchy = true;

                    //Check if it is WI-Type Change 
                    bool isWiTypeChange = (info.Type != null && info.Type != linkedServerElement.Type);

                    // A recursive node whose type matches the element reuses the context's own
                    // node. Otherwise the first child node whose wiType equals the element's type
                    // is taken.
                    if (contextSmartDocsSection.SectionHierarchy.isRecursive && contextSmartDocsSection.SectionHierarchy.wiType == linkedServerElement.Type)
                        selectedSmartDocsTemplateItem = contextSmartDocsSection.SectionHierarchy;
                    else if (contextSmartDocsSection.SectionHierarchy.links != null)
                        selectedSmartDocsTemplateItem = contextSmartDocsSection.SectionHierarchy.links.Find(item => item.wiType == linkedServerElement.Type);


                    // With no matching node the item goes to the fallback branch, where it is
                    // stored without field values and linked as a child.
                    if (selectedSmartDocsTemplateItem == null)
                        foundInSmartDocsHierarchy = false;

                    if (foundInSmartDocsHierarchy)
                    {
                        // This is null for anything other than a test case. The utility receives
                        // it together with the node's display props to choose which fields to
                        // save.
                        TestCaseDetailedInfo tcdInfo = linkedTestCaseDetailedInfos.Find(x => x.TestCaseID.Equals(linkedServerElement.Id));
                        RevWorkItemInfo contextRevWorkItemInfo = contextSectionTag.WorkItemInfo;

                        //Incoming work item details
                        RevWorkItemInfo incomingRevWorkItemInfo = new RevWorkItemInfo
                        {
                            WorkItemId = linkedServerElement.Id,
                            Type = linkedServerElement.Type,
                            WorkItemRev = linkedServerElement.Rev,
                            WorkItemUpdateId = (info.IsLive == true ? linkedServerElement.UpdateId : info.WorkItemUpdateId),
                            IsLive = info.IsLive,
                            FieldValues = new torneTo.Web.Common.Entities.RevisionLink.RevWorkItemFieldValues
                            {
                                Fields = VariantManagementUtility.GetWorkItemFieldsToSave(mRevWiFieldsDetailMode, linkedServerElement, selectedSmartDocsTemplateItem.displayProps, tcdInfo)
                            },
                            ParentPath = contextRevWorkItemInfo.Path,
                            SmartDocsIndex = lastContextIndex,
                            IsWiTypeChange = isWiTypeChange,
                            WorkItemTypeExistInTemplate = info.WorkItemTypeExistInTemplate,
                        };



                        // This check runs before any server link is created for the current item,
                        // but after earlier items in the batch may already have been linked.
                        Boolean alreadyExists = false;

                        // Uses RevWorkItemInfo.Equals against each item already linked under the
                        // context. Any single match throws for the whole call.
                        packageRevLinksDTO.LinkedWorkItems.ForEach(tuple =>
                        {
                            if (tuple.Item1.Equals(incomingRevWorkItemInfo))
                                alreadyExists = true;
                        });

                        if (alreadyExists)
                            throw new Exception($"Link between Context Work Item and Selected Work Item already exists on same level in package.");

                        // The template's first link type is used, or empty when the node lists
                        // none. An empty value switches the live linking below to the alternate
                        // types.
                        string newWiLinkType = (selectedSmartDocsTemplateItem.linkTypes == null || selectedSmartDocsTemplateItem.linkTypes.Count == 0 ? string.Empty : selectedSmartDocsTemplateItem.linkTypes.FirstOrDefault());

                        // A server link is ensured only when both the context and the incoming
                        // item are live and the context is not the package root. Pinned pairs are
                        // recorded in the package only.
                        if (!contextSectionTag.IsPackageRoot && contextSectionTag.WorkItemInfo.IsLive && info.IsLive)
                        {
                            // For error during continous change in wis version in package
                            contextWorkItemRefreshed.Refresh();
                            bool isLinked = false;


                            if (String.IsNullOrEmpty(newWiLinkType))
                            {
                                // The alternate types are tried in template order. The first type
                                // that already links the two items, or whose creation succeeds,
                                // wins.
                                foreach (string type in alternateLinkTypes)
                                {
                                    // An exception for one type is logged and the next type is
                                    // tried. Only the outcome after all types decides whether the
                                    // call fails.
                                    try
                                    {
                                        // An existing related link of this type to the same item
                                        // counts as linked, so no second link is created.
                                        for (int linkIndex = 0; linkIndex < contextWorkItemRefreshed.Links.Count; linkIndex++)
                                        {
                                            if (contextWorkItemRefreshed.Links[linkIndex] is IServerElementRelatedLink relLink)
                                            {
                                                if (relLink.RelatedWorkItemId == linkedServerElement.Id && relLink.Name == type)
                                                {
                                                    newWiLinkType = type;
                                                    isLinked = true;
                                                    break;
                                                }
                                            }
                                        }
                                        // The break in the scan leaves only the inner for loop.
                                        // This check then stops trying further types.
                                        if (isLinked)
                                            break;
                                        // An empty comment is used when the caller passed none.
                                        string comment = String.Empty;
                                        if (!String.IsNullOrEmpty(wiLinkComment))
                                        {
                                            comment = wiLinkComment;
                                        }
                                        // The result goes into packageInfoOR. A failure from the
                                        // last attempt therefore stays available to the error
                                        // handling below.
                                        packageInfoOR = contextWorkItemRefreshed.CreateLinkToExistingWorkItem(new Int32[] { linkedServerElement.Id },
                                                type, comment, false);
                                        if (packageInfoOR.OperationStatus == OperationStatusTypes.Success)
                                        {
                                            newWiLinkType = type;
                                            isLinked = true;
                                            break;
                                        }
                                    }
                                    catch(Exception e)
                                    {
                                        DebugLogger.LogError(e);
                                    }
                                }
                                
                            }
                            else
                            {
                                // With template link types present, those are tried in order
                                // instead of the alternate list, with the same rule that the first
                                // existing or created link wins.
                                foreach(string type in selectedSmartDocsTemplateItem.linkTypes)
                                {
                                    try
                                    {
                                        for (int linkIndex = 0; linkIndex < contextWorkItemRefreshed.Links.Count; linkIndex++)
                                        {
                                            if (contextWorkItemRefreshed.Links[linkIndex] is IServerElementRelatedLink relLink)
                                            {
                                                if (relLink.RelatedWorkItemId == linkedServerElement.Id && relLink.Name == type)
                                                {
                                                    newWiLinkType = type;
                                                    isLinked = true;
                                                    break;
                                                }
                                            }
                                        }
                                        // Creation is attempted only when the scan found no
                                        // existing link of this type.
                                        if (!isLinked) {
                                            string comment = String.Empty;
                                            if (!String.IsNullOrEmpty(wiLinkComment))
                                            {
                                                comment = wiLinkComment;
                                            }
                                            packageInfoOR = contextWorkItemRefreshed.CreateLinkToExistingWorkItem(new Int32[] { linkedServerElement.Id },
                                                    type, comment, false);
                                            if (packageInfoOR.OperationStatus == OperationStatusTypes.Success)
                                            {
                                                newWiLinkType = type;
                                                isLinked = true;
                                                break;
                                            }
                                        }
                                    }
                                    catch(Exception e)
                                    {
                                        DebugLogger.LogError(e);
                                    }
                                }
                            }
                            // Reaching here means every candidate type failed. Two known error
                            // cases get their own messages, and anything else gets a generic
                            // failure naming both ids.
                            if (!isLinked)
                            {
                                // The message matching CONST_WORKITEM_LINK_EXCEED is reported with
                                // the server message and exception text from the last attempt.
                                if (packageInfoOR.ExceptionObject != null && ((TfsWorkItemException)packageInfoOR.ExceptionObject).ExceptionMessage == CONST_WORKITEM_LINK_EXCEED)
                                    throw new Exception($"Failed to create link with existing Work Item Id: {contextWorkItemRefreshed.Id}, message: '{packageInfoOR.Message}' exception:{((TfsWorkItemException)packageInfoOR.ExceptionObject).ExceptionMessage}");

                                // An Unauthorized link exception is reported with its status name
                                // and message.
                                if (packageInfoOR.ExceptionObject != null && ((TfsWorkItemException)packageInfoOR.ExceptionObject).ExceptionType == LinkExceptionType.Unauthorized)
                                    throw new Exception($"statuscode:'{LinkExceptionType.Unauthorized}' message:{((TfsWorkItemException)packageInfoOR.ExceptionObject).ExceptionMessage}");

                                throw new Exception($"Failed to create link between Context SmartDocs Section(WI): '{contextWorkItemRefreshed.Id}' and New SmartDocs Section(WI): '{linkedServerElement.Id}'.");
                            }
                        }

                        // The package root needs no link type because root items are stored
                        // without a RevLink. Every other context must end up with a type name.
                        if (!contextSectionTag.IsPackageRoot)
                        {
                            // This happens for example when a pinned item is added under a node
                            // without link types: the server step was skipped and the type is
                            // still empty.
                            if (String.IsNullOrEmpty(newWiLinkType))
                            {
                                //Following changes are done to set default link type to "Related"
                                if (alternateLinkTypes.Contains(CONST_RELATED_WI_LINK_TYPE, new StringEqualityComparer(true)))
                                    newWiLinkType = CONST_RELATED_WI_LINK_TYPE;
                                else
                                    throw new Exception($"Failed to decide relation type between WorkItems.");
                            }
                        }

                        // Dictionary.Add throws if an equal RevWorkItemInfo is already present,
                        // for example the same item in an equal state twice.
                        actualSmartDocsTemplateItems.Add(incomingRevWorkItemInfo, selectedSmartDocsTemplateItem);
           
                         

                        RevLink newRevLink = null;

                        //Insert New WI in package
                        if (contextSectionTag.IsPackageRoot)
                        {
                            package.RootItems.Add(incomingRevWorkItemInfo);
                        }
                        else
                        {

                            // Re-sets the same parent path given in the initializer, placing the
                            // item under the context's path.
                            incomingRevWorkItemInfo.ParentPath = contextRevWorkItemInfo.Path;
                            // Each package link gets a fresh GUID as its id and records the
                            // context as source, the new item as target and the chosen link type.
                            newRevLink = new RevLink
                            {
                                Id = Guid.NewGuid().ToString(),
                                FromWorkItem = contextRevWorkItemInfo,
                                ToWorkItem = incomingRevWorkItemInfo,
                                LinkType = newWiLinkType
                            };
                            package.Items.Add(newRevLink);
                        }
                        // Live-to-live links under a non-root context are not queued, since they
                        // were already created on the server above. Every other combination is
                        // queued as a clone of the added item.
                        if (firePropagationEvent)
                        {
                            if (!info.IsLive || !contextSectionTag.WorkItemInfo.IsLive || contextSectionTag.IsPackageRoot)
                                propagationEvents.Add(new Tuple<RevWorkItemInfo, String>(incomingRevWorkItemInfo.Clone() as RevWorkItemInfo, newWiLinkType));
                        }


                        // For example, with lastContextIndex -1 and ChildCount 3, the first new
                        // item gets index 4 and the next gets 5. A non-negative caller index is
                        // used as given.
                        if (nextLastContextChildIndex < 0)
                            nextLastContextChildIndex = contextSectionTag.ChildCount + 1;

                        // Each generator item carries its template node, parent section, parent
                        // link and parent info, so the generator can build the new section without
                        // reading the package again.
                        nextGenIterationItems.Add(new SmartDocsGeneratorItem
                        {
                            CurrentRevWiInfo = incomingRevWorkItemInfo,
                            CurrentSmartDocsTemplateItem = selectedSmartDocsTemplateItem,
                            Index = nextLastContextChildIndex++,
                            ParentSmartDocsSection = contextSmartDocsSection,

                            ParentRevLink = newRevLink,
                            ParentRevWiInfo = contextRevWorkItemInfo,
                            RequireToRefresh = false
                        });

                        // The child count grows by one for each added item, keeping later default
                        // indexes in step. The item is then taken off the package's excluded list.
                        contextSectionTag.ChildCount++;
                        package.RemoveExcludedWorkItem(incomingRevWorkItemInfo);
                    }
                    else
                    {
                        //Incoming work item details
                        RevWorkItemInfo contextWorkItemInfo = contextSectionTag.WorkItemInfo;
                        // Fallback for items with no matching template node. The type is taken
                        // from the caller's info rather than the server, no fields are stored, and
                        // the item is flagged as a type change that is not in the template.
                        var incomingRevWorkItemInfo = new RevWorkItemInfo
                        {
                            WorkItemId = linkedServerElement.Id,
                            Type = info.Type,
                            WorkItemRev = linkedServerElement.Rev,
                            WorkItemUpdateId = (info.IsLive == true ? linkedServerElement.UpdateId : info.WorkItemUpdateId),
                            IsLive = info.IsLive,
                            FieldValues = new torneTo.Web.Common.Entities.RevisionLink.RevWorkItemFieldValues(),
                            ParentPath = contextWorkItemInfo.Path,
                            SmartDocsIndex = lastContextIndex,
                            IsWiTypeChange = true,
                            WorkItemTypeExistInTemplate = false
                        };


                        // The same root-or-link rule as above applies, but the link type here is
                        // always CONST_CHILD_WI_LINK_TYPE and no server link or propagation is
                        // made.
                        RevLink newRevLink = null;

                        //Insert New WI in package

                        if (contextSectionTag.IsPackageRoot)
                        {
                            package.RootItems.Add(incomingRevWorkItemInfo);
                        }
                        else
                        {

                            incomingRevWorkItemInfo.ParentPath = contextWorkItemInfo.Path;
                            newRevLink = new RevLink
                            {
                                Id = Guid.NewGuid().ToString(),
                                FromWorkItem = contextWorkItemInfo,
                                ToWorkItem = incomingRevWorkItemInfo,
                                LinkType = CONST_CHILD_WI_LINK_TYPE
                            };
                            package.Items.Add(newRevLink);
                        }

                        // The same index rule as the matched path applies, so matched and
                        // unmatched items share one running sequence.
                        if (nextLastContextChildIndex < 0)
                            nextLastContextChildIndex = contextSectionTag.ChildCount + 1;

                        // The template node given here is the one selected above, which is null on
                        // this path.
                        nextGenIterationItems.Add(new SmartDocsGeneratorItem
                        {
                            CurrentRevWiInfo = incomingRevWorkItemInfo,
                            CurrentSmartDocsTemplateItem = selectedSmartDocsTemplateItem,
                            Index = nextLastContextChildIndex++,
                            ParentSmartDocsSection = contextSmartDocsSection,

                            ParentRevLink = newRevLink,
                            ParentRevWiInfo = contextWorkItemInfo,
                            RequireToRefresh = false
                        });
                        // Unmatched items also count toward the context's child count.
                        contextSectionTag.ChildCount++;
                    }
                }


                //get locked revisions
                var lockedRevisions = VariantManagementUtility.LockRevWorkItems(
                                        mRevWiFieldsDetailMode,
                                        mPersistenceServer,
                                        actualSmartDocsTemplateItems,
                                        package.Template,
                                        package.PackageVariants,
                                        contextSectionTag.PackageId,
                                        targetServerController,
                                        linkedServerElements.Values.ToArray(),
                                        dependentWis,
                                        dependentTestCaseDetailedInfo
                                        );




                //Add Links and Revised Revision Info to package
                packageRevLinks.AddRange(lockedRevisions.Item1);
                package.Items.AddRange(lockedRevisions.Item1);
                package.PackageVariants.AddRange(lockedRevisions.Item2);


                //Update Package in Version Package in Mongo
                packageInfoOR = mPersistenceServer.VariantManagementPersistence.UpdatePackage(package);
                if (packageInfoOR.OperationStatus != OperationStatusTypes.Success)
                    throw new Exception("Failed to update Version Package ID: " + contextSectionTag.PackageId + ", message: '" + packageInfoOR.Message + "' exception:" + packageInfoOR.ExceptionObject?.Message);

                // Propagation runs only after the save succeeded, once per queued item, using the
                // context's package id and path.
                if (firePropagationEvent)
                {
                    propagationEvents.ForEach(tuple =>
                    {
                        PerformAddPropagation(contextSectionTag.PackageId, contextSectionTag.WorkItemInfo.Path, tuple.Item1, tuple.Item2);
                    });
                }

                //Generate SmartDocs and insert in main collection to return
                SmartDocsGeneratorLive smartDocsGenerator = new SmartDocsGeneratorLive(package, template.Numbering, null, contextSmartDocsSection, null, null, 0f, null, true);
                smartDocsGenerator.NextSetOfGeneratorItems.AddRange(nextGenIterationItems);
                SmartDocsSectionCollection generatedSection = smartDocsGenerator.Execute();


                //Insert Section
                finalSection.AddRange(generatedSection);
                contextSmartDocsSection.TagSection = contextSectionTag;
                // This runs only when the caller said the context was its parent's last child and
                // at least two sections came back. The context's LastChildId is then set to the
                // second section's id.
                if (wasContextLastChildOfParent.HasValue && wasContextLastChildOfParent.Value && generatedSection.Count > 1)
                    contextSmartDocsSection.LastChildId = generatedSection[1].UniqueId;

                // The package is saved a second time, after generation and before the column fill.
                packageInfoOR = mPersistenceServer.VariantManagementPersistence.UpdatePackage(package);
                List<IServerElement> listdependentWisElements = dependentWis.Values.ToList();


                //When New Columns are added , On Add With LIVE then it will fetch exist sections data with only existing columns
                if (finalSection != null && finalSection.Count > 0 && listdependentWisElements.Count > 0 && columns != null && columns.Count > 0)
                    SetColumnsDataInSmartDocsSections(ref finalSection, listdependentWisElements, dependentTestCaseDetailedInfo, listdependentWisElements, dependentTestCaseDetailedInfo, "", 0, columns);



                // The collection is sorted in place before it is returned.
                finalSection.SortEx();

            }
            catch (Exception exc)
            {
                // The exception is logged and rethrown with throw;, which keeps its original stack
                // trace for the caller.
                DebugLogger.LogError(exc);
                DebugLogger.LogEnd(typeof(VariantManagementRepository).Name, MethodBase.GetCurrentMethod().Name);
                throw;
            }
            // The end is logged only on the success path, because the catch block has already
            // logged it before rethrowing.
            DebugLogger.LogEnd(typeof(VariantManagementRepository).Name, MethodBase.GetCurrentMethod().Name);
            return finalSection;
            #endregion
        }

        #endregion Private Methods



    }
}
