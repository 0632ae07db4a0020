/*
 * Three optional capabilities a repository can offer, each reporting through OperationResult:
 * indexing and searching file meta data in MongoDB, linking items to work items, and reading or
 * adding discussions.
 */
namespace torneTo.Web.Common.Interfaces.Mongo
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using torneTo.Web.Common.Mongo;

    /// <summary>A repository whose files carry meta data indexed in MongoDB.</summary>
    public interface IIndexableMongoMeta
    {
        OperationResult SearchIndexableMongoMeta(SearchClause searchClause, Guid collectionId = default(Guid));

        /// <summary>
        /// The collection, project and team ids and names go in together with the file id and its
        /// content, matching the fields MetaFile stores.
        /// </summary>
        OperationResult AddIndexableMongoMeta(Guid collectionId, string collectionName, Guid projectId, string projectName, Guid teamId, string teamName, Guid fileId, Stream content);

        /// <summary>
        /// fileIds lets several files of one project be removed in one call.
        /// </summary>
        OperationResult DeleteIndexableMongoMeta(Guid projectId, List<Guid> fileIds, bool isSoftDelete);

        OperationResult UpdateIndexableMongoMeta(Guid projectId, Guid fileId, Stream content);
    }

    /// <summary>A repository whose items link to work items.</summary>
    public interface ILinkableRepository
    {
        OperationResult GetAllLinks(int workItemId);

        OperationResult AddLinkToNewWorkItem(int workItemId, string linkType, string workItemTitle, string workItemType, bool addLinkWithWorkItem);

        OperationResult AddLinkToExistingWorkItem(int workItemId, int[] linkedIds, string linkType, string comments);

        OperationResult DeleteLink(int workItemId, List<int> linkIds);
    }

    /// <summary>A repository whose items carry discussions.</summary>
    public interface IDiscussionableRepository
    {
        /// <summary>
        /// Work item ids are strings here but ints in ILinkableRepository, so callers convert
        /// between them.
        /// </summary>
        OperationResult GetDiscussions(string workItemId, bool getDiscussionFromWorkItem);

        /// <summary>
        /// The two flags choose where the comment is written: the work item alone or both the work
        /// item and MongoDB.
        /// </summary>
        OperationResult AddDiscussions(string workItemId, bool addDiscussionInWorkItem, bool addDiscussionInWiAndMongo, string comment);
    }
}
