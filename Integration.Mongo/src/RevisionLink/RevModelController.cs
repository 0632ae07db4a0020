/*
 * Keeps version packages, the links between packages, revision links between work items and
 * package templates in MongoDB collections that the constructor opens once and every method
 * shares. Most public calls run their work inside MongoUtility.Run and answer with an
 * OperationResult whose second argument carries the data; GetReviewBindedVersionPackage and
 * GetAssociatedFileStructureByContentId return entities directly. Package writes pass through
 * Stamp, which records the current user and UTC time and fills a missing collection id, before a
 * replace or insert keyed by Id. Link queries that report packages load the package at each link's
 * other end through FindPackage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Integration.Mongo.Utility;
using MongoDB.Driver;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;

namespace Integration.Mongo.RevisionLink
{
    /// <summary>
    /// Version packages of one collection (RevVersionPackage), the links between their packages,
    /// the revision links between work item revisions (RevLink), package templates and the
    /// packages' file structure entries.
    /// </summary>
    public partial class RevModelController
    {
        /// <summary>
        /// Package links also carry "VersionIds", the versions they were made for, which the
        /// link class does not map.
        /// </summary>
        private const string PACKAGE_LINKS_COLLECTION_NAME = "RevPackageToPackageLink";
        /// <summary>
        /// Queried and updated by field name rather than by expression: GetLinkedPackages matches a
        /// link when this array holds the version id, and AddVersionIdInLinkedAndSubPackages adds
        /// an id with AddToSet, which keeps each id once.
        /// </summary>
        private const string VERSION_IDS = "VersionIds";

        /// <summary>
        /// Can be null; UserName then yields an empty string for every AddedBy and LastUpdatedBy
        /// written here.
        /// </summary>
        private readonly TfsUserInfo mUserInfo;
        /// <summary>
        /// Collection id as text. New packages and links get it. Name lookups,
        /// GetReviewBindedVersionPackage and GetLinks filter on it, while lookups by package id do
        /// not.
        /// </summary>
        private readonly string mCollectionId;
        private readonly IMongoDatabase mDatabase;
        /// <summary>
        /// Package links use a collection name from this class; the other collections take their
        /// names from the entity constants.
        /// </summary>
        private readonly IMongoCollection<RevVersionPackage> mPackages;
        private readonly IMongoCollection<RevPackageToPackageLink> mPackageLinks;
        private readonly IMongoCollection<RevLink> mLinks;

        public RevModelController(TfsUserInfo userInfo, Guid collectionId, string projectId = "", string projectName = "", string workspaceId = "", string workspaceName = "")
        {
            mUserInfo = userInfo;
            mCollectionId = collectionId.ToString();
            // A projectId that is empty or not a GUID leaves mProjectId as Guid.Empty, since
            // TryParse sets its out value to the default on failure.
            Guid.TryParse(projectId, out mProjectId);
            mTeamGuid = workspaceId;
            mTeamName = workspaceName;
            // GetCollection only creates handles; no query runs until a method uses them.
            mDatabase = MongoUtility.GetDatabase();
            mPackages = mDatabase.GetCollection<RevVersionPackage>(RevVersionPackage.COLLECTION_NAME);
            mPackageLinks = mDatabase.GetCollection<RevPackageToPackageLink>(PACKAGE_LINKS_COLLECTION_NAME);
            mLinks = mDatabase.GetCollection<RevLink>(RevLink.COLLECTION_NAME);
        }

        private string UserName
        {
            get { return mUserInfo == null ? string.Empty : mUserInfo.AccountName; }
        }

        #region Version Packages

        /// <summary>
        /// The package with the id, or, without an id, the one named workspaceId in folder
        /// projectId; no package is a successful answer with a null Tag, which callers use to
        /// see that a name is still free.
        /// </summary>
        public OperationResult GetVersionPackage(string projectId = null, string workspaceId = null, string versionPackageId = null)
        {
            return MongoUtility.Run(() =>
            {
                // With an id, the package is found by id alone, in any collection. Without one,
                // the search uses the collection id, Folder equal to projectId and
                // VersionPackageName equal to workspaceId, so ("p1", "Release") finds the package
                // named Release in folder p1.
                RevVersionPackage package = !string.IsNullOrEmpty(versionPackageId)
                    ? FindPackage(versionPackageId)
                    : mPackages.Find(p => p.CollectionId == mCollectionId && p.Folder == projectId && p.VersionPackageName == workspaceId).FirstOrDefault();
                // A missing package still answers Success, with a null data object.
                return new OperationResult(OperationStatusTypes.Success, package);
            });
        }

        public OperationResult GetVersionPackage(string packageId)
        {
            // Because folder and name are null, an empty packageId falls to the name search for a
            // null folder and name rather than to the id lookup.
            return GetVersionPackage(null, null, packageId);
        }

        /// <summary>
        /// Stores the package, adding it when it is new.
        /// </summary>
        public OperationResult UpdatePackage(RevVersionPackage versionPackage)
        {
            return MongoUtility.Run(() =>
            {
                Stamp(versionPackage);
                // The upsert inserts the package when no document has its Id and otherwise
                // replaces the whole document. Stamp runs first, so the stored copy carries the
                // updater and time.
                mPackages.ReplaceOne(p => p.Id == versionPackage.Id, versionPackage, new ReplaceOptions { IsUpsert = true });
                return new OperationResult(OperationStatusTypes.Success, versionPackage);
            });
        }

        /// <summary>
        /// Stores the changes of an existing package.
        /// </summary>
        public OperationResult UpdateVersionPackage(RevVersionPackage versionPackage)
        {
            return MongoUtility.Run(() =>
            {
                Stamp(versionPackage);
                // MatchedCount counts documents found by Id even when nothing changed, so saving
                // identical data still succeeds. No match answers Failed, and nothing is inserted.
                return mPackages.ReplaceOne(p => p.Id == versionPackage.Id, versionPackage).MatchedCount > 0
                    ? new OperationResult(OperationStatusTypes.Success, versionPackage) : new OperationResult(OperationStatusTypes.Failed, "Version package not found.");
            });
        }

        /// <summary>
        /// A copy of the source package under a new id, name and folder, rooted at packageRoot.
        /// </summary>
        public OperationResult SaveAsVersionPackage(string sourcePackageId, string packageName, string folder, RevWorkItemInfo packageRoot)
        {
            return MongoUtility.Run(() =>
            {
                RevVersionPackage source = FindPackage(sourcePackageId);
                if (source == null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "Version package not found.");
                }
                // The clone gets a fresh identity and adder below. Locked is cleared whatever the
                // source's value, and the stored source package is not written.
                var copy = (RevVersionPackage)source.Clone();
                copy.Id = Guid.NewGuid().ToString();
                copy.CollectionId = mCollectionId;
                copy.VersionPackageName = packageName;
                copy.Folder = folder;
                copy.PackageRoot = packageRoot;
                copy.Locked = false;
                copy.AddedBy = UserName;
                copy.AddedDateUtc = DateTime.UtcNow;
                // Stamp runs after AddedBy is set, so the new package starts with the same user as
                // adder and last updater. InsertOne then adds it as a new document under the fresh
                // id.
                Stamp(copy);
                mPackages.InsertOne(copy);
                return new OperationResult(OperationStatusTypes.Success, copy);
            });
        }

        /// <summary>
        /// The package that the component's link info binds to the review request.
        /// </summary>
        public RevVersionPackage GetReviewBindedVersionPackage(int requestId, string componentName)
        {
            // Link info is keyed by the request id as text, so request 42 matches the key "42".
            // Only the collection filter runs in the database. The module and key tests run in
            // memory over every package of the collection, and the first match in returned order
            // wins.
            string id = requestId.ToString();
            return mPackages.Find(p => p.CollectionId == mCollectionId).ToList().FirstOrDefault(p => p.LinkModules != null && p.LinkModules.ModuleList != null
                && p.LinkModules.ModuleList.Any(m => m.ModuleName == componentName && m.LinkInfo != null && m.LinkInfo.ContainsKey(id)));
        }

        /// <summary>
        /// The file structure entries whose content is one of the given ids.
        /// </summary>
        public List<RevVersionPackageFile> GetAssociatedFileStructureByContentId(List<Guid> contentIds)
        {
            // Filter.In matches entries whose FileContentId equals any of the ids, so an empty
            // list finds nothing. The entries are not limited to the controller's collection.
            return mDatabase.GetCollection<RevVersionPackageFile>(RevVersionPackageFile.COLLECTION_NAME)
                .Find(Builders<RevVersionPackageFile>.Filter.In(f => f.FileContentId, contentIds)).ToList();
        }

        public OperationResult GetVersionPackageTemplate(string packageId)
        {
            return MongoUtility.Run(() =>
            {
                // Templates are found by package id only; with several matches the first one
                // returned is used.
                RevVersionPackageTemplate template = Templates().Find(t => t.PackageId == packageId).FirstOrDefault();
                return template == null ? new OperationResult(OperationStatusTypes.Failed, "Template not found.") : new OperationResult(OperationStatusTypes.Success, template);
            });
        }

        public OperationResult AddVersionPackageTemplateContent(RevVersionPackageTemplate template)
        {
            return MongoUtility.Run(() =>
            {
                template.LastUpdateDateUtc = DateTime.UtcNow;
                // Keyed by PackageId, the upsert adds a template for a package that has none and
                // otherwise replaces the stored one, after stamping LastUpdateDateUtc.
                Templates().ReplaceOne(t => t.PackageId == template.PackageId, template, new ReplaceOptions { IsUpsert = true });
                return new OperationResult(OperationStatusTypes.Success, template);
            });
        }

        #endregion

        #region Package Links

        public OperationResult CreateLinkFromPackageToPackage(string fromPackageId, string toPackageId, string linkType, string comments = "", RevPropagationType propagationType = RevPropagationType.Direct)
        {
            return MongoUtility.Run(() =>
            {
                // A given from package, to package and link type may be linked only once; another
                // link type between the same two packages is allowed.
                if (FindPackageLink(fromPackageId, toPackageId, linkType) != null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "The packages are already linked.");
                }
                var link = new RevPackageToPackageLink
                {
                    Id = Guid.NewGuid().ToString(),
                    CollectionId = mCollectionId,
                    FromPackageId = fromPackageId,
                    ToPackageId = toPackageId,
                    LinkType = linkType,
                    PropagationType = propagationType,
                    AddedBy = UserName,
                    AddedDateUtc = DateTime.UtcNow,
                    LastUpdatedBy = UserName,
                    LastUpdateDateUtc = DateTime.UtcNow
                };
                // The comment is kept only when it is not empty, and it gets a UTC time.
                AddComment(link, comments);
                mPackageLinks.InsertOne(link);
                return new OperationResult(OperationStatusTypes.Success, link);
            });
        }

        public OperationResult UpdateLinkFromPackageToPackage(string fromPackageId, string toPackageId, string linkType, string comments = "", RevPropagationType propagationType = RevPropagationType.Direct)
        {
            return MongoUtility.Run(() =>
            {
                RevPackageToPackageLink link = FindPackageLink(fromPackageId, toPackageId, linkType);
                if (link == null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "The packages are not linked.");
                }
                link.PropagationType = propagationType;
                link.LastUpdatedBy = UserName;
                link.LastUpdateDateUtc = DateTime.UtcNow;
                AddComment(link, comments);
                // Only the propagation, updater, time and comment list are written, so the link's
                // other fields stay as stored. The comment list is written whole, with the new
                // comment appended to the old ones.
                mPackageLinks.UpdateOne(l => l.Id == link.Id, Builders<RevPackageToPackageLink>.Update.Set(l => l.PropagationType, link.PropagationType)
                    .Set(l => l.LastUpdatedBy, link.LastUpdatedBy).Set(l => l.LastUpdateDateUtc, link.LastUpdateDateUtc).Set(l => l.Comments, link.Comments));
                return new OperationResult(OperationStatusTypes.Success, link);
            });
        }

        public OperationResult RemoveLinkFromPackageToPackage(string fromPackageId, string toPackageId, string linkType)
        {
            // Every link with the three values is deleted, and the answer is Success when at least
            // one was removed.
            return MongoUtility.Run(() => mPackageLinks.DeleteMany(l => l.FromPackageId == fromPackageId && l.ToPackageId == toPackageId && l.LinkType == linkType).DeletedCount > 0
                ? new OperationResult(OperationStatusTypes.Success) : new OperationResult(OperationStatusTypes.Failed, "The packages are not linked."));
        }

        /// <summary>
        /// Every link going out of the package, as the Tag (List of RevPackageToPackageLink).
        /// </summary>
        public OperationResult GetAllLinkedPackages(string packageId)
        {
            // All outgoing links, whatever their type, are returned as stored, not resolved to
            // packages.
            return MongoUtility.Run(() => new OperationResult(OperationStatusTypes.Success, mPackageLinks.Find(l => l.FromPackageId == packageId).ToList()));
        }

        /// <summary>
        /// The packages the package links to with the link type (with isIncludedAs, those linking
        /// to it), limited to links made for versionId when one is given; the Tag is a List of
        /// RevVersionPackageLinkInfo.
        /// </summary>
        public OperationResult GetLinkedPackages(string packageId, string linkType, bool isIncludedAs = false, string versionId = "")
        {
            return MongoUtility.Run(() =>
            {
                var filter = Builders<RevPackageToPackageLink>.Filter;
                // isIncludedAs swaps which end must equal packageId: false finds links out of the
                // package, true finds links into it. The link type must match in both cases.
                FilterDefinition<RevPackageToPackageLink> query = (isIncludedAs ? filter.Eq(l => l.ToPackageId, packageId) : filter.Eq(l => l.FromPackageId, packageId)) & filter.Eq(l => l.LinkType, linkType);
                if (!string.IsNullOrEmpty(versionId))
                {
                    // Equality on the array field matches links whose VersionIds contains the
                    // version. Once a version is given, links lacking the field are left out.
                    query &= filter.Eq(VERSION_IDS, versionId);
                }
                List<RevPackageToPackageLink> links = mPackageLinks.Find(query).ToList();
                // Passing isIncludedAs as fromSide makes ToLinkInfos report the package at the far
                // end: the target of outgoing links, the source of incoming ones.
                return new OperationResult(OperationStatusTypes.Success, ToLinkInfos(links, isIncludedAs));
            });
        }

        /// <summary>
        /// The packages linking to the package with the link type.
        /// </summary>
        public OperationResult GetLinkedPackagesReversed(string packageId, string linkType)
        {
            return GetLinkedPackages(packageId, linkType, true);
        }

        /// <summary>
        /// Records the version on every link going out of the package.
        /// </summary>
        public OperationResult AddVersionIdInLinkedAndSubPackages(string sourcePackageId, string versionId)
        {
            return MongoUtility.Run(() =>
            {
                // Only links whose FromPackageId is the source are changed; the linked packages'
                // own links are not followed. AddToSet creates the array when it is missing and
                // skips a version already present.
                mPackageLinks.UpdateMany(l => l.FromPackageId == sourcePackageId, Builders<RevPackageToPackageLink>.Update.AddToSet(VERSION_IDS, versionId));
                return new OperationResult(OperationStatusTypes.Success);
            });
        }

        #endregion

        #region Work Item Revision Links

        public OperationResult CreateLink(RevWorkItemInfo from, RevWorkItemInfo to, string linkType)
        {
            return MongoUtility.Run(() =>
            {
                // Unlike package links, no existing link is checked, so repeated calls store
                // several revision links with different ids.
                var link = new RevLink
                {
                    Id = Guid.NewGuid().ToString(),
                    CollectionId = mCollectionId,
                    FromWorkItem = from,
                    ToWorkItem = to,
                    LinkType = linkType,
                    AddedBy = UserName,
                    AddedDateUtc = DateTime.UtcNow,
                    LastUpdatedBy = UserName,
                    LastUpdatedUtc = DateTime.UtcNow
                };
                mLinks.InsertOne(link);
                return new OperationResult(OperationStatusTypes.Success, link);
            });
        }

        /// <summary>
        /// The revision links from the first work item to the second, as a List of RevLink.
        /// </summary>
        public OperationResult GetLinks(int fromWorkItemId, int toWorkItemId)
        {
            // Matches by the numeric work item ids on both ends within the collection and leaves
            // out links marked ToBeDeleted.
            return MongoUtility.Run(() => new OperationResult(OperationStatusTypes.Success, mLinks.Find(l => l.CollectionId == mCollectionId && !l.ToBeDeleted
                && l.FromWorkItem.WorkItemId == fromWorkItemId && l.ToWorkItem.WorkItemId == toWorkItemId).ToList()));
        }

        #endregion

        #region Private Methods

        private RevVersionPackage FindPackage(string packageId)
        {
            // Not limited to the controller's collection; null when no package has the id.
            return mPackages.Find(p => p.Id == packageId).FirstOrDefault();
        }

        private RevPackageToPackageLink FindPackageLink(string fromPackageId, string toPackageId, string linkType)
        {
            // Returns the first link with the three values, or null. Creating a package link uses
            // it to refuse duplicates, and updating uses it to find the link to change.
            return mPackageLinks.Find(l => l.FromPackageId == fromPackageId && l.ToPackageId == toPackageId && l.LinkType == linkType).FirstOrDefault();
        }

        private IMongoCollection<RevVersionPackageTemplate> Templates()
        {
            return mDatabase.GetCollection<RevVersionPackageTemplate>(RevVersionPackageTemplate.COLLECTION_NAME);
        }

        /// <summary>
        /// An existing CollectionId is kept, so a package from another collection keeps its own id
        /// when saved here.
        /// </summary>
        private void Stamp(RevVersionPackage package)
        {
            package.CollectionId = package.CollectionId ?? mCollectionId;
            package.LastUpdatedBy = UserName;
            package.LastUpdateDateUtc = DateTime.UtcNow;
        }

        private void AddComment(RevPackageToPackageLink link, string comment)
        {
            if (!string.IsNullOrEmpty(comment))
            {
                link.Comments = link.Comments ?? new List<LinkCommentInfo>();
                link.Comments.Add(new LinkCommentInfo { Comment = comment, CommentDate = DateTime.UtcNow });
            }
        }

        /// <summary>
        /// The package at the other end of each link, described with the link's type, propagation
        /// and comments.
        /// </summary>
        private List<RevVersionPackageLinkInfo> ToLinkInfos(List<RevPackageToPackageLink> links, bool fromSide)
        {
            // Runs one FindPackage per link. A link whose package no longer exists is skipped, so
            // the list can be shorter than the links found.
            var infos = new List<RevVersionPackageLinkInfo>();
            foreach (RevPackageToPackageLink link in links)
            {
                RevVersionPackage package = FindPackage(fromSide ? link.FromPackageId : link.ToPackageId);
                if (package == null)
                {
                    continue;
                }
                // Id and the package fields describe the package, not the link; the link supplies
                // only its type, propagation and comments.
                infos.Add(new RevVersionPackageLinkInfo
                {
                    Id = package.Id,
                    CollectionId = package.CollectionId,
                    VersionPackageName = package.VersionPackageName,
                    Folder = package.Folder,
                    Template = package.Template,
                    Locked = package.Locked,
                    AddedBy = package.AddedBy,
                    AddedDateUtc = package.AddedDateUtc,
                    LastUpdatedBy = package.LastUpdatedBy,
                    LastUpdateDateUtc = package.LastUpdateDateUtc,
                    LinkType = link.LinkType,
                    PropagationType = link.PropagationType,
                    Comments = link.Comments
                });
            }
            return infos;
        }

        #endregion
    }
}
