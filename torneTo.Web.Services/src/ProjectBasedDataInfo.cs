/*
 * Gathers a project's area and iteration trees, its name, its GUID and its team area path nodes
 * from a persistence server into a serializable contract. FetchWIQueryBasedDataInfo is the entry
 * point: it refreshes the work item store first, then reads each value with the same access token
 * key and stores it through the private setters. The two root-node collections go through a pair
 * of mutually recursive ConvertToItemInfo overloads, which walk each node's children depth-first
 * into nested ItemHierarchy lists. ScItems is not filled here.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Persistence;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Services
{
    [DataContract(Name = "ProjectBasedDataInfo", Namespace = "")]
    public class ProjectBasedDataInfo
    {
        [DataMember(Name = "AreaPath")]
        public List<ItemHierarchy> AreaPath { get; private set; }

        [DataMember(Name = "IterationPath")]
        public List<ItemHierarchy> IterationPath { get; private set; }

        [DataMember(Name = "ProjectName")]
        public string ProjectName { get; private set; }

        [DataMember(Name = "TeamAreaPathNodes")]
        public List<string> TeamAreaPathNodes { get; private set; }

        [DataMember(Name = "ProjectGuid")]
        public string ProjectGuid { get; private set; }

        [DataMember(Name = "ScItems")]
        public ScItemCollection ScItems{ get; set; }

        /// <summary>
        /// To Fetch Work Item Query based project path data.
        /// </summary>
        /// <param name="accessTokenKey">access Token information.</param>
        /// <param name="persistenceServer">persistence object</param>
        public void FetchWIQueryBasedDataInfo(string accessTokenKey, IPersistenceServer persistenceServer)
        {
            DebugLogger.LogDebug("ProjectBasedDataInfo.SetWIQueryBasedDataInfo: Start");

            // A null server is logged rather than thrown, so every fetched property keeps its
            // prior value, which is null on a fresh instance.
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                // The refresh comes before the reads below, so that they query the refreshed
                // store.
                persistenceServer.RefreshWorkItemStore(accessTokenKey);
                this.AreaPath = ConvertToItemInfo(persistenceServer.GetAreaRootNodes(accessTokenKey));
                this.IterationPath = ConvertToItemInfo(persistenceServer.GetIterationRootNodes(accessTokenKey));
                this.ProjectName = persistenceServer.GetConnectedProjectName(accessTokenKey);
                this.ProjectGuid = persistenceServer.ConnectedProjectId(accessTokenKey);
                // Unlike the calls above, this call takes no access token key.
                this.TeamAreaPathNodes = persistenceServer.GetAreaPathNodesFromTeamField();
            }

            DebugLogger.LogDebug("ProjectBasedDataInfo.SetWIQueryBasedDataInfo: End");
        }

        /// <summary>
        /// Returns an empty list, never null, for a null or empty collection. Null entries are
        /// skipped, and a node whose conversion throws is logged and dropped, so a failure deep in
        /// the tree loses only that node's branch while its siblings are still converted.
        /// </summary>
        private List<ItemHierarchy> ConvertToItemInfo(WrapperCollection<ISCNode> nodes)
        {
            DebugLogger.LogDebug("ProjectBasedDataInfo.ConvertToItemInfo: STart");

            List<ItemHierarchy> convertedList = new List<ItemHierarchy>();

            if (nodes == null || nodes.Count == 0)
            {
                DebugLogger.LogDebug("ProjectBasedDataInfo.ConvertToItemInfo: End");
                return convertedList;
            }

            ISCNode node = null;
            for (int i = 0; i < nodes.Count; i++)
            {
                node = nodes[i];
                if (node != null)
                {
                    try
                    {
                        ItemHierarchy hierarcyItem = ConvertToItemInfo(node);
                        // The single-node overload returns null for an id of zero or less, and
                        // such nodes are left out.
                        if (hierarcyItem == null)
                        {
                            continue;
                        }

                        convertedList.Add(hierarcyItem);
                    }
                    catch (System.Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }
            }

            DebugLogger.LogDebug("ProjectBasedDataInfo.ConvertToItemInfo: End");
            return convertedList;
        }

        private ItemHierarchy ConvertToItemInfo(ISCNode node)
        {
            ItemHierarchy convertedItemHierarchy = null;
            if (node == null || node.Id <= 0)
            {
                return convertedItemHierarchy;
            }

            convertedItemHierarchy = new ItemHierarchy();
            convertedItemHierarchy.id = node.Id;
            convertedItemHierarchy.path = node.Path;
            convertedItemHierarchy.title = node.Name;
            convertedItemHierarchy.hasChildren = node.HasChildNodes;
            convertedItemHierarchy.children = null;
            // A node with no ParentNode gets -1 as its parentId.
            convertedItemHierarchy.parentId = node.ParentNode == null ? -1 : node.ParentNode.Id;

            // Children stay null, not an empty list, when HasChildNodes is false. Example: a node
            // with id 5 whose children have ids 7 and 0 yields one item whose children list holds
            // only the id 7 item.
            if (node.HasChildNodes)
            {
                convertedItemHierarchy.children = ConvertToItemInfo(node.ChildNodes);
            }

            return convertedItemHierarchy;

        }
    }
}
