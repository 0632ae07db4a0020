/*
 * This code backs a baseline repository over a persistence server: it counts configured baseline
 * fields, pairs linked work items, creates baselines and binds them to reviews or source
 * baselines, loads baselines and work items, and compares them. Each method reads the shared
 * mPersistenceServer and its ServerSettings. Work items are compared one part at a time through
 * WorkItemComparer. Whole baselines are compared one page at a time: the two baselines are read
 * from a temp-folder binary cache, or loaded through GetBaseline and then cached. Their work items
 * are fetched at the stored and following revisions and passed to BaselineComparer.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Integration.Mongo;

namespace torneTo.BAL
{
    public partial class BaselineRepository : IBaselineRepository, IDisposable, IIndexableMongoMeta
    {
        /// <summary>
        /// Returns the number of User Settings Fields
        /// </summary>
        /// <returns></returns>
        private int BaselineUserSettingsFieldCount()
        {
            // The count comes from one of two places. When the BaselineSettings configuration
            // state is on, it comes from the per-collection settings (FieldsConfigurations).
            // Otherwise it comes from the root user settings (CopyBaseline). Every failure path,
            // including missing settings or an exception, ends in 0.
            DebugLogger.LogStart("BaselineRepository", "BaselineUserSettingsFieldCount");
            
            try
            {
               RootSettings rootRecord =
                   SettingsHelper.iG4TFSSettings;
               if (rootRecord != null)
               {
                   // This flag picks where baseline settings are read from: the collection whose
                   // Id matches the server's collectionId setting, or the root record's own
                   // UserSettings.
                   bool ifConfigurationState = CommonUtility.HasConfigurationState(ConfigurationStateFields.BaselineSettings);

                   BaselineSettings baselineSettings = null;

                   if(ifConfigurationState)
                   {
                       string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;
                       // Find returns null when no collection Id matches under a current-culture
                       // comparison. The null checks that follow then leave baselineSettings null.
                       CollectionSettings collectionSetting = rootRecord.CollectionSettings.Find((CollectionSettings cs) =>
                       {
                           if (string.Compare(cs.Id, collectionId, StringComparison.CurrentCulture) == 0)
                           {
                               return true;
                           }
                           return false;
                       });
                       // Defaults are filled in before the nested UserSettings are read. It is
                       // called even when collectionSetting is null, so it must tolerate a null
                       // argument.
                       CommonUtility.SetDefaultValuesToEmptyFeaturesInCollectionSettings(collectionSetting);
                       if (collectionSetting != null && collectionSetting.UserSettings != null && collectionSetting.UserSettings.BaselineSettings != null)
                       {
                           baselineSettings = collectionSetting.UserSettings.BaselineSettings as BaselineSettings;
                       }
                       if(baselineSettings != null)
                       {
                           // The value returned is the full ConfigField count, not the number of
                           // named fields. With 5 fields of which 2 have names, the method returns
                           // 5. When none of them has a name, it returns 0.
                           if (baselineSettings.FieldsConfigurations != null && baselineSettings.FieldsConfigurations.ConfigField != null && baselineSettings.FieldsConfigurations.ConfigField.Count > 0)
                           {
                               int filledFieldsCount = 0;
                               foreach (ConfigField field in baselineSettings.FieldsConfigurations.ConfigField)
                               {
                                   if (!string.IsNullOrEmpty(field.Name))
                                   {
                                       filledFieldsCount++;
                                   }
                               }
                               if(filledFieldsCount > 0)
                               {
                                   DebugLogger.LogDebug("BaselineRepository.BaselineUserSettingsFieldCount::End");
                                   return baselineSettings.FieldsConfigurations.ConfigField.Count;
                               } else
                               {
                                   DebugLogger.LogDebug("BaselineRepository.BaselineUserSettingsFieldCount::End");
                                   return 0;
                               }                         
                           }
                           else
                           {
                               // NO Baseline Setings so return 0
                               return 0;
                           }
                       }                       
                   } else
                   {
                       // This branch is used only when configuration state is off. It reads the
                       // root-level settings and then goes on to the CopyBaseline count below.
                       if(rootRecord.UserSettings != null && rootRecord.UserSettings.BaselineSettings != null)
                       {
                           baselineSettings = rootRecord.UserSettings.BaselineSettings as BaselineSettings;
                       }
                   }
                    // When the collection branch found no settings, baselineSettings is still null
                    // here. Control then skips to the final return of 0.
                    if(baselineSettings != null)
                   {
                       // The same rule applies as in the collection branch. Any named entry makes
                       // the full list count the result, and an all-unnamed or empty list yields
                       // 0.
                       if (baselineSettings.CopyBaseline != null && baselineSettings.CopyBaseline.ConfigField != null && baselineSettings.CopyBaseline.ConfigField.Count > 0)
                       {
                           int filledFieldsCount = 0;
                           foreach (ConfigField field in baselineSettings.CopyBaseline.ConfigField)
                           {
                               if (!string.IsNullOrEmpty(field.Name))
                               {
                                   filledFieldsCount++;
                               }
                           }
                           if (filledFieldsCount > 0)
                           {
                               DebugLogger.LogDebug("BaselineRepository.BaselineUserSettingsFieldCount::End");
                               return baselineSettings.CopyBaseline.ConfigField.Count;
                           }
                           else
                           {
                               DebugLogger.LogDebug("BaselineRepository.BaselineUserSettingsFieldCount::End");
                               return 0;
                           } 
                       }
                       else
                       {
                           // NO Baseline Setings so return 0
                           return 0;
                       }
                   }
               }
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed, so a broken settings tree makes callers see 0 rather
                // than an error.
                DebugLogger.LogError(ex);
                DebugLogger.LogDebug(ex.Message);
            }
            // Only the fall-through paths reach this end log; the early returns above log through
            // LogDebug or not at all.
            DebugLogger.LogEnd("BaselineRepository", "BaselineUserSettingsFieldCount");
            return 0;
        }

        /// <summary>
        /// Get Mapped Work Item Ids
        /// </summary>
        /// <param name="workItemId"></param>
        /// <param name="collection"></param>
        /// <param name="targetIds"></param>
        /// <param name="mapWorkitems">mapped Work item from Artifact links as key, target as value</param>
        public void GetMappedWorkItemLinkInfo(int workItemId, WorkItemRevisionRelationCollection collection, List<int> targetIds, ref Dictionary<int, int> mapWorkitems)
        {
            DebugLogger.LogDebug("BaselineRepository.GetMappedWorkItemLinkInfo::Start");
            try
            {
                // Each relation is tested in both directions, so the workItemId can sit on either
                // end of the link. The pair is always stored with workItemId as the key.
                foreach (WorkItemRevisionRelation path in collection)
                {
                    // Example: for workItemId 10 and targetIds [20], a relation 10→20 and a
                    // relation 20→10 both store the pair 10→20.
                    if(path.WorkItemId == workItemId && targetIds.Contains(path.TargetWorkItemId))
                    {
                        // Dictionary.Add throws when the key already exists. A second matching
                        // relation for the same workItemId therefore throws, is caught below, and
                        // stops the rest of the scan. Pairs already added stay in the dictionary.
                        mapWorkitems.Add(workItemId, path.TargetWorkItemId);
                    }else if(path.TargetWorkItemId == workItemId && targetIds.Contains(path.WorkItemId))
                    {
                        mapWorkitems.Add(path.TargetWorkItemId, path.WorkItemId);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged. The caller's dictionary is left with whatever
                // pairs were added before the failure.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("BaselineRepository.GetMappedWorkItemLinkInfo::End");
        }

        /// <summary>
        /// Maps each "related" link's source id to its target id when that target is in targetIds.
        /// There is no try/catch here, so a duplicate SourceId makes Dictionary.Add throw to the
        /// caller.
        /// </summary>
        private void BindSourceTargetLinks(IServerElementLinkCollection linkCollection, List<int> targetIds, ref Dictionary<int, int> mapWorkitems)
        {
            DebugLogger.LogDebug("BaselineRepository.BindSourceTargetLinks::Start");

            IServerElementLink sel = null;
            for (int index = 0; index < linkCollection.Count; index++)
            {
                sel = linkCollection[index];

                // The name is lowered before comparing, so "Related" and "RELATED" both match. A
                // null Name throws on ToLower.
                if (sel != null && string.Compare(sel.Name.ToLower(), "related", StringComparison.CurrentCulture) == 0)
                {
                    foreach (int id in targetIds)
                    {
                        if (sel.TargetId == id)
                        {
                            // Only the first matching target id is recorded per link. The break
                            // then moves on to the next link.
                            mapWorkitems.Add(sel.SourceId, id);
                            break;
                        }
                    }
                }
            }
            DebugLogger.LogDebug("BaselineRepository.BindSourceTargetLinks::End");
        }

        /// <summary>
        /// This overload wraps the core CreateBaseLine. It copies identity data from
        /// sourceBaselineGet, then runs the follow-up bindings that depend on the created baseline.
        /// </summary>
        public async Task<OperationResult> CreateBaseLine(string baseLineLabel, string parentFolderPath, string serverUrl, string collectionName, string projectUri, string rootFolder, string teamName, string teamGuid, string projectName, WorkItemInfoCollection workItemInfos, WorkItemRevisionRelationCollection selectSourceWids, BaselineProperties properties, double tzOffset, bool bindWithReview, int reviewId, string reviewItemUrl, string reviewTitle, Baseline sourceBaseline, Baseline sourceBaselineGet, bool addHyperLink = false, string hyperLinkForBaselineWorkItems = null, bool isCopiedBaseline = false, bool isGetLatestLinks = false, bool isDirectLinksExistsPropertyValueInMongoDB = false, bool isLinksStoreInMongo = true)
        {
            DebugLogger.LogDebug("BaselineRepository.CreateBaseLine::Start");
            OperationResult op = new OperationResult(OperationStatusTypes.Failed);
            // A missing label, work item list or parent folder fails at once with the initial
            // Failed result, and nothing is created.
            if (string.IsNullOrEmpty(baseLineLabel) || workItemInfos == null || string.IsNullOrEmpty(parentFolderPath))
            {
                return op;
            }
            // sourceBaseline must be non-null whenever sourceBaselineGet is given. Its label,
            // creator and creation date are overwritten from sourceBaselineGet before creation.
            if (sourceBaselineGet != null)
            {
                sourceBaseline.BaselineLabel = sourceBaselineGet.BaselineLabel;
                sourceBaseline.Properties.CreatedBy = sourceBaselineGet.FileCreatedBy;
                sourceBaseline.Properties.CreatedDate = sourceBaselineGet.FileCreationDateTime;
            }
            // The core overload takes the same arguments minus sourceBaselineGet. Its result is
            // returned unchanged when it did not succeed.
            op = await CreateBaseLine(baseLineLabel, parentFolderPath, serverUrl, collectionName, projectUri, rootFolder, teamName, teamGuid, projectName, workItemInfos, selectSourceWids, properties, tzOffset, bindWithReview, reviewId, reviewItemUrl, reviewTitle, sourceBaseline, addHyperLink, hyperLinkForBaselineWorkItems, isCopiedBaseline, isGetLatestLinks, isDirectLinksExistsPropertyValueInMongoDB, isLinksStoreInMongo);
            if (op.OperationStatus == OperationStatusTypes.Success)
            {
                // On success the created Baseline is expected in op.Tag. Any other Tag type skips
                // both bindings below.
                Baseline createdBaseline = op.Tag as Baseline;
                if (createdBaseline != null)
                {
                    // The review binding is driven by the created baseline's own BindWithReview
                    // flag, not by the bindWithReview argument directly.
                    if (createdBaseline.BindWithReview)
                    {
                        DebugLogger.LogInfo("Baseline should be bind with review.");
                        ReviewRepository reviewRepo = new ReviewRepository(mPersistenceServer, null);
                        Dictionary<string, int> dictBindReview = new Dictionary<string, int>();
                        // The dictionary holds a single entry that maps the baseline's relative
                        // server path to its review id.
                        dictBindReview.Add(createdBaseline.SourceControlFileItem.RelServerPath, createdBaseline.ReviewId);
                        reviewRepo.BindBaselineWithReview(dictBindReview, new List<int>(), false);
                    }
                    // Copied baselines are never linked back to their source. Only a baseline made
                    // from a loaded source baseline gets the baseline-to-baseline binding.
                    if (sourceBaselineGet != null && !isCopiedBaseline)
                    {
                        BaselineInfo info = new BaselineInfo();
                        info.BaselineLabel = createdBaseline.BaselineLabel;
                        info.RelServerPath = createdBaseline.SourceControlFileItem.RelServerPath;
                        info.CreatedDate = createdBaseline.FileCreationDateTime;
                        info.CreatedBy = createdBaseline.Properties.CreatedBy;
                        info.ServerUrl = createdBaseline.ServerUrl;
                        info.CollectionName = createdBaseline.CollectionName;
                        info.ProjectUri = createdBaseline.ProjectUri;
                        info.ProjectName = createdBaseline.ProjectName;
                        info.TeamGuid = createdBaseline.TeamGuid;
                        info.TeamName = createdBaseline.TeamName;
                        // The source baseline takes over the new baseline's link-storage flag
                        // before binding, so both sides agree on where direct links are kept.
                        sourceBaselineGet.IsDrectLinksStoreInMongo = createdBaseline.IsDrectLinksStoreInMongo;
                        BindBaselineWithBaseline(sourceBaselineGet, info, false);
                    }
                }
            }
            DebugLogger.LogDebug("BaselineRepository.CreateBaseLine::End");
            return op;
        }

        public BaselineCollection GetAllBaselines(double tzOffset)
        {
            // Returns a new empty collection whatever tzOffset is passed.
            return new BaselineCollection();
        }

        public Baseline GetBaseline(string label, double tzOffset = double.NaN)
        {
            Baseline baseline = null;
            // An empty or null label returns null without touching the repository.
            if (string.IsNullOrEmpty(label))
            {
                return null;
            }
            if (baseline == null)
            {
                // baseline is always null at this point, so every non-empty label is resolved
                // through GetBaselineCore.
                baseline = GetBaselineCore(label, tzOffset);
            }
            return baseline;
        }

        private Baseline GetBaselineCore(string label, double tzOffset = double.NaN)
        {
            Baseline baseline = null;
            // The resource repository is scoped to the Baselining file type, so the label is
            // looked up among baseline files only.
            ResourceRepository resourceRepo = new ResourceRepository(mPersistenceServer, FileType.Baselining.ToString(), null, null);

            ISourceControlFile sourceControlFile = resourceRepo.GetFileWithoutId(label);
            // A result that exists but is not a file (IsFile false) yields null, just like a
            // missing one.
            if (sourceControlFile != null && sourceControlFile.IsFile)
            {
                baseline = ConvertToBaselineFromFile(sourceControlFile, tzOffset);
            }
            return baseline;
        }

        public WorkItemInfoCollection GetWorkItems(string queryString)
        {
            if (string.IsNullOrEmpty(queryString))
            {
                return null;
            }
            WorkItemInfoCollection collection = null;
            // The query runs on the server. An empty or null result is logged as an error and
            // returns null, never an empty collection.
            IServerElementBase[] seBase = mPersistenceServer.ServerElements.GetByQuery(queryString, true, true, 0, true, false);

            if (seBase == null || seBase.Length == 0)
            {
                DebugLogger.LogError("Server element is Null");
            }
            else
            {
                collection = new WorkItemInfoCollection();
                BalCommonUtility.ConvertToWorkItemInfo(
                    seBase, collection, null, null, ServerElementFetchLevel.RequiredInfoAndCustomFields, false, null, false, true);
            }
            return collection;
        }

        public WorkItemInfoCollection GetWorkItems(IList<int> workItemIds, bool shouldGetUpdateID = false, bool useCacheUpdates = false)
        {
            if (workItemIds == null)
            {
                return null;
            }
            WorkItemInfoCollection collection = null;
            // This overload passes the persistence server and a true flag to
            // ConvertToWorkItemInfo, unlike the query and revision overloads. It also forwards the
            // update-id and cache flags to Get.
            IServerElementBase[] seBase = mPersistenceServer.ServerElements.Get(workItemIds.ToArray(), true, true, true, null, shouldGetUpdateID, useCacheUpdates);

            if (seBase == null || seBase.Length == 0)
            {
                DebugLogger.LogError("Server element is Null");
            }
            else
            {
                collection = new WorkItemInfoCollection();

                BalCommonUtility.ConvertToWorkItemInfo(
                    seBase,
                    collection,
                    null,
                    null,
                    ServerElementFetchLevel.RequiredInfoAndCustomFields,
                    false,
                    mPersistenceServer,
                    true,
                    true);
            }
            return collection;
        }

        public WorkItemInfoCollection GetWorkItems(List<int> workItemIds, List<int> revisions)
        {
            if (workItemIds == null)
            {
                return null;
            }
            WorkItemInfoCollection collection = null;
            // revisions.ToArray() is called without a null check, so revisions must be non-null.
            // ExecuteBaselineComparison builds such id and revision lists side by side, one entry
            // per item.
            IServerElementBase[] seBase = mPersistenceServer.ServerElements.GetItems(workItemIds.ToArray(), revisions.ToArray(), true, true, true);

            if (seBase == null || seBase.Length == 0)
            {
                DebugLogger.LogError("Server element is Null");
            }
            else
            {
                collection = new WorkItemInfoCollection();
                BalCommonUtility.ConvertToWorkItemInfo(
                    seBase,
                    collection,
                    null,
                    null,
                    ServerElementFetchLevel.RequiredInfoAndCustomFields,
                    false,
                    null,
                    false,
                    true);
            }
            return collection;
        }

        public OperationResult ExecuteWorkItemComparison(string componentName, object firstWorkItem, object firstWorkItemOfNextRev, object secondWorkItem, object secondWorkItemOfNextRev, MatchLinkTimeToFileCreationTime matchLinkTimeToFileCreationTime, string part, DateTime firstBaselineCreationTime, DateTime secondBaselineCreationTime, bool comparingWithCurrentVersion, bool existsInFirstBaseline, bool existsInSecondBaseline, string firstBaselineName, string secondBaselineName, bool isCompareProperties = false, bool isShowAllFields = false, bool isContextualLinkComparison = false, WorkItemInfoCollection allBaselineWorkItemsInfoCollection = null, WorkItemsDirectLinksInfo workItemsDirectLinksInfo = null, bool isShowRevisionInfoOnly = false, float tzoffset = 0, WorkItemPropertiesCollection layoutProperties = null, bool useFirstWiAsofLinks = false, bool useSecondWiAsofLinks = false, bool compareVersions = false)
        {
            // The result stays Failed unless both work items are IServerElement and part is one of
            // "Basics", "Fields", "Attachments" or "Links". Any other part string returns Failed.
            OperationResult op = new OperationResult(OperationStatusTypes.Failed, null);
            IServerElement firstBaselineWorkItem = firstWorkItem as IServerElement;
            IServerElement secondBaselineWorkItem = secondWorkItem as IServerElement;
            IServerElement firstBaselineLinkedWorkItem = firstWorkItemOfNextRev as IServerElement;
            IServerElement secondBaselineLinkedWorkItem = secondWorkItemOfNextRev as IServerElement;
            // The "next revision" items may be null or of another type. They are passed on as null
            // in that case, and only the two main items are required.
            if (firstBaselineWorkItem != null && secondBaselineWorkItem != null)
            {
                WorkItemComparer workItemComparer = new WorkItemComparer(this.mPersistenceServer);
                workItemComparer.WorkItemComparerParams.FirstWorkItemId = firstBaselineWorkItem.Id;
                workItemComparer.WorkItemComparerParams.FirstRevisionId = firstBaselineWorkItem.Revision;
                workItemComparer.WorkItemComparerParams.FirstWorkItem = firstBaselineWorkItem;
                workItemComparer.WorkItemComparerParams.FirstWorkItemOfNextRev = firstBaselineLinkedWorkItem;
                workItemComparer.WorkItemComparerParams.SecondWorkItemId = secondBaselineWorkItem.Id;
                workItemComparer.WorkItemComparerParams.SecondRevisionId = secondBaselineWorkItem.Revision;
                workItemComparer.WorkItemComparerParams.SecondWorkItem = secondBaselineWorkItem;
                workItemComparer.WorkItemComparerParams.SecondWorkItemOfNextRev = secondBaselineLinkedWorkItem;
                workItemComparer.WorkItemComparerParams.FirstBaselineCreationTime = firstBaselineCreationTime;
                workItemComparer.WorkItemComparerParams.SecondBaselineCreationTime = secondBaselineCreationTime;
                workItemComparer.WorkItemComparerParams.ComparingWithCurrentVersion = comparingWithCurrentVersion;
                workItemComparer.WorkItemComparerParams.IsShowRevisionInfoOnly = isShowRevisionInfoOnly;
                workItemComparer.WorkItemComparerParams.CompareVersions = compareVersions;
                // The parts are checked with separate if statements on exact, case-sensitive
                // strings, so exactly one branch can run per call.
                if (part == "Basics")
                {
                    IServerElementDefinition firstBaselineWivalue = this.mPersistenceServer.ServerElements.GetDefinition(firstBaselineWorkItem.Type);
                    if (firstBaselineWivalue == null)
                    {
                        Utility.Log(LogLevel.Fatal, "BaselinePersistence.WorkItem Defination Not found");
                    }
                    workItemComparer.WorkItemComparerParams.FirstWorkItemDef = firstBaselineWivalue;
                    // When both items share a type, the first definition is reused and a second
                    // server lookup is avoided. A missing first definition is only logged, and
                    // null is passed on.
                    workItemComparer.WorkItemComparerParams.SecondWorkItemDef = (firstBaselineWorkItem.Type == secondBaselineWorkItem.Type) ? firstBaselineWivalue : this.mPersistenceServer.ServerElements.GetDefinition(secondBaselineWorkItem.Type);

                    WorkItemBasicsComparisonResult oWorkItemBasicsComparisonResult = workItemComparer.CompareBasics(isCompareProperties, isShowAllFields, componentName);

                    // The presence flags override the status from CompareBasics. Present in both
                    // baselines or in neither gives None.
                    if (existsInFirstBaseline && existsInSecondBaseline)
                    {
                        oWorkItemBasicsComparisonResult.WorkItemStatusComparisonResult = ComparisonResultEnum.None;
                    }
                    else if (!existsInFirstBaseline && !existsInSecondBaseline)
                    {
                        oWorkItemBasicsComparisonResult.WorkItemStatusComparisonResult = ComparisonResultEnum.None;
                    }
                    else if (existsInFirstBaseline && !existsInSecondBaseline)
                    {
                        // Present only in the first baseline counts as Added and is tagged with
                        // the first baseline's name.
                        oWorkItemBasicsComparisonResult.WorkItemStatusComparisonResult = ComparisonResultEnum.Added;
                        oWorkItemBasicsComparisonResult.BaselineName = firstBaselineName;
                    }
                    else if (!existsInFirstBaseline && existsInSecondBaseline)
                    {
                        // Present only in the second baseline counts as Removed and carries the
                        // second baseline's name.
                        oWorkItemBasicsComparisonResult.WorkItemStatusComparisonResult = ComparisonResultEnum.Removed;
                        oWorkItemBasicsComparisonResult.BaselineName = secondBaselineName;
                    }
                    if (oWorkItemBasicsComparisonResult != null)
                    {
                        op = new OperationResult(OperationStatusTypes.Success, oWorkItemBasicsComparisonResult);
                    }
                }
                if (part == "Fields")
                {
                    FieldComparisonResultCollection collection = workItemComparer.CompareFields(isCompareProperties, isShowAllFields, componentName, layoutProperties, tzoffset);
                    if (collection != null)
                    {
                        // Entries for the Microsoft.VSTS.TCM.Parameters field are dropped from
                        // every field comparison result before it is returned.
                        collection.RemoveAll(x => string.Compare(x.FieldReferenceName, "Microsoft.VSTS.TCM.Parameters", StringComparison.CurrentCulture) == 0);
                        op = new OperationResult(OperationStatusTypes.Success, collection);
                    }
                }
                if (part == "Attachments")
                {
                    bool isIncludeLinkType;
                    // The include-link-type flag from the comparer travels as the third value of
                    // the result, as it does for Links.
                    AttachmentComparisonResultCollection collection = workItemComparer.CompareAttachments(out isIncludeLinkType, tzoffset);
                    if (collection != null)
                    {
                        op = new OperationResult(OperationStatusTypes.Success, collection, isIncludeLinkType);
                    }
                }
                if (part == "Links")
                {
                    // The link-time matching mode is set only for link comparisons. The other
                    // parts never see it.
                    workItemComparer.WorkItemComparerParams.MatchLinkTimeToFileCreationTime = matchLinkTimeToFileCreationTime;

                    if (workItemsDirectLinksInfo != null)
                    {
                        // This works as a logical OR. If the first item has direct links, it is
                        // true. Otherwise it takes useSecondWiAsofLinks, so (false, true) gives
                        // true and (false, false) gives false.
                        workItemComparer.WorkItemComparerParams.IsDirectLinksExists = workItemsDirectLinksInfo.IsFirstItemDirectLinksExist ? workItemsDirectLinksInfo.IsFirstItemDirectLinksExist : useSecondWiAsofLinks;
                        workItemComparer.WorkItemComparerParams.FirstWorkItemDirectLinkInfoCollection = workItemsDirectLinksInfo.FirstWorkItemsDirectLinkInfos == null ? null : workItemsDirectLinksInfo.FirstWorkItemsDirectLinkInfos;
                        workItemComparer.WorkItemComparerParams.FirstBaselineWorkItemRevisionNumber = workItemsDirectLinksInfo.FirstWorkItemRevisionNumber;
                        workItemComparer.WorkItemComparerParams.SecondWorkItemDirectLinkInfoCollection = workItemsDirectLinksInfo.SecondWorkItemsDirectLinkInfos == null ? null : workItemsDirectLinksInfo.SecondWorkItemsDirectLinkInfos;
                        // The ternary reduces to IsCompareWithCurrentVersion itself. When direct
                        // link info is supplied, it replaces the comparingWithCurrentVersion
                        // argument set earlier.
                        workItemComparer.WorkItemComparerParams.ComparingWithCurrentVersion = workItemsDirectLinksInfo.IsCompareWithCurrentVersion ? workItemsDirectLinksInfo.IsCompareWithCurrentVersion : false;
                        workItemComparer.WorkItemComparerParams.UseFirstWiAsofLinks = useFirstWiAsofLinks;
                        workItemComparer.WorkItemComparerParams.UseSecondWiAsofLinks = useSecondWiAsofLinks;
                    }

                    // The threshold-time check is skipped only when three things hold: the stored
                    // baseline revision equals the first item's revision, direct links exist, and
                    // the component is the baseline component.
                    if (workItemComparer.WorkItemComparerParams.FirstBaselineWorkItemRevisionNumber == workItemComparer.WorkItemComparerParams.FirstRevisionId &&
                        workItemComparer.WorkItemComparerParams.IsDirectLinksExists && string.Compare(componentName, CONST_BASELINE_COMPONENT_NAME, StringComparison.CurrentCulture) == 0)
                    {
                        workItemComparer.WorkItemComparerParams.IsSkipThreeSholdTimeComparison = true;
                    }

                    bool isIncludeLinkType;
                    // allBaselineWorkItemsInfoCollection is passed through for contextual link
                    // comparison.
                    LinkComparisonResultCollection collection = workItemComparer.CompareLinks(out isIncludeLinkType, isContextualLinkComparison, allBaselineWorkItemsInfoCollection);
                    if (collection != null)
                    {
                        op = new OperationResult(OperationStatusTypes.Success, collection, isIncludeLinkType);
                    }
                }
            }
            return op;
        }

        public OperationResult ExecuteBaselineComparison(string firstBaseLineLabel, string secondBaseLineLabel, int pageNumber, int pageSize, bool isContextualComparison)
        {
            DebugLogger.LogInfo("BaselineRepository.ExecuteBaselineComparison() Start");
            OperationResult op = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                Stopwatch sw = Stopwatch.StartNew();
                // The cache folder is the temp directory plus collection and team segments.
                // GetFilePath creates it if needed.
                string path = GetFilePath();
                // The label is appended with no separator. With folder "<temp>Coll\T" and label
                // "B1", the cache file is "<temp>Coll\TB1".
                string firstFilePath = path + firstBaseLineLabel;
                // A label that resolves outside the cache folder, for example through ".."
                // segments, bypasses the cache. It is then neither read nor written.
                bool isFirstFileInFolder = IsPathInsideFolder(path, firstFilePath);
                Baseline firstBaseline = isFirstFileInFolder ? CommonUtility.ReadFromBinaryFile<Baseline>(firstFilePath) : null;

                // A cache miss, or a cached object without a label, falls back to loading from the
                // repository. If that also returns null, Failed is returned.
                if (firstBaseline == null || string.IsNullOrEmpty(firstBaseline.BaselineLabel))
                {
                    firstBaseline = GetBaseline(firstBaseLineLabel);
                    if (firstBaseline == null)
                    {
                        return op;
                    }

                    // The freshly loaded baseline is written back, so the next comparison with
                    // this label reads it from disk.
                    if (isFirstFileInFolder)
                    {
                        CommonUtility.WriteToBinaryFile<Baseline>(firstFilePath, firstBaseline);
                    }
                }

                string secondFilePath = path + secondBaseLineLabel;
                bool isSecondFileInFolder = IsPathInsideFolder(path, secondFilePath);
                Baseline secondBaseline = isSecondFileInFolder ? CommonUtility.ReadFromBinaryFile<Baseline>(secondFilePath) : null;
                if (secondBaseline == null || string.IsNullOrEmpty(secondBaseline.BaselineLabel))
                {
                    secondBaseline = GetBaseline(secondBaseLineLabel);
                    if (secondBaseline == null)
                    {
                        return op;
                    }

                    if (isSecondFileInFolder)
                    {
                        CommonUtility.WriteToBinaryFile<Baseline>(secondFilePath, secondBaseline);
                    }
                }


                // takeCount is an exclusive end index, not a count. For pageNumber 2 and pageSize
                // 50, skipCount is 50 and takeCount is 100, which selects indices 50 to 99.
                int skipCount = (pageNumber - 1) * pageSize;
                int takeCount = pageNumber * pageSize;
                // Either label empty returns Failed. By this point both labels have already been
                // used for the cache and repository lookups.
                if (string.IsNullOrEmpty(firstBaseLineLabel) || string.IsNullOrEmpty(secondBaseLineLabel))
                {
                    return op;
                }
                WorkItemInfoCollection firstWorkItemInfos = firstBaseline.WorkItemInfos;
                WorkItemInfoCollection secondWorkItemInfos = secondBaseline.WorkItemInfos;

                List<int> firstWids = new List<int>();
                List<int> firstRevs = new List<int>();
                List<int> secondWids = new List<int>();
                List<int> secondRevs = new List<int>();
                List<int> secondCompareRevs = new List<int>();
                List<int> firstCompareRevs = new List<int>();
                // Paging walks the first baseline only. The second baseline's items are taken just
                // where they share an id with an item on this page.
                for (int i = skipCount; (i < takeCount && i < firstWorkItemInfos.Count); i++)
                {
                    firstWids.Add(firstWorkItemInfos[i].WorkItemId);
                    firstRevs.Add(firstWorkItemInfos[i].RevisionNumber);
                    // For first-baseline items the compare list holds the stored revision plus
                    // one. For revision 7, the item is later fetched at revision 8.
                    firstCompareRevs.Add(firstWorkItemInfos[i].RevisionNumber + 1);
                    // i is read inside the lambda, but Find runs it immediately within the same
                    // iteration, so it sees the current index.
                    WorkItemInfo secondwi = secondWorkItemInfos.Find(info => info.WorkItemId == firstWorkItemInfos[i].WorkItemId);
                    if (secondwi != null)
                    {
                        secondWids.Add(secondwi.WorkItemId);
                        secondRevs.Add(secondwi.RevisionNumber);
                        // For second-baseline items the compare revision is the stored revision
                        // itself, not plus one.
                        secondCompareRevs.Add(secondwi.RevisionNumber);
                    }
                }
                int[] arrFirstWidsArr = firstWids.ToArray();
                int[] arrFirstRevsArr = firstRevs.ToArray();
                int[] arrFirstCompareRevsArr = firstCompareRevs.ToArray();
                int[] arrSecondWidsArr = secondWids.ToArray();
                int[] arrSecondRevsArr = secondRevs.ToArray();
                int[] arrSecondCompareRevsArr = secondCompareRevs.ToArray();

                // These fetch every paged item at exactly the revision stored in its baseline.
                // They also serve as the fallback for missing next-revision items.
                IServerElementBase[] firstBasebaselineWorkItems = mPersistenceServer.ServerElements.GetItems(arrFirstWidsArr, arrFirstRevsArr, true, true, false);
                IServerElementBase[] secondBaselineWorkItems = mPersistenceServer.ServerElements.GetItems(arrSecondWidsArr, arrSecondRevsArr, true, true, false);

                string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"] as string;
                string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"] as string;

                // Both the links-as-change setting and the admin override below are keyed by the
                // server's collection name and id.
                bool isConsiderLinksAsChange = SettingsHelper.ConsiderLinkAsChange(collectionName, collectionId);


                // The admin configuration can replace the caller's isContextualComparison value.
                isContextualComparison = GetLinksComparisonStateFromAdminConfiguration(collectionName, collectionId, isContextualComparison, isConsiderLinksAsChange);

                List<IServerElement> firstBaselineWorkItems = new List<IServerElement>();
                List<IServerElement> secondBaselineLinkedWorkItems = new List<IServerElement>();

                if (isConsiderLinksAsChange)
                {
                    // Next-revision items are fetched only when links count as changes and no
                    // first-baseline item carries a positive WorkItemUpdateId. Otherwise both
                    // linked lists stay empty.
                    bool isGetLatestLinks = firstWorkItemInfos.Any(x => x.WorkItemUpdateId > 0);
                    if (!isGetLatestLinks)
                    {
                        // .Result blocks on the batch fetch. Each first-page id is requested at
                        // its stored revision plus one.
                        firstBaselineWorkItems =
                           mPersistenceServer.ServerElements.GetItemsInBatchAsync(arrFirstWidsArr, arrFirstCompareRevsArr, true, true, true).Result;
                        List<int> firstCollectWids = new List<int>();
                        for (int i = 0; i < firstBaselineWorkItems.Count; i++)
                        {
                            // Null entries are removed in place, and i-- keeps the loop from
                            // skipping the element that shifts into the freed slot.
                            if (firstBaselineWorkItems[i] == null)
                            {
                                firstBaselineWorkItems.Remove(firstBaselineWorkItems[i]);
                                i--;
                            }
                            else
                            {
                                firstCollectWids.Add(firstBaselineWorkItems[i].Id);
                            }
                        }
                        // These are the ids whose next revision came back null. Each of them is
                        // refilled with its item at the baseline revision, so every paged id still
                        // has an entry.
                        List<int> unionWths = arrFirstWidsArr.ToList()
                            .Except(firstCollectWids).ToList();
                        // The fallback items come from the first fetch and are cast to
                        // IServerElement. An item that is not IServerElement is added as null.
                        foreach (IServerElementBase baselineWorkItem in firstBasebaselineWorkItems)
                        {
                            if (unionWths.Contains(baselineWorkItem.Id))
                            {
                                firstBaselineWorkItems.Add(baselineWorkItem as IServerElement);
                            }
                        }
                        if (arrSecondWidsArr.Count() > 0)
                        {
                            // The second batch runs only when some paged ids also exist in the
                            // second baseline. Otherwise secondBaselineLinkedWorkItems stays
                            // empty.
                            secondBaselineLinkedWorkItems = mPersistenceServer.ServerElements.GetItemsInBatchAsync(arrSecondWidsArr, arrSecondCompareRevsArr, true, true, true).Result;
                            firstCollectWids = new List<int>();
                            for (int i = 0; i < secondBaselineLinkedWorkItems.Count; i++)
                            {
                                if (secondBaselineLinkedWorkItems[i] == null)
                                {
                                    secondBaselineLinkedWorkItems.Remove(secondBaselineLinkedWorkItems[i]);
                                    i--;
                                }
                                else
                                {
                                    firstCollectWids.Add(secondBaselineLinkedWorkItems[i].Id);
                                }
                            }
                            // The fallback set is again computed against the first page's ids.
                            // Second-baseline items whose id was not returned by the batch are
                            // then added from secondBaselineWorkItems.
                            unionWths = arrFirstWidsArr.ToList()
                                .Except(firstCollectWids).ToList();
                            foreach (IServerElementBase se in secondBaselineWorkItems)
                            {
                                if (unionWths.Contains(se.Id))
                                {
                                    secondBaselineLinkedWorkItems.Add(se as IServerElement);
                                }
                            }
                        }
                    }
                }
                // The comparer receives both baselines' creation dates before it runs.
                BaselineComparer bc = new BaselineComparer();

                bc.BaselineComparerParams.FirstBaselineCreationDate = firstBaseline.Properties.CreatedDate;
                bc.BaselineComparerParams.SecondBaselineCreationDate = secondBaseline.Properties.CreatedDate;

                // The comparer receives the full info lists together with the paged fetches. It
                // also gets the page bounds, the collection details and the first baseline's
                // direct-links flag.
                op = bc.ExecuteBaselineComparisonToBaseLine(firstWorkItemInfos, secondWorkItemInfos, firstBasebaselineWorkItems, secondBaselineWorkItems, firstBaselineWorkItems, secondBaselineLinkedWorkItems, skipCount, takeCount, collectionName, collectionId, mPersistenceServer, pageNumber, pageSize, firstBaseLineLabel, secondBaseLineLabel, isContextualComparison, firstBaseline.IsDirectLinksExists, this, false);
                sw.Stop();
                // Only the minutes and seconds parts of the elapsed time are logged.
                DebugLogger.LogDebug("Time taken to get BaselineRepository.ExecuteBaselineComparison(): is: " + sw.Elapsed.Minutes + "Mins and " + sw.Elapsed.Seconds + "secs.");

            }
            catch (Exception ex)
            {
                // Exceptions are logged and the initial Failed result is returned. A failure
                // partway through leaves any cache files already written.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogInfo("BaselineRepository.ExecuteBaselineComparison() End");
            return op;
        }


        /// <summary>
        /// Checks whether the resolved file path begins with the resolved base path
        /// </summary>
        private static bool IsPathInsideFolder(string basePath, string filePath)
        {
            string fullBasePath = Path.GetFullPath(basePath);
            string fullFilePath = Path.GetFullPath(filePath);
            // This is a plain prefix test, ignoring case. "<temp>Coll\TB1" starts with
            // "<temp>Coll\T", so the cache files built by appending a label directly to the folder
            // pass it.
            return fullFilePath.StartsWith(fullBasePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets File Path
        /// </summary>
        /// <returns></returns>
        private string GetFilePath()
        {
            DebugLogger.LogStart("BaselineRepository", "GetFilePath");
            // If anything below throws before path is reassigned, the plain temp path is returned.
            string path = Path.GetTempPath();
            try
            {
                string[] arr = (mPersistenceServer.ServerSettings.Settings["SetProjectUri"] as string).Split(new char[] { '/' });
                string collectionName = arr[arr.Length - 1];
                string teamGuid = mPersistenceServer.ServerSettings.Settings["connectedteamguid"] as string;
                // No separator is added between the temp path and the collection name. The result
                // has no trailing separator, so callers append labels straight onto the team
                // segment.
                path = path + collectionName + "\\" + teamGuid;
                Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                // Errors, including a failed CreateDirectory after path was composed, are only
                // logged. The path built so far is still returned.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("BaselineRepository", "GetFilePath");
            return path;
        }
    }
}
