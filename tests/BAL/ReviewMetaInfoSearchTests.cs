/*
 * Creates a Team Foundation Server persistence server and saves a review meta info under a random
 * review id. It then searches the ReviewMetaInfos collection in Mongo directly, by project id and
 * review id, and expects exactly the saved record with its due date.
 */
using System;
using System.Collections.Generic;
using System.IO;
using torneTo.Web.Common;
using torneTo.Web.Common.Mongo;
using torneTo.Web.Persistence;
using torneTo.Web.Persistence.Implementation.Mongo;
using Xunit;

namespace torneTo.Tests.BAL
{
    /// <summary>
    /// The review repository finds a review's meta info with a meta search of the ReviewMetaInfos
    /// collection by the connected project's id (as text) and the review id.
    /// </summary>
    public class ReviewMetaInfoSearchTests
    {
        [Fact]
        public void AReviewSavedThroughThePersistenceIsFoundByTheProjectAndReviewSearch()
        {
            // These keys give CreateServer the server, the project, the source-control root and
            // the collection to connect to.
            var settings = new Dictionary<string, object>
            {
                { "SetServerUri", "http://127.0.0.1/tfs/DefaultCollection" }, { "SetProjectUri", "5a1e0000-0000-0000-0000-000000000002" },
                { "SetProjectName", "SampleProject" }, { "ScRootFolder", "$/SampleProject" }, { "applicationfolder", "torneTo" },
                { "connectedteamfolder", "SampleProject Team" }, { "collectionName", "DefaultCollection" }, { "collectionId", "5a1e0000-0000-0000-0000-000000000001" }
            };
            var credentials = new Dictionary<string, object> { { "CreUserName", "alice" }, { "CrePassword", "alice-pass" }, { "CreUserDomain", "SAMPLE" } };
            // CreateServer returns an operation result whose Tag holds the server. The cast
            // assumes creation succeeded.
            var server = (IPersistenceServer)PersistenceServerFactory.CreateServer(PersitenceServerTypes.TeamFoundationServer, settings, credentials, Path.GetTempPath(), null, false, false).Tag;
            // A random id from 100000 upward keeps this run's review apart from records left by
            // earlier runs, so Assert.Single can hold.
            int reviewId = new Random().Next(100000, int.MaxValue);
            Assert.Equal(OperationStatusTypes.Success, server.ReviewPersistence.SaveReviewMetaInfo(new ReviewMetaInfo { ReviewId = reviewId, DueDate = "2026-03-01" }).OperationStatus);

            // The list alternates clauses and operators. ProjectId is compared as the string form
            // of the connected project's id, joined by AND to ReviewId compared as an int.
            var search = new List<ISearchPart>
            {
                new SearchParam { Name = "ProjectId", Value = server.ConnectedProjectId(null), Operator = OperatorInParam.Eq, TypeofValue = typeof(string) },
                new SearchOperator { OperatorBtwClauses = OperatorBtwClause.AND },
                new SearchParam { Name = "ReviewId", Value = reviewId, Operator = OperatorInParam.Eq, TypeofValue = typeof(int) }
            };
            // Assert.Single fails if the save stored nothing, or stored the same project and
            // review more than once.
            ReviewMetaInfo found = Assert.Single(MongoSearchHelper.FindMetaFiles<ReviewMetaInfo>(ReviewMetaInfo.ReviewCollectionName, search));
            Assert.Equal("2026-03-01", found.DueDate);
        }
    }
}
