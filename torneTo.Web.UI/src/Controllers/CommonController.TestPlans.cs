/*
 * Fetches test plans and test suites for the current project from a remote service over HTTP,
 * reshapes the returned ItemHierarchy trees, and keeps per-project results in controller caches.
 * The public read methods look in a cache keyed by ProjectUri (and, for suites, also by plan id)
 * unless told to go to the server. On a miss they call a private service method that performs the
 * request, converts the result and writes it back into that cache. Suites come either as a flat
 * depth-first list, with the ids of RequirementTestSuite items gathered alongside, or as a nested
 * tree with an empty id list. CopyTestPlan posts a copy request and reports the outcome, with any
 * service error details, as JSON; the service methods catch and log exceptions raised during a
 * request, so callers receive an empty list, null or false instead.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.UI.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Mvc;
using Newtonsoft.Json;
using System.Configuration;
using ProjecBasedDataInfo = torneTo.Web.UI.Models.ProjecBasedDataInfo;

namespace torneTo.Web.UI.Controllers
{
    public partial class CommonController : BaseController
    {
        /// <summary>
        /// Get all test plan from server.
        /// </summary>
        /// <returns>Returns all test plan from server</returns>
        private async Task<List<ProjecBasedDataInfo.HierarchyItemInfo>> GetAllTestPlanOfProjectFromService()
        {
            DebugLogger.LogStart("CommonController", "GetAllTestPlanOfProjectFromService");
            // Starts as an empty list, so a failed request returns an empty list and an empty
            // service response is cached as an empty list.
            List<ProjecBasedDataInfo.HierarchyItemInfo> testPlan = new List<ProjecBasedDataInfo.HierarchyItemInfo>();
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                string accountOwnerString = string.Empty;
                // The URI joins the configured address, the SERVICE_TRACEABILITY constant and a
                // fixed suffix with no separator inserted, so the address and constant must carry
                // their own slashes; because the result is absolute, HttpClient sends the request
                // to it as is and BaseAddress does not alter it.
                string relativePath = string.Format("{0}{1}/Horizontal/GetTestPlansOfProject", serviceAddress, SERVICE_TRACEABILITY);
                                
                // A new client is created and disposed on every call, which is why the headers and
                // timeout are set here each time.
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    // Add an Accept header for JSON format.
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The caller's TokenKey travels to the service in a custom tokenkey header on
                    // every request.
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    // A request running longer than this fails with an exception that the catch
                    // blocks below log.
                    client.Timeout = new TimeSpan(0, 20, 0); // 20 minutes
                    // .Result blocks until the response arrives; a failure surfaces wrapped in an
                    // AggregateException, which the first catch unwraps for logging.
                    HttpResponseMessage response = client.GetAsync(relativePath).Result;
                    // Any non-success status throws HttpRequestException here, so an HTTP error
                    // ends in the general catch block and the method returns the empty list
                    // without touching the cache.
                    response.EnsureSuccessStatusCode();
                    //Getting Test Plan from Web Api   
                    if (response.IsSuccessStatusCode)
                    {
                        // ReadAsAsync deserializes the JSON body into the service's ItemHierarchy
                        // trees; a null or empty body leaves testPlan as the empty list.
                        List<ItemHierarchy> testPlanHierarchyCollection = await response.Content.ReadAsAsync<List<ItemHierarchy>>();                                                
                        if (testPlanHierarchyCollection != null && testPlanHierarchyCollection.Count > 0)
                        {
                            // No filter type is passed below, so this list only satisfies the ref
                            // parameter and stays null.
                            List<int> matchedRequirementFilterType = null;
                            // Each plan tree becomes a depth-first list whose nodes carry a
                            // backslash path built from ancestor titles whenever the service sent
                            // no path.
                            testPlan = TransformHierachyToFlatList(testPlanHierarchyCollection, string.Empty, ref matchedRequirementFilterType);
                        }

                        //Caching Testplan collection
                        if (CachedTestPlanCollectionOfTestAPI == null)
                        {
                            // The cache maps ProjectUri to that project's plan list and is created
                            // on first use holding the current project's entry.
                            CachedTestPlanCollectionOfTestAPI = new Dictionary<string, List<ProjecBasedDataInfo.HierarchyItemInfo>>
                            {
                                { ProjectUri, testPlan }
                            };
                        }
                        else
                        {
                            // A fresh result always replaces the cached list for this project, so
                            // a forced server read also refreshes what later cached reads return.
                            if (CachedTestPlanCollectionOfTestAPI.ContainsKey(ProjectUri))
                            {
                                CachedTestPlanCollectionOfTestAPI[ProjectUri] = testPlan;
                            }
                            else
                            {
                                CachedTestPlanCollectionOfTestAPI.Add(ProjectUri, testPlan);
                            }
                        }
                    }
                    else
                    {
                        // A failing service may send ExceptionDetails in its body; they are kept
                        // in mLastExceptionDetails for other code to read.
                        mLastExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionDetails == null)
                        {
                            // With no readable details, EnsureSuccessStatusCode throws so the
                            // failure still reaches the catch blocks and is logged.
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                // Logging the inner exception shows the real cause instead of the wrapper; the
                // wrapper itself is logged only when it has no inner exception.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            watch.Stop();
            // The logged count is the number of flattened nodes, so it includes nested items, not
            // just top-level plans.
            int cnt = testPlan == null ? 0 : testPlan.Count;
            DebugLogger.LogDebug(string.Format("Time taken to get TestPlan from TESTAPI is : {0}  count:{1}", watch.Elapsed, cnt));
            DebugLogger.LogEnd("CommonController", "GetAllTestPlanOfProjectFromService");
            return testPlan;
        }

        /// <summary>
        /// Copy test plan from service.
        /// </summary>
        /// <returns>Returns true after test plan copy from service, otherwise false</returns>
        private async Task<bool> CopyTestPlanFromService(CopyTestPlanParam copyTestPlanParam)
        {
            DebugLogger.LogStart("CommonController", "CopyTestPlanFromService");
            bool isCopied = false;
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                string accountOwnerString = string.Empty;
                // The copy endpoint sits under SERVICE_PROJECT_DATA_INFO_PATH rather than the
                // traceability path the read methods use.
                string relativePath = string.Format("{0}{1}/CopyTestPlan", serviceAddress, SERVICE_PROJECT_DATA_INFO_PATH);
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(mServiceAddress);
                    // Add an Accept header for JSON format.
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 20, 0); // 20 minutes
                    // The parameter object is posted as a JSON body; nothing throws on an error
                    // status before the check below, so a failing status reaches the else branch
                    // and its details are read.
                    HttpResponseMessage response = client.PostAsJsonAsync(relativePath, copyTestPlanParam).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        // The service answers with a JSON boolean that becomes the result;
                        // isCopied stays false whenever the request fails or throws.
                        isCopied = await response.Content.ReadAsAsync<bool>();                       
                    }
                    else
                    {
                        // Details go into mLastExceptionOccured, the field CopyTestPlan inspects
                        // after this call to build its error message.
                        mLastExceptionOccured = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionOccured == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                // Same unwrapping as the plan read: the inner cause is logged when present.
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            watch.Stop();
            DebugLogger.LogEnd("CommonController", "CopyTestPlanFromService");
            return isCopied;
        }

        /// <summary>
        /// Get all test suite collection by test plan Id from service.
        /// </summary>
        /// <param name="testPlanId">test plan Id</param>        
        /// <returns>Returns test suite collection by test plan Id from service</returns>
        private async Task<Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>>> GetAllTestSuiteByPlanIdFromService(int testPlanId)
        {
            DebugLogger.LogStart("CommonController", "GetAllTestSuiteByPlanIdFromService");
            // Stays null if anything throws before the tuple is built, so callers must handle a
            // null result.
            Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>> tupleSuiteInfo = null;
            List<ProjecBasedDataInfo.HierarchyItemInfo> testSuiteCol = new List<ProjecBasedDataInfo.HierarchyItemInfo>();
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                // The plan id goes into the query string: for testPlanId 42 the URI ends in
                // /Horizontal/GetTestSuitesByPlanId?planId=42.
                string relativePath = string.Format("{0}{1}/Horizontal/GetTestSuitesByPlanId?planId={2}", serviceAddress, SERVICE_TRACEABILITY, testPlanId);
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    // Add an Accept header for JSON format.
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 20, 0); // 20 minutes
                    HttpResponseMessage response = client.GetAsync(relativePath).Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        List<ItemHierarchy> testSuiteHierarchyCollection = await response.Content.ReadAsAsync<List<ItemHierarchy>>();
                        // Starts null and becomes a list only when flattening meets an item of the
                        // filter type, so the tuple's second item is null when no
                        // RequirementTestSuite exists.
                        List<int> matchedRequirementFilterType = null;
                        if (testSuiteHierarchyCollection != null && testSuiteHierarchyCollection.Count > 0)
                        {                                                                                    
                            // Each item's itemType is compared with RequirementTestSuite, ignoring
                            // case, and matching ids are collected once each in depth-first order;
                            // a root 5 of another type with child 7 of type requirementtestsuite
                            // yields the flat list [5, 7] and ids [7].
                            testSuiteCol = TransformHierachyToFlatList(testSuiteHierarchyCollection, "RequirementTestSuite", ref matchedRequirementFilterType);                            
                        }

                        // The tuple is built and cached even when the service returned no suites,
                        // pairing an empty list with a null id list.
                        tupleSuiteInfo = new Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>>(testSuiteCol, matchedRequirementFilterType);

                        //Caching Testsuite collection
                        if (CachedTestSuiteCollectionOfTestAPI == null)
                        {
                            // The suite cache has two levels, ProjectUri to a map from plan id to
                            // tuple, so each plan of each project is stored and replaced
                            // separately.
                            CachedTestSuiteCollectionOfTestAPI = new Dictionary<string, Dictionary<int, Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>>>>();
                            CachedTestSuiteCollectionOfTestAPI.Add(ProjectUri, new Dictionary<int, Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>>>()
                            {
                                { testPlanId, tupleSuiteInfo }
                            });
                        }
                        else
                        {
                            if (CachedTestSuiteCollectionOfTestAPI.ContainsKey(ProjectUri))
                            {
                                // A project key may map to null, so the inner map is recreated in
                                // that case instead of being indexed into.
                                if (CachedTestSuiteCollectionOfTestAPI[ProjectUri] == null)
                                {
                                    CachedTestSuiteCollectionOfTestAPI[ProjectUri] = new Dictionary<int, Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>>>()
                                    {
                                        { testPlanId, tupleSuiteInfo }
                                    };
                                }
                                else if (CachedTestSuiteCollectionOfTestAPI[ProjectUri].ContainsKey(testPlanId))
                                {
                                    // A later read of the same plan overwrites the earlier tuple
                                    // rather than merging with it.
                                    CachedTestSuiteCollectionOfTestAPI[ProjectUri][testPlanId] = tupleSuiteInfo;
                                }
                                else
                                {
                                    CachedTestSuiteCollectionOfTestAPI[ProjectUri].Add(testPlanId, tupleSuiteInfo);
                                }
                            }
                            else
                            {
                                CachedTestSuiteCollectionOfTestAPI.Add(ProjectUri, new Dictionary<int, Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>>>()
                                {
                                    { testPlanId, tupleSuiteInfo }
                                });
                            }
                        }
                    }
                    else
                    {
                        mLastExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            watch.Stop();
            // Counts flattened nodes, so nested suites are included in the logged number.
            int cnt = testSuiteCol == null ? 0 : testSuiteCol.Count;
            DebugLogger.LogDebug(string.Format("Time taken to get TestSuite from TESTAPI is : {0}  of planID:{1}  count:{2}", watch.Elapsed, testPlanId, cnt));
            DebugLogger.LogEnd("CommonController", "GetAllTestSuiteByPlanIdFromService");
            return tupleSuiteInfo;
        }

        /// <summary>
        /// Get all test suite collection by test plan Id with heirarchy from service.
        /// </summary>
        /// <param name="testPlanId">test plan Id</param>        
        /// <returns>Returns test suite collection by test plan Id from service</returns>
        private async Task<Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>>> GetAllTestSuiteByPlanIdFromServiceWithHeirarchy(int testPlanId)
        {
            DebugLogger.LogStart("CommonController", "GetAllTestSuiteByPlanIdFromServiceWithHeirarchy");
            Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>> tupleSuiteInfo = null;
            List<ProjecBasedDataInfo.HierarchyItemInfo> testSuiteCol = new List<ProjecBasedDataInfo.HierarchyItemInfo>();
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
                string relativePath = string.Format("{0}{1}/Horizontal/GetTestSuitesByPlanId?planId={2}", serviceAddress, SERVICE_TRACEABILITY, testPlanId);
                
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceAddress);
                    // Add an Accept header for JSON format.
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);
                    client.Timeout = new TimeSpan(0, 20, 0); // 20 minutes
                    HttpResponseMessage response = client.GetAsync(relativePath).Result;
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                    {
                        List<ItemHierarchy> testSuiteHierarchyCollection = await response.Content.ReadAsAsync<List<ItemHierarchy>>();
                        // This variant never filters, so the id list is always an empty list
                        // rather than null.
                        List<int> matchedRequirementFilterType = new List<int>();
                        // The tree shape is kept: each node's children hold its sub-suites, and
                        // paths are copied as sent without being derived from titles.
                        List<ProjecBasedDataInfo.HierarchyItemInfo> testSuiteHierarchy = TransformItemHierarchyToHierarchyItemInfo(testSuiteHierarchyCollection);
                        tupleSuiteInfo = new Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>>(testSuiteHierarchy, matchedRequirementFilterType);

                        //Caching Testsuite collection
                        if (CachedTestSuiteCollectionOfTestAPIWithheirarchy == null)
                        {
                            // The tree-shaped results live in their own cache, so the flat and
                            // nested forms of one plan never overwrite each other.
                            CachedTestSuiteCollectionOfTestAPIWithheirarchy = new Dictionary<string, Dictionary<int, Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>>>>();
                            CachedTestSuiteCollectionOfTestAPIWithheirarchy.Add(ProjectUri, new Dictionary<int, Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>>>()
                            {
                                { testPlanId, tupleSuiteInfo }
                            });
                        }
                        else
                        {
                            if (CachedTestSuiteCollectionOfTestAPIWithheirarchy.ContainsKey(ProjectUri))
                            {
                                if (CachedTestSuiteCollectionOfTestAPIWithheirarchy[ProjectUri] == null)
                                {
                                    CachedTestSuiteCollectionOfTestAPIWithheirarchy[ProjectUri] = new Dictionary<int, Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>>>()
                                    {
                                        { testPlanId, tupleSuiteInfo }
                                    };
                                }
                                else if (CachedTestSuiteCollectionOfTestAPIWithheirarchy[ProjectUri].ContainsKey(testPlanId))
                                {
                                    CachedTestSuiteCollectionOfTestAPIWithheirarchy[ProjectUri][testPlanId] = tupleSuiteInfo;
                                }
                                else
                                {
                                    CachedTestSuiteCollectionOfTestAPIWithheirarchy[ProjectUri].Add(testPlanId, tupleSuiteInfo);
                                }
                            }
                            else
                            {
                                CachedTestSuiteCollectionOfTestAPIWithheirarchy.Add(ProjectUri, new Dictionary<int, Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>>>()
                                {
                                    { testPlanId, tupleSuiteInfo }
                                });
                            }
                        }
                    }
                    else
                    {
                        mLastExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionDetails == null)
                        {
                            response.EnsureSuccessStatusCode();
                        }
                        else
                        {
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            watch.Stop();
            int cnt = testSuiteCol == null ? 0 : testSuiteCol.Count;
            DebugLogger.LogDebug(string.Format("Time taken to get TestSuite from TESTAPI is : {0}  of planID:{1}  count:{2}", watch.Elapsed, testPlanId, cnt));
            DebugLogger.LogEnd("CommonController", "GetAllTestSuiteByPlanIdFromServiceWithHeirarchy");
            return tupleSuiteInfo;
        }

        /// <summary>
        /// Convert itemhierarchial to heirarchialiteminfoformat
        /// </summary>
        /// <param name="itemHierarchyList">Item heirarchy</param>
        /// <returns>Heirarchy item in hierarchyitem format</returns>
        private List<ProjecBasedDataInfo.HierarchyItemInfo> TransformItemHierarchyToHierarchyItemInfo(List<ItemHierarchy> itemHierarchyList)
        {
            // Each node's fields are copied and its children converted by a recursive call,
            // producing a new tree of the same shape.
            List<ProjecBasedDataInfo.HierarchyItemInfo> hierarchyItemInfos = new List<ProjecBasedDataInfo.HierarchyItemInfo>();

            foreach (var itemHierarchy in itemHierarchyList)
            {
                ProjecBasedDataInfo.HierarchyItemInfo hierarchyInfo = new ProjecBasedDataInfo.HierarchyItemInfo
                {
                    id = itemHierarchy.id,
                    title = itemHierarchy.title,
                    path = itemHierarchy.path,
                    hasChildren = itemHierarchy.hasChildren,
                    itemType = itemHierarchy.itemType,
                    parentId=itemHierarchy.parentId
                };

                hierarchyItemInfos.Add(hierarchyInfo);
                // Nodes are copied regardless of id or hasChildren; children is assigned only when
                // the source list has at least one entry, so leaves keep the default that
                // HierarchyItemInfo gives them.
                if (itemHierarchy.children != null && itemHierarchy.children.Any())
                {
                    var result = TransformItemHierarchyToHierarchyItemInfo(itemHierarchy.children);
                    hierarchyInfo.children = result;
                }
            }

            return hierarchyItemInfos;
        }

        /// <summary>
        /// Transforms the hierachy to flat list.
        /// </summary>
        /// <param name="hierarchyList">The data hierarchy.</param>
        /// <returns>List of hierarchy item.</returns>
        private List<ProjecBasedDataInfo.HierarchyItemInfo> TransformHierachyToFlatList(List<ItemHierarchy> hierarchyList, string filterType, ref List<int> matchedFilterTypeId)
        {
            DebugLogger.LogStart("CommonController", "TransformHierachyToFlatList");
            List<ProjecBasedDataInfo.HierarchyItemInfo> hierarchyItemList = new List<ProjecBasedDataInfo.HierarchyItemInfo>();
            List<ProjecBasedDataInfo.HierarchyItemInfo> allItems = new List<ProjecBasedDataInfo.HierarchyItemInfo>();

            // Null or empty input gives an empty list, not null, so callers can use the result
            // directly.
            if (hierarchyList == null || hierarchyList.Count == 0)
            {
                DebugLogger.LogEnd("CommonController", "TransformHierachyToFlatList");
                return allItems;
            }

            // Every root is flattened with an empty parent path, so its derived path starts with
            // its own title.
            ItemHierarchy item = null;
            for (int i = 0; i < hierarchyList.Count; i++)
            {
                item = hierarchyList[i];
                if (item == null)
                {
                    continue;
                }

                // Roots with id zero or less come back null and are skipped along with their
                // subtrees; matchedFilterTypeId is passed by ref so one list gathers matches
                // across all roots.
                hierarchyItemList = TransformHierachyToFlatList(item, string.Empty, filterType, ref matchedFilterTypeId);
                if (hierarchyItemList != null && hierarchyItemList.Count > 0)
                {
                    allItems.AddRange(hierarchyItemList);
                }
            }
            DebugLogger.LogEnd("CommonController", "TransformHierachyToFlatList");

            return allItems;
        }

        /// <summary>
        /// Transforms the hierachy to flat list.
        /// </summary>
        /// <param name="item">The data hierarchy.</param>
        /// <param name="parentPath">The parent path.</param>
        /// <returns>List of hierarchy item.</returns>
        private List<ProjecBasedDataInfo.HierarchyItemInfo> TransformHierachyToFlatList(ItemHierarchy item, string parentPath, string filterType, ref List<int> matchedFilterTypeId)
        {
            // Returns the item followed by its descendants in depth-first pre-order: root 1 with
            // children 2 (which has child 4) and 3 gives [1, 2, 4, 3].
            List<ProjecBasedDataInfo.HierarchyItemInfo> hierarchyItemList = new List<ProjecBasedDataInfo.HierarchyItemInfo>();
            
            // A null item or one with id zero or less drops its whole subtree; both callers check
            // for this null return.
            if (item == null || item.id <= 0)
            {
                return null;
            }

            // children is left null because in the flat list the hierarchy is carried by order,
            // parentId and path.
            ProjecBasedDataInfo.HierarchyItemInfo currHierarchyItem = new ProjecBasedDataInfo.HierarchyItemInfo
            {
                hasChildren = item.hasChildren,
                children = null,
                id = item.id,
                parentId = item.parentId,
                title = item.title,
                path = item.path,
                itemType=item.itemType
            };

            // A path from the service wins; otherwise the parent path, a backslash and the title
            // are joined. For parent path Plan\Area and title Login the result is Plan\Area\Login;
            // a root titled Plan with an empty parent path gets just Plan.
            if (string.IsNullOrEmpty(item.path))
            {
                if (string.IsNullOrEmpty(parentPath))
                {
                    currHierarchyItem.path = item.title;
                }
                else
                {
                    currHierarchyItem.path = string.Format(@"{0}\{1}", parentPath, item.title);
                }
            }

            // An empty filterType turns matching off, as the plan read does; otherwise types
            // compare ignoring case under the current culture.
            if (!string.IsNullOrEmpty(filterType) && !string.IsNullOrEmpty(currHierarchyItem.itemType) && string.Equals(currHierarchyItem.itemType, filterType, StringComparison.CurrentCultureIgnoreCase))
            {
                // The list is created lazily, so the caller's null stays null when nothing
                // matches.
                if (matchedFilterTypeId == null)
                {
                    matchedFilterTypeId = new List<int>();
                }

                // An id reached more than once is recorded only once.
                if (!matchedFilterTypeId.Contains(item.id))
                {
                    matchedFilterTypeId.Add(item.id);
                }
            }
            

            hierarchyItemList.Add(currHierarchyItem);

            // hasChildren alone decides descent: a node flagged false returns here even if its
            // children list holds items.
            if (!item.hasChildren)
            {
                return hierarchyItemList;
            }

            List<ProjecBasedDataInfo.HierarchyItemInfo> childItems = null;
            ItemHierarchy childItem = null;

            // children is indexed directly, so a node flagged hasChildren must carry a non-null
            // list.
            for (int i = 0; i < item.children.Count; i++)
            {
                // A failure inside one child's subtree is logged and the loop moves on to the next
                // sibling; items already added stay in the list.
                try
                {
                    childItem = item.children[i];
                    if (childItem == null)
                    {
                        continue;
                    }
                    // The current item's final path, given or derived, becomes the child's parent
                    // path, so derivation chains down the tree.
                    childItems = TransformHierachyToFlatList(childItem, currHierarchyItem.path, filterType, ref matchedFilterTypeId);
                    if (childItems != null && childItems.Count > 0)
                    {
                        hierarchyItemList.AddRange(childItems);
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                }
            }

            return hierarchyItemList;
        }

        #region "Public methods"
        /// <summary>
        /// Get all test plan from server.
        /// </summary>       
        /// <param name="isFromServer">is from server</param>
        /// <returns>Returns all test plan from server</returns>
        public List<ProjecBasedDataInfo.HierarchyItemInfo> GetAllTestPlanOfProject(bool isFromServer)
        {
            DebugLogger.LogStart("CommonController", "GetAllTestPlanOfProject");           
            List<ProjecBasedDataInfo.HierarchyItemInfo> testPlanCollection = null;
            bool isFound = false;
            // With isFromServer false the cache is tried first; with true the service is always
            // called.
            if (!isFromServer)
            {
                // Any entry for the project counts as a hit, including an empty list cached from
                // an earlier empty response, which is then returned without a new request.
                if (CachedTestPlanCollectionOfTestAPI != null && CachedTestPlanCollectionOfTestAPI.ContainsKey(ProjectUri))
                {
                    testPlanCollection = CachedTestPlanCollectionOfTestAPI[ProjectUri];
                    isFound = true;
                }
            }

            if (isFromServer || !isFound)
            {
                // .Result blocks the request until the service call ends; that call writes the new
                // list into the cache before returning, and on failure an empty list comes back
                // with the cache unchanged.
                testPlanCollection = GetAllTestPlanOfProjectFromService().Result;
            }

            int cnt = testPlanCollection == null ? 0 : testPlanCollection.Count;
            DebugLogger.LogDebug(string.Format("TestPlan from TESTAPI count:{0}", cnt));

            DebugLogger.LogEnd("CommonController", "GetAllTestPlanOfProject");            
            return testPlanCollection;
        }

        /// <summary>
        /// Copy test plan from service.        
        /// </summary>
        /// <returns>Returns true after test plan copy from service, otherwise false</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult CopyTestPlan(CopyTestPlanParam copyTestPlanParam)
        {
            // Only POST requests that pass anti-forgery token validation reach this action.
            DebugLogger.LogStart("CommonController", "CopyTestPlan");
            bool isCopied = false;
            string message = string.Empty;
            // Blocks until the copy ends; afterwards mLastExceptionOccured holds whatever error
            // details the service sent.
            isCopied = CopyTestPlanFromService(copyTestPlanParam).Result;
            // An InternalError status maps to a fixed message; any other status is turned into
            // text by ExceptionHelper.ReportException.
            if (mLastExceptionOccured != null)
            {
                if (mLastExceptionOccured.Status == (int)WAStatusCode.InternalError)
                {
                    message = "Copy Test Plan Fail";
                }
                else
                {
                    message = Models.ExceptionHelper.ReportException(mLastExceptionOccured);
                }
            }            
            // The client receives Result as the copy outcome, IsWriteException set whenever error
            // details exist, and ErrorMessage, which is empty when there were none.
            var jsonResult = this.Json(new { Result = isCopied, IsWriteException = (mLastExceptionOccured != null), ErrorMessage = message}, JsonRequestBehavior.AllowGet);
            DebugLogger.LogEnd("CommonController", "CopyTestPlan");
            return jsonResult;
        }

        /// <summary>
        /// Get all test suite collection from service.
        /// </summary>
        /// <param name="testPlanId">test plan Id</param>
        /// <param name="isFromServer">A value indicating whether it is invoked from server or not</param>
        /// <returns>Returns all test suite collection from service</returns>
        public Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>> GetAllTestSuiteOfProject(int testPlanId, bool isFromServer)
        {
            DebugLogger.LogStart("CommonController", "GetAllTestSuiteOfProject");
            List<ProjecBasedDataInfo.HierarchyItemInfo> testSuiteCollection = null;
            Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>> result = null;

            // Plan ids of zero or less are rejected before any cache or service access, and null
            // is returned.
            if (testPlanId <= 0)
            {
                DebugLogger.LogDebug("testPlanId is invalid");
                DebugLogger.LogEnd("CommonController", "GetAllTestSuiteOfProject");
                return result;
            }

            bool isFound = false;
            if (!isFromServer)
            {
                // Every level is checked because the outer cache, the project entry and its inner
                // map may each be missing or null; only then is the plan id looked up.
                if (CachedTestSuiteCollectionOfTestAPI != null && CachedTestSuiteCollectionOfTestAPI.ContainsKey(ProjectUri) && CachedTestSuiteCollectionOfTestAPI[ProjectUri] != null && CachedTestSuiteCollectionOfTestAPI[ProjectUri].ContainsKey(testPlanId))
                {
                    result = CachedTestSuiteCollectionOfTestAPI[ProjectUri][testPlanId];
                    isFound = true;
                }
            }

            if (isFromServer || !isFound)
            {
                // The service call replaces both the result and the cache entry; result is null
                // when that call failed before building its tuple.
                result = GetAllTestSuiteByPlanIdFromService(testPlanId).Result;
            }

            int cnt = testSuiteCollection == null ? 0 : testSuiteCollection.Count;
            DebugLogger.LogDebug(string.Format("TestSuite from TESTAPI count:{0}", cnt));

            DebugLogger.LogEnd("CommonController", "GetAllTestSuiteOfProject");
            return result;
        }

        /// <summary>
        /// Get all test suite collection from service in heiracrchy format.
        /// </summary>
        /// <param name="testPlanId">test plan Id</param>
        /// <param name="isFromServer">A value indicating whether it is invoked from server or not</param>
        /// <returns>Returns all test suite collection from service</returns>
        public Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>> GetAllTestSuiteOfProjectWithHeirarchy(int testPlanId, bool isFromServer)
        {
            DebugLogger.LogStart("CommonController", "GetAllTestSuiteOfProjectWithHeirarchy");
            List<ProjecBasedDataInfo.HierarchyItemInfo> testSuiteCollection = null;
            Tuple<List<ProjecBasedDataInfo.HierarchyItemInfo>, List<int>> result = null;

            if (testPlanId <= 0)
            {
                DebugLogger.LogDebug("testPlanId is invalid");
                DebugLogger.LogEnd("CommonController", "GetAllTestSuiteOfProjectWithHeirarchy");
                return result;
            }

            bool isFound = false;
            if (!isFromServer)
            {
                // Looks only in the tree-shaped cache; entries in the flat suite cache are never
                // used here.
                if (CachedTestSuiteCollectionOfTestAPIWithheirarchy != null && CachedTestSuiteCollectionOfTestAPIWithheirarchy.ContainsKey(ProjectUri) && CachedTestSuiteCollectionOfTestAPIWithheirarchy[ProjectUri] != null && CachedTestSuiteCollectionOfTestAPIWithheirarchy[ProjectUri].ContainsKey(testPlanId))
                {
                    result = CachedTestSuiteCollectionOfTestAPIWithheirarchy[ProjectUri][testPlanId];
                    isFound = true;
                }
            }

            if (isFromServer || !isFound)
            {
                // On success the returned tuple's second item is an empty list, since this path
                // never collects filter matches.
                result = GetAllTestSuiteByPlanIdFromServiceWithHeirarchy(testPlanId).Result;
            }

            int cnt = testSuiteCollection == null ? 0 : testSuiteCollection.Count;
            DebugLogger.LogDebug(string.Format("TestSuite from TESTAPI count:{0}", cnt));

            DebugLogger.LogEnd("CommonController", "GetAllTestSuiteOfProjectWithHeirarchy");
            return result;
        }

        #endregion
    }
}
