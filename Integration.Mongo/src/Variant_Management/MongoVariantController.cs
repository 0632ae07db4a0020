/*
 * Stores and queries variant link records in a MongoDB database, each record tying a source work
 * item to a target work item. The constructor opens one client and fixes the database name and a
 * collection id, and every public method then follows the same pattern: log start, resolve a
 * MongoDB collection, run one or more driver calls, wrap the outcome in an OperationResult, and
 * log end. Most methods take the MongoDB collection name as a parameter, but both group lookup and
 * switch remapping always use Variant.COLLECTION_NAME. The private filter builders add the stored
 * collection id and a deletion flag to most queries, so records are scoped to one collection id.
 * Deletion is a soft delete that only sets IsDeleted, and reads, existence checks and remapping
 * only match records whose IsDeleted is false.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.Variant_Management;
using Integration.Mongo.Utility;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Integration.Mongo.Variant_Management
{
    public class MongoVariantController
    {
        /// <summary>
        /// Created once in the constructor and shared by every call on this instance; each method
        /// resolves its database and collection from it on demand.
        /// </summary>
        MongoClient mMongoClient;
        string mDbName = string.Empty;
        /// <summary>
        /// Value that the filters compare with each document's CollectionId field. It is separate
        /// from the collectionName parameters, which select the MongoDB collection rather than
        /// filter documents inside it.
        /// </summary>
        string mCollectionId = string.Empty;
       
        public MongoVariantController(string collectionId)
        {
            // The start and end log calls are paired. The catch block writes the end entry itself
            // before rethrowing, so a failed construction still closes its log pair.
            DebugLogger.LogStart(nameof(MongoVariantController), "MongoVariantController()");
            try
            {
                mMongoClient = new MongoClient(MongoUtility.MONGODB_CONNECTION_STRING);
                mDbName = MongoUtility.DB_NAME;
                this.mCollectionId = collectionId;
                
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // The original exception is kept as the inner exception, so callers see a single
                // message while the driver's error stays available.
                var exCreateInfra = new Exception("Failed to initialize Mongo Variant Controller", ex);
                DebugLogger.LogEnd(nameof(MongoVariantController), "MongoVariantController()");
                throw exCreateInfra;
            }
            DebugLogger.LogEnd(nameof(MongoVariantController), "MongoVariantController()");
        }

        #region Public Methods
        
        /// <summary>
        ///  Add Variant Information to Mongo Db
        /// </summary>
        /// <param name="variantCollection">Variant Collection</param>
        /// <param name="collectionName">Collection Name</param>
        /// <returns>OpertatonResult</returns>
        public OperationResult AddVariantInfo(List<Variant> variantCollection, string collectionName)
        {
            // Every public method except the switch remap follows one pattern: start with a Failed
            // result, replace it on success, and turn any exception into a Failed result carrying
            // the exception message instead of rethrowing.
            DebugLogger.LogStart(nameof(MongoVariantController), nameof(AddVariantInfo));
            var result = new OperationResult(OperationStatusTypes.Failed);
           
            try
            {
                IMongoDatabase dataBase = mMongoClient.GetDatabase(mDbName);
                var collection = dataBase.GetCollection<Variant>(collectionName);
                // Records are written exactly as passed in. Nothing here sets CollectionId or
                // IsDeleted, so the later filters can find these records only if the caller filled
                // those fields with this instance's collection id and false.
                collection.InsertMany(variantCollection.ToArray());
               
                result = new OperationResult(OperationStatusTypes.Success);

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = new OperationResult(operationStatus: OperationStatusTypes.Failed, message: ex.Message);

            }
            DebugLogger.LogEnd(nameof(MongoVariantController), nameof(AddVariantInfo));
            return result;
        }

        /// <summary>
        ///  Gets Variant info by source workitem id
        /// </summary>
        /// <param name="sourceWorkItemId">Source Workitem Id</param>
        /// <param name="collectionName">Collection Name</param>
        /// <returns>OperationResult</returns>
        public OperationResult GetVariantInfo(int sourceWorkItemId, string collectionName)
        {
            DebugLogger.LogStart(nameof(MongoVariantController), nameof(GetVariantInfo));
            var result = new OperationResult(OperationStatusTypes.Failed);
            // Both lists start empty and are filled from two separate queries against the same
            // MongoDB collection, one matching on the source side and one on the target side.
            VariantCollection collection = new VariantCollection();
            List<Variant> sourceVariantCollection = new List<Variant>();
            List<Variant> targetVariantCollection = new List<Variant>();
            try
            {
                var dataBase = mMongoClient.GetDatabase(mDbName);
                var variantCollection = dataBase.GetCollection<Variant>(collectionName);
                // With isDeleted false, soft-deleted records are excluded. Records where the given
                // id is the source work item are placed into the target list below.
                var sourceFilter = GetSourceVariantFilter(sourceWorkItemId, false);
                using (var variantCursor = variantCollection.FindSync(sourceFilter))
                {
                    while (variantCursor.MoveNext())
                    {
                        // A cursor yields results in batches, so each MoveNext exposes one batch
                        // that may be empty. Every batch is read until the cursor is exhausted.
                        var variants = variantCursor.Current;
                        if (variants != null && variants.Any())
                        {
                            foreach (var variant in variants)
                            {
                                targetVariantCollection.Add(variant);
                            }
                        }
                    }
                }
          
                // The reverse query: records where the given id is the target work item are placed
                // into the source list.
                var targetFilter = GetTargetVariantFilter(sourceWorkItemId, false);
                using (var variantCursor = variantCollection.FindSync(targetFilter))
                {
                    while (variantCursor.MoveNext())
                    {
                        var variants = variantCursor.Current;
                        if (variants != null && variants.Any())
                        {
                            foreach (var variant in variants)
                            {
                                sourceVariantCollection.Add(variant);
                            }
                        }
                    }
                }

                    

                collection.SourceVariantCollection = sourceVariantCollection;
                collection.TargetVariantCollection = targetVariantCollection;
                // Success is returned only when at least one query matched. When neither matched,
                // the status stays Failed with no message, which is how a caller can tell an empty
                // result from a thrown error, since a thrown error carries a message.
                if (collection.SourceVariantCollection.Count > 0 || collection.TargetVariantCollection.Count > 0)
                    result = new OperationResult(OperationStatusTypes.Success, collection);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = new OperationResult(operationStatus: OperationStatusTypes.Failed, message: ex.Message);

            }
            DebugLogger.LogEnd(nameof(MongoVariantController), nameof(GetVariantInfo));
            return result;
        }

        /// <summary>
        ///  Get List Of Variants By Variant Group
        /// </summary>
        /// <param name="variantGroups">Variant Groups</param>
        /// <returns>OperationResult</returns>
        public OperationResult GetVariantsByGroupName(List<string> variantGroups)
        {
            DebugLogger.LogStart(nameof(MongoVariantController), nameof(GetVariantsByGroupName));
            var result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                
                // Maps each requested group name to the live records of that group. For example,
                // input ["A", "B"] yields a key for each group whose cursor produced a batch, with
                // records from both queries kept separate.
                var groupWiseVariantLookUp = new Dictionary<string, List<Variant>>();
                var db = mMongoClient.GetDatabase(mDbName);
                // This lookup ignores any per-call collection name and always reads the fixed
                // variant collection.
                var variantCollection = db.GetCollection<Variant>(Variant.COLLECTION_NAME);

                foreach (var variantGroup in variantGroups)
                {
                    var variantFilter = GetVariantGroupFilter(variantGroup, false);
                    using (var variantCursor = variantCollection.FindSync(variantFilter))
                    {
                        while (variantCursor.MoveNext())
                        {
                            var variants = variantCursor.Current;
                            // The key is created lazily inside the batch loop. If the same group
                            // name appears twice in the input, the second pass appends to the
                            // existing list, so its records appear twice.
                            if (!groupWiseVariantLookUp.ContainsKey(variantGroup))
                                groupWiseVariantLookUp.Add(variantGroup, new List<Variant>());
                            if (variants != null && variants.Any())
                            {
                                groupWiseVariantLookUp[variantGroup].AddRange(variants);
                            }
                        }
                    }
                }
                result = new OperationResult(OperationStatusTypes.Success, groupWiseVariantLookUp);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = new OperationResult(operationStatus: OperationStatusTypes.Failed, message: ex.Message);

            }
            DebugLogger.LogEnd(nameof(MongoVariantController), nameof(GetVariantsByGroupName));
            return result;
        }

        /// <summary>
        ///  Deletes variant by id and collection name(project name)
        /// </summary>
        /// <param name="variantWorkItemId">Variant Child Workitem Id</param>
        /// <param name="variantFetchLevel">Variant Fetch Level; Either Source or Target</param>
        /// <param name="collectionName">Collection Name</param>
        /// <returns>Operation Result</returns>
        public OperationResult DeleteVariants(int variantWorkItemId, VariantFetchLevel variantFetchLevel, string collectionName)
        {
            DebugLogger.LogStart(nameof(MongoVariantController), nameof(DeleteVariants));
            var result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                var variantCollection = mMongoClient.GetDatabase(mDbName)
                     .GetCollection<Variant>(collectionName);

                // Only Source and Target produce a filter here. Either way, the match is on one
                // side's work item id and this instance's collection id.
                FilterDefinition<Variant> variantFilter = null;

                if (variantFetchLevel == VariantFetchLevel.Source)
                {
                    variantFilter = Builders<Variant>.Filter.Eq(x => x.SourceWorkItem.WorkItemId, variantWorkItemId)
                        & Builders<Variant>.Filter.Eq(y => y.CollectionId, mCollectionId);
                }
                else if (variantFetchLevel == VariantFetchLevel.Target)
                {
                    variantFilter = Builders<Variant>.Filter.Eq(x => x.TargetWorkItem.WorkItemId, variantWorkItemId)
                     & Builders<Variant>.Filter.Eq(y => y.CollectionId, mCollectionId);
                }


                // A soft delete: records stay in the collection with IsDeleted set to true, and
                // the IsDeleted false filters used elsewhere then skip them.
                UpdateDefinition<Variant> update = Builders<Variant>.Update.Set(x => x.IsDeleted, true);

                UpdateResult resultSet = variantCollection.UpdateMany(variantFilter, update);

                // ModifiedCount counts only documents whose value actually changed. A record that
                // was already deleted matches the filter but is not modified, so repeating a
                // delete reports Failed.
                if (resultSet.IsAcknowledged && resultSet.ModifiedCount > 0)
                {
                    result = new OperationResult(OperationStatusTypes.Success);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = new OperationResult(operationStatus: OperationStatusTypes.Failed, message: ex.Message);

            }
            DebugLogger.LogEnd(nameof(MongoVariantController), nameof(DeleteVariants));
            return result;
        }

        /// <summary>
        ///  Returns boolean result depends upon  variant exists or not
        /// </summary>
        /// <param name="workItemIds">List of parent workItemIds</param>
        /// <param name="variantFetchLevel">Variant Fetch Level; Source, Target or Both</param>
        /// <param name="collectionName">Collection Name</param>
        /// <returns>OperationResult</returns>
        public OperationResult IsVariantExists(List<int> workItemIds, VariantFetchLevel variantFetchLevel, string collectionName)
        {
            DebugLogger.LogStart(nameof(MongoVariantController), "isVariantExists");
            var result = new OperationResult(OperationStatusTypes.Failed);
            bool response = false;
            try
            {
                var variantCollection = mMongoClient.GetDatabase(mDbName)
                     .GetCollection<Variant>(collectionName);

                FilterDefinition<Variant> variantFilter = null;

                // Both runs the source query and then the target query, and a match on either side
                // is enough. The checks only ever move the status to Success, so a later empty
                // query never resets an earlier match.
                if (variantFetchLevel == VariantFetchLevel.Source || variantFetchLevel == VariantFetchLevel.Both)
                {
                    // In matches any id in the list. An empty list matches nothing, which leaves
                    // the status Failed.
                    variantFilter = Builders<Variant>.Filter.In(x => x.SourceWorkItem.WorkItemId, workItemIds) &
                   Builders<Variant>.Filter.Eq(y => y.CollectionId, mCollectionId) &
                    Builders<Variant>.Filter.Eq(y => y.IsDeleted, false);


                    Builders<Variant>.Projection.Include(x => x.SourceWorkItem.WorkItemId);
                    using (var variantCursor = variantCollection.FindSync(variantFilter))
                    {
                        while (variantCursor.MoveNext())
                        {

                            var variant = variantCursor.Current;
                            // Existence is signalled by the status alone: Success as soon as any
                            // non-empty batch is seen, otherwise the initial Failed is kept. Later
                            // batches just set the same result again.
                            if (variant != null && variant.Any())
                            {
                                result = new OperationResult(OperationStatusTypes.Success, response);
                            }

                        }
                    }
                }

                if (variantFetchLevel == VariantFetchLevel.Target || variantFetchLevel == VariantFetchLevel.Both)
                {
                    variantFilter = Builders<Variant>.Filter.In(x => x.TargetWorkItem.WorkItemId, workItemIds) &
                     Builders<Variant>.Filter.Eq(y => y.CollectionId, mCollectionId) &
                   Builders<Variant>.Filter.Eq(y => y.IsDeleted, false);


                    Builders<Variant>.Projection.Include(x => x.TargetWorkItem.WorkItemId);
                    using (var variantCursor = variantCollection.FindSync(variantFilter))
                    {
                        while (variantCursor.MoveNext())
                        {

                            var variant = variantCursor.Current;
                            if (variant != null && variant.Any())
                            {
                                result = new OperationResult(OperationStatusTypes.Success, response);
                            }

                        }
                    }
                }



            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = new OperationResult(operationStatus: OperationStatusTypes.Failed, message: ex.Message);

            }
            DebugLogger.LogEnd(nameof(MongoVariantController), "isVariantExists");
            return result;
        }

        /// <summary>
        /// Updates the link comment of the variant by target workitem id
        /// </summary>
        /// <param name="workItemId">Target Workitem Id</param>
        /// <param name="commentText">Comment Text</param>
        /// <param name="collectionName">Collection Name</param>
        /// <returns>Operation Result</returns>
        public OperationResult UpdateLinkComment(int workItemId, string commentText, string collectionName)
        {
            DebugLogger.LogStart(nameof(MongoVariantController), nameof(UpdateLinkComment));
            var result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                var variantCollection = mMongoClient.GetDatabase(mDbName)
                     .GetCollection<Variant>(collectionName);
                // Only live records are matched, where the given id is the target work item within
                // this collection id.
                FilterDefinition<Variant> filter = this.GetTargetVariantFilter(workItemId, false);
                UpdateDefinition<Variant> update = Builders<Variant>.Update.Set(x => x.LinkComment, commentText);
                // UpdateOne changes at most the first matching document. The task is waited on
                // synchronously through Result, so an error surfaces as an exception from that
                // call and lands in the catch below. Acknowledgement alone decides success, so an
                // update that matched nothing still reports Success.
                if (variantCollection.UpdateOneAsync(filter, update).Result.IsAcknowledged)
                {
                    result = new OperationResult(OperationStatusTypes.Success);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = new OperationResult(operationStatus: OperationStatusTypes.Failed, message: ex.Message);

            }
            DebugLogger.LogEnd(nameof(MongoVariantController), nameof(UpdateLinkComment));
            return result;
        }

        /// <summary>
        /// Updates Variant Information
        /// </summary>
        /// <param name="variant">Variant Object To Be Updated</param>
        /// <param name="collectionName">Collection Name</param>
        /// <returns>Operation Result</returns>
        public OperationResult UpdateVariantInfo(Variant variant, string collectionName)
        {
            DebugLogger.LogStart(nameof(MongoVariantController), nameof(UpdateVariantInfo));
            var result = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                var variantCollection = mMongoClient.GetDatabase(mDbName)
                     .GetCollection<Variant>(collectionName);
                // The match is on the document Id only, with no collection id or deletion check.
                // The whole stored document is replaced by the given object, so any field left
                // unset on it is overwritten.
                var filter = this.GetVariantUpdateFilter(variant.Id);
                // Acknowledgement alone decides success here too. An Id that matches no document
                // still reports Success, because ReplaceOne does not insert when nothing matches.
                if (variantCollection.ReplaceOne(filter, variant).IsAcknowledged)
                {
                    result = new OperationResult(OperationStatusTypes.Success);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                result = new OperationResult(operationStatus: OperationStatusTypes.Failed, message: ex.Message);

            }
            DebugLogger.LogEnd(nameof(MongoVariantController), nameof(UpdateVariantInfo));
            return result;
        }

        /// <summary>
        /// After a variant switch, the collection's live variant records of the switched-out work
        /// item name the replacement instead, as source and as target; false when the store did
        /// not take the change.
        /// </summary>
        public async Task<bool> UpdateContextWorkItemIdOnSwitch(TfsUserInfo userInfo, int variantToDelete, RevWorkItemInfo rplacementVariantInfo)
        {
            DebugLogger.LogStart(nameof(MongoVariantController), nameof(UpdateContextWorkItemIdOnSwitch));
            bool updated = false;
            try
            {
                // Like the group lookup, this always uses the fixed variant collection and not a
                // caller-supplied name.
                var variantCollection = mMongoClient.GetDatabase(mDbName).GetCollection<Variant>(Variant.COLLECTION_NAME);
                // Source-side records of the old work item take the replacement's id, revision and
                // update id together, so the three fields stay consistent. Only live records in
                // this collection id are touched.
                UpdateResult asSource = await variantCollection.UpdateManyAsync(GetSourceVariantFilter(variantToDelete, false), Builders<Variant>.Update
                    .Set(x => x.SourceWorkItem.WorkItemId, rplacementVariantInfo.WorkItemId).Set(x => x.SourceWorkItem.WorkItemRev, rplacementVariantInfo.WorkItemRev)
                    .Set(x => x.SourceWorkItem.WorkItemUpdateId, rplacementVariantInfo.WorkItemUpdateId));
                // Runs after the source-side update. The two updates are not atomic: if this call
                // throws, the source-side changes remain in place and the method returns false.
                UpdateResult asTarget = await variantCollection.UpdateManyAsync(GetTargetVariantFilter(variantToDelete, false), Builders<Variant>.Update
                    .Set(x => x.TargetWorkItem.WorkItemId, rplacementVariantInfo.WorkItemId).Set(x => x.TargetWorkItem.WorkItemRev, rplacementVariantInfo.WorkItemRev)
                    .Set(x => x.TargetWorkItem.WorkItemUpdateId, rplacementVariantInfo.WorkItemUpdateId));
                // True only when both writes were acknowledged. It does not depend on how many
                // records matched, so a switch with no existing links still returns true.
                updated = asSource.IsAcknowledged && asTarget.IsAcknowledged;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, an error here is only logged, and the caller sees it
                // just as a false result.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd(nameof(MongoVariantController), nameof(UpdateContextWorkItemIdOnSwitch));
            return updated;
        }
		#endregion

		#region Private Methods
		
		/// <summary>
		/// Builds the filter for records whose source work item has the given id. For example, (42,
		/// false) matches SourceWorkItem.WorkItemId 42 AND CollectionId equal to mCollectionId AND
		/// IsDeleted false.
		/// </summary>
		private FilterDefinition<Variant> GetSourceVariantFilter(int workItemId, bool isDeleted)
		{
			return Builders<Variant>.Filter.Eq(x => x.SourceWorkItem.WorkItemId, workItemId) & Builders<Variant>.Filter.Eq(y => y.CollectionId, mCollectionId) & Builders<Variant>.Filter.Eq(y => y.IsDeleted, isDeleted);
		}
		
		/// <summary>
		/// Mirrors the source filter on the target side. Every caller in this class passes false,
		/// so only live records are matched.
		/// </summary>
		private FilterDefinition<Variant> GetTargetVariantFilter(int workItemId, bool isDeleted)
		{
			return Builders<Variant>.Filter.Eq(x => x.TargetWorkItem.WorkItemId, workItemId) & Builders<Variant>.Filter.Eq(y => y.CollectionId, mCollectionId) & Builders<Variant>.Filter.Eq(y => y.IsDeleted, isDeleted);
		}
		
		/// <summary>
		/// Matches one group name within this collection id. Group names are compared exactly as
		/// stored.
		/// </summary>
		private FilterDefinition<Variant> GetVariantGroupFilter(string variantGroup, bool isDeleted)
		{
			return Builders<Variant>.Filter.Eq(x => x.VariantGroup, variantGroup) & Builders<Variant>.Filter.Eq(y => y.CollectionId, mCollectionId) & Builders<Variant>.Filter.Eq(y => y.IsDeleted, isDeleted);
		}

		/// <summary>
		/// Matches on the document Id alone, so a replace through this filter can reach a record of
		/// any collection id, including a soft-deleted one.
		/// </summary>
		private FilterDefinition<Variant> GetVariantUpdateFilter(string id)
		{
			return Builders<Variant>.Filter.Eq(x => x.Id, id);
		}
        
		#endregion
    }
}
