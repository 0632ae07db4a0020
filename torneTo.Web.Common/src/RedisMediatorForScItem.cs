/*
 * Keeps a tree of source-control item metadata as one JSON string in Redis and edits it in place
 * for add, rename, delete, update, move and copy requests. Each edit method takes a shared
 * in-process lock and loads the string stored under the model's RedisScItemsKey. It deserializes
 * that string, or starts from an empty ScItemCollection when nothing is stored, and applies one
 * ScItemCollection operation. The whole collection is written back with a seven-day duration only
 * when that operation reports success. Rename, move and copy also hand a path map from the
 * collection to RedisMediatorForCheckOutItem so checkout records follow the changed paths, and
 * folder deletes are refused while a checkout record lies inside the folder. The get, set and
 * existence-check methods use the same key without the lock.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Web;
using System.Net;

namespace torneTo.Web.Common
{
    /// <summary>
    /// All members are static, so every caller in the process shares one lock and one cache
    /// duration.
    /// </summary>
    public class RedisMediatorForScItem
    {
        /// <summary>
        /// Passed to RedisHelper.SaveInCache on every write of the collection, including the write
        /// in SetRedisScItemInfoCollection.
        /// </summary>
        private static TimeSpan cacheDuration = TimeSpan.FromDays(7);
        /// <summary>
        /// Guards each load-modify-save sequence of the edit methods. Without it, two threads of
        /// this process could load the same JSON, and the later save would drop the other thread's
        /// change. It is a plain monitor, so it orders only threads within this process, and it
        /// stays held while checkout records are updated.
        /// </summary>
        private static readonly object scItemCollectionLock = new object();
        /// <summary>
        /// Adds ScItemMetaFileInfo under ParentServerPath. Returns Success only when
        /// AddScItemToParent returns true and the save has finished. Any exception, including one
        /// from Redis or from deserialization, is logged and the method returns Failed with no
        /// message.
        /// </summary>
        public static OperationResult AddRedisScItemInfo(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                lock (scItemCollectionLock)
                {
                // Load ScItemCollection from Redis as a Json serialized string
                ScItemCollection scItemCollection = new ScItemCollection();
                // An absent key or an empty string is treated as an empty tree, so the first add
                // to a new key creates the stored value.
                string scItemCollectionAsJsonString = RedisHelper.LoadFromCache(scItemDirectoryUpdationModel.RedisScItemsKey);
                // TypeNameHandling.Auto writes a type name into the JSON for any value whose
                // runtime type differs from its declared type, and uses that name when reading, so
                // derived item types survive the round trip. Reads and writes of this key must use
                // the same setting, or such values come back as their declared type. Indented only
                // changes the layout of the stored string.
                var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto,
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };

                // Change above Json string to ScItemCollection (Deserialization)
                if (!string.IsNullOrEmpty(scItemCollectionAsJsonString))
                {
                    // Malformed or mismatched JSON throws here. The catch below turns that into a
                    // Failed result, and the stored value is left as it was.
                    scItemCollection = Newtonsoft.Json.JsonConvert.DeserializeObject<ScItemCollection>(scItemCollectionAsJsonString, jsonSerializerSettings);
                }

                // Add ScItemMetaFileInfo to ScItemCollection
                if (scItemCollection.AddScItemToParent(scItemDirectoryUpdationModel.ScItemMetaFileInfo, scItemDirectoryUpdationModel.ParentServerPath))
                {
                    // Update Redis string for scItemCollection
                    scItemCollectionAsJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(scItemCollection, jsonSerializerSettings);
                    // The whole collection is rewritten, not just the added item, so the saved
                    // string reflects every change made while the lock was held.
                    RedisHelper.SaveInCache(scItemDirectoryUpdationModel.RedisScItemsKey, scItemCollectionAsJsonString, cacheDuration);

                    // Success is assigned only after SaveInCache returns, so an exception from the
                    // save still leaves the Failed result.
                    operationResult = new OperationResult(OperationStatusTypes.Success);
                }
                }
            }
            catch (Exception exc)
            {
                // Only the add method logs the exception; the other edit methods return without
                // logging.
                DebugLogger.LogError(exc);
            }

            return operationResult;
        }

        /// <summary>
        /// Renames the item at RelServerPath under ParentServerPath, passing WithWorkItemId through
        /// to ScItemCollection.RenameScItem. On success the result carries the Tag from
        /// RenameScItem and ResourceRenameSuccess as its message. On a reported failure it stays
        /// Failed with ResourceRenameFailed.
        /// </summary>
        public static OperationResult RenameRedisScItemInfo(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                lock (scItemCollectionLock)
                {
                // Load ScItemCollection from Redis as a Json serialized string
                ScItemCollection scItemCollection = new ScItemCollection();
                string scItemCollectionAsJsonString = RedisHelper.LoadFromCache(scItemDirectoryUpdationModel.RedisScItemsKey);
                var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto,
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };

                // Change above Json string to ScItemCollection (Deserialization)
                if (!string.IsNullOrEmpty(scItemCollectionAsJsonString))
                {
                    scItemCollection = Newtonsoft.Json.JsonConvert.DeserializeObject<ScItemCollection>(scItemCollectionAsJsonString, jsonSerializerSettings);
                }
                // RenameScItem fills this through ref with string pairs for the affected paths. It
                // starts empty, so a rename that produces no pairs skips the checkout update.
                Dictionary<string, string> scItemFileCollection = new Dictionary<string, string>();
                // Rename ScItemMetaFileInfo in ScItemCollection
                OperationResult renameScItemResult = scItemCollection.RenameScItem(scItemDirectoryUpdationModel.ScItemMetaFileInfo, scItemDirectoryUpdationModel.RelServerPath, scItemDirectoryUpdationModel.ParentServerPath, scItemDirectoryUpdationModel.WithWorkItemId, ref scItemFileCollection);
                // Only the status is checked; any message from RenameScItem is not copied into the
                // returned result.
                if (renameScItemResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // Update Redis string for scItemCollection
                    scItemCollectionAsJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(scItemCollection, jsonSerializerSettings);
                    RedisHelper.SaveInCache(scItemDirectoryUpdationModel.RedisScItemsKey, scItemCollectionAsJsonString, cacheDuration);
                    // The Redis value is already saved at this point. If the checkout update below
                    // throws a non-web exception, the catch returns this Success result, and the
                    // renamed tree stays stored.
                    operationResult = new OperationResult(OperationStatusTypes.Success, renameScItemResult.Tag)
                    {
                        Message = WAStatusCode.ResourceRenameSuccess.ToString()
                    };

                    // The null test covers RenameScItem replacing the dictionary through its ref
                    // parameter.
                    if (scItemFileCollection != null && scItemFileCollection.Count > 0)
                    {
                        var checkOutFileUpdationModel = new CheckOutFileUpdationModel
                        {
                            TFSProjectUri = scItemDirectoryUpdationModel.TFSProjectUri,
                            TeamName = scItemDirectoryUpdationModel.TeamName,
                            GitRepoName = scItemDirectoryUpdationModel.GitRepoName
                        };
                        // Checkout records are found by project URI, team name and Git repository
                        // name, so those three values are copied from the request.
                        CheckOutItemInfoCollection checkOutItemInfoCollection = RedisMediatorForCheckOutItem.GetCheckOutFileInfoCollection(checkOutFileUpdationModel);

                        // Receives the loaded checkout records, the path map and
                        // SourceControlPath, and runs while scItemCollectionLock is still held.
                        RedisMediatorForCheckOutItem.UpdateCheckOutFileInfoCollection(checkOutFileUpdationModel, checkOutItemInfoCollection, scItemFileCollection, scItemDirectoryUpdationModel.SourceControlPath);
                    }
                }
                else
                {
                    // The message goes on the original Failed result, so the caller sees Failed
                    // with ResourceRenameFailed.
                    operationResult.Message = WAStatusCode.ResourceRenameFailed.ToString();
                }
                }
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                // Web faults pass to the caller unchanged, so their status code and HTTP status
                // reach the client.
                throw;
            }
            catch (Exception)
            {
                // Any other exception returns whatever operationResult holds at that moment. It is
                // Failed if the exception came before the save, and Success if it came during the
                // checkout update.
                return operationResult;
            }

            return operationResult;
        }

        /// <summary>
        /// Soft-deletes the item at RelServerPath. For a folder, it first throws a web fault when
        /// any checkout record sits inside the folder. Otherwise it loads the tree, calls
        /// DeleteScItem, and saves only when that call returns true. Results carry
        /// ResourceSoftDeleteSuccess or ResourceSoftDeleteFailed as their message.
        /// </summary>
        public static OperationResult DeleteRedisScItemInfo(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                lock (scItemCollectionLock)
                {
                // The checkout check runs before the tree is loaded, so a refused delete reads
                // nothing else from Redis and writes nothing.
                if (scItemDirectoryUpdationModel.ScItemMetaFileInfo.IsFolder)
                {
                    var checkOutFileUpdationModel = new CheckOutFileUpdationModel
                    {
                        TFSProjectUri = scItemDirectoryUpdationModel.TFSProjectUri,
                        TeamName = scItemDirectoryUpdationModel.TeamName,
                        GitRepoName = scItemDirectoryUpdationModel.GitRepoName
                    };
                    var savedCheckOutItemInfos = RedisMediatorForCheckOutItem.GetCheckOutFileInfoCollection(checkOutFileUpdationModel);
                    foreach (var item in savedCheckOutItemInfos)
                    {
                        var currentPath = scItemDirectoryUpdationModel.RelServerPath;
                        // Checkout paths include the source-control root, so the root is prefixed
                        // to the relative path before comparing. Example: SourceControlPath "$/P"
                        // and RelServerPath "/docs" give "$/P/docs".
                        var completeCurrentPath = scItemDirectoryUpdationModel.SourceControlPath + currentPath;
                        var completeResourceParentPath = item.RelServerPath;
                        // The part from the last slash onward is cut off, leaving the parent
                        // folder of the checked-out file. Example: "$/P/docs/a/b.txt" becomes
                        // "$/P/docs/a". A path with no slash gives -1, Remove then throws
                        // ArgumentOutOfRangeException, and the general catch returns Failed with
                        // ResourceSoftDeleteFailed.
                        var lastIndex = completeResourceParentPath.LastIndexOf('/');
                        var resourcePath = completeResourceParentPath.Remove(lastIndex);
                        // Contains is a substring test, not a prefix test. "$/P/docs/a" matches
                        // "$/P/docs", and so does "$/P/docs2". A file directly inside the folder
                        // also matches, because its parent equals the folder path.
                        if (resourcePath.Contains(completeCurrentPath))
                        {
                            // Thrown inside the lock and the try block. The WebFaultException
                            // catch rethrows it, so the caller gets the ResourceSoftDeleteCheckOut
                            // status with HTTP 500, and the lock is released as the exception
                            // leaves the lock block.
                            throw new WebFaultException<ExceptionDetails>(
                                new ExceptionDetails
                                {
                                    Status = (int)WAStatusCode.ResourceSoftDeleteCheckOut
                                }
                            , HttpStatusCode.InternalServerError);
                        }
                    }
                }

                // Load ScItemCollection from Redis as a Json serialized string
                ScItemCollection scItemCollection = new ScItemCollection();
                // When nothing is stored, the tree is empty, and DeleteScItem's return value on
                // that empty tree decides the result.
                string scItemCollectionAsJsonString = RedisHelper.LoadFromCache(scItemDirectoryUpdationModel.RedisScItemsKey);
                var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto,
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };

                // Change above Json string to ScItemCollection (Deserialization)
                if (!string.IsNullOrEmpty(scItemCollectionAsJsonString))
                {
                    scItemCollection = Newtonsoft.Json.JsonConvert.DeserializeObject<ScItemCollection>(scItemCollectionAsJsonString, jsonSerializerSettings);
                }

                // Remove ScItemMetaFileInfo from ScItemCollection
                if (scItemCollection.DeleteScItem(scItemDirectoryUpdationModel.ScItemMetaFileInfo, scItemDirectoryUpdationModel.RelServerPath))
                {
                    // Update Redis string for scItemCollection
                    scItemCollectionAsJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(scItemCollection, jsonSerializerSettings);
                    RedisHelper.SaveInCache(scItemDirectoryUpdationModel.RedisScItemsKey, scItemCollectionAsJsonString, cacheDuration);

                    // Message holds the enum member's name as text, produced by ToString, rather
                    // than its number.
                    operationResult = new OperationResult(OperationStatusTypes.Success)
                    {
                        Message = WAStatusCode.ResourceSoftDeleteSuccess.ToString()
                    };
                }
                else
                {
                    // A false return from DeleteScItem leaves the stored value unchanged.
                    operationResult.Message = WAStatusCode.ResourceSoftDeleteFailed.ToString();
                }
                }
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                throw;
            }
            catch (Exception)
            {
                // Non-web exceptions, including a failed load, deserialization or save, also
                // report ResourceSoftDeleteFailed.
                operationResult.Message = WAStatusCode.ResourceSoftDeleteFailed.ToString();
                return operationResult;
            }
            return operationResult;
        }

        /// <summary>
        /// Replaces the stored metadata of an item with ScItemMetaFileInfo, locating it by the
        /// RelServerPath inside that object rather than the model's own RelServerPath. Returns
        /// Success after the save, and Failed with no message when UpdateScItem returns false.
        /// </summary>
        public static OperationResult UpdateRedisScItemInfo(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                lock (scItemCollectionLock)
                {
                // Load ScItemCollection from Redis as a Json serialized string
                ScItemCollection scItemCollection = new ScItemCollection();
                string scItemCollectionAsJsonString = RedisHelper.LoadFromCache(scItemDirectoryUpdationModel.RedisScItemsKey);
                var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto,
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };

                // Change above Json string to ScItemCollection (Deserialization)
                if (!string.IsNullOrEmpty(scItemCollectionAsJsonString))
                {
                    scItemCollection = Newtonsoft.Json.JsonConvert.DeserializeObject<ScItemCollection>(scItemCollectionAsJsonString, jsonSerializerSettings);
                }

                // Update ScItemMetaFileInfo in ScItemCollection
                if (scItemCollection.UpdateScItem(scItemDirectoryUpdationModel.ScItemMetaFileInfo, scItemDirectoryUpdationModel.ScItemMetaFileInfo.RelServerPath))
                {
                    // Update Redis string for scItemCollection
                    scItemCollectionAsJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(scItemCollection, jsonSerializerSettings);
                    RedisHelper.SaveInCache(scItemDirectoryUpdationModel.RedisScItemsKey, scItemCollectionAsJsonString, cacheDuration);

                    // Unlike the rename, move and copy results, this success result has no message
                    // or tag.
                    operationResult = new OperationResult(OperationStatusTypes.Success);
                }
                }
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                throw;
            }
            catch (Exception)
            {
                // The code set on an exception here is ResourceSoftDeleteFailed, the same code the
                // delete method reports.
                operationResult.Message = WAStatusCode.ResourceSoftDeleteFailed.ToString();
                return operationResult;
            }
            return operationResult;
        }

        /// <summary>
        /// Moves the item at RelServerPath under ParentServerPath through
        /// ScItemCollection.MoveScItem, following the same steps as rename. It saves on success,
        /// returns the move's Tag with ResourceMoveItemSuccess, and then updates checkout records
        /// from the path map. A reported failure returns Failed with ResourceMoveItemFailed.
        /// </summary>
        public static OperationResult MoveItemRedisScItemInfo(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                lock (scItemCollectionLock)
                {
                // Load ScItemCollection from Redis as a Json serialized string
                ScItemCollection scItemCollection = new ScItemCollection();
                string scItemCollectionAsJsonString = RedisHelper.LoadFromCache(scItemDirectoryUpdationModel.RedisScItemsKey);
                var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto,
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };

                // Change above Json string to ScItemCollection (Deserialization)
                if (!string.IsNullOrEmpty(scItemCollectionAsJsonString))
                {
                    scItemCollection = Newtonsoft.Json.JsonConvert.DeserializeObject<ScItemCollection>(scItemCollectionAsJsonString, jsonSerializerSettings);
                }
                // MoveScItem fills this through ref; it stays empty when no path pairs are
                // produced, and the checkout update is then skipped.
                Dictionary<string, string> scItemFileCollection = new Dictionary<string, string>();
                // Move ScItemMetaFileInfo from ScItemCollection
                OperationResult moveScItemResult = scItemCollection.MoveScItem(scItemDirectoryUpdationModel.ScItemMetaFileInfo, scItemDirectoryUpdationModel.RelServerPath, scItemDirectoryUpdationModel.ParentServerPath, scItemDirectoryUpdationModel.WithWorkItemId, ref scItemFileCollection);
                if (moveScItemResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // Update Redis string for scItemCollection
                    scItemCollectionAsJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(scItemCollection, jsonSerializerSettings);
                    RedisHelper.SaveInCache(scItemDirectoryUpdationModel.RedisScItemsKey, scItemCollectionAsJsonString, cacheDuration);
                    // Saved before the checkout update, so a later non-web exception returns this
                    // Success result.
                    operationResult = new OperationResult(OperationStatusTypes.Success, moveScItemResult.Tag)
                    {
                        Message = WAStatusCode.ResourceMoveItemSuccess.ToString()
                    };

                    if (scItemFileCollection != null && scItemFileCollection.Count > 0)
                    {
                        var checkOutFileUpdationModel = new CheckOutFileUpdationModel
                        {
                            TFSProjectUri = scItemDirectoryUpdationModel.TFSProjectUri,
                            TeamName = scItemDirectoryUpdationModel.TeamName,
                            GitRepoName = scItemDirectoryUpdationModel.GitRepoName
                        };
                        CheckOutItemInfoCollection checkOutItemInfoCollection = RedisMediatorForCheckOutItem.GetCheckOutFileInfoCollection(checkOutFileUpdationModel);

                        // Same checkout lookup and update as in rename, still under
                        // scItemCollectionLock.
                        RedisMediatorForCheckOutItem.UpdateCheckOutFileInfoCollection(checkOutFileUpdationModel, checkOutItemInfoCollection, scItemFileCollection, scItemDirectoryUpdationModel.SourceControlPath);
                    }
                }
                else
                {
                    operationResult.Message = WAStatusCode.ResourceMoveItemFailed.ToString();
                }
                }
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                throw;
            }
            catch (Exception)
            {
                // Other exceptions are swallowed without logging. The result is Failed unless the
                // save had already succeeded.
                return operationResult;
            }

            return operationResult;
        }

        /// <summary>
        /// Copies the item at RelServerPath under ParentServerPath with CopyScIteminRedis,
        /// following the rename steps. It saves on success, returns the copy's Tag with
        /// ResourceCopyItemSuccess, and then passes the filled path map and SourceControlPath to
        /// the checkout update. A reported failure returns Failed with ResourceCopyItemFailed.
        /// </summary>
        public static OperationResult CopyItemRedisScItemInfo(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                lock (scItemCollectionLock)
                {
                // Load ScItemCollection from Redis as a Json serialized string
                ScItemCollection scItemCollection = new ScItemCollection();
                string scItemCollectionAsJsonString = RedisHelper.LoadFromCache(scItemDirectoryUpdationModel.RedisScItemsKey);
                var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto,
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };

                // Change above Json string to ScItemCollection (Deserialization)
                if (!string.IsNullOrEmpty(scItemCollectionAsJsonString))
                {
                    scItemCollection = Newtonsoft.Json.JsonConvert.DeserializeObject<ScItemCollection>(scItemCollectionAsJsonString, jsonSerializerSettings);
                }
                // CopyScIteminRedis fills this through ref; an empty map skips the checkout
                // update.
                Dictionary<string, string> scItemFileCollection = new Dictionary<string, string>();
                // Copy ScItemMetaFileInfo within ScItemCollection
                OperationResult copyScItemResult = scItemCollection.CopyScIteminRedis(scItemDirectoryUpdationModel.ScItemMetaFileInfo, scItemDirectoryUpdationModel.RelServerPath, scItemDirectoryUpdationModel.ParentServerPath, scItemDirectoryUpdationModel.WithWorkItemId, ref scItemFileCollection);
                if (copyScItemResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // Update Redis string for scItemCollection
                    scItemCollectionAsJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(scItemCollection, jsonSerializerSettings);
                    RedisHelper.SaveInCache(scItemDirectoryUpdationModel.RedisScItemsKey, scItemCollectionAsJsonString, cacheDuration);
                    operationResult = new OperationResult(OperationStatusTypes.Success, copyScItemResult.Tag)
                    {
                        Message = WAStatusCode.ResourceCopyItemSuccess.ToString()
                    };

                    if (scItemFileCollection != null && scItemFileCollection.Count > 0)
                    {
                        var checkOutFileUpdationModel = new CheckOutFileUpdationModel
                        {
                            TFSProjectUri = scItemDirectoryUpdationModel.TFSProjectUri,
                            TeamName = scItemDirectoryUpdationModel.TeamName,
                            GitRepoName = scItemDirectoryUpdationModel.GitRepoName
                        };
                        CheckOutItemInfoCollection checkOutItemInfoCollection = RedisMediatorForCheckOutItem.GetCheckOutFileInfoCollection(checkOutFileUpdationModel);

                        // The copied tree is already saved by the time this runs.
                        RedisMediatorForCheckOutItem.UpdateCheckOutFileInfoCollection(checkOutFileUpdationModel, checkOutItemInfoCollection, scItemFileCollection, scItemDirectoryUpdationModel.SourceControlPath);
                    }
                }
                else
                {
                    operationResult.Message = WAStatusCode.ResourceCopyItemFailed.ToString();
                }
                }
            }
            catch (WebFaultException<ExceptionDetails>)
            {
                throw;
            }
            catch (Exception)
            {
                // As in move, there is no logging, and the result is returned as it stood.
                return operationResult;
            }

            return operationResult;
        }

        /// <summary>
        /// Returns the stored tree for the key, or null when nothing or an empty string is stored;
        /// the edit methods instead start from an empty collection. It takes no lock and has no try
        /// block, so Redis and JSON exceptions reach the caller.
        /// </summary>
        public static ScItemCollection GetRedisScItemInfoCollection(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            ScItemCollection scItemCollection = null;
            if(!string.IsNullOrEmpty(scItemDirectoryUpdationModel.RedisScItemsKey))
            {
                // The key is logged only when it is non-empty; the load below runs either way.
                DebugLogger.LogInfo("****RedisScItemsKey: " + scItemDirectoryUpdationModel.RedisScItemsKey);
            }
            string scItemCollectionAsJsonString = RedisHelper.LoadFromCache(scItemDirectoryUpdationModel.RedisScItemsKey);
            if (!string.IsNullOrEmpty(scItemCollectionAsJsonString))
            {
                var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto,
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };
                // Uses the same type-name settings as the writers, so derived item types are
                // restored.
                scItemCollection = Newtonsoft.Json.JsonConvert.DeserializeObject<ScItemCollection>(scItemCollectionAsJsonString, jsonSerializerSettings);
            }
            return scItemCollection;
        }

        /// <summary>
        /// Serializes the given collection and overwrites the whole value under RedisScItemsKey
        /// with the seven-day duration. It takes no lock, so this write is not ordered against the
        /// edit methods. It returns Success once SaveInCache returns, and any exception propagates
        /// to the caller.
        /// </summary>
        public static OperationResult SetRedisScItemInfoCollection(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel, ScItemCollection scItemCollection)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
            {
                TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto,
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
            // Json.NET serializes a null collection as the text null, which the get method reads
            // back as null.
            string scItemCollectionAsJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(scItemCollection, jsonSerializerSettings);
            RedisHelper.SaveInCache(scItemDirectoryUpdationModel.RedisScItemsKey, scItemCollectionAsJsonString, cacheDuration);
            return new OperationResult(OperationStatusTypes.Success);

        }

        /// <summary>
        /// Loads the tree the same way as the edit methods, but without the lock, and returns the
        /// OperationResult from IsScItemExists for ScItemMetaFileInfo under ParentServerPath
        /// unchanged. When nothing is stored, the check runs on an empty collection.
        /// </summary>
        public static OperationResult IsRedisScItemAlreadyExist(ScItemDirectoryUpdationModel scItemDirectoryUpdationModel)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                // Load ScItemCollection from Redis as a Json serialized string
                ScItemCollection scItemCollection = new ScItemCollection();
                string scItemCollectionAsJsonString = RedisHelper.LoadFromCache(scItemDirectoryUpdationModel.RedisScItemsKey);
                var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto,
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };

                // Change above Json string to ScItemCollection (Deserialization)
                if (!string.IsNullOrEmpty(scItemCollectionAsJsonString))
                {
                    scItemCollection = Newtonsoft.Json.JsonConvert.DeserializeObject<ScItemCollection>(scItemCollectionAsJsonString, jsonSerializerSettings);
                }

                // Check whether ScItemMetaFileInfo exists in ScItemCollection
                operationResult = scItemCollection.IsScItemExists(scItemDirectoryUpdationModel.ScItemMetaFileInfo, scItemDirectoryUpdationModel.ParentServerPath);
            }
            catch (Exception)
            {
                // An exception during the load, deserialization or check gives the initial Failed
                // result with no message.
                return operationResult;
            }
            return operationResult;
        }
    }
}
