using System;
using System.Linq;
using Integration.Mongo.Utility;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

namespace torneTo.Tests.Mongo
{
    /// <summary>
    /// The filter and update operators the code relies on, sent by the real driver to the Mongo
    /// stand-in that MONGODB_CONNECTION_STRING names.
    /// </summary>
    public class MongoStandInTests
    {
        private readonly IMongoCollection<BsonDocument> mCollection =
            MongoUtility.GetDatabase().GetCollection<BsonDocument>("StandInTests" + Guid.NewGuid().ToString("N"));

        private int[] Ids(FilterDefinition<BsonDocument> filter)
        {
            return mCollection.Find(filter).Sort("{n:1}").ToList().Select(d => d["n"].AsInt32).ToArray();
        }

        [Fact]
        public void FiltersSelectByComparisonSetAndLogicalOperators()
        {
            mCollection.InsertMany(Enumerable.Range(1, 5).Select(i => new BsonDocument { { "n", i }, { "name", "item" + i }, { "tags", new BsonArray { "t" + i, "all" } } }));
            var f = Builders<BsonDocument>.Filter;

            Assert.Equal(new[] { 2, 3 }, Ids(f.Gt("n", 1) & f.Lte("n", 3)));
            Assert.Equal(new[] { 1, 5 }, Ids(f.Eq("n", 1) | f.Eq("n", 5)));
            Assert.Equal(new[] { 2, 4 }, Ids(f.In("n", new[] { 2, 4, 9 })));
            Assert.Equal(new[] { 1, 3, 5 }, Ids(f.Nin("n", new[] { 2, 4 }) & f.Ne("n", 0)));
            Assert.Equal(new[] { 3 }, Ids(f.Eq("tags", "t3")));
            Assert.Equal(new[] { 4 }, Ids(f.Regex("name", new BsonRegularExpression("^ITEM4$", "i"))));
            Assert.Empty(Ids(f.Exists("missing")));
            Assert.Equal(2, mCollection.CountDocuments(f.Gte("n", 4)));
        }

        [Fact]
        public void UpdatesApplyOperatorsAndUpsertBuildsFromTheFilter()
        {
            mCollection.InsertOne(new BsonDocument { { "n", 1 }, { "count", 1 }, { "list", new BsonArray { "a", "b" } }, { "gone", true } });
            var u = Builders<BsonDocument>.Update;

            var result = mCollection.UpdateOne("{n:1}", u.Set("name", "x").Inc("count", 2).Unset("gone").Push("list", "c").AddToSet("list", "a").Pull("list", "b"));
            BsonDocument doc = mCollection.Find("{n:1}").First();

            Assert.Equal(1, result.ModifiedCount);
            Assert.Equal("x", doc["name"].AsString);
            Assert.Equal(3, doc["count"].AsInt32);
            Assert.False(doc.Contains("gone"));
            Assert.Equal(new BsonArray { "a", "c" }, doc["list"]);

            var upsert = mCollection.UpdateOne("{n:2}", u.Set("name", "y"), new UpdateOptions { IsUpsert = true });
            Assert.NotNull(upsert.UpsertedId);
            Assert.Equal("y", mCollection.Find("{n:2}").First()["name"].AsString);

            Assert.Equal(2, mCollection.UpdateMany("{}", u.Set("flag", true)).ModifiedCount);
            Assert.Equal(1, mCollection.DeleteMany("{n:{$gte:2}}").DeletedCount);
        }
    }
}
