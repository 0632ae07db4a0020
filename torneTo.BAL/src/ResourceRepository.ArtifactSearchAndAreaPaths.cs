/*
 * Searches indexed artifact metadata in Mongo, and maps an area or iteration path from an older
 * project onto the closest node in another project's tree. SearchArtifacts picks a repository by
 * file type, limits the search to the collection id from the server settings, and returns the
 * result only when the search succeeds. GetAreaPath and GetIterationPath fetch root nodes with an
 * access token, return them through their ref parameter, and pass them with the old path to
 * SetDefaultAreaAndIterationPath. That method drops the project segment and walks each node tree
 * depth-first through FindBestFitPath, which uses MatchDepth to count agreeing leading segments
 * and keeps the best-scoring node's full path.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using torneTo.BAL.Models;
using torneTo.Web.Persistence;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common;
using torneTo.Web.Common.Mongo;

namespace torneTo.BAL
{
    public partial class ResourceRepository : IDisposable
    {
        #region Search Mongo
        /// <summary>
        /// Returns null when no repository exists for the file type, when the "collectionId"
        /// setting does not parse to a non-empty Guid, or when the search fails or its Tag is not
        /// an ArtifactsInfoCollection.
        /// </summary>
        public ArtifactsInfoCollection SearchArtifacts(SearchClause searchClause)
        {
            DebugLogger.LogStart(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            ArtifactsInfoCollection lInfoCollection = null;
            var lIndexableRepository = BalFactory.GetIndexableRepo(mPersistenceServer, searchClause.FileType);
            if (lIndexableRepository != null)
            {
                string lCollection = mPersistenceServer.ServerSettings.Settings["collectionId"].ToString();
                Guid lCollectionId = Guid.Empty;
                // A failed parse leaves lCollectionId as Guid.Empty, so the check below skips the
                // search rather than querying with an empty id.
                Guid.TryParse(lCollection, out lCollectionId);
                if (lCollectionId != Guid.Empty)
                {
                    var lResults = lIndexableRepository.SearchIndexableMongoMeta(searchClause, lCollectionId);
                    if (lResults != null && lResults.OperationStatus == OperationStatusTypes.Success
                        && lResults.Tag is ArtifactsInfoCollection)
                    {
                        lInfoCollection = lResults.Tag as ArtifactsInfoCollection;
                    }
                }
            }
            DebugLogger.LogEnd(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return lInfoCollection;
        }
        #endregion
        #region Area or Iteration mapping
        public string SetDefaultAreaAndIterationPath(string oldAreaORIterationPath, WrapperCollection<ISCNode> projectAreaORIterationNodes)
        {
            DebugLogger.LogStart(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            if (string.IsNullOrEmpty(oldAreaORIterationPath))
            {
                DebugLogger.LogInfo("ResourceRepository -- SetDefaultAreaAndIterationPath oldAreaORIterationPath is empty");
                DebugLogger.LogEnd(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                return string.Empty;
            }
            // Empty entries are removed, so leading, trailing or doubled backslashes add no blank
            // segments; a string of only backslashes yields no segments, scores -1 against every
            // node and returns empty.
            var segments = oldAreaORIterationPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            var bestPath = string.Empty;
            // Starts at the lowest score MatchDepth can return (-1), so a node is accepted only when
            // its first segment matches. With no match the result is empty, and the callers then
            // keep their default path.
            int max = -1;

            // A single segment has nothing below the project to match, so the input is returned
            // unchanged without looking at the nodes.
            if (segments.Length == 1)
            {
                DebugLogger.LogEnd(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                return oldAreaORIterationPath; // leaf node case
            }

            // -- Remove project level path   
            if (segments.Length > 1)
            {
                // The first segment names the old project; removing it lets the rest line up with
                // node paths trimmed the same way in FindBestFitPath.
                segments = segments.Skip(1).ToArray();
            }

            // max and bestPath carry over from one root to the next, so the best score across all
            // trees wins, and a tie keeps the earlier root's node.
            foreach (var rootNode in projectAreaORIterationNodes)
            {
                FindBestFitPath(segments, rootNode, 0, ref max, ref bestPath);

            }
            DebugLogger.LogEnd(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return bestPath;
        }

        /// <summary>
        /// Visits a node before its children, and the strict greater-than test keeps the first node
        /// reached at a given score, so a parent beats an equally scored child. For old segments
        /// [A,B,C], node "New\A\B" scores 1 and is kept over its child "New\A\B\D", which also
        /// scores 1 because D differs from C.
        /// </summary>
        private void FindBestFitPath(string[] oldPathSegments,
                                     ISCNode node,
                                     int currentDepth,
                                     ref int maxDepth, 
                                     ref string bestFitPath)
        {
            // Split node path into segments
            var nodeSegments = node.Path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            // A node path of only one segment is kept whole and compared against the first segment
            // below the old project.
            if (nodeSegments.Length > 1)
            {
                nodeSegments = nodeSegments.Skip(1).ToArray();
            }
            // Determine the match depth
            int matchDepth = MatchDepth(oldPathSegments, nodeSegments);

            // Update the best fit path if the current node has a deeper match
            if (matchDepth > maxDepth)
            {
                maxDepth = matchDepth;
                // The result is the node's own full path, including its project segment, not a
                // rewritten copy of the old path.
                bestFitPath = node.Path;
            }

            // Recursively process child nodes
            foreach (var childNode in node.ChildNodes)
            {
                FindBestFitPath(oldPathSegments, childNode, currentDepth + 1, ref maxDepth, ref bestFitPath);
            }
        }

        /// <summary>
        /// Returns one less than the number of equal leading segments, compared without regard to
        /// case; -1 means the first segments differ or either array is empty. Old [A,B,C] against
        /// node [a,b] gives two matches and returns 1.
        /// </summary>
        private int MatchDepth(string[] oldPathSegments, string[] nodePathSegments)
        {
            int matchCount = -1; // set default as -1 for total mismatch case

            // Compare segments one-to-one
            for (int i = 0; i < oldPathSegments.Length && i < nodePathSegments.Length; i++)
            {
                if (!oldPathSegments[i].Equals(nodePathSegments[i], StringComparison.InvariantCultureIgnoreCase))
                {
                    break; // Stop matching after the first mismatch
                }
                matchCount++;
            }

            return matchCount;
        }

        public string GetAreaPath(string oldAreaPath, 
                                string accessTokenKey, 
                                ref WrapperCollection<ISCNode> areaNodes)
        {
            DebugLogger.LogStart(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            string areaPath = string.Empty;
            try
            {
                // The nodes are written to the ref parameter before matching, so the caller gets
                // them even when no path matches; if this call throws, the caller's collection is
                // left unchanged.
                areaNodes = mPersistenceServer.GetAreaRootNodes(accessTokenKey);
                areaPath = SetDefaultAreaAndIterationPath(oldAreaPath, areaNodes);
            }
            catch (Exception ex)
            {
                // Any exception from fetching or matching is logged, not rethrown, so the method
                // returns an empty path.
                DebugLogger.LogInfo(ex);
            }
            DebugLogger.LogEnd(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return areaPath;
        }

        public string GetIterationPath(string oldIterationPath,
                                        string accessTokenKey, 
                                        ref WrapperCollection<ISCNode> iterationNodes)
        {
            DebugLogger.LogStart(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            string iterationPath = string.Empty;
            try
            {
                // Works the same way as GetAreaPath: the nodes reach the caller before matching,
                // and an exception leaves the caller's collection unchanged.
                iterationNodes = mPersistenceServer.GetIterationRootNodes(accessTokenKey);
                iterationPath = SetDefaultAreaAndIterationPath(oldIterationPath, iterationNodes);
            }
            catch (Exception ex)
            {
                DebugLogger.LogInfo(ex);
            }
            DebugLogger.LogEnd(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return iterationPath;
        }
        #endregion

        #region Supporting methods
        /// <summary>
        /// Delegate that takes one type string and returns a string.
        /// </summary>
        public delegate string GetWorkItemType(string type);
        #endregion
    }
}
