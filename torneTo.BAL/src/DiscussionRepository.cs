using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using System;

namespace torneTo.BAL
{
    /// <summary>
    /// Repository for Discussion's Request/Response  feature
    /// </summary>
    public class DiscussionRepository : IDiscussionableRepository
    {
        /// <summary>
        /// persistence server object to perform operations on TFS
        /// </summary>
        private IPersistenceServer mPersistenceServer = null;

        /// <summary>
        /// Initializes a new instance of the DiscussionRepository class and set the persistence server.
        /// </summary>
        /// <param name="persistenceServer">persistence server instance</param>
        public DiscussionRepository(IPersistenceServer persistenceServer)
        {
            DebugLogger.LogStart("DiscussionRepository", "DiscussionRepository(IPersistenceServer persistenceServer)");
            mPersistenceServer = persistenceServer;
            DebugLogger.LogEnd("DiscussionRepository", "DiscussionRepository(IPersistenceServer persistenceServer)");
        }

        /// <summary>
        /// This method will return Discussion as text for given workItemId
        /// </summary>
        /// <param name="workItemId">Web work item id or source control based work item id</param>
        /// <param name="getDiscussionFromWorkItem">discussion source flag</param>
        /// <returns>discussion as text</returns>
        public OperationResult GetDiscussions(string workItemId, bool getDiscussionFromWorkItem)
        {
            DebugLogger.LogStart(nameof(DiscussionRepository), "GetDiscussions");
            OperationResult returnOperationResult = new OperationResult(OperationStatusTypes.Failed);
            // The id goes through int.Parse, so a null, empty or non-numeric workItemId throws
            // here instead of returning the Failed result.
            string[] stringArray = new string[] { workItemId };
            int[] workItemidArray = Array.ConvertAll(stringArray, int.Parse);
            // Only the first element of the lookup is used, and the as cast turns any
            // non-IServerElement result into null, which counts as not found.
            IServerElement workItem = mPersistenceServer.ServerElements.Get(workItemidArray)[0] as IServerElement;
            if (workItem == null)
            {
                // A missing work item gives the Failed result built above, with no payload and no
                // end log entry.
                return returnOperationResult;
            }
            IServerElementDiscussionCollection serverElementDiscussionCollection = workItem.Discussions;
            DiscussionModelCollection discussionModelCollection = new DiscussionModelCollection();
            foreach (IServerElementDiscussion serverElementDiscussion in serverElementDiscussionCollection)
            {
                DiscussionModel discussionModel = new DiscussionModel();
                discussionModel.Content = serverElementDiscussion.Comment;
                discussionModel.Name = serverElementDiscussion.AddedBy;
                // Timestamps are turned into UTC and formatted with the invariant culture, so the
                // text does not depend on the server's time zone or locale.
                discussionModel.TimeStamp = serverElementDiscussion.AddDate.ToUniversalTime().ToString(System.Globalization.CultureInfo.InvariantCulture);
                // ActualContent is filled with the same comment text as Content.
                discussionModel.ActualContent = serverElementDiscussion.Comment;
                discussionModelCollection.Add(discussionModel);
            }
            DebugLogger.LogInfo("Total Discussions found in workitem id: " + workItemId + " are " + discussionModelCollection.Count);
            // An item with no discussions still counts as Success, with an empty collection.
            returnOperationResult = new OperationResult(OperationStatusTypes.Success, discussionModelCollection);
            DebugLogger.LogEnd(nameof(DiscussionRepository), "GetDiscussions");
            return returnOperationResult;
        }

        /// <summary>
        /// Serves Request For REST operation = AddDiscussion
        /// </summary>
        /// <param name="workItemId">workItemIdfor which discussion is to be added</param>
        /// <param name="addDiscussionInWorkItem">add discussion in work item flag</param>
        /// <param name="addDiscussionInWiAndMongo">add discussion in work item and store flag</param>
        /// <param name="comment">comment to be added</param>
        /// <returns>operation result as object (response model)</returns>
        public OperationResult AddDiscussions(string workItemId, bool addDiscussionInWorkItem, bool addDiscussionInWiAndMongo, string comment)
        {
            DebugLogger.LogStart(nameof(DiscussionRepository), "AddDiscussions");
            OperationResult returnOperationResult = new OperationResult(OperationStatusTypes.Failed);
            string[] stringArray = new string[] { workItemId };
            int[] workItemidArray = Array.ConvertAll(stringArray, int.Parse);
            IServerElement workItem = mPersistenceServer.ServerElements.Get(workItemidArray)[0] as IServerElement;

            if (workItem == null)
            {
                return returnOperationResult;
            }

            // The item is refreshed before the comment is added, so the addition works on the
            // current server copy of the item.
            workItem.Refresh();
            IServerElementDiscussion returnServerElementDiscussion = workItem.Discussions.AddComment(comment);

            // A null result from AddComment is reported as Failed and no model is built.
            if (returnServerElementDiscussion == null)
            {
                DebugLogger.LogInfo("if (serverElementDiscussion == null)");
                DebugLogger.LogEnd(nameof(DiscussionRepository), "AddDiscussions");
                return returnOperationResult;
            }

            DiscussionModel returnNewDiscussionModel = new DiscussionModel();
            returnNewDiscussionModel.Content = returnServerElementDiscussion.Comment;
            returnNewDiscussionModel.Name = returnServerElementDiscussion.AddedBy;
            returnNewDiscussionModel.TimeStamp = returnServerElementDiscussion.AddDate.ToUniversalTime().ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Exists is set only on a newly added comment; the models from GetDiscussions leave it
            // unset.
            returnNewDiscussionModel.Exists = true;
            DebugLogger.LogEnd(nameof(DiscussionRepository), "AddDiscussions");
            return new OperationResult(OperationStatusTypes.Success, returnNewDiscussionModel);
        }
    }
}
