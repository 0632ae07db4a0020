/*
 * Stores objects of type T as files in MongoDB GridFS, keyed by an ObjectId derived from a
 * caller's Guid. AddFile binary-serializes the object and uploads the bytes under that id and a
 * file name. GetFile downloads the bytes for the same Guid and deserializes them through a binder
 * that admits only T, and DeleteFile removes the file by that id. Each method derives the id
 * afresh, so callers must pass the same Guid throughout.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.GridFS;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Integration.Mongo.Utility
{
    public class MongoGridFs<T>
    {
        private readonly IMongoDatabase _db;
        private readonly IGridFSBucket _gridFs;

        public MongoGridFs(IMongoDatabase db)
        {
            _db = db;
            // A bucket built with no options uses the driver's default bucket name in this
            // database.
            _gridFs = new GridFSBucket(_db);
        }

        public ObjectId AddFile(T obj, Guid fileId, string fileName)
        {
            ObjectId objectId=ObjectId.Empty;
            try
            {
                // The conversion sits inside the try, so its failure is rethrown the same way as
                // upload errors.
                objectId = fileId.AsObjectId();
                _gridFs.UploadFromBytes(objectId,fileName, ObjectToByteArray(obj));

                return objectId;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public T GetFile(Guid fileId)
        {
            try
            {
                // A Guid with no stored file makes the driver throw rather than return a default
                // T.
                return ByteArrayToObject(_gridFs.DownloadAsBytes(fileId.AsObjectId()));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void DeleteFile(Guid fileId)
        {
            try
            {
                var objectId = fileId.AsObjectId();
                _gridFs.Delete(objectId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private byte[] ObjectToByteArray(T obj)
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Being static, this turns downloaded bytes back into T without an instance; the bytes are
        /// copied into a fresh stream before reading.
        /// </summary>
        public static T ByteArrayToObject(byte[] arrBytes)
        {
            using (var memStream = new MemoryStream())
            {
                var binForm = new BinaryFormatter { Binder = new StoredTypeBinder() };
                memStream.Write(arrBytes, 0, arrBytes.Length);
                // After Write the position sits at the end, so without rewinding Deserialize would
                // find no data.
                memStream.Seek(0, SeekOrigin.Begin);
                var obj = (T)binForm.Deserialize(memStream);
                return obj;
            }
        }

        private MemoryStream SerializeToStream(T o)
        {
            var stream = new MemoryStream();
            var formatter = new BinaryFormatter();
            formatter.Serialize(stream, o);
            return stream;
        }

        private T DeserializeFromStream(MemoryStream stream)
        {
            var formatter = new BinaryFormatter { Binder = new StoredTypeBinder() };
            // The stream from SerializeToStream is left at its end, so it must be rewound before
            // reading.
            stream.Seek(0, SeekOrigin.Begin);
            var o = (T)formatter.Deserialize(stream);
            return o;
        }

        /// <summary>
        /// Admits only the stored type T, so bytes written as another type build no object.
        /// </summary>
        private sealed class StoredTypeBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the full type name is compared and the assembly name is ignored, so a
                // same-named T from another assembly also passes.
                if (typeName != typeof(T).FullName)
                {
                    throw new SerializationException("Unexpected stored type " + typeName);
                }
                return typeof(T);
            }
        }
    }
}
