/*
 * Renders the Mongo filter that GenerateFilterDefinition builds from a list of search parts and
 * compares it with the expected BSON.
 */
using System.Collections.Generic;
using Integration.Mongo.Utility;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using torneTo.Web.Common.Mongo;
using Xunit;

namespace torneTo.Tests.Common
{
    public class SearchPartsTests
    {
        [Fact]
        public void ClausesCombineLeftToRightThroughTheirOperators()
        {
            // Each SearchParam is followed by a SearchOperator that joins it to the next clause.
            var parts = new List<ISearchPart>
            {
                new SearchParam { Name = "ProjectId", Value = "p1", Operator = OperatorInParam.Eq, TypeofValue = typeof(string) },
                new SearchOperator { OperatorBtwClauses = OperatorBtwClause.AND },
                new SearchParam { Name = "ReviewId", Value = new List<int> { 1, 2 }, Operator = OperatorInParam.In, TypeofValue = typeof(List<int>) },
                new SearchOperator { OperatorBtwClauses = OperatorBtwClause.OR },
                new SearchParam { Name = "IsDeleted", Value = true, Operator = OperatorInParam.EqualTo, TypeofValue = typeof(bool) }
            };

            FilterDefinition<BsonDocument> filter = MongoGenericUtility<BsonDocument>.GenerateFilterDefinition(parts);
            BsonDocument rendered = filter.Render(new RenderArgs<BsonDocument>(BsonSerializer.SerializerRegistry.GetSerializer<BsonDocument>(), BsonSerializer.SerializerRegistry));

            // Clauses fold from left to right: ProjectId AND ReviewId form one group, which is
            // then ORed with IsDeleted. This gives (p AND r) OR d, not p AND (r OR d). In renders
            // as $in, while Eq and EqualTo both render as plain equality.
            Assert.Equal(BsonDocument.Parse("{ $or: [ { ProjectId: 'p1', ReviewId: { $in: [1, 2] } }, { IsDeleted: true } ] }"), rendered);
        }
    }
}
