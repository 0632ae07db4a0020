using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Integration.Mongo.SourceControl;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Driver;
using torneTo.Web.Common;

namespace Integration.Mongo.Utility
{
    /// <summary>
    /// Connection settings of the program's MongoDB store, and the one place where Mongo access
    /// starts: the first use registers the legacy C# Guid representation that the [BsonId] Guid
    /// classes rely on.
    /// </summary>
    public static class MongoUtility
    {
        /// <summary>
        /// MongoDB connection string: the MongoDB.ConnectionString app setting, else the
        /// MONGODB_CONNECTION_STRING environment variable.
        /// </summary>
        public static readonly string MONGODB_CONNECTION_STRING = ConfigurationManager.AppSettings["MongoDB.ConnectionString"]
            ?? Environment.GetEnvironmentVariable("MONGODB_CONNECTION_STRING") ?? string.Empty;

        public static readonly string DB_NAME = ConfigurationManager.AppSettings["MongoDB.DBName"]
            ?? Environment.GetEnvironmentVariable("MONGODB_DBNAME") ?? "MRtorneTo001";

        private static readonly object LOCK_CLIENT = new object();
        private static MongoClient mClient;

        static MongoUtility()
        {
            try
            {
                BsonSerializer.TryRegisterSerializer(new GuidSerializer(GuidRepresentation.CSharpLegacy));
            }
            catch (BsonSerializationException ex)
            {
                // Something serialized a Guid before Mongo access started, so the default
                // serializer is already fixed for this process.
                torneTo.Web.Common.DebugLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Runs the static constructor, so the Guid serializer is registered before any class map.
        /// </summary>
        public static void RegisterGuidSerializer() { }

        /// <summary>
        /// One client per process: the driver pools its connections inside it.
        /// </summary>
        public static IMongoDatabase GetDatabase()
        {
            lock (LOCK_CLIENT)
            {
                if (mClient == null)
                {
                    mClient = new MongoClient(MONGODB_CONNECTION_STRING);
                }
            }
            return mClient.GetDatabase(DB_NAME);
        }

        /// <summary>
        /// "$/" followed by the names of the folders from the root down to the file.
        /// </summary>
        public static string GetServerFilePath(File file)
        {
            var folders = GetDatabase().GetCollection<Folder>(Folder.COLLECTION_NAME);
            return GetServerFolderPath(folders, file.ParentFolderId) + "/" + file.Name;
        }

        public static Dictionary<Guid, string> GetServerFilePath(List<File> files)
        {
            var folders = GetDatabase().GetCollection<Folder>(Folder.COLLECTION_NAME);
            var paths = new Dictionary<Guid, string>();
            foreach (File file in files)
            {
                paths[file.FileId] = GetServerFolderPath(folders, file.ParentFolderId) + "/" + file.Name;
            }
            return paths;
        }

        internal static string GetServerFolderPath(IMongoCollection<Folder> folders, Guid folderId)
        {
            var names = new List<string>();
            while (folderId != Guid.Empty)
            {
                Folder folder = folders.Find(Builders<Folder>.Filter.Eq(f => f.FolderId, folderId)).FirstOrDefault();
                if (folder == null)
                {
                    break;
                }
                names.Insert(0, folder.Name);
                folderId = folder.ParentFolderId;
            }
            return "$/" + string.Join("/", names);
        }

        /// <summary>
        /// Runs a controller operation; an exception is logged and answered as a failed result that carries it.
        /// </summary>
        internal static OperationResult Run(Func<OperationResult> action)
        {
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                return new OperationResult(OperationStatusTypes.Failed, null, ex);
            }
        }
    }

    public static class GuidExtensions
    {
        /// <summary>
        /// The first twelve bytes of the Guid as an ObjectId, so a Guid-keyed object has a fixed
        /// GridFS id.
        /// </summary>
        public static ObjectId AsObjectId(this Guid guid)
        {
            return new ObjectId(guid.ToByteArray().Take(12).ToArray());
        }
    }
}
