/*
 * Runs the feedback flow end to end against the persistence server. RequestFeedback creates a
 * request linked to work item 2. The test then creates, rates and links a response item itself.
 * GetFeedbackResponse must then report both ids, the comment and the rating. The ASP.NET context
 * that Connect sets is cleared in finally, so later tests start without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>FeedbackService as the UI calls it, on the sample project of the Azure DevOps stand-in.</summary>
    public class FeedbackServiceTests
    {
        /// <summary>
        /// A feedback request on a story is created; the stakeholder answers it (as the feedback client does, with a
        /// Feedback Response work item linked to the request), and the story's feedback reads the answer back.
        /// </summary>
        [Fact]
        public void AFeedbackRequestIsCreatedAndItsResponseIsRead()
        {
            ReviewManagementServiceTests.Connect();
            try
            {
                // A random title picks out this test's request among others already linked to item
                // 2.
                string title = "Feedback " + Guid.NewGuid().ToString("N").Substring(0, 8);
                var service = new FeedbackService();
                // The test expects RequestFeedback to return an empty collection.
                Assert.Empty(service.RequestFeedback(new FeedbackRequestParam
                {
                    FeedbackItems = new List<FeedbackRequest> { new FeedbackRequest { PageWorkItemId = "2", Title = title, Description = "Is the sign-in right?" } },
                    StakeholderEmailIds = new List<string> { "bob@sample.local" }, CCEmailId = string.Empty, EmailSubject = title, EmailContent = "Please give feedback", ApplicationLink = "http://127.0.0.1/"
                }));

                IPersistenceServer server = BALCommon.GetPersistenceServer();
                ILinksCollection links = ((IServerElement)server.ServerElements["2"]).Links;
                // Walks item 2's links by index, keeps the related-work-item links, loads each
                // target and picks the one with this title; Single fails on none or on several.
                IServerElement request = Enumerable.Range(0, links.Count).Select(i => links[i]).OfType<IServerElementRelatedLink>()
                    .Select(link => (IServerElement)server.ServerElements[link.RelatedWorkItemId.ToString()]).Single(element => element.Title == title);
                // The new element is taken from the Tag of Create's result.
                var answer = (IServerElement)server.ServerElements.Create("Feedback Response").Tag;
                answer.Title = "Response to " + title;
                answer.Description = "Works for me";
                answer.Properties["Microsoft.VSTS.Common.Rating"].Value = "4 - Good";
                Assert.Equal(OperationStatusTypes.Success, answer.Save().OperationStatus);
                // The link goes from the request to the saved response, and the request is then
                // saved so the link is stored.
                Assert.Equal(OperationStatusTypes.Success, request.Links.AddLinkedWorkItem(answer.Id, "Related", string.Empty).OperationStatus);
                Assert.Equal(OperationStatusTypes.Success, request.Save().OperationStatus);

                FeedbackResponse read = Assert.Single(service.GetFeedbackResponse("2"), response => response.RequestTitle == title);
                // All four read fields are compared as one array, with the ids as strings.
                Assert.Equal(new[] { request.Id.ToString(), answer.Id.ToString(), "Works for me", "4 - Good" }, new[] { read.RequestId, read.ResponseId, read.StakeholderComments, read.Ratings });
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
