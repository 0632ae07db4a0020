using System;
using System.Collections.Generic;
using System.Linq;
using Integration.Mongo.Utility;
using MongoDB.Driver;
using torneTo.Web.Common;

namespace Integration.Mongo.License
{
    /// <summary>
    /// Keeps the node-lock licence file's records (as read from the file, still encrypted) and the
    /// seats taken from a floating node-lock licence. It stores and reads only; the licence
    /// repository decides what the records allow.
    /// </summary>
    public class MongoLicenseController
    {
        private readonly IMongoCollection<NodeLockLicenseFile> mLicenseFiles;
        private readonly IMongoCollection<NodeLockFloatingInfo> mFloatingSeats;

        public MongoLicenseController()
        {
            IMongoDatabase database = MongoUtility.GetDatabase();
            mLicenseFiles = database.GetCollection<NodeLockLicenseFile>(NodeLockLicenseFile.COLLECTION_NAME);
            mFloatingSeats = database.GetCollection<NodeLockFloatingInfo>(NodeLockFloatingInfo.COLLECTION_NAME);
        }

        /// <summary>
        /// True when the named collection (licence file records or floating seats) holds any record.
        /// </summary>
        public bool IsLicenseModelExist(LicenseType licenseType, string collectionName)
        {
            return collectionName == NodeLockFloatingInfo.COLLECTION_NAME ? mFloatingSeats.CountDocuments(FilterDefinition<NodeLockFloatingInfo>.Empty) > 0
                : mLicenseFiles.CountDocuments(FilterDefinition<NodeLockLicenseFile>.Empty) > 0;
        }

        /// <summary>
        /// Adds licence file records (NodeLockLicenseFileCollection) or floating seats
        /// (NodeLockFloatingInfoCollection).
        /// </summary>
        public OperationResult AddLicenseInfo(LicenseType licenseType, object licenseInfos, string collectionName)
        {
            return MongoUtility.Run(() =>
            {
                if (licenseInfos is NodeLockFloatingInfoCollection seats)
                {
                    mFloatingSeats.InsertMany(seats);
                }
                else
                {
                    mLicenseFiles.InsertMany((IEnumerable<NodeLockLicenseFile>)licenseInfos);
                }
                return new OperationResult(OperationStatusTypes.Success);
            });
        }

        /// <summary>
        /// The first licence file record for NODELOCK; every floating seat for NODELOCK_FLOATING.
        /// </summary>
        public OperationResult GetLicenseInfo(LicenseType licenseType, string userName, string encryptedKey)
        {
            return MongoUtility.Run(() =>
            {
                if (licenseType == LicenseType.NODELOCK_FLOATING)
                {
                    var seats = new NodeLockFloatingInfoCollection();
                    seats.AddRange(mFloatingSeats.Find(FilterDefinition<NodeLockFloatingInfo>.Empty).ToList());
                    return new OperationResult(OperationStatusTypes.Success, (object)seats);
                }
                NodeLockLicenseFile licenseFile = mLicenseFiles.Find(FilterDefinition<NodeLockLicenseFile>.Empty).SortBy(f => f.SequenceId).FirstOrDefault();
                return licenseFile == null ? new OperationResult(OperationStatusTypes.Failed, "No licence record stored.") : new OperationResult(OperationStatusTypes.Success, (object)licenseFile);
            });
        }

        /// <summary>
        /// Removes the licence file records (NODELOCK) or all floating seats (NODELOCK_FLOATING).
        /// </summary>
        public OperationResult RemoveLicenseInfo(LicenseType licenseType, string userName)
        {
            return MongoUtility.Run(() =>
            {
                if (licenseType == LicenseType.NODELOCK_FLOATING)
                {
                    mFloatingSeats.DeleteMany(FilterDefinition<NodeLockFloatingInfo>.Empty);
                }
                else
                {
                    mLicenseFiles.DeleteMany(FilterDefinition<NodeLockLicenseFile>.Empty);
                }
                return new OperationResult(OperationStatusTypes.Success);
            });
        }

        /// <summary>
        /// Sets the instance count and access time of the user's seat.
        /// </summary>
        public OperationResult UpdateNLFloatingLicenseInfo(LicenseType licenseType, NodeLockFloatingInfo floatingInfo, string collectionName)
        {
            return MongoUtility.Run(() => mFloatingSeats.UpdateOne(s => s.UserName == floatingInfo.UserName, Builders<NodeLockFloatingInfo>.Update
                    .Set(s => s.UserInstances, floatingInfo.UserInstances).Set(s => s.LastAccessDateTime, floatingInfo.LastAccessDateTime)).MatchedCount > 0
                ? new OperationResult(OperationStatusTypes.Success) : new OperationResult(OperationStatusTypes.Failed, "No seat for the user."));
        }

        /// <summary>
        /// Gives back one instance of the user's seat; the seat is freed with its last instance.
        /// </summary>
        public OperationResult CheckOutNodeLockFloatingUser(string userName)
        {
            return MongoUtility.Run(() =>
            {
                string name = userName.ToLower();
                NodeLockFloatingInfo seat = mFloatingSeats.Find(s => s.UserName == name).FirstOrDefault();
                if (seat == null)
                {
                    return new OperationResult(OperationStatusTypes.Failed, "No seat for the user.");
                }
                if (seat.UserInstances > 1)
                {
                    mFloatingSeats.UpdateOne(s => s.UniqueId == seat.UniqueId, Builders<NodeLockFloatingInfo>.Update.Inc(s => s.UserInstances, -1));
                }
                else
                {
                    mFloatingSeats.DeleteOne(s => s.UniqueId == seat.UniqueId);
                }
                return new OperationResult(OperationStatusTypes.Success);
            });
        }

        /// <summary>
        /// Frees the seats not used for timeOut minutes; the Tag lists their user names.
        /// </summary>
        public OperationResult RemoveUsersFromNLFloatingList(string timeOut)
        {
            return MongoUtility.Run(() =>
            {
                DateTime limit = DateTime.UtcNow.AddMinutes(-Convert.ToDouble(timeOut));
                List<string> userNames = mFloatingSeats.Find(s => s.LastAccessDateTime < limit).ToList().Select(s => s.UserName).ToList();
                mFloatingSeats.DeleteMany(s => s.LastAccessDateTime < limit);
                return new OperationResult(OperationStatusTypes.Success, (object)userNames);
            });
        }

        public OperationResult GetNodeLockFloatingUsersList()
        {
            return GetLicenseInfo(LicenseType.NODELOCK_FLOATING, string.Empty, string.Empty);
        }

    }
}
