/*
 * Builds smart-doc section collections for a version package from stored revision data and
 * refreshes them against work items fetched from the server. The unpaged entry point loads the
 * package through a RevModelController and generates sections offline. It then gathers every
 * referenced work item and test case into caches and hands those caches to a RefreshSmartDocs run,
 * before setting update ids on live sections. The collecting helper and the paged refresh share
 * the same start-index and count arithmetic, while the recovery helpers change the package's
 * ToBeDeleted flags in place. Most methods log start and end around their work and rethrow
 * failures after logging them.
 */
using System;
using System.Collections.Generic;
using torneTo.Web.Persistence;
using Integration.Mongo;
using torneTo.Web.Common;
using torneTo.Web.Common.Utility;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Interfaces;
using RevLink = torneTo.Web.Common.Entities.RevisionLink.RevLink;
using RevPagingInfo = torneTo.Web.Common.Entities.RevisionLink.RevPagingInfo;
using RevVersionPackage = torneTo.Web.Common.Entities.RevisionLink.RevVersionPackage;
using RevWorkItemInfo = torneTo.Web.Common.Entities.RevisionLink.RevWorkItemInfo;
using RevModelController = Integration.Mongo.RevisionLink.RevModelController;
using Integration.Mongo.RevisionLink;
using MongoDB.Bson;
using Newtonsoft.Json.Linq;
using torneTo.BAL.Models.VariantManagement;
using System.Linq;
using torneTo.BAL.Models;
namespace torneTo.BAL.Repositories
{
    public partial class VariantManagementRepository : IContentModel, ISaveAsTemplateComponent, IVersionManagement, IRollback, Web.Common.Interfaces.Mongo.IIndexableMongoMeta, ISyncToSourceControl
    {
        #region Offline Smart Doc
        /// <summary>
        /// Get Smart Docs
        /// </summary>
        /// <param tstype="string" name="folder"></param>
        /// <param tstype="string" name="packageName"></param>
        /// <param tstype="string" name="packageId"></param>
        /// <param tstype="float" name="tzOffset"></param>
        private SmartDocsResult GetSmartDocsOnVersionPackageCoreUnPaged(string folder, string packageName = null, string packageId = null, float tzOffset = 0)
        {
            // Start and end are logged by hand on both the failure path and the normal return, so
            // a LogStart here is followed by one LogEnd whichever way the method leaves.
            DebugLogger.LogStart("VariantManagementRepository", "GetSmartDocsOnVersionPackageCoreUnPaged");
            SmartDocsSectionCollection smartDocsSectionCollection = null;
            SmartDocsResult result = null;
            try
            {
                // The controller is built from the logged-in user and the collectionId server
                // setting; new Guid throws FormatException when that setting is not a GUID string,
                // and the catch below logs and rethrows it.
                RevModelController revController = new RevModelController(this.mPersistenceServer.TfsLoggedInUserInfo, new Guid(mPersistenceServer.ServerSettings.Settings["collectionId"].ToString()));
                OperationResult operationResult = revController.GetVersionPackage(folder, packageName, packageId);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    RevVersionPackage versionPackage = operationResult.Tag as RevVersionPackage;
                    // A successful status is not enough: Tag must actually be a RevVersionPackage,
                    // otherwise the same failure message used for a non-success status is thrown.
                    if (versionPackage == null)
                    {
                        throw new Exception("Failed to get version package with name: " + packageName + " & ID: " + packageId);
                    }
                    // The template comes from the package's Template value and packageId, and then
                    // drives both offline generation and the refresh below, including its
                    // AlternateLinkType and Numbering.
                    var smartDocsTemplate = VariantManagementUtility.GetSmartDocsTemplate(this.mPersistenceServer, versionPackage.Template, packageId, revController);
                    SmartDocsSectionCollection smartDocSectionCollection = null;
                    string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                    string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                    CommonUtility.GetDateTimePattern(collectionId, collectionName);
                    CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);
                    var durationStart = DateTime.Now;
                    FullSmartDocsGeneratorOffline adapter = new FullSmartDocsGeneratorOffline(versionPackage, smartDocsTemplate, this.mRevWiFieldsDetailMode, this.mPersistenceServer, 0);

                    // Generate produces the first-pass sections that everything after this point
                    // works from.
                    smartDocSectionCollection = adapter.Generate();

                    // ToList copies TraversedLiveIds into a new list, so the refresh gets its own
                    // list rather than the generator's collection.
                    List<string> traversedLivedIds = adapter.TraversedLiveIds.ToList();

                    DebugLogger.LogDebug($"###Time taken to generate '{smartDocSectionCollection.Count}' offline smart docs: {(DateTime.Now - durationStart).TotalSeconds} seconds");
                    durationStart = DateTime.Now;
                    DebugLogger.LogDebug($"###Time taken to store legacy smart docs: {(DateTime.Now - durationStart).TotalSeconds} seconds");
                    durationStart = DateTime.Now;
                    // The test case cache starts empty and is filled by the collecting call, which
                    // appends each non-null test case detail it fetches.
                    TestCaseDetailedCollection testCaseDetailedInfosCache = new TestCaseDetailedCollection();
                    // No paging info means every section is used, and shouldGetUpdateId false
                    // sends every work item id through the plain fetch, none through the update-id
                    // fetch.
                    Dictionary<int, Web.Persistence.IServerElement> wisCache = CollectAndGetAllWIsFromPackage(smartDocSectionCollection, ref testCaseDetailedInfosCache, null, false);

                    DebugLogger.LogInfo($"###Time taken to collect '{wisCache.Count}' paged WIs from package: {(DateTime.Now - durationStart).TotalSeconds} seconds");

                    durationStart = DateTime.Now;
                    // The refresh receives the generated sections, the fetched work items and the
                    // traversed live ids, and returns a new sorted collection holding all
                    // sections; the generated collection is sorted as well.
                    smartDocsSectionCollection = GetSmartDocsSectionCollectionNotPaged(smartDocSectionCollection, versionPackage, smartDocsTemplate, wisCache, traversedLivedIds, testCaseDetailedInfosCache, tzOffset);
                    DebugLogger.LogDebug($"###Time taken to generate updated smart docs: {(DateTime.Now - durationStart).TotalSeconds} seconds");
                    // Update ids are set only after the refresh, and on the collection the refresh
                    // returned, not on the generated one.
                    SetUpdateIdInLiveSections(smartDocsSectionCollection);
                    // The file carries only the template; the sections travel beside it in the
                    // result.
                    SmartDocsFile file = new SmartDocsFile();
                    file.Template = smartDocsTemplate;
                    result = new SmartDocsResult { SmartDocsSectionCollection = smartDocsSectionCollection, SmartDocsFile = file };
                }
                else
                {
                    throw new Exception("Failed to get version package with name: " + packageName + " & ID: " + packageId);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged once here and rethrown with their original stack, so callers
                // still see the exception.
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "GetSmartDocsOnVersionPackageCoreUnPaged");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetSmartDocsOnVersionPackageCoreUnPaged");
            return result;
        }



