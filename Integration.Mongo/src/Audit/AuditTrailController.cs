/*
 * Reads and extends each collection's audit trail in MongoDB, matched by collection id. New
 * entries are added with a $push of all of them at once, so they keep the list's order.
 */
using System;
using System.Collections.Generic;
using Integration.Mongo.Utility;
using MongoDB.Driver;
using torneTo.Web.Common.Entities.Audit;

namespace Integration.Mongo.Audit
{
    /// <summary>
    /// One audit trail document per collection, its entries appended in order.
    /// </summary>
    public class AuditTrailController
    {
        private readonly IMongoCollection<AuditTrail> mAuditTrails;

        public AuditTrailController()
        {
            mAuditTrails = MongoUtility.GetDatabase().GetCollection<AuditTrail>(AuditTrail.COLLECTION_NAME);
        }

        public AuditTrail GetAuditTrailByCollectionId(Guid collectionId)
        {
            return mAuditTrails.Find(a => a.CollectionId == collectionId).FirstOrDefault();
        }

        public bool AddAuditTrailInfos(Guid collectionId, List<AuditTrailInfo> auditTrailInfos)
        {
            // With upsert, the first entries logged for a collection create the trail document,
            // which takes CollectionId from the equality filter.
            UpdateResult result = mAuditTrails.UpdateOne(a => a.CollectionId == collectionId,
                Builders<AuditTrail>.Update.PushEach(a => a.AuditTrailInfoList, auditTrailInfos), new UpdateOptions { IsUpsert = true });
            // Success needs a changed existing trail or a newly upserted one. An acknowledged
            // update that matched but changed nothing returns false.
            return result.IsAcknowledged && (result.ModifiedCount > 0 || result.UpsertedId != null);
        }
    }
}
