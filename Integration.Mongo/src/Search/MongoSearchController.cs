/*
 * Runs queries on one collection by turning a list of ISearchPart into a driver filter through
 * MongoGenericUtility. A null or empty list, or a generated filter of null, matches every
 * document. The same database handle also reads and deletes MrUser records in the users'
 * collection, whatever T is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Integration.Mongo.Users;
using Integration.Mongo.Utility;
using MongoDB.Bson;
using MongoDB.Driver;
using torneTo.Web.Common;
using torneTo.Web.Common.Mongo;

namespace Integration.Mongo.Search
{
    /// <summary>
    /// Searches one collection with the search DSL (ISearchPart) turned into a driver filter.
    /// </summary>
    public class MongoSearchController<T>
    {
        private readonly IMongoDatabase mDatabase;
        private readonly IMongoCollection<T> mCollection;

        public MongoSearchController(string collectionName)
        {
            mDatabase = MongoUtility.GetDatabase();
            mCollection = mDatabase.GetCollection<T>(collectionName);
        }

        public List<T> Search(List<ISearchPart> searchParts)
        {
            return mCollection.Find(Filter(searchParts)).ToList();
        }

        /// <summary>
        /// Only the listed elements (and _id unless excludeId) come back; the rest keep their
        /// defaults.
        /// </summary>
        public List<T> SearchAndProject(List<ISearchPart> searchParts, List<string> projectionList, bool excludeId)
        {
            // Each listed element name becomes an include. _id comes back with an inclusion
            // projection by default, so it is excluded only afterwards, on request.
            ProjectionDefinition<T> projection = Builders<T>.Projection.Combine(projectionList.Select(p => Builders<T>.Projection.Include(p)));
            if (excludeId)
            {
                projection = projection.Exclude("_id");
            }
            return mCollection.Find(Filter(searchParts)).Project<T>(projection).ToList();
        }

        /// <summary>
        /// The registered MrUsers of the domain (all of them when domain is empty).
        /// </summary>
        public List<MrUser> GetMrUserFromMongo(string domain)
        {
            var filter = string.IsNullOrEmpty(domain) ? Builders<MrUser>.Filter.Empty : Builders<MrUser>.Filter.Eq(u => u.DomainName, domain);
            return MrUsers().Find(filter).ToList();
        }

        public bool DeleteMrUserFromMongo(List<string> accountNames)
        {
            // Reports whether the server acknowledged the delete, not whether any user matched. An
            // empty name list matches nothing.
            return MrUsers().DeleteMany(Builders<MrUser>.Filter.In(u => u.AccountName, accountNames)).IsAcknowledged;
        }

        /// <summary>
        /// Named by MongoUsersController's constant, so the search and the users controller read
        /// the same collection.
        /// </summary>
        private IMongoCollection<MrUser> MrUsers()
        {
            return mDatabase.GetCollection<MrUser>(MongoUsersController.COLLECTION_NAME);
        }

        private static FilterDefinition<T> Filter(List<ISearchPart> searchParts)
        {
            return (searchParts == null || searchParts.Count == 0) ? Builders<T>.Filter.Empty
                : MongoGenericUtility<T>.GenerateFilterDefinition(searchParts) ?? Builders<T>.Filter.Empty;
        }
    }
}
