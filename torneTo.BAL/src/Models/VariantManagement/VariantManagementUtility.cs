/*
 * Turns a variant package's work items into the data the rest of the variant code works with. It
 * resolves each work item's entry in a Smart Docs template, fetches server elements either by
 * revision or as snapshots by update id, and builds the display fields stored for each one.
 * LockRevWorkItems is the main path: it loads the template, fills in revisions for new items,
 * fetches the elements, and queues one build item per matched element for NetworkBuilder, which
 * returns the created links and package variants. Other helpers remove a link with its descendants
 * from a package, flatten a package into nested SmartReportParam nodes ordered by SmartDocsIndex,
 * and read link types and child types from template items. The methods are static and keep no
 * mutable state of their own; they work on the objects passed in, and several change those objects
 * in place.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Utility;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.RevisionLink;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using torneTo.Web.Persistence;
using Integration.Mongo.RevisionLink;

namespace torneTo.BAL.Models.VariantManagement
{
    internal sealed class VariantManagementUtility
    {
        readonly static bool CONST_SET_UPDATE_ID = Boolean.Parse(ConfigurationManager.AppSettings["VariantPackageManagement.SetWorkItemUpdateID"] ?? "false");

        #region Public Methods

        public VariantManagementUtility()
        {}

        /// <summary>
        /// Collects the id of revLink and then, depth first, every link whose FromWorkItem equals
        /// the ToWorkItem of a link already collected, so removing a link also takes the subtree
        /// below it. linksTraversed is shared by all recursive calls and stops cycles. For links
        /// A(1→2), B(2→3) and C(3→1), starting at A gives [A, B, C]; C's child A is skipped because
        /// it is already traversed. Each id is therefore returned at most once. Callers normally
        /// omit the list; passing one excludes the ids it holds.
        /// </summary>
        public static string[] CollectLinksToRemove(RevVersionPackage versionPackage, RevLink revLink, List<string> linksTraversed = null)
        {
            if (linksTraversed == null)
            {
                linksTraversed = new List<string>();
            }
            if (linksTraversed.Contains(revLink.Id))
            {
                return new string[0];
            }
            // The link is marked before descending, so a cycle that leads back here returns an
            // empty array instead of recursing again.
            linksTraversed.Add(revLink.Id);
            List<string> linksToRemove = new List<string>() { revLink.Id };
            versionPackage.Items.ToList().ForEach(link =>
            {
                if (link.FromWorkItem.Equals(revLink.ToWorkItem) && !linksTraversed.Contains(link.Id))
                {
                    linksToRemove.AddRange(CollectLinksToRemove(versionPackage, link, linksTraversed));
                }
            });
            return linksToRemove.ToArray();
        }

        /// <summary>
        /// Removes every item whose Id is in linkIds, then persists the package through
        /// UpdatePackage and returns its OperationResult. Errors are logged and returned as a
        /// Failed result rather than thrown. The count check fails when linkIds holds an id the
        /// package lacks, holds the same id twice, or when two items share one id. By then the
        /// removal has already happened on the in-memory Items list, so the caller's package object
        /// is changed even when the result is Failed.
        /// </summary>
        public static OperationResult RemoveLinksFromPackage(RevVersionPackage versionPackage, List<string> linkIds, IPersistenceServer persistenceServer)
        {
            var retVal = default(OperationResult);

            DebugLogger.LogStart("VariantManagementRepository", "RemoveLinksFromPackage");
            try
            {
                if (versionPackage.Items.RemoveAll(x => { return linkIds.Contains(x.Id); }) != linkIds.Count)
                {
                    throw new Exception("Not all links are removed from version package.");
                }

                retVal = persistenceServer.VariantManagementPersistence.UpdatePackage(versionPackage);
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                retVal = new OperationResult(OperationStatusTypes.Failed, null, e);
            }
            DebugLogger.LogEnd("VariantManagementRepository", "RemoveLinksFromPackage");

            return retVal;
        }

        /// <summary>
        /// Prepares work items for locking into a package and runs NetworkBuilder over them,
        /// returning the created links together with the package variants. Order matters here:
        /// SetRevIdOfNewLiveWis must run before GetServerElements. Items that are not live and have
        /// neither a revision nor an update id would otherwise make GetServerElements throw.
        /// Passing serverElementsParam skips that fetch. The two caches are handed straight to the
        /// builder. Any exception is logged and rethrown.
        /// </summary>
        public static Tuple<RevLink[], List<RevVariantInfo>> LockRevWorkItems(RevWIFieldsDetailMode revWiFieldsDetailMode, IPersistenceServer persistenceServer, Dictionary<RevWorkItemInfo, SmartDocsTemplateItem> revWorkItemInfos, string templateName, RevVariantInfoCollection existingPackageVariants, string packageId = null, RevModelController revModelController = null, IServerElement[] serverElementsParam=null,Dictionary<int, IServerElement> serverElementsCache=null, TestCaseDetailedCollection testCaseCollectionCache=null)
        {
            DebugLogger.LogStart("VariantManagementUtility", "LockRevWorkItems");

            var createdLinks = new RevLink[0];
            List<RevVariantInfo> packageVariants = new List<RevVariantInfo>();
            try
            {
                // With a packageId, the template is read from, or stored into, the package's
                // record; see GetSmartDocsTemplate.
                var template = GetSmartDocsTemplate(persistenceServer, templateName, packageId, revModelController);

                //To set right rev ids for all the wis we are creating new
                SetRevIdOfNewLiveWis(persistenceServer, revWorkItemInfos.Keys.ToList());
                TestCaseDetailedCollection tcDetailedCollection = new TestCaseDetailedCollection();
                // When fetched here, live and revisioned items go through one GetItems call and
                // snapshotted items through their update ids.
                IServerElement[] servElements = serverElementsParam == null ? GetServerElements(persistenceServer, revWorkItemInfos.Keys.ToList(), ref tcDetailedCollection) : serverElementsParam;

                var revWiInfos = revWorkItemInfos.Keys.ToList();

                // AlternateLinkType is split on commas without trimming, so "A, B" yields "A" and
                // " B". A null value throws before any item is queued.
                string[] wiIdsToCheckForFolderName = template.AlternateLinkType.Split(',');

                // create NetworkBuilder for optimization while creating, locking and getting revisions.
                var builder = new NetworkBuilder(revWiFieldsDetailMode, persistenceServer, wiIdsToCheckForFolderName, existingPackageVariants,serverElementsCache, testCaseCollectionCache, null);

                // Elements with no matching RevWorkItemInfo are skipped, so the builder only sees
                // items the caller listed. Each matched info's Type is overwritten with the
                // server's type, which changes the key object the caller still holds in
                // revWorkItemInfos.
                foreach (var serverElement in servElements)
                {
                    var revInfo = revWorkItemInfos.Keys.ToList().Find(info => info.WorkItemId == serverElement.Id);

                    if (revInfo != null)
                    {
                        revInfo.Type = serverElement.Type;

                        // The IsLive and update id lookups below resolve to the same object as
                        // revInfo. Both searches take the first match by id in the same key order.
                        var templateItem = revWorkItemInfos[revInfo];

                        // Get isLive property of RevWorkInfo
                        var isLive = revWiInfos.Find(wi => wi.WorkItemId == serverElement.Id).IsLive;

                        // Get the update id of RevWorkInfo
                        var updateId = revWiInfos.Find(wi => wi.WorkItemId == serverElement.Id).WorkItemUpdateId;

                        // Each queued item carries the template entry and parent path for its
                        // element. Nothing is built until Execute runs.
                        builder.ProcessingQueue.Enqueue(new NetworkBuildItem()
                        {
                            TemplateItem = templateItem,
                            IsLive = isLive,
                            UpdateId =updateId,
                            ParentPath =revInfo.ParentPath,
                            ServerElement=serverElement
                        });
                    }
                }

                // Execute processes the whole queue and returns the links it created. An exception
                // from it is logged and rethrown by the catch below.
                createdLinks = builder.Execute();

                packageVariants = builder.PackageVariants.ToList();
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                DebugLogger.LogEnd("VariantManagementUtility", "LockRevWorkItems");
                // LogEnd is written on this path too, so start and end entries stay paired before
                // the exception reaches the caller.
                throw;
            }
            DebugLogger.LogEnd("VariantManagementUtility", "LockRevWorkItems");

            return new Tuple<RevLink[], List<RevVariantInfo>>(createdLinks, packageVariants);
        }

        /// <summary>
        /// Finds the template entry for a work item by walking up its parents. With no parent entry
        /// given, an item directly under the package root matches a top-level WIMapping by type.
        /// Otherwise the parent's entry is resolved recursively, and the item is then matched
        /// against it. For example, with mapping Epic → links [Feature], a Feature whose parent is
        /// a root-level Epic resolves Epic first and then Feature. Null comes back when any step
        /// finds nothing.
        /// </summary>
        public static SmartDocsTemplateItem GetSmartDocsTemplateItem(RevVersionPackage versionPackage, SmartDocsTemplate smartDocsTemplate, RevWorkItemInfo revWorkItemInfo, SmartDocsTemplateItem parentSmartDocsTemplateItem = null)
        {
            SmartDocsTemplateItem retVal = null;

            if (parentSmartDocsTemplateItem == null)
            {
                if (revWorkItemInfo.ParentPath == versionPackage.PackageRoot.Path)
                {
                    retVal = smartDocsTemplate.WIMappings.Find(item => item.wiType == revWorkItemInfo.Type);
                }
                else
                {
                    RevWorkItemInfo revParent = GetParentWorkItemInfo(versionPackage, revWorkItemInfo);
                    if (revParent != null)
                    {
                        SmartDocsTemplateItem parentTemplateItem = GetSmartDocsTemplateItem(versionPackage, smartDocsTemplate, revParent);

                        if (parentTemplateItem != null)
                        {
                            retVal = GetSmartDocsTemplateItem(versionPackage, smartDocsTemplate, revWorkItemInfo, parentTemplateItem);
                        }
                    }
                }
            }
            else
            {
                // A recursive entry takes nested items of its own type at any depth, so an Epic
                // under an Epic under an Epic keeps resolving to the same entry.
                if (parentSmartDocsTemplateItem.isRecursive && parentSmartDocsTemplateItem.wiType == revWorkItemInfo.Type)
                {
                    retVal = parentSmartDocsTemplateItem;
                }
                else
                {
                    retVal = parentSmartDocsTemplateItem.links.Find(item => item.wiType == revWorkItemInfo.Type);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Resolves a work item's parent by ParentPath alone. It checks the package root first,
        /// then the root items, then the FromWorkItem of the first link whose source sits at that
        /// path. It returns null for an empty path or when nothing matches. When several items
        /// share a path, the first one found wins.
        /// </summary>
        public static RevWorkItemInfo GetParentWorkItemInfo(RevVersionPackage versionPackage, RevWorkItemInfo revWorkItemInfo)
        {
            RevWorkItemInfo retVal = null;

            if (String.IsNullOrEmpty(revWorkItemInfo.ParentPath))
            {
                return retVal;
            }

            if (revWorkItemInfo.ParentPath == versionPackage.PackageRoot.Path)
            {
                retVal = versionPackage.PackageRoot;
            }
            else
            {
                retVal = versionPackage.RootItems.Find(info => info.Path == revWorkItemInfo.ParentPath);

                if (retVal == null)
                {
                    RevLink link = versionPackage.Items.Find(l => l.FromWorkItem.Path == revWorkItemInfo.ParentPath);

                    if (link != null)
                    {
                        retVal = link.FromWorkItem;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns null on any failure: the error is logged, and the call pauses 500 ms and then
        /// returns no date, so callers cannot take a failure for a real date.
        /// </summary>
        public static DateTime? GetAsofDateTime(IPersistenceServer persistenceServer, int workItemId, int updateId, int revisionId)
        {
            DateTime? asOfDateTime = null;

            try
            {
                UpdateInfo revInfo = persistenceServer.ServerElements.GetUpdate(workItemId, updateId);

                // A RevisedDate in year 9999, or in 1990 or earlier, counts as no real date, so
                // the code falls back to the revision itself. A missing update is instead raised
                // as an error for the catch below.
                if (revInfo == null || revInfo.RevisedDate.Year == 9999 || revInfo.RevisedDate.Year <= 1990)
                {
                    if (revInfo == null)
                    {
                        throw new Exception(string.Format("Invalid Update ID '{0}' for Work Item ID '{1}'", updateId, workItemId));
                    }

                    IServerElementBase[] wis = persistenceServer.ServerElements.GetItems(new int[1] { workItemId }, new int[1] { revisionId }, true, false);

                    // An empty result or a null first element means the revision could not be
                    // read, which is treated as an error.
                    if (wis.Length > 0 && wis[0] != null)
                    {
                        IServerElement wi = (IServerElement)wis[0];
                        // From the revision, RevisedDate is used when it is a real date; otherwise
                        // ChangedDate is used, with no range check.
                        asOfDateTime = (wi.RevisedDate.Year == 9999 || wi.RevisedDate.Year <= 1990) ? wi.ChangedDate : wi.RevisedDate;
                    }
                    else
                    {
                        throw new Exception(string.Format("Failed to get revision on Revision ID '{0}' for Work Item ID '{1}'", revisionId, workItemId));
                    }
                }
                else
                {
                    asOfDateTime = revInfo.RevisedDate;
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                Thread.Sleep(500);
            }

            return asOfDateTime;
        }

        /// <summary>
        /// Chooses which fields to store for an element by mode. Template uses the template's
        /// display props, and Server uses every field visible on the UI. DocumentRoot, or any other
        /// value, keeps only Title and Description. testCaseDetailedInfo is passed on only in
        /// Template mode.
        /// </summary>
        public static List<RevDisplayProp> GetWorkItemFieldsToSave(RevWIFieldsDetailMode revWiFieldsDetailMode, IServerElement serverElement, SmartDocDisplayPropsCollection templateDisplayProps, TestCaseDetailedInfo testCaseDetailedInfo=null)
        {
            var retVal = new List<RevDisplayProp>();

            switch (revWiFieldsDetailMode)
            {
                case RevWIFieldsDetailMode.Template:
                    retVal = GetWorkItemFieldsByMetaTemplate(serverElement, templateDisplayProps, testCaseDetailedInfo);
                    break;
                case RevWIFieldsDetailMode.Server:
                    retVal = GetWorkItemFieldsByProcessTemplate(serverElement);
                    break;
                case RevWIFieldsDetailMode.DocumentRoot:
                default:
                    retVal = new List<RevDisplayProp>()
                    {
                        new RevDisplayProp()
                        {
                            Type="String",
                            Value=serverElement.Title,
                            Label="Title",
                            Name="Title",
                            ReferenceName="System.Title"
                        },
                        new RevDisplayProp()
                        {
                            Type="Html",
                            Value=serverElement.Description,
                            Label="Description",
                            Name="Description",
                            ReferenceName="System.Description"
                        }
                    };
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Builds display props from the template's list, reading each value from the element's
        /// field with the same ReferenceName. Template entries that are null, or whose field the
        /// element lacks, are skipped. Title and Description are appended afterwards when no prop
        /// already has that Name, so the result always contains both.
        /// </summary>
        public static List<RevDisplayProp> GetWorkItemFieldsByMetaTemplate(IServerElement serverElement, SmartDocDisplayPropsCollection templateDisplayProps, TestCaseDetailedInfo testCaseDetailedInfo=null)
        {
            List<RevDisplayProp> retVal = new List<RevDisplayProp>();

            // templateDisplayProps can be null if the template item mapping is invalid.
            if (templateDisplayProps != null)
            {
                templateDisplayProps.ForEach(props =>
                {
                    // Only the field's existence is checked. A field that exists with a null value
                    // still yields a prop whose Value is null.
                    if (props != null && serverElement.Properties[props.ReferenceName] != null)
                    {
                        object value = serverElement.Properties[props.ReferenceName].Value;
                        RevDisplayProp prop = new RevDisplayProp()
                        {
                            Name = props.Name,
                            Label = props.Label,
                            ReferenceName = props.ReferenceName,
                            Type = props.Type,
                            Value = value != null ? value.ToString() : null
                        };

                        // Steps and Parameters are replaced with generated HTML only when detailed
                        // test case info is supplied; otherwise their raw server value is kept.
                        if (testCaseDetailedInfo != null)
                        {
                            if (prop.ReferenceName == "Microsoft.VSTS.TCM.Steps")
                            {
                                prop.Value = CommonUtility.GetHtmlOfTestCaseField(testCaseDetailedInfo);
                            }
                            else if (prop.ReferenceName == "Microsoft.VSTS.TCM.Parameters")
                            {
                                prop.Value = CommonUtility.GenerateHtmlOfTestCaseParameterField(testCaseDetailedInfo);
                            }
                        }

                        // An empty or null DateTime value becomes an empty string. Otherwise the
                        // raw field value, not its string, is converted. The Kind of the result
                        // decides, through GetIsDateToUtcApplyValue, whether it is shifted to UTC
                        // first. Either way it is written with the invariant culture, which
                        // matches the InvariantCulture parse in
                        // UpdateDateTimePropValueToFormattedValue.
                        if (prop.Type == "DateTime")
                        {
                            if (string.IsNullOrEmpty(prop.Value))
                            {
                                prop.Value = string.Empty;
                            }
                            else
                            {
                                DateTime originalDateTime = Convert.ToDateTime(value);
                                if(CommonUtility.GetIsDateToUtcApplyValue(originalDateTime.Kind))
                                {
                                    prop.Value = originalDateTime.ToUniversalTime().ToString(CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    prop.Value = originalDateTime.ToString(CultureInfo.InvariantCulture);
                                }
                            }
                        }
                        retVal.Add(prop);
                    }
                });
            }

            // The fallback checks Name, not ReferenceName. A template prop bound to System.Title
            // under another Name therefore still lets a second Title prop be added.
            if (retVal.Find(prop => prop.Name == "Title") == null)
            {
                retVal.Add(new RevDisplayProp()
                {
                    Type = "String",
                    Value = serverElement.Title,
                    Label = "Title",
                    Name = "Title",
                    ReferenceName = "System.Title"
                });
            }

            if (retVal.Find(prop => prop.Name == "Description") == null)
            {
                retVal.Add(new RevDisplayProp()
                {
                    Type = "Html",
                    Value = serverElement.Description,
                    Label = "Description",
                    Name = "Description",
                    ReferenceName = "System.Description"
                });
            }
            return retVal;
        }

        /// <summary>
        /// Copies every field the element reports as visible on the UI, taking the label from
        /// GetLabelOfField and the type from the field. Values are turned into strings, and a null
        /// value stays null. Title and Description are then added when no copied field has that
        /// Name.
        /// </summary>
        public static List<RevDisplayProp> GetWorkItemFieldsByProcessTemplate(IServerElement serverElement)
        {
            var retVal = new List<RevDisplayProp>();

            //get all the properties from the process work item fields that are visible on the UI.
            serverElement.Properties.ToList().ForEach(prop =>
            {
                if (serverElement.CheckVisibleOnUI(prop.ReferenceName))
                {
                    var retProp = new RevDisplayProp()
                    {
                        Name = prop.Name,
                        Label = serverElement.GetLabelOfField(prop.ReferenceName),
                        ReferenceName = prop.ReferenceName,
                        Type = prop.FieldType,
                        Value = serverElement.Properties[prop.ReferenceName].Value?.ToString()
                    };

                    retVal.Add(retProp);
                }
            });

            if (retVal.Find(prop => prop.Name == "Title") == null)
            {
                retVal.Add(new RevDisplayProp()
                {
                    Type = "String",
                    Value = serverElement.Title,
                    Label = "Title",
                    Name = "Title",
                    ReferenceName = "System.Title"
                });
            }

            if (retVal.Find(prop => prop.Name == "Description") == null)
            {
                retVal.Add(new RevDisplayProp()
                {
                    Type = "Html",
                    Value = serverElement.Description,
                    Label = "Description",
                    Name = "Description",
                    ReferenceName = "System.Description"
                });
            }

            return retVal;
        }

        /// <summary>
        /// Fetches server elements for the given infos and returns detailed test case data through
        /// the ref parameter, which is assigned only on success. Items that are live or carry a
        /// positive revision are loaded in one GetItems call, deduplicated by WorkItemId. Items
        /// with only an update id are loaded as snapshots, one task each, without deduplication. An
        /// item with none of these throws. The result lists snapshots first in input order, then
        /// live items in the order GetItems returns them. Errors are logged and rethrown.
        /// </summary>
        public static IServerElement[] GetServerElements(IPersistenceServer persistenceServer, List<RevWorkItemInfo> wiInfos, ref TestCaseDetailedCollection testCaseDetailedInfosToRet)
        {
            IServerElement[] retVal = null;
            DebugLogger.LogStart("VariantManagementRepository", "GetServerElements");

            try
            {
                List<IServerElement> serverElements = new List<IServerElement>();
                TestCaseDetailedCollection testCaseDetailedInfos = new TestCaseDetailedCollection();

                // Segregate Live WIs and Snapshotted WIs
                List<RevWorkItemInfo> liveWorkItemInfos = new List<RevWorkItemInfo>();
                List<RevWorkItemInfo> snapshottedWorkItemInfos = new List<RevWorkItemInfo>();

                foreach (var itemInfo in wiInfos)
                {
                    // The revision path takes precedence: an item with a positive WorkItemRev is
                    // fetched by revision even when it also has an update id. Only the first info
                    // per WorkItemId is kept on this path.
                    if (itemInfo.IsLive || itemInfo.WorkItemRev > 0)
                    {
                        if (liveWorkItemInfos.Find(info => info.WorkItemId == itemInfo.WorkItemId) == null)
                        {
                            liveWorkItemInfos.Add(itemInfo);
                        }
                    }
                    else if (itemInfo.WorkItemUpdateId != -1)
                    {
                        snapshottedWorkItemInfos.Add(itemInfo);
                    }
                    else
                    {
                        throw new Exception("Invalid work item information found.");
                    }
                }

                var tasks = new List<Task<IServerElement>>();

                if (snapshottedWorkItemInfos.Count > 0)
                {
                    var testCaseWiGet = new List<int>();
                    var testCaseRevGet = new List<int>();

                    //take tasks for snapshotted wis
                    snapshottedWorkItemInfos.ForEach(wiInfo =>
                    {
                        // Tasks are created unstarted and run later through RunTaskPool. Each
                        // resolves the update id to a revision, throws for an unknown update, and
                        // loads that revision.
                        tasks.Add(new Task<IServerElement>(() =>
                        {
                            UpdateInfo uinfo = persistenceServer.ServerElements.GetUpdate(wiInfo.WorkItemId, wiInfo.WorkItemUpdateId);

                            if (uinfo == null)
                            {
                                throw new Exception(string.Format("Invalid Update ID '{0}' for Work Item ID '{1}'", wiInfo.WorkItemUpdateId, wiInfo.WorkItemId));
                            }
                            return (IServerElement)persistenceServer.ServerElements.Get(wiInfo.WorkItemId, uinfo.Rev, true, false);

                        }));

                        // Type is read before any fetch, so it must already be set on the info for
                        // test case details to be gathered.
                        if (wiInfo.Type == "Test Case")
                        {
                            testCaseWiGet.Add(wiInfo.WorkItemId);

                            // The snapshot's update ID is turned into a revision here, so the
                            // test case details match the snapshot revision.
                            UpdateInfo testCaseUpdate = persistenceServer.ServerElements.GetUpdate(wiInfo.WorkItemId, wiInfo.WorkItemUpdateId);
                            // An unknown update is passed on as revision -1 here rather than
                            // failing; the snapshot task for the same item throws for it.
                            int rev = testCaseUpdate == null ? -1 : testCaseUpdate.Rev;

                            testCaseRevGet.Add(rev);
                        }
                    });

                    // Test case details for all snapshotted test cases are requested in one call,
                    // before the element tasks run.
                    TestCaseDetailedCollection testCaseDetailedInfoCollection = persistenceServer.ServerElements.GetTestCaseCollection(testCaseWiGet, testCaseRevGet, true);

                    if (testCaseDetailedInfoCollection != null && testCaseDetailedInfoCollection.Count > 0)
                    {
                        testCaseDetailedInfos.AddRange(testCaseDetailedInfoCollection);
                    }

                    // Pool task for 50 size
                    CommonUtility.RunTaskPool(tasks.ToArray(), 50).Wait();

                    // Reading Result on a faulted task throws an AggregateException, which the
                    // catch below logs and rethrows.
                    tasks.ForEach(task =>
                    {
                        serverElements.Add(task.Result);
                    });
                }

                if (liveWorkItemInfos.Count > 0)
                {
                    var ids = new int[liveWorkItemInfos.Count];
                    var revs = new int[liveWorkItemInfos.Count];
                    var testCaseWiIds = new List<int>();
                    var testCaseWiRevs = new List<int>();

                    int index = 0;

                    liveWorkItemInfos.ForEach(item =>
                    {
                        // A non-positive revision is sent as -1, the same value
                        // GetTestCaseDetailedInfo uses for live items. ids and revs stay aligned
                        // because ForEach runs in order and index advances once per item.
                        int rev = item.WorkItemRev <= 0 ? -1 : item.WorkItemRev;
                        ids[index] = item.WorkItemId;
                        revs[index++] = rev;

                        if (item.Type == "Test Case")
                        {
                            testCaseWiIds.Add(item.WorkItemId);
                            testCaseWiRevs.Add(rev);
                        }
                    });

                    IServerElementBase[] revisionElementBases = persistenceServer.ServerElements.GetItems(ids, revs, true, false);

                    TestCaseDetailedCollection testCaseDetailedInfoCollection = persistenceServer.ServerElements.GetTestCaseCollection(testCaseWiIds, testCaseWiRevs, true);

                    if (testCaseDetailedInfoCollection != null && testCaseDetailedInfoCollection.Count > 0)
                    {
                        testCaseDetailedInfos.AddRange(testCaseDetailedInfoCollection);
                    }

                    List<IServerElement> revisionElements = new List<IServerElement>();

                    // Each returned element is cast to IServerElement; an element of another kind
                    // throws InvalidCastException.
                    revisionElementBases.ToList().ForEach(ele =>
                    {
                        revisionElements.Add((IServerElement)ele);
                    });

                    serverElements.AddRange(revisionElements);
                }

                retVal = serverElements.ToArray();

                testCaseDetailedInfosToRet = testCaseDetailedInfos;
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                DebugLogger.LogEnd("VariantManagementRepository", "GetServerElements");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetServerElements");
            return retVal;
        }

        /// <summary>
        /// Finds items that are not live and have neither a revision nor an update id. It fetches
        /// their current server state in one call and writes the server's Revision and UpdateId
        /// back into those same info objects, so later steps treat them as revisioned items. The
        /// same WorkItemId appearing twice among them makes Dictionary.Add throw. A null entry in
        /// the result throws, reporting the id at the same position in the requested list.
        /// </summary>
        private static void SetRevIdOfNewLiveWis(IPersistenceServer persistenceServer, List<RevWorkItemInfo> revWorkItemInfos)
        {
            Dictionary<int, RevWorkItemInfo> newLiveWorkItemInfos = new Dictionary<int, RevWorkItemInfo>();

            foreach (var revInfoItem in revWorkItemInfos)
            {
                if (!revInfoItem.IsLive && revInfoItem.WorkItemRev < 1 && revInfoItem.WorkItemUpdateId == -1)
                {
                    newLiveWorkItemInfos.Add(revInfoItem.WorkItemId, revInfoItem);
                }
            }

            if (newLiveWorkItemInfos.Count > 0)
            {
                var ids = new List<int>(newLiveWorkItemInfos.Keys);
                var servElements = persistenceServer.ServerElements.Get(ids.ToArray(), true, false, false);

                int index = 0;
                foreach (var item in servElements)
                {
                    if (item == null)
                    {
                        throw new Exception(string.Format("Work Item with ID: {0} not found.", ids[index]));
                    }

                    // The values written next go into the caller's own info objects, which are
                    // also the keys LockRevWorkItems reads afterwards.
                    IServerElement serverElement = (IServerElement)item;
                    // Updating to the right work item revision info
                    newLiveWorkItemInfos[item.Id].WorkItemRev = serverElement.Revision;
                    newLiveWorkItemInfos[serverElement.Id].WorkItemUpdateId = serverElement.UpdateId;

                    ++index;
                }
            }
        }

        /// <summary>
        /// Loads the package's Smart Docs template. It prefers the copy stored for packageId and
        /// falls back to the template file named by templateName. A template read from file is then
        /// stored for the package, so a later call with the same packageId reads the stored copy.
        /// Without a packageId the file is always used and nothing is stored. A missing file makes
        /// Find return null and the content read throw; like every error here, it is logged and
        /// rethrown.
        /// </summary>
        public static SmartDocsTemplate GetSmartDocsTemplate(IPersistenceServer persistenceServer, string templateName, string packageId = null, RevModelController revModelController = null, ResourceRepository resourceRepository = null)
        {
            SmartDocsTemplate retVal = null;

            DebugLogger.LogStart("VariantManagementRepository", "GetSmartDocsTemplate");
            try
            {
                if (revModelController == null && !String.IsNullOrEmpty(packageId))
                {
                    // A controller is built only when the stored-template lookup needs one.
                    // collectionId must hold a valid Guid, or Guid.Parse throws.
                    revModelController = new RevModelController(persistenceServer.TfsLoggedInUserInfo, Guid.Parse(persistenceServer.ServerSettings.Settings["collectionId"].ToString()));
                }

                // Try to get from the database
                if (!String.IsNullOrEmpty(packageId))
                {
                    var templateResult = revModelController.GetVersionPackageTemplate(packageId);
                    if (templateResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        var template = (templateResult.Tag as RevVersionPackageTemplate);
                        if (template != null && template.Template != null)
                        {
                            retVal = template.Template;
                        }
                    }
                }

                // Get from file
                if (retVal == null)
                {
                    // A caller-supplied repository is used as given; otherwise one is built for
                    // Smart Docs files.
                    if (resourceRepository == null)
                    {
                        resourceRepository = new ResourceRepository(persistenceServer, FileType.SmartDocs.ToString());
                    }

                    string nameOftemplate = Path.GetFileName(templateName);
                    string parentFolder = Path.GetDirectoryName(templateName);

                    // A package's template is a Smart Docs template ("My Templates\Name"). File names
                    // are compared case-insensitively, using ToLower with the current culture.
                    retVal = CommonUtility.Deserialize<SmartDocsFile>(resourceRepository.GetTemplateFiles(FileType.SmartDocs, parentFolder, true, true, false, true).Find(file => file.Name.ToLower() == nameOftemplate.ToLower()).FileContent).Template;

                    // revModelController is always set here when packageId is non-empty, because
                    // it was created above if missing.
                    if (!String.IsNullOrEmpty(packageId) && revModelController != null)
                    {
                        var template = new RevVersionPackageTemplate()
                        {
                            PackageId = packageId,
                            Template = retVal
                        };

                        revModelController.AddVersionPackageTemplateContent(template);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                DebugLogger.LogEnd("VariantManagementRepository", "GetSmartDocsTemplate");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetSmartDocsTemplate");
            return retVal;
        }

        /// <summary>
        /// Flattens a package into nested SmartReportParam nodes. The root node carries the package
        /// root's ids, its Links hold the root items, and each of those holds the children built by
        /// ConvertRevLinkToSmartReportLinkRecursively. A null package yields a SmartReportParam
        /// left as constructed. Errors are logged and rethrown.
        /// </summary>
        public static SmartReportParam ConvertVersionPackageToSmartReport(RevVersionPackage revVersionPackage)
        {
            DebugLogger.LogStart("RevModelController", "ConvertVersionPackageToSmartReport");
            var retVal = new SmartReportParam();
            try
            {
                if (revVersionPackage != null)
                {
                    retVal.WorkItemId = revVersionPackage.PackageRoot.WorkItemId;
                    retVal.WorkItemRevisionId = revVersionPackage.PackageRoot.WorkItemRev;
                    retVal.WorkItemUpdateId = revVersionPackage.PackageRoot.WorkItemUpdateId;
                    retVal.IsLive = revVersionPackage.PackageRoot.IsLive;
                    retVal.Links = new List<SmartReportParam>();

                    if (revVersionPackage.RootItems.Count > 0)
                    {
                        // OrderBy is a stable sort, so root items with equal SmartDocsIndex keep
                        // their list order.
                        foreach (RevWorkItemInfo item in revVersionPackage.RootItems.OrderBy(x => x.SmartDocsIndex).ToList())
                        {
                            //Order is important here
                            var rootLink = new SmartReportParam()
                            {
                                WorkItemId = item.WorkItemId,
                                WorkItemRevisionId = item.WorkItemRev,
                                WorkItemUpdateId = item.WorkItemUpdateId,
                                IsLive = item.IsLive,
                                Links = ConvertRevLinkToSmartReportLinkRecursively(item, revVersionPackage)
                            };

                            retVal.Links.Add(rootLink);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                throw;
            }
            DebugLogger.LogEnd("RevModelController", "ConvertVersionPackageToSmartReport");
            return retVal;
        }

        /// <summary>
        /// Builds the child nodes of one work item from the links GetLinksTo returns for it. Each
        /// link's ToWorkItem becomes a child, sorted by that item's SmartDocsIndex, and the method
        /// recurses into it. An item with no links gives an empty list, which ends that branch.
        /// </summary>
        static List<SmartReportParam> ConvertRevLinkToSmartReportLinkRecursively(RevWorkItemInfo revWorkItemInfo, RevVersionPackage versionPackage)
        {
            List<SmartReportParam> retVal = new List<SmartReportParam>();
            DebugLogger.LogStart("RevModelController", "ConvertRevLinkToSmartReportLinkRecursively");
            try
            {
                RevLink[] revLinks = versionPackage.GetLinksTo(revWorkItemInfo);
                if (revLinks.Length > 0)
                {
                    //Order is important here
                    foreach (RevLink link in revLinks.OrderBy(link => link.ToWorkItem.SmartDocsIndex).ToList())
                    {
                        retVal.Add(new SmartReportParam()
                        {
                            WorkItemId = link.ToWorkItem.WorkItemId,
                            WorkItemRevisionId = link.ToWorkItem.WorkItemRev,
                            WorkItemUpdateId = link.ToWorkItem.WorkItemUpdateId,
                            IsLive = link.ToWorkItem.IsLive,
                            Links = VariantManagementUtility.ConvertRevLinkToSmartReportLinkRecursively(link.ToWorkItem, versionPackage)
                        });
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
                throw;
            }
            DebugLogger.LogEnd("RevModelController", "ConvertRevLinkToSmartReportLinkRecursively");
            return retVal;
        }

        /// <summary>
        /// Passes the pairs of integers to the server in one call. With a null server or an empty
        /// list, it returns an empty list without calling.
        /// </summary>
        public static List<WorkItemUpdateIdCollection> GetWorkItemLinksByUpdateId(IPersistenceServer persistenceServer, List<Tuple<int, int>> workItemUpdateIdCollection)
        {
            DebugLogger.LogStart("VariantManagementUtility", "GetWorkItemLinksByUpdateId");
            List<WorkItemUpdateIdCollection> retVal = new List<WorkItemUpdateIdCollection>();
            if (persistenceServer != null && workItemUpdateIdCollection.Count > 0)
            {
                retVal = persistenceServer.ServerElements.GetWorkItemLinksByUpdateId(workItemUpdateIdCollection);
            }
            DebugLogger.LogEnd("VariantManagementUtility", "GetWorkItemLinksByUpdateId");
            return retVal;
        }

        /// <summary>
        /// Fetches detailed test case data for one element. It returns null for a null element, for
        /// any type other than Test Case, when the server returns nothing, or on an error, which is
        /// logged only at debug level. Live elements are always requested with revision -1; others
        /// use their revision, or -1 when it is not positive.
        /// </summary>
        public static TestCaseDetailedInfo GetTestCaseDetailedInfo(IPersistenceServer persistenceServer, IServerElement serverElement, bool isLive)
        {
            DebugLogger.LogStart("VariantManagementUtility", "GetTestCaseDetailedInfo");
            TestCaseDetailedInfo retVal = null;
            try
            {
                if (serverElement == null)
                {
                    DebugLogger.LogInfo("Server Element is Null");
                }
                else
                {
                    if (serverElement.Type == "Test Case")
                    {
                        List<int> ids = new List<int>()
                        {
                            serverElement.Id
                        };

                        int rev = serverElement.Revision <= 0 ? -1 : serverElement.Revision;

                        if (isLive)
                        {
                            rev = -1;
                        }

                        List<int> revisions = new List<int>()
                        {
                            rev
                        };

                        TestCaseDetailedCollection testCaseDetailedInfoCollection = persistenceServer.ServerElements.GetTestCaseCollection(ids, revisions, true);

                        if (testCaseDetailedInfoCollection != null && testCaseDetailedInfoCollection.Count > 0)
                        {
                            retVal = testCaseDetailedInfoCollection[0];
                        }
                    }
                }
               
            }
            catch (Exception e)
            {
                DebugLogger.LogDebug(e);
            }
            DebugLogger.LogEnd("VariantManagementUtility", "GetTestCaseDetailedInfo");
            return retVal;
        }

        /// <summary>
        /// Reformats a DateTime property in place through GetFormattedDateTimePattern, using the
        /// given format, offset and time stamp flag. The value must parse with the invariant
        /// culture; an unparseable value, or any value when the format is empty, is left unchanged.
        /// An empty or null value becomes an empty string. Other data types and a null prop are
        /// ignored, and errors are logged only at debug level.
        /// </summary>
        public static void UpdateDateTimePropValueToFormattedValue(WorkItemProperties prop, string dateTimeFormat, bool isTimeStampShow, float tzOffset)
        {
            try
            {
                if (prop != null && prop.DataType == "DateTime")
                {
                    if (!String.IsNullOrEmpty(prop.PropertyValue) && !String.IsNullOrEmpty(dateTimeFormat))
                    {
                        DateTime dateValue;
                        if (DateTime.TryParse(prop.PropertyValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateValue))
                        {
                            prop.PropertyValue = CommonUtility.GetFormattedDateTimePattern(dateValue, dateTimeFormat, tzOffset, false, isTimeStampShow);
                        }
                    }
                    else if (string.IsNullOrEmpty(prop.PropertyValue))
                    {
                        prop.PropertyValue = string.Empty;
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogDebug(e);
            }
        }

        /// <summary>
        /// Lists the link types to follow from a template item: first every child's linkTypes in
        /// order, then alternateLinkTypes, each added once. Alternate types are added only when the
        /// item is recursive or has at least one child, and empty entries are skipped. For example,
        /// children with ["Child", "Related"] and ["Child"] and alternates ["Tested By", ""] give
        /// ["Child", "Related", "Tested By"]. A null item gives an empty list; on an error, the
        /// list built so far is returned.
        /// </summary>
        public static List<string> GetLinkTypesTemplateItem(SmartDocsTemplateItem wiTypeTemplateItem, string[] alternateLinkTypes)
        {
            DebugLogger.LogStart("VariantManagementUtility", "GetLinkTypesTemplateItem");
            var retVal = new List<string>();
            try
            {
                if (wiTypeTemplateItem != null)
                {
                    if (wiTypeTemplateItem.links != null)
                    {
                        foreach (SmartDocsTemplateItem childItem in wiTypeTemplateItem.links)
                        {
                            if (childItem != null && childItem.linkTypes != null && childItem.linkTypes.Count > 0)
                            {
                                foreach (var linkType in childItem.linkTypes)
                                {
                                    if (!retVal.Contains(linkType))
                                    {
                                        retVal.Add(linkType);
                                    }
                                }
                            }
                        }
                    }

                    // Add alternateLinkTypes
                    if (wiTypeTemplateItem.isRecursive ||
                        (wiTypeTemplateItem.links != null && wiTypeTemplateItem.links.Count > 0))
                    {
                        if (alternateLinkTypes != null && alternateLinkTypes.Count() > 0)
                        {
                            foreach (var linkType in alternateLinkTypes)
                            {
                                if (!String.IsNullOrEmpty(linkType) && !retVal.Contains(linkType))
                                {
                                    retVal.Add(linkType);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("VariantManagementUtility", "GetLinkTypesTemplateItem");
            return retVal;
        }

        /// <summary>
        /// Lists the work item types an item may contain: each child entry's wiType once, skipping
        /// null or empty ones, plus the item's own type when it is recursive. For example, children
        /// Feature, Feature and Story on a recursive Epic give [Feature, Story, Epic]. A null item
        /// gives an empty list; on an error, what was collected so far is returned.
        /// </summary>
        public static List<string> GetChildWorkItemTypesOfTemplateItem(SmartDocsTemplateItem wiTypeTemplateItem)
        {
            DebugLogger.LogStart("VariantManagementUtility", "GetWorkItemTypesTemplateItem");
            var retVal = new List<string>();
            try
            {
                if (wiTypeTemplateItem != null)
                {
                    if (wiTypeTemplateItem.links != null)
                    {
                        foreach (SmartDocsTemplateItem childItem in wiTypeTemplateItem.links)
                        {
                            if (childItem != null && !string.IsNullOrEmpty(childItem.wiType) && !retVal.Contains(childItem.wiType))
                            {
                                retVal.Add(childItem.wiType);
                            }
                        }
                    }

                    if (wiTypeTemplateItem.isRecursive && !retVal.Contains(wiTypeTemplateItem.wiType))
                    {
                        retVal.Add(wiTypeTemplateItem.wiType);
                    }
                }
            }
            catch (Exception e)
            {
                DebugLogger.LogError(e);
            }
            DebugLogger.LogEnd("VariantManagementUtility", "GetWorkItemTypesTemplateItem");
            return retVal;
        }

        #endregion
    }
}
