using System;
using Integration.Mongo.Utility;
using MongoDB.Driver;
using torneTo.Web.Common;

namespace Integration.Mongo.Users
{
    /// <summary>
    /// The program's own registered users (MrUser) and their stored credentials.
    /// </summary>
    public class MongoUsersController
    {
        /// <summary>
        /// The collection the user search of MongoSearchHelper reads and deletes in.
        /// </summary>
        internal const string COLLECTION_NAME = "AccountName";

        private readonly IMongoCollection<MrUser> mUsers;

        public MongoUsersController()
        {
            mUsers = MongoUtility.GetDatabase().GetCollection<MrUser>(COLLECTION_NAME);
        }

        public WAStatusCode SaveUser(MrUser mrUser)
        {
            mUsers.ReplaceOne(u => u.Id == mrUser.Id, mrUser, new ReplaceOptions { IsUpsert = true });
            return WAStatusCode.Success;
        }

        public MrUser GetMrRegisteredUser(string userId)
        {
            Guid id = new Guid(userId);
            return mUsers.Find(u => u.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// The user when the stored password equals the given one, else null.
        /// </summary>
        public MrUser ValidateUser(string userId, string password)
        {
            Guid id = new Guid(userId);
            return mUsers.Find(u => u.Id == id && u.Password == password).FirstOrDefault();
        }

        /// <summary>
        /// Blocks the user by dating the last credentials reset back to the start of time, so the
        /// password counts as expired until it is reset.
        /// </summary>
        public WAStatusCode BlockUserForInvalidAttempts(MrUser mrUser)
        {
            UpdateResult result = mUsers.UpdateOne(u => u.Id == mrUser.Id, Builders<MrUser>.Update.Set(u => u.CredentialsResetDate, DateTime.MinValue));
            return result.MatchedCount > 0 ? WAStatusCode.Success : WAStatusCode.UserNotExist;
        }

        public MrUser GetUserWithOldSHA256Authentication(string userId)
        {
            Guid id = new Guid(userId);
            return mUsers.Find(u => u.Id == id && u.EncryptionMethod == EnumEncryptionMethods.SHA256).FirstOrDefault();
        }
    }
}
