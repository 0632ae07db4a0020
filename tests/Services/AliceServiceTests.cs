/*
 * Tests the repository behind the assistant service on the sample connections. It covers custom
 * instructions stored per user and project, named prompts that are only overwritten on request,
 * and a query run that returns its work items with the asked fields. It also covers a chat call
 * made with no endpoint configured. The tests that store records use a fresh project id, so
 * records from earlier runs do not match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTo.BAL.Repositories;
using torneTo.Tests.Vso;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.Alice;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>The repository behind AliceService, on the Azure DevOps stand-in and the Mongo stand-in.</summary>
    public class AliceServiceTests
    {
        [Fact]
        public void CustomInstructionsAreSavedOncePerUserAndReadBack()
        {
            var repository = new AliceRepository(torneTo.Tests.BAL.ReviewRepositoryTests.Connect());
            string project = Guid.NewGuid().ToString();
            var user = new TfsUserInfo { Id = "alice-id" };
            // A factory, so the two saves differ only in text while collection, project, user and
            // temperature stay the same.
            Func<string, CopilotCustomInstructions> instructions = text => new CopilotCustomInstructions { CollectionId = "c1", ProjectId = project, User = user, Instructions = text, Temperature = 0.3 };

            Assert.Equal(WAStatusCode.Success, repository.SaveCustomInstructions(instructions("Answer in French")));
            // The second save for the same user and project replaces the first instead of adding a
            // record, as the read below shows.
            Assert.Equal(WAStatusCode.Success, repository.SaveCustomInstructions(instructions("Answer in German")));

            CopilotCustomInstructions read = repository.GetCopilotCustomInstructions("c1", project, "alice-id", default(CopilotComponent));
            Assert.Equal("Answer in German", read.Instructions);
            Assert.Equal(0.3, read.Temperature);
            // Another user id in the same project finds nothing, so null comes back rather than
            // the first user's record.
            Assert.Null(repository.GetCopilotCustomInstructions("c1", project, "bob-id", default(CopilotComponent)));
        }

        [Fact]
        public void APromptOfTheSameNameIsReplacedOnlyWhenOverwriteIsAsked()
        {
            var repository = new AliceRepository(torneTo.Tests.BAL.ReviewRepositoryTests.Connect());
            string project = Guid.NewGuid().ToString();
            Func<string, SaveDPInfo> prompt = text => new SaveDPInfo { PromptName = "Summary", Prompt = text, CollectionId = "c1", ProjectId = project };

            Assert.Equal(WAStatusCode.Success, repository.SaveDynamicPromptInfo(prompt("Summarise"), false));
            // Without overwrite a second prompt named Summary answers AlreadyExist; with overwrite
            // it replaces the text, leaving a single prompt.
            Assert.Equal(WAStatusCode.AlreadyExist, repository.SaveDynamicPromptInfo(prompt("Shorten"), false));
            Assert.Equal(WAStatusCode.Success, repository.SaveDynamicPromptInfo(prompt("Shorten"), true));

            Assert.Equal("Shorten", Assert.Single(repository.GetSavedDynamicPromptInfo("c1", project)).Prompt);
        }

        [Fact]
        public void APromptQueryGivesItsItemsWithTheAskedFieldsAndAFlatType()
        {
            var query = VsoStandIn.Store.Queries.First(q => q.Path == "Shared Queries/Active Stories");
            var repository = new AliceRepository(torneTo.Tests.BAL.ReviewRepositoryTests.Connect());

            // The fields argument is a JSON array of objects with a referenceName, and only
            // System.Title is asked for.
            WorkitemInfowithQueryType result = repository.GetWorkItemswithFieldsDP(query.Id, query.Wiql, "[{\"referenceName\":\"System.Title\"}]", true, false);

            Assert.Equal(WiQueryType.SimpleFlatQuery, result.QueryType);
            Assert.NotEmpty(result.WorkItems);
            Assert.All(result.WorkItems, item =>
            {
                Assert.Equal("User Story", item.WorkItemType);
                Assert.False(string.IsNullOrEmpty(Assert.Single(item.WorkItemProperty, p => p.ReferenceName == "System.Title").PropertyValue));
            });
        }

        [Fact]
        public void ChatWithNoServiceSetAnswersThatItFailedAndWhy()
        {
            // The parameterless constructor is used, and with no endpoint setting the call returns
            // a failed result whose message names the setting key it lacks.
            AliceResult answer = new AliceRepository().AskUsingAzureAI(new UserMessage { Query = "Hello", Model = "chat" });

            Assert.False(answer.Success);
            Assert.Contains("Copilot4DevOps.AzureOpenAI.Endpoint", answer.Message);
        }
    }
}