        /// <summary>
        /// Collect lock WIs from smart doc sections and get db fields from TFS
        /// </summary>
        /// <param tstype="SmartDocsSectionCollection"  name="smartDocsSectionCollection"  />
        /// <param tstype="TestCaseDetailedCollection"    name="testCaseWisCache"    />
        private List<Web.Persistence.IServerElement> GetAllLockWIsFromSectionsByRevisionIds(SmartDocsSectionCollection smartDocsSectionCollection, ref TestCaseDetailedCollection testCaseWisCache)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetAllLockWIsFromSectionsByRevisionIds");
            List<IServerElement> wisToReturn = new List<IServerElement>();
            try
            {
                // Ids and revisions are kept in parallel lists indexed together, while composite
                // keys use the form id_rev, for example 42_7.
                List<int> testCaseWisToGet = new List<int>();
                List<int> testCaseWisRevToGet = new List<int>();
                List<string> testCaseWisToGetFromField = new List<string>();
                // These two parallel lists hold every distinct non-deleted, non-live work item
                // with the revision of its first matching section, whatever the item's type.
                List<int> wisForTestCaseWisToGetFromField = new List<int>();
                List<int> wisRevForTestCasWisToGetFromField = new List<int>();
                // deletedWIsRevision collects further revisions of a work item that already has an
                // entry with a different revision; each such pair is fetched one at a time at the
                // end.
                List<string> deletedWIsRevision = new List<string>();
                foreach (var section in smartDocsSectionCollection)
                {
                    RevWorkItemInfo workItemInfo = section.TagSection.WorkItemInfo;
                    // Only sections that are not deleted and point at a fixed revision rather than
                    // a live one take part.
                    if (section.IsDeleted == false && workItemInfo.IsLive == false)
                    {
                        // Example: sections for item 10 at revisions 3, 5 and 3 give one entry 10
                        // with revision 3 in the parallel lists and the key 10_5 here; the second
                        // 3 matches the first entry and adds nothing.
                        if (wisForTestCaseWisToGetFromField.Contains(workItemInfo.WorkItemId))
                        {
                            int index = wisForTestCaseWisToGetFromField.FindIndex((int x) => {
                                return x == workItemInfo.WorkItemId;
                            });
                            // FindIndex returns the position of the first entry for this id, which
                            // is the slot the revision list fills at the same index.
                            int revFromList = wisRevForTestCasWisToGetFromField[index];
                            if (workItemInfo.WorkItemRev != revFromList)
                            {
                                if (!deletedWIsRevision.Contains($"{workItemInfo.WorkItemId}_{workItemInfo.WorkItemRev}"))
                                {
                                    deletedWIsRevision.Add($"{workItemInfo.WorkItemId}_{workItemInfo.WorkItemRev}");
                                }
                            }
                        }
                        else
                        {
                            wisForTestCaseWisToGetFromField.Add(workItemInfo.WorkItemId);
                            wisRevForTestCasWisToGetFromField.Add(workItemInfo.WorkItemRev);
                        }

                        // The type match is exact and case-sensitive, so only the literal Test
                        // Case type goes into the test case lookup, keyed by id and revision.
                        if (workItemInfo.Type == "Test Case")
                        {
                            if (!testCaseWisToGetFromField.Contains($"{workItemInfo.WorkItemId}_{workItemInfo.WorkItemRev}"))
                            {
                                testCaseWisToGetFromField.Add($"{workItemInfo.WorkItemId}_{workItemInfo.WorkItemRev}");
                            }
                        }
                    }
                }

                // With no test case sections the ref cache is left as the caller passed it;
                // otherwise it is replaced by the collection fetched for these ids and revisions.
                if (testCaseWisToGetFromField.Count > 0)
                {
                    testCaseWisToGetFromField.ForEach((string wid_rev)=>{
                        // Keys built above always split into two parts, since int ids contain no
                        // underscore; int.TryParse writes 0 into its out value when parsing fails,
                        // so the -1 starting values never remain.
                        string[] tmp = wid_rev.Split('_');
                        if(tmp.Length == 2)
                        {
                            int wid = -1;
                            int.TryParse(tmp[0],out wid);
                            int rev = -1;
                            int.TryParse(tmp[1],out rev);
                            testCaseWisToGet.Add(wid);
                            testCaseWisRevToGet.Add(rev);
                        }
                    });
                    
                    testCaseWisCache = mPersistenceServer.ServerElements.GetTestCaseCollection(testCaseWisToGet, testCaseWisRevToGet, true);
                }
                

                // You should use the batch API  to get the WIs
                wisToReturn = mPersistenceServer.ServerElements.GetItemsInBatchAsync(wisForTestCaseWisToGetFromField.ToArray(),wisRevForTestCasWisToGetFromField.ToArray(),true,true,true).Result;
                // Extra revisions are fetched singly after the batch call and appended; a null
                // result for a pair is skipped, so the returned list can be shorter than the
                // number of keys.
                if (deletedWIsRevision.Count > 0)
                {
                    deletedWIsRevision.ForEach((string wid_rev)=>{
                        string[] tmp = wid_rev.Split('_');
                        if(tmp.Length == 2)
                        {
                            int wid = -1;
                            int.TryParse(tmp[0],out wid);
                            int rev = -1;
                            int.TryParse(tmp[1],out rev);
                            IServerElementBase deletedWis = mPersistenceServer.ServerElements.Get(wid, rev, true, true);
                            if (deletedWis != null)
                            {
                                wisToReturn.Add(deletedWis as IServerElement);
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // An exception whose message contains TF30063 is rethrown straight away, without
                // the error log or LogEnd that other failures get.
                if (ex.Message.Contains("TF30063") == true)
                {
                    throw;
                }
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "GetAllLockWIsFromSectionsByRevisionIds");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetAllLockWIsFromSectionsByRevisionIds");
            return wisToReturn;
        }
        /// <summary>
        /// Collect WIs from smart doc sections and get them from TFS
        /// </summary>
        /// <param tstype="SmartDocsSectionCollection"  name="smartDocsSectionCollection"  />
        /// <param tstype="TestCaseDetailedCollection"    name="testCaseDetailedInfos"    />
        /// <param tstype="RevPagingInfo"    name="pagingInfo"    />
        /// <param tstype="bool"    name="shouldGetUpdateId"    />
        private Dictionary<int, IServerElement> CollectAndGetAllWIsFromPackage(SmartDocsSectionCollection smartDocsSectionCollection, ref TestCaseDetailedCollection testCaseDetailedInfos, RevPagingInfo pagingInfo = null, bool shouldGetUpdateId = true)
        {
            DebugLogger.LogStart("VariantManagementRepository", "CollectAndGetAllWIsFromPackage");
            Dictionary<int, IServerElement> wisToReturn = new Dictionary<int, IServerElement>();
            try
            {
                int recordsCount = 0;
                List<SmartDocsSection> pagedSmartDocSections = null; 
                // Without paging info the whole collection is used; with it, at most NumberOfItems
                // sections starting at StartIndex are taken.
                if (pagingInfo == null)
                {
                    pagedSmartDocSections = smartDocsSectionCollection;
                }
                else
                {
                    // Example: 25 sections with StartIndex 20 and NumberOfItems 10 make 25 >= 30
                    // false, so recordsCount is 25 - 20 = 5 and sections 20 to 24 are used;
                    // StartIndex 25 or more, or NumberOfItems 0, returns an empty dictionary.
                    if (smartDocsSectionCollection.Count > pagingInfo.StartIndex)
                    {                    
                        if (smartDocsSectionCollection.Count >= pagingInfo.StartIndex + pagingInfo.NumberOfItems)
                        {
                            recordsCount = pagingInfo.NumberOfItems;
                        }
                        else
                        {
                            recordsCount = smartDocsSectionCollection.Count - pagingInfo.StartIndex;
                        }

                        if (recordsCount == 0)
                        {
                            return wisToReturn;
                        }
                    }
                    else 
                    {
                        return wisToReturn;
                    }
                    pagedSmartDocSections = smartDocsSectionCollection.GetRange(pagingInfo.StartIndex, recordsCount);
                }
                                                
                // Live sections go to wisToGetWithUpdateId only when shouldGetUpdateId is set; all
                // other sections, and every section when it is not set, go to wisToGet, and each
                // list keeps an id once.
                List<int> wisToGetWithUpdateId = new List<int>();
                List<int> wisToGet = new List<int>();
                List<int> testCaseWisToGet = new List<int>();
                List<int> testCaseWisRevToGet = new List<int>();
                pagedSmartDocSections.ForEach(delegate(SmartDocsSection section)
                    {
                        RevWorkItemInfo workItemInfo = section.TagSection.WorkItemInfo;
                        if (shouldGetUpdateId && section.TagSection.WorkItemInfo.IsLive)
                        {
                            if (!wisToGetWithUpdateId.Contains(workItemInfo.WorkItemId))
                            {
                                wisToGetWithUpdateId.Add(workItemInfo.WorkItemId);
                            }
                        }
                        else if (!wisToGet.Contains(workItemInfo.WorkItemId))
                        {
                            wisToGet.Add(workItemInfo.WorkItemId);
                        }
                        // Test cases are looked up by id alone with -1 paired as the revision for
                        // each, unlike the per-revision lookup in
                        // GetAllLockWIsFromSectionsByRevisionIds.
                        if (workItemInfo.Type == "Test Case")
                        {
                            if (!testCaseWisToGet.Contains(workItemInfo.WorkItemId))
                            {
                                testCaseWisToGet.Add(workItemInfo.WorkItemId);
                                testCaseWisRevToGet.Add(-1);
                            }
                        }
                    });
                List<IServerElementBase> wisFromPackage = new List<IServerElementBase>();
                // The plain fetch runs even when wisToGet is empty; results are gathered as base
                // elements and cast to IServerElement when stored.
                IServerElementBase[] serverElements =  mPersistenceServer.ServerElements.Get(wisToGet.ToArray(), true, true, true);
                wisFromPackage.AddRange(serverElements.ToList());
                
                if (shouldGetUpdateId && wisToGetWithUpdateId.Count > 0)
                {
                    // The update-id fetch differs from the plain one only by passing null and
                    // shouldGetUpdateId as extra arguments.
                    IServerElementBase[] serverElementsWithUpdateIds = mPersistenceServer.ServerElements.Get(wisToGetWithUpdateId.ToArray(), true, true, true, null, shouldGetUpdateId);
                    wisFromPackage.AddRange(serverElementsWithUpdateIds.ToList());
                }

                TestCaseDetailedCollection testCaseDetailedInfosLocal = mPersistenceServer.ServerElements.GetTestCaseCollection(testCaseWisToGet, testCaseWisRevToGet, true);

                // Each id may come back only once across both fetches, because Dictionary.Add
                // throws ArgumentException on a repeated key; null results are skipped.
                foreach (var wis in wisFromPackage)
                {
                    if (wis != null)
                    {
                        wisToReturn.Add(wis.Id, wis as IServerElement);
                    }
                }
                // Details are appended to the caller's collection through the ref parameter
                // instead of replacing it, so repeated calls with the same collection accumulate
                // entries.
                foreach (var tcdetailedinfo in testCaseDetailedInfosLocal)
                {
                    if (tcdetailedinfo != null)
                    {
                        testCaseDetailedInfos.Add(tcdetailedinfo);
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("TF30063") == true)
                {
                    throw;
                }
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "CollectAndGetAllWIsFromPackage");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "CollectAndGetAllWIsFromPackage");
            return wisToReturn;
        }

        /// <summary>
        /// Clears ToBeDeleted on the package root, root items and link targets whose work items the
        /// server still returns, and leaves the flag on those it does not return; the package is
        /// changed in place and nothing is returned.
        /// </summary>
        private void CheckNRecoverToBeDeletedWIsFromPackage(RevVersionPackage versionPackage)
        {
            DebugLogger.LogStart("VariantManagementRepository", "CheckNRecoverToBeDeletedWIsFromPackage");
            Dictionary<int, IServerElement> wisCache = new Dictionary<int, IServerElement>();

            try
            {
                List<int> wisToGet = new List<int>();
                // Ids are gathered without repeats from three places: the package root, the root
                // items and the targets of links, each only when flagged ToBeDeleted.
                if (versionPackage.PackageRoot.ToBeDeleted == true)
                {
                    wisToGet.Add(versionPackage.PackageRoot.WorkItemId);
                }

                versionPackage.RootItems.FindAll((info) => { return info.ToBeDeleted; }).ForEach((info) =>
                {
                    if (!wisToGet.Contains(info.WorkItemId))
                    {
                        wisToGet.Add(info.WorkItemId);
                    }
                });
                versionPackage.Items.FindAll((link) => { return link.ToWorkItem.ToBeDeleted; }).ForEach((link) =>
                {
                    if (!wisToGet.Contains(link.ToWorkItem.WorkItemId))
                    {
                        wisToGet.Add(link.ToWorkItem.WorkItemId);
                    }
                });
                if (wisToGet.Count > 0)
                {
                    // This fetch passes its own flag combination, different from the collecting
                    // methods; nothing is fetched when no item is flagged.
                    IServerElementBase[] wisFromGet = mPersistenceServer.ServerElements.Get(wisToGet.ToArray(), true, true, false, null, true, true);
                    foreach (var wis in wisFromGet)
                    {
                        if (wis != null)
                        {
                            wisCache.Add(wis.Id, wis as IServerElement);
                            // Each returned id is removed from wisToGet, so what remains are ids
                            // the server did not return, which are then stored with a null value.
                            wisToGet.Remove(wis.Id);
                        }
                    }
                    if (wisToGet.Count > 0)
                    {
                        wisToGet.ForEach((int wid) =>
                        {
                            wisCache.Add(wid, null); 
                        });
                    }
                    
                    
                    // Every flagged id has a key in wisCache at this point, found or null, so the
                    // indexer lookups below do not miss; a null value keeps the flag set.
                    if (versionPackage.PackageRoot.ToBeDeleted == true && wisCache[versionPackage.PackageRoot.WorkItemId] != null)
                    {
                        versionPackage.PackageRoot.ToBeDeleted = false;
                    }

                    versionPackage.RootItems.FindAll((info) => { return info.ToBeDeleted; }).ForEach((info) =>
                    {
                        if (wisCache[info.WorkItemId] != null)
                        {
                            info.ToBeDeleted = false;
                        }
                    });
                    // Root and root items simply drop the flag, while link targets go through
                    // UnMarkAsToBeDeleted, which also clears the flag on the related links.
                    versionPackage.Items.FindAll((link) => { return link.ToWorkItem.ToBeDeleted; }).ForEach((link) =>
                    {
                        if (wisCache[link.ToWorkItem.WorkItemId] != null)
                        {
                            UnMarkAsToBeDeleted(versionPackage, link.ToWorkItem);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("TF30063") == true)
                {
                    throw;
                }
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "CheckNRecoverToBeDeletedWIsFromPackage");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "CheckNRecoverToBeDeletedWIsFromPackage");
        }
        private void UnMarkAsToBeDeleted(RevVersionPackage versionPackage, RevWorkItemInfo workItemInfo)
        {
            DebugLogger.LogStart("VariantManagementRepository", "UnMarkAsToBeDeleted");
            // For each link pointing to the work item, CollectLinksToRemove names link strings;
            // each is resolved with GetRevLink and has its flag cleared before the item's own flag
            // is cleared.
            RevLink[] toLinks =  versionPackage.GetLinksTo(workItemInfo);
            List<string> revItemStringListToRemove = new List<string>();
            foreach (var revLink in toLinks)
            {
                string[] revItemStrignList = VariantManagementUtility.CollectLinksToRemove(versionPackage, revLink);
                revItemStringListToRemove.AddRange(revItemStrignList);
            }
            foreach (var revItemString in revItemStringListToRemove)
            {
                var removeRevLink = versionPackage.GetRevLink(revItemString);
                removeRevLink.ToBeDeleted = false;
            }
            workItemInfo.ToBeDeleted = false;
            DebugLogger.LogEnd("VariantManagementRepository", "UnMarkAsToBeDeleted");
        }


        /// <summary>
        /// Get Smart Docs MetaInfo
        /// </summary>
        /// <param tstype="SmartDocsSectionCollection" name="smartDocsSectionCollection"></param>
        /// <param tstype="RevVersionPackage" name="versionPackage"></param>
        /// <param tstype="SmartDocsTemplate" name="smartDocsTemplate"></param>
        /// <param tstype="Dictionary{int, IServerElement}" name="wisCache"></param>
        /// <param tstype="RevPagingInfo" name="pagingInfo"></param>
        /// <param tstype="List{string}" name="traversedLiveIds"></param>
        /// <param tstype="List{string}" name="deletedItems"></param>
        /// <param tstype="float" name="tzOffset"></param>
        /// <param tstype="TestCaseDetailedCollection" name="testCaseDetailedInfosCache"></param>
        private SmartDocsSectionCollection GetSmartDocsSectionCollection(SmartDocsSectionCollection smartDocsSectionCollection, RevVersionPackage versionPackage, SmartDocsTemplate smartDocsTemplate, Dictionary<int, IServerElement> wisCache, RevPagingInfo pagingInfo, List<string> traversedLiveIds, List<string> deletedItems, float tzOffset = 0, TestCaseDetailedCollection testCaseDetailedInfosCache = null)
        {
            // Logs under the name GetSmartDocsMetaInfo, as the unpaged and template variants also
            // do.
            DebugLogger.LogStart("VariantManagementRepository", "GetSmartDocsMetaInfo");
            SmartDocsSectionCollection newSmartDocsSectionCollection = null;
            try
            {
                int recordsCount = 0;
                // Same range rule as in CollectAndGetAllWIsFromPackage, but pagingInfo is required
                // here and an out-of-range or zero-size page yields a new empty collection.
                if (smartDocsSectionCollection.Count > pagingInfo.StartIndex)
                {                    
                    if (smartDocsSectionCollection.Count >= pagingInfo.StartIndex + pagingInfo.NumberOfItems)
                    {
                        recordsCount = pagingInfo.NumberOfItems;
                    }
                    else
                    {
                        recordsCount = smartDocsSectionCollection.Count - pagingInfo.StartIndex;
                    }

                    if (recordsCount == 0)
                    {
                        return new SmartDocsSectionCollection();
                    }
                }
                else 
                {
                    return new SmartDocsSectionCollection();
                }
                List<SmartDocsSection> pagedSmartDocSections = smartDocsSectionCollection.GetRange(pagingInfo.StartIndex, recordsCount);
                newSmartDocsSectionCollection = new SmartDocsSectionCollection();
                // AlternateLinkType is split on commas with no trimming, so a value of A, B gives
                // A and a B with a leading space.
                string[] alternateLinkType = smartDocsTemplate.AlternateLinkType.Split(new char[]{','});
                // The new collection starts as the page of sections; the refresh receives both the
                // full collection and this page.
                newSmartDocsSectionCollection.AddRange(pagedSmartDocSections);
                
                string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                // The timestamp format and show setting are read for the current collection and
                // handed to the refresh along with tzOffset.
                string timeStampFormat = CommonUtility.GetDateTimePattern(collectionId, collectionName);
                bool timeStampShowSetting = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);

                var refreshSmartDocsModel = new RefreshSmartDocs(this.mRevWiFieldsDetailMode, this.mPersistenceServer, alternateLinkType, versionPackage, wisCache, smartDocsSectionCollection, newSmartDocsSectionCollection, smartDocsTemplate.Numbering, traversedLiveIds, deletedItems, testCaseDetailedInfosCache, tzOffset, timeStampFormat, timeStampShowSetting);

                refreshSmartDocsModel.Execute();
                // Both collections are sorted after the refresh, so the full collection passed in
                // is reordered for the caller too.
                smartDocsSectionCollection.SortEx();
                newSmartDocsSectionCollection.SortEx();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "GetSmartDocsMetaInfo");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetSmartDocsMetaInfo");
            return newSmartDocsSectionCollection;
        }

        /// <summary>
        /// Get Smart Docs MetaInfo
        /// </summary>
        /// <param tstype="SmartDocsSectionCollection" name="smartDocsSectionCollection"></param>
        /// <param tstype="RevVersionPackage" name="versionPackage"></param>
        /// <param tstype="SmartDocsTemplate" name="smartDocsTemplate"></param>
        /// <param tstype="Dictionary{int, IServerElement}" name="wisCache"></param>
        /// <param tstype="List{string}" name="traversedLiveIds"></param>
        /// <param tstype="TestCaseDetailedCollection" name="testCaseWisDetailedInfoCache"></param>
        /// <param tstype="float" name="tzOffset"></param>
        private SmartDocsSectionCollection GetSmartDocsSectionCollectionNotPaged(SmartDocsSectionCollection smartDocsSectionCollection, RevVersionPackage versionPackage, SmartDocsTemplate smartDocsTemplate, Dictionary<int, IServerElement> wisCache, List<string> traversedLiveIds, TestCaseDetailedCollection testCaseWisDetailedInfoCache = null, float tzOffset = 0)
        {
            DebugLogger.LogStart("VariantManagementRepository", "GetSmartDocsMetaInfo");
            SmartDocsSectionCollection newSmartDocsSectionCollection = null;
            try
            {
                newSmartDocsSectionCollection = new SmartDocsSectionCollection();
                string[] alternateLinkType = smartDocsTemplate.AlternateLinkType.Split(new char[] { ',' });
                // Every input section is added, so no paging applies and the result covers the
                // whole package.
                newSmartDocsSectionCollection.AddRange(smartDocsSectionCollection);
                string collectionId = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                string collectionName = mPersistenceServer.ServerSettings.Settings["collectionName"].ToString();
                string timeStampFormat = CommonUtility.GetDateTimePattern(collectionId, collectionName);
                bool timeStampShowSetting = CommonUtility.GetTimeStampShowSetting(collectionId, collectionName);
                // deletedItems is passed as null here, unlike the paged variant, which forwards
                // its caller's list.
                var refreshSmartDocsModel = new RefreshSmartDocs(this.mRevWiFieldsDetailMode, this.mPersistenceServer, alternateLinkType, versionPackage, wisCache, smartDocsSectionCollection, newSmartDocsSectionCollection, smartDocsTemplate.Numbering, traversedLiveIds, null, testCaseWisDetailedInfoCache, tzOffset);
                // detect which got updated
                refreshSmartDocsModel.Execute();
                // As in the paged variant, sorting reorders the caller's collection as well as the
                // returned one.
                smartDocsSectionCollection.SortEx();
                newSmartDocsSectionCollection.SortEx();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "GetSmartDocsMetaInfo");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetSmartDocsMetaInfo");
            return newSmartDocsSectionCollection;
        }
        #endregion
        #region Save As Template
        /// <summary>
        /// Get Smart Docs MetaInfo
        /// </summary>
        /// <param tstype="RevVersionPackage" name="versionPackage"></param>
        /// <param tstype="SmartDocsTemplate" name="smartDocsTemplate"></param>
        /// <param tstype="float" name="tzOffset"></param>
        public SmartDocsSectionCollection GetSmartDocsSectionCollection(RevVersionPackage versionPackage, SmartDocsTemplate smartDocsTemplate, float tzOffset = 0)
        {
            SmartDocsSectionCollection newSmartDocsSectionCollection = new SmartDocsSectionCollection(); ;
            DebugLogger.LogStart("VariantManagementRepository", "GetSmartDocsMetaInfo");
            try
            {
                // Generation only: the offline sections are copied into a new collection with no
                // work item fetching and no refresh step.
                var offlineGenerator = new FullSmartDocsGeneratorOffline(versionPackage, smartDocsTemplate, this.mRevWiFieldsDetailMode, this.mPersistenceServer, 0);
                SmartDocsSectionCollection sections = offlineGenerator.Generate();
                newSmartDocsSectionCollection.AddRange(sections);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd("VariantManagementRepository", "GetSmartDocsMetaInfo");
                throw;
            }
            DebugLogger.LogEnd("VariantManagementRepository", "GetSmartDocsMetaInfo");
            return newSmartDocsSectionCollection;
        }
        #endregion
    }
}
