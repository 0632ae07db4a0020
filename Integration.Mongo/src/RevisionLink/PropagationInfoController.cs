using System;
using System.Collections.Generic;
using Integration.Mongo.Utility;
using MongoDB.Driver;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;

namespace Integration.Mongo.RevisionLink
{
    /// <summary>
    /// The changes made in version packages of one collection that are to be propagated to other
    /// packages (PropagationInfo collection).
    /// </summary>
    public class PropagationInfoController
    {
        private readonly TfsUserInfo mUserInfo;
        private readonly string mCollectionId;
        private readonly IMongoCollection<PropagationInfo> mPropagationInfos;

        public PropagationInfoController(TfsUserInfo userInfo, Guid collectionId)
        {
            mUserInfo = userInfo;
            mCollectionId = collectionId.ToString();
            mPropagationInfos = MongoUtility.GetDatabase().GetCollection<PropagationInfo>(PropagationInfo.COLLECTION_NAME);
        }

        /// <summary>
        /// Stores the propagation infos, each under a new id in the collection; the Tag is the list.
        /// </summary>
        public OperationResult Create(List<PropagationInfo> propagationInfos)
        {
            return MongoUtility.Run(() =>
            {
                foreach (PropagationInfo info in propagationInfos)
                {
                    info.Id = Guid.NewGuid().ToString();
                    info.CollectionId = mCollectionId;
                    info.AddedBy = mUserInfo == null ? string.Empty : mUserInfo.AccountName;
                    info.AddedDateUtc = DateTime.UtcNow;
                }
                mPropagationInfos.InsertMany(propagationInfos);
                return new OperationResult(OperationStatusTypes.Success, propagationInfos);
            });
        }
    }
}
