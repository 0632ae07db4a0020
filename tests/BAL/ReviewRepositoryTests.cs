/*
 * Tests of ReviewRepository on the sample project: requesting reviews, responding to them, and
 * binding them to baselines and other components. Three private helpers are reached by reflection
 * with GetMethod(NonPublic | Instance) and Invoke, so renaming one or changing its parameters
 * breaks these tests only at run time. Work items are created with BatchCreate, saved and linked
 * before the call under test. Review data are read back through GetReviewMetaInfoFromMongo and
 * GetResponsesFromMongo, and asynchronous members are waited on with .Result.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using torneTo.BAL;
using torneTo.Tests.Vso;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using Xunit;

namespace torneTo.Tests.BAL
{
    /// <summary>
    /// Each test builds its own ReviewRepository on a fresh connection.
    /// </summary>
    public class ReviewRepositoryTests
    {
        /// <summary>
        /// Connects in the default team folder.
        /// </summary>
        internal static IPersistenceServer Connect()
        {
            return BaselineRepositoryTests.Connect();
        }

        [Fact]
        public void AReviewRequestIsApprovedAndItsResponseIsReadBackFromMongo()
        {
            IPersistenceServer server = Connect();
            var repository = new ReviewRepository(server, null);
            // The connected user's id serves as both initiator and approver.
            var alice = new UserInfo { Id = server.TfsLoggedInUserInfo.Id, Name = "Alice Admin", EmailId = "alice@sample.test" };
            var request = new ReviewRequest
            {
                Subject = "Review the sign-in story", InitiatedBy = alice, Approvers = new List<UserInfo> { alice },
                ReviewItems = new List<ReviewItemInfo> { new ReviewItemInfo { ItemId = 2, ItemRevisionNumber = 1, ItemType = "User Story" } },
                DueDate = "2099-12-31", Url = "http://127.0.0.1/review/[reviewId]"
            };
            // RequestReview's task gives a tuple whose Item1 is the operation result. Its Tag
            // holds the ReviewRequestResult with the new review's id.
            OperationResult created = repository.RequestReview(request, null).Result.Item1;
            Assert.Equal(OperationStatusTypes.Success, created.OperationStatus);
            int reviewId = ((ReviewRequestResult)created.Tag).ReviewId;

            var response = new ReviewResponseItem { ResponseState = ResponseState.Approved, ResponseContent = "Looks right", ResponderIsApprover = true };
            // Work item 2 is the item the response is given for.
            ReviewResponseResult sent = repository.SendResponse(reviewId, 2, null, "AzureCrendentials", response, null, null).Result;
            Assert.Equal(WAStatusCode.Success, sent.ResponseStatus);

            ReviewMetaInfo stored = repository.GetReviewMetaInfoFromMongo(reviewId);
            // The "[reviewId]" placeholder in the request's Url must be replaced by the new id:
            // review 7 would be stored with ".../review/7".
            Assert.Equal("http://127.0.0.1/review/" + reviewId, stored.Url);
            // Assert.Single fails unless exactly one response is stored, and returns that
            // response.
            ReviewResponseItem read = Assert.Single(repository.GetResponsesFromMongo(reviewId, 2, false).Result);
            Assert.Equal(ResponseState.Approved, read.ResponseState);
        }

        /// <summary>Two baselines bound to two reviews in one call give one binding each.</summary>
        [Fact]
        public void EachReviewBoundToABaselineInOneCallGetsItsBinding()
        {
            IPersistenceServer server = Connect();
            var repository = new ReviewRepository(server, null);
            var alice = new UserInfo { Id = server.TfsLoggedInUserInfo.Id, Name = "Alice Admin", EmailId = "alice@sample.test" };
            var ids = new List<int>();
            // Two reviews, each over work item 2.
            for (int i = 0; i < 2; i++)
            {
                var request = new ReviewRequest
                {
                    Subject = "Review of baseline " + i, InitiatedBy = alice, Approvers = new List<UserInfo> { alice },
                    ReviewItems = new List<ReviewItemInfo> { new ReviewItemInfo { ItemId = 2, ItemRevisionNumber = 1, ItemType = "User Story" } },
                    DueDate = "2099-12-31"
                };
                ids.Add(((ReviewRequestResult)repository.RequestReview(request, null).Result.Item1.Tag).ReviewId);
            }

            // The dictionary maps a baseline path to a review id.
            BindingInfoCollection bindings = repository.BindBaselineWithReview(new Dictionary<string, int> { { "/First", ids[0] }, { "/Second", ids[1] } }, new List<int>(), false);

            // There must be one binding per entry, in entry order, with the path as key and the
            // review id as value.
            Assert.Equal(new[] { "/First " + ids[0], "/Second " + ids[1] }, bindings.Select(binding => binding.key + " " + binding.value));
            // The second review's meta info must record the path of the baseline bound to it.
            Assert.Equal("/Second", repository.GetReviewMetaInfoFromMongo(ids[1]).RelServerPath);
        }

        /// <summary>
        /// Of two responses the first fails to link to its reviewed item (it is linked to it already): only the second
        /// is linked to the request, and each result stays at its own response's index.
        /// </summary>
        [Fact]
        public void OnlyResponsesLinkedToTheirItemsAreLinkedToTheRequestAtTheirOwnIndex()
        {
            IPersistenceServer server = Connect();
            // Three new tasks: the first acts as the request and the other two as responses.
            List<IServerElement> created = server.ServerElements.BatchCreate(new List<string> { "Task", "Task", "Task" }).Select(result => (IServerElement)result.Tag).ToList();
            foreach (IServerElement element in created)
            {
                element.Properties["System.Title"].Value = "Response link check";
                Assert.Equal(OperationStatusTypes.Success, element.Save().OperationStatus);
            }
            IServerElement request = created[0];
            List<IServerElement> responses = created.Skip(1).ToList();
            // The first response is linked to item 2 beforehand, so linking it to item 2 again
            // must fail.
            Assert.Equal(OperationStatusTypes.Success, responses[0].CreateLinkToExistingWorkItem(new[] { 2 }, "Related", null).OperationStatus);

            // The private method gets the responses, the request and one item id per response,
            // here item 2 for both.
            var results = (List<OperationResult>)typeof(ReviewRepository).GetMethod("LinkWorkItemsWithRespWorkItemsInBatch", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new ReviewRepository(server, null), new object[] { responses, request, new List<int> { 2, 2 } });

            // The statuses are compared as strings, index by index: the first must be Failed and
            // the second Success.
            Assert.Equal(new[] { "Failed", "Success" }, results.Select(result => result.OperationStatus.ToString()));
            // Only the second response may appear among the request's Hierarchy-Forward relations,
            // read straight from the store.
            Assert.Equal(new[] { responses[1].Id }, VsoStandIn.Store.GetWorkItem(request.Id).Current.Relations.Where(r => r.Rel == "System.LinkTypes.Hierarchy-Forward").Select(r => r.TargetId));
        }

        /// <summary>
        /// A review of a feature, its ten stories and a task under each: the hierarchy built for the review's view keeps
        /// every story's task under its story, the later stories' as well as the first ones'.
        /// </summary>
        [Fact]
        public void EachStoryOfAReviewedFeatureKeepsItsTaskInTheReviewHierarchy()
        {
            IPersistenceServer server = Connect();
            // 21 tasks: index 0 is the feature, indexes 1–10 are the stories, and indexes 11–20
            // are the tasks, one per story.
            List<IServerElement> items = server.ServerElements.BatchCreate(Enumerable.Repeat("Task", 21).ToList()).Select(result => (IServerElement)result.Tag).ToList();
            foreach (IServerElement element in items)
            {
                element.Properties["System.Title"].Value = "Hierarchy item";
                Assert.Equal(OperationStatusTypes.Success, element.Save().OperationStatus);
            }
            IServerElement feature = items[0];
            List<IServerElement> stories = items.Skip(1).Take(10).ToList();
            Assert.Equal(OperationStatusTypes.Success, feature.CreateLinkToExistingWorkItem(stories.Select(story => story.Id).ToArray(), "Child", null).OperationStatus);
            for (int i = 0; i < stories.Count; i++)
            {
                // Story i gets items[11 + i]: the first story gets item 11 and the tenth gets item
                // 20.
                Assert.Equal(OperationStatusTypes.Success, stories[i].CreateLinkToExistingWorkItem(new[] { items[11 + i].Id }, "Child", null).OperationStatus);
            }
            var repository = new ReviewRepository(server, null);
            var alice = new UserInfo { Id = server.TfsLoggedInUserInfo.Id, Name = "Alice Admin", EmailId = "alice@sample.test" };
            var request = new ReviewRequest
            {
                Subject = "Review of a feature", InitiatedBy = alice, Approvers = new List<UserInfo> { alice }, DueDate = "2099-12-31",
                ReviewItems = items.Select(item => new ReviewItemInfo { ItemId = item.Id, ItemRevisionNumber = ((IServerElement)server.ServerElements.Get(new[] { item.Id }).First()).Revision, ItemType = "Task" }).ToList()
            };
            int reviewId = ((ReviewRequestResult)repository.RequestReview(request, null).Result.Item1.Tag).ReviewId;
            ReviewMetaInfo metaInfo = repository.GetReviewMetaInfoFromMongo(reviewId);

            // The helper fills metaInfo in place. Its return value is ignored and the test reads
            // metaInfo afterwards.
            typeof(ReviewRepository).GetMethod("GetVersionPackageSections", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(repository, new object[] { server.ServerElements.Get(new[] { reviewId }).First(), metaInfo, new ReviewDetails(), null, null, 0f, true });

            // There must be exactly one top section with exactly one child, the feature.
            SmartDocsMetaInfo featureSection = Assert.Single(Assert.Single(metaInfo.SmartDocsMetaInfos).Children);
            Assert.Equal(feature.Id, featureSection.Id);
            // The feature's children must be the ten stories, in the order they were created.
            Assert.Equal(stories.Select(story => story.Id), featureSection.Children.Select(section => section.Id));
            // Each story must have exactly one child, and these must be tasks 11–20 in order. This
            // covers the later stories as well as the first ones.
            Assert.Equal(items.Skip(11).Select(task => task.Id), featureSection.Children.Select(section => Assert.Single(section.Children).Id));
        }

        /// <summary>
        /// The direct links of a review on the latest revisions: an item of the other project, whose links the query
        /// answers but which the connected project does not load, follows the sample's story and keeps none of its links.
        /// </summary>
        [Fact]
        public void AnItemNotLoadedAfterALinkedItemGetsNoneOfItsDirectLinks()
        {
            IPersistenceServer server = Connect();
            // Updating with id 0 creates a new task in SecondProject, and its Id is kept.
            int other = VsoStandIn.Store.Update(0, "Task", "SecondProject", new Dictionary<string, object> { ["System.Title"] = "Other project's task" }, null, null, "Alice Admin <alice@sample.local>").Id;
            // The new child's Hierarchy-Reverse relation points at the other project's task, so
            // that task has a link for the query to answer.
            VsoStandIn.Store.Update(0, "Task", "SecondProject", new Dictionary<string, object> { ["System.Title"] = "Its child" },
                new[] { new AzureDevOpsStandIn.RelationRecord { Rel = "System.LinkTypes.Hierarchy-Reverse", TargetId = other, Url = "http://127.0.0.1/tfs/DefaultCollection/_apis/wit/workItems/" + other } }, null, "Alice Admin <alice@sample.local>");
            // Work item 2 comes first, and the other project's item follows it.
            var request = new ReviewRequest
            {
                IsReviewCreationOnLatestRevision = true,
                ReviewItems = new List<ReviewItemInfo> { new ReviewItemInfo { ItemId = 2, ItemRevisionNumber = 1 }, new ReviewItemInfo { ItemId = other, ItemRevisionNumber = 1 } }
            };

            // Invoke returns the helper's task untyped, so it is cast before .Result waits for it.
            var links = (Task<WorkItemDirectLinksInfoWithSourceItemProperties>)typeof(ReviewRepository).GetMethod("GetAllDirectLinkInfos", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new ReviewRepository(server, null), new object[] { request });

            WorkItemDirectLinksInfoCollection collection = links.Result.WorkItemDirectLinksInfoCollection;
            // The sample's story keeps its direct links.
            Assert.NotEmpty(collection.Single(item => item.WorkItemId == 2).LinkInfos);
            // The item the connected project does not load must keep none.
            Assert.Empty(collection.Single(item => item.WorkItemId == other).LinkInfos);
        }

        /// <summary>A review requested without a link keeps its meta info.</summary>
        [Fact]
        public void AReviewRequestedWithoutAUrlIsStoredInMongo()
        {
            IPersistenceServer server = Connect();
            var repository = new ReviewRepository(server, null);
            var alice = new UserInfo { Id = server.TfsLoggedInUserInfo.Id, Name = "Alice Admin", EmailId = "alice@sample.test" };
            var request = new ReviewRequest
            {
                Subject = "Review without a link", InitiatedBy = alice, Approvers = new List<UserInfo> { alice },
                ReviewItems = new List<ReviewItemInfo> { new ReviewItemInfo { ItemId = 2, ItemRevisionNumber = 1, ItemType = "User Story" } },
                DueDate = "2099-12-31"
            };
            OperationResult created = repository.RequestReview(request, null).Result.Item1;
            Assert.Equal(OperationStatusTypes.Success, created.OperationStatus);
            // With no Url given, the stored meta info's Url stays null.
            Assert.Null(repository.GetReviewMetaInfoFromMongo(((ReviewRequestResult)created.Tag).ReviewId).Url);
        }

        [Fact]
        public void AReviewBoundToASmartDocThatIsNotThereIsNotSaidToBeBound()
        {
            // The JSON names the Smart Docs component, a path where no file exists, and the
            // FileBind operation.
            OperationResult bound = new ReviewRepository(Connect(), null).BindReviewWithOtherComponent(
                "{\"componentName\":\"torneToWebSmartDocs\",\"relServerPath\":\"/No such spec.smd\",\"operation\":\"FileBind\"}", 1, "Sign-in", false, null);

            Assert.Equal(OperationStatusTypes.Failed, bound.OperationStatus);
        }
    }
}
