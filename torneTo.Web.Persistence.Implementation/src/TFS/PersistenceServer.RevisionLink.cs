/*
 * Supplies the revision-link half of PersistenceServer's store setup: it builds the store of
 * revision version packages that Initialize asks for after the other Mongo stores.
 */
using System;
using Integration.Mongo.RevisionLink;
using Integration.Mongo.SourceControl;
using torneTo.Web.Persistence.Implementation.Mongo;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    internal sealed partial class PersistenceServer
    {
        partial void CreateRevisionLinkPersistences(Guid projectId, string projectName, string projectUri, string rootDir, string teamName, string teamGuid, string appFolder, string collectionName, string collectionId)
        {
            Guid collectionGuid;
            // A collection id that is not a GUID leaves collectionGuid as Guid.Empty, and setup
            // goes on.
            Guid.TryParse(collectionId, out collectionGuid);
            // This store takes a model controller and a Mongo source controller along with the
            // shared project parameters, and it gets the team GUID.
            RevVersionPackagePersistance = new RevVersionPackageMongoSourceControl(mLoggedInUser, projectId, projectName, projectUri, rootDir, teamName, teamGuid, appFolder, collectionName, collectionId,
                new RevModelController(mLoggedInUser, collectionGuid, projectId.ToString(), projectName, teamGuid, teamName), new MongoSourceController(mLoggedInUser, projectId));
        }
    }
}
