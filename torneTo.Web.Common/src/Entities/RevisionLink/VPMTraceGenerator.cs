/*
 * Builds a RevWITree from version packages by following an ordered list of matrix rows, each
 * naming a work item type and its allowed link types. The primary package seeds root nodes from
 * items of the current row's type. GenerateChildren then walks the links from each node, adds
 * targets that match any later row and recurses one row deeper. Every call shares the row cursor
 * in _horizontalMatrixCustomFields. Other packages can only attach children beneath nodes already
 * in the tree.
 */
using System;
using System.Collections.Generic;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    public class VPMTraceGenerator
    {
        private List<RevVersionPackage> _revVersionPackages;
        /// <summary>
        /// Rows with a cursor whose position is the row that the current tree depth holds; both
        /// private methods read and move it.
        /// </summary>
        private LinkedList<HorizontalMatrixCustomField> _horizontalMatrixCustomFields;
        private bool _includeSubPackages;
        private HorizontalMatrixQueryTypeField _horizontalMatrixQueryTypeField;
        private string _primaryPackageId;

        public VPMTraceGenerator(List<RevVersionPackage> versionPackages, HorizontalMatrixQueryTypeField horizontalMatrixQueryTypeField, string primaryPackageId = null)
        {
            _revVersionPackages = versionPackages;
            _horizontalMatrixQueryTypeField = horizontalMatrixQueryTypeField;
            _horizontalMatrixCustomFields = new LinkedList<HorizontalMatrixCustomField>(horizontalMatrixQueryTypeField.CustomRows);
            _includeSubPackages = horizontalMatrixQueryTypeField.IncludeSubPackages;
            _primaryPackageId = primaryPackageId;
        }

        public RevWITree Generate()
        {
            DebugLogger.LogStart(nameof(VPMTraceGenerator), nameof(Generate));
            var traceWorkItemTree = new RevWITree();
            try
            {
                var nodes = new List<RevTreeNode>();
                // The primary package must go first because only it creates root nodes. Without a
                // primary id, the first package is primary, and the loop below visits it again
                // unless its Id equals _primaryPackageId.
                if (string.IsNullOrEmpty(_primaryPackageId))
                    GetRootTreeNodes(_revVersionPackages[0], nodes, true);
                else
                {
                    var primaryPackage = _revVersionPackages.Find(package => package.Id == _primaryPackageId);
                    if (primaryPackage == null)
                        throw new Exception("Primary package not found.");
                    GetRootTreeNodes(primaryPackage, nodes, true);
                }
                foreach (var versionPackage in _revVersionPackages)
                {
                    if (versionPackage.Id == _primaryPackageId)
                        continue;
                    GetRootTreeNodes(versionPackage, nodes);
                }
                traceWorkItemTree.RootNodes.AddRange(nodes);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd(nameof(VPMTraceGenerator), nameof(Generate));
                throw;
            }

            DebugLogger.LogEnd(nameof(VPMTraceGenerator), nameof(Generate));
            return traceWorkItemTree;
        }

        private void GetRootTreeNodes(RevVersionPackage versionPackage, List<RevTreeNode> rootTreeNodes, bool isPrimaryPackage = false)
        {
            // Root items are matched against whatever row the shared cursor is on when this call
            // begins.
            var rootWorkItems = versionPackage.RootItems.FindAll(rootWi => rootWi.Type == _horizontalMatrixCustomFields.Current.WiType);
            RevTreeNode parentTreeNode = null;

            if (rootWorkItems.Count == 0)
            {
                // A package with no root items of this type is searched deeper only when
                // sub-packages are included and the package is not the query itself; that check
                // compares the QueryGuid string with the package Id.
                if (!_includeSubPackages)
                    return;

                if (_horizontalMatrixQueryTypeField.QueryGuid.ToString() == versionPackage.Id)
                    return;

                // Steps forward one row at a time until some row's type has root items here. A
                // MoveNext past the last row turns IsListEnd false and ends the loop, with Current
                // still on the last row. Nothing here steps the cursor back, so later packages
                // start from the row reached.
                while (_horizontalMatrixCustomFields.Current != null && _horizontalMatrixCustomFields.IsListEnd)
                {
                    _horizontalMatrixCustomFields.MoveNext();
                    rootWorkItems = versionPackage.RootItems.FindAll(rootWi => rootWi.Type == _horizontalMatrixCustomFields.Current.WiType);
                    if (rootWorkItems.Count > 0)
                    {
                        foreach (var workItemInfo in rootWorkItems)
                        {
                            foreach (var rootTreeNode in rootTreeNodes)
                            {
                                // Each matching item is looked up beneath every existing root node
                                // by work item id, and children grow from whatever node that
                                // lookup returns.
                                parentTreeNode = rootTreeNode.FindInChildrenRecursive(workItemInfo.WorkItemId);
                                if (parentTreeNode != null)
                                {
                                    // Outside the primary package, a node is extended only when
                                    // both sides agree on IsLive and, when not live, also share a
                                    // WorkItemUpdateId; for example, a live item never extends a
                                    // non-live node.
                                    if (isPrimaryPackage || (workItemInfo.IsLive == parentTreeNode.WorkItemInfo.IsLive
                                                             && (workItemInfo.IsLive || workItemInfo.WorkItemUpdateId == parentTreeNode.WorkItemInfo.WorkItemUpdateId)))
                                        GenerateChildren(versionPackage, workItemInfo, parentTreeNode, isPrimaryPackage);
                                }
                            }
                        }
                        break;
                    }
                }
            }

            // Only the primary package creates root nodes, and an existing root with the same work
            // item id is reused. A non-primary package whose root items matched the first row it
            // tried adds nothing.
            if (isPrimaryPackage)
            {
                foreach (var rootRevWorkItemInfo in rootWorkItems)
                {
                    parentTreeNode = rootTreeNodes.Find(node => node.WorkItemInfo.WorkItemId == rootRevWorkItemInfo.WorkItemId);
                    if (parentTreeNode == null)
                    {
                        parentTreeNode = new RevTreeNode(null, null, rootRevWorkItemInfo);
                        rootTreeNodes.Add(parentTreeNode);
                    }
                    GenerateChildren(versionPackage, rootRevWorkItemInfo, parentTreeNode, isPrimaryPackage);
                }
            }
        }

        private void GenerateChildren(RevVersionPackage versionPackage, RevWorkItemInfo contextNode, RevTreeNode parentTreeNode, bool isPrimaryPackage = false)
        {
            DebugLogger.LogStart(nameof(VPMTraceGenerator), "GenerateNode");
            try
            {
                // With no row after the cursor, the node is on the last level and gets no
                // children.
                if (_horizontalMatrixCustomFields.Next == null)
                {
                    DebugLogger.LogEnd(nameof(VPMTraceGenerator), "GenerateNode");
                    return;
                }
                var allLinksFromThisNode = versionPackage.Items.FindAll(link => link.FromWorkItem.Equals(contextNode));
                if (allLinksFromThisNode.Count == 0)
                {
                    DebugLogger.LogEnd(nameof(VPMTraceGenerator), "GenerateNode");
                    return;
                }
                var nextTypes = _horizontalMatrixCustomFields.GetAllNextTypes();
                // A link qualifies when its target type equals the type of any later row, not just
                // the next one, and that row allows the link type or lists "[Any]" first. Example:
                // with rows Epic, Feature, Story and the cursor on Epic, an Epic-to-Story link is
                // kept if the Story row allows its link type.
                var linksToGenerate = allLinksFromThisNode.FindAll(link =>
                {
                    foreach (var nextType in nextTypes)
                    {
                        if (nextType.LinkTypesAsName[0] != "[Any]" && !nextType.LinkTypesAsName.Contains(link.LinkType))
                            continue;
                        if (link.ToWorkItem.Type == nextType.WiType)
                            return true;
                    }
                    return false;
                });

                if (linksToGenerate.Count > 0)
                {
                    RevTreeNode tempTreeNode = null;
                    foreach (var link in linksToGenerate)
                    {
                        // Targets already among the children, compared by work item id, are not
                        // added again, so repeated links or packages do not duplicate nodes.
                        tempTreeNode = parentTreeNode.Children.Find(node => node.WorkItemInfo.WorkItemId == link.ToWorkItem.WorkItemId);
                        if (tempTreeNode == null)
                        {
                            tempTreeNode = new RevTreeNode(parentTreeNode, link.LinkType, link.ToWorkItem);
                            parentTreeNode.Children.Add(tempTreeNode);
                        }
                    }
                }

                // Moves one row deeper for the recursive calls. Next was checked above, so this
                // move succeeds, and the MovePrevious below returns to the same row.
                _horizontalMatrixCustomFields.MoveNext();
                foreach (var child in allLinksFromThisNode)
                {
                    // Recursion covers every linked target that has a node under this parent,
                    // including nodes added earlier from another package.
                    var childTreeNode = parentTreeNode.Children.Find(node => node.WorkItemInfo.WorkItemId == child.ToWorkItem.WorkItemId);
                    if (childTreeNode != null)
                    {
                        if (isPrimaryPackage || (child.ToWorkItem.IsLive == childTreeNode.WorkItemInfo.IsLive
                                                 && (child.ToWorkItem.IsLive || child.ToWorkItem.WorkItemUpdateId == childTreeNode.WorkItemInfo.WorkItemUpdateId)))
                            GenerateChildren(versionPackage, child.ToWorkItem, childTreeNode ?? parentTreeNode, isPrimaryPackage);
                    }
                }
                // Restores the cursor so that sibling nodes and the caller continue on the row
                // they started on.
                _horizontalMatrixCustomFields.MovePrevious();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                DebugLogger.LogEnd(nameof(VPMTraceGenerator), "GenerateNode");
                throw;
            }

            DebugLogger.LogEnd(nameof(VPMTraceGenerator), "GenerateNode");
        }
    }
}
