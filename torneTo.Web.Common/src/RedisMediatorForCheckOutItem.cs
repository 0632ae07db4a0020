/*
 * Keeps a list of checked-out items as JSON under one Redis key per model, and adds, removes or
 * renames entries in it. Each write method takes a shared static lock, loads or receives the
 * collection, changes it in memory, then serializes the whole list back over the same key.
 * GetCheckOutFileInfoCollection is the common reader, and the add and remove methods call it
 * inside the lock so the read-modify-write steps do not interleave between threads of this
 * process. Every public method returns an OperationResult that starts as Failed and is replaced
 * only on the success path.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTo.Web.Common
{
    public class RedisMediatorForCheckOutItem
    {
        /// <summary>
        /// One lock object for all keys, so writes to different users' keys also wait on each
        /// other; being static, it orders threads only within this process.
        /// </summary>
        private static readonly object lockForCheckOutCollection = new object();
        /// <summary>
        /// The same duration is handed to every SaveInCache call below.
        /// </summary>
        private static TimeSpan cacheDuration = TimeSpan.MaxValue;

        /// <summary>
        /// Appends the model's CheckOutItemInfo to the stored list and rewrites the key, returning
        /// Success only when SaveInCache reports true.
        /// </summary>
        public static OperationResult AddRedisCheckOutFileInfo(CheckOutFileUpdationModel checkOutFileUpdationModel)
        {
            DebugLogger.LogInfo("RedisMediatorForCheckOutItem:AddRedisCheckOutFileInfo::Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                lock (lockForCheckOutCollection)
                {
                    // If this returns null (key present but empty, or a load error), the Add below
                    // throws, the catch logs it, and the result stays Failed.
                    CheckOutItemInfoCollection checkOutItemInfoCollection = GetCheckOutFileInfoCollection(checkOutFileUpdationModel);
                    // TypeNameHandling.Auto writes a type name only where the runtime type differs
                    // from the declared one, so subclasses survive the round trip; the reader uses
                    // the same setting to restore them.
                    var jsonSerializerSettings = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Auto,
                        Formatting = Formatting.Indented
                    };

                    // No duplicate check is made, so adding the same path twice stores two
                    // entries.
                    checkOutItemInfoCollection.Add(checkOutFileUpdationModel.CheckOutItemInfo);
                    string checkoutCosJsonString = JsonConvert.SerializeObject(checkOutItemInfoCollection, jsonSerializerSettings);
                    var SaveInCacheSuccess = RedisHelper.SaveInCache(checkOutFileUpdationModel.RedisCheckOutItemInfosKey , checkoutCosJsonString,cacheDuration);
                    if (SaveInCacheSuccess)
                    {
                        DebugLogger.LogInfo("RedisMediatorForCheckOutItem:AddRedisCheckOutFileInfo::Save successfully");
                        operationResult = new OperationResult(OperationStatusTypes.Success);
                    }

                }
            }
            catch (Exception exc)
            {
                DebugLogger.LogError(exc, "RedisMediatorForCheckOutItem:AddRedisCheckOutFileInfo::End with exception");
                return operationResult;
            }

            DebugLogger.LogInfo("RedisMediatorForCheckOutItem:AddRedisCheckOutFileInfo::End");
            return operationResult;
        }

        /// <summary>
        /// Reads the list for the model's key, with three outcomes: a missing key gives a new empty
        /// collection, a present key with a null or empty value gives null, and a present key with
        /// JSON gives the deserialized list. Any exception is logged and returns the value built so
        /// far, which is null since deserialization is the last step that can throw.
        /// </summary>
        public static CheckOutItemInfoCollection GetCheckOutFileInfoCollection(CheckOutFileUpdationModel checkOutFileUpdationModel)
        {
            CheckOutItemInfoCollection checkOutItemInfoCollection = null;
            try
            {
                if (RedisHelper.KeyExist(checkOutFileUpdationModel.RedisCheckOutItemInfosKey))
                {
                    var checkOutFilesJsonString = RedisHelper.LoadFromCache(checkOutFileUpdationModel.RedisCheckOutItemInfosKey);
                    if (!string.IsNullOrEmpty(checkOutFilesJsonString))
                    {
                        var jsonSerializerSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, Formatting = Formatting.Indented };
                        // A stored JSON literal null also deserializes to null here, which the
                        // check below logs.
                        checkOutItemInfoCollection = JsonConvert.DeserializeObject<CheckOutItemInfoCollection>(checkOutFilesJsonString, jsonSerializerSettings);
                    }
                    else
                        DebugLogger.LogInfo("RedisMediatorForCheckOutItem:GetCheckOutFileInfoCollection::CheckOutFilesJsonString is null");
                }
                else
                {
                    checkOutItemInfoCollection = new CheckOutItemInfoCollection();
                    DebugLogger.LogInfo("RedisMediatorForCheckOutItem:GetCheckOutFileInfoCollection::Key not exist = " + checkOutFileUpdationModel.RedisCheckOutItemInfosKey);
                }
            }
            catch (Exception exc)
            {
                DebugLogger.LogError(exc, "RedisMediatorForCheckOutItem:GetCheckOutFileInfoCollection::End with exception");
                return checkOutItemInfoCollection;
            }
            if(checkOutItemInfoCollection == null)
                DebugLogger.LogInfo("RedisMediatorForCheckOutItem:GetCheckOutFileInfoCollection::CheckOutItemInfoCollection is null");

            return checkOutItemInfoCollection;
        }

        /// <summary>
        /// Removes every entry whose RelServerPath equals the model item's path and rewrites the
        /// key. For example, a list holding "a.cs" twice and "b.cs" leaves only "b.cs" and returns
        /// Success; removing "c.cs" still rewrites the unchanged list but returns Failed because
        /// removedCount is 0.
        /// </summary>
        public static OperationResult RemoveRedisCheckOutFileInfo(CheckOutFileUpdationModel checkOutFileUpdationModel)
        {
            DebugLogger.LogInfo("RedisMediatorForCheckOutItem:RemoveRedisCheckOutFileInfo::Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                lock (lockForCheckOutCollection)
                {
                    CheckOutItemInfoCollection checkOutItemInfoCollection = GetCheckOutFileInfoCollection(checkOutFileUpdationModel);

                    // A null collection skips the write entirely, leaving Redis untouched and the
                    // result Failed.
                    if (checkOutItemInfoCollection != null)
                    {
                        var jsonSerializerSettings = new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.Auto,
                            Formatting = Formatting.Indented
                        };
                        int removedCount = checkOutItemInfoCollection.RemoveAll(item => item.RelServerPath == checkOutFileUpdationModel.CheckOutItemInfo.RelServerPath);

                        string checkoutCosJsonString = JsonConvert.SerializeObject(checkOutItemInfoCollection, jsonSerializerSettings);
                        var SaveInCacheSuccess = RedisHelper.SaveInCache(checkOutFileUpdationModel.RedisCheckOutItemInfosKey, checkoutCosJsonString, cacheDuration);

                        // Success needs both a real removal and a successful save.
                        if (removedCount > 0 && SaveInCacheSuccess)
                        {
                            operationResult = new OperationResult(OperationStatusTypes.Success);
                            DebugLogger.LogInfo("RedisMediatorForCheckOutItem:RemoveRedisCheckOutFileInfo::Remove successfully");
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DebugLogger.LogError(exc, "RedisMediatorForCheckOutItem:RemoveRedisCheckOutFileInfo::End with exception");
                return operationResult;
            }
            DebugLogger.LogInfo("RedisMediatorForCheckOutItem:RemoveRedisCheckOutFileInfo::End");
            return operationResult;
        }
        /// <summary>
        /// Removes all entries matching any of the given paths in one load and one save, instead of
        /// one round trip per path.
        /// </summary>
        public static OperationResult RemoveRedisCheckOutFileInfos(CheckOutFileUpdationModel checkOutFileUpdationModel, string[] serverPaths)
        {
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                lock (lockForCheckOutCollection)
                {
                    CheckOutItemInfoCollection checkOutItemInfoCollection = GetCheckOutFileInfoCollection(checkOutFileUpdationModel);

                    if (checkOutItemInfoCollection != null)
                    {
                        var jsonSerializerSettings = new JsonSerializerSettings
                        {
                            TypeNameHandling = TypeNameHandling.Auto,
                            Formatting = Formatting.Indented
                        };
                         // A null serverPaths array throws here, and the catch returns Failed.
                         for (int i = 0; i < serverPaths.Length; i++)
                        {
                            // The lambda captures the loop variable i, but RemoveAll runs at once,
                            // so each pass compares against the current path.
                            checkOutItemInfoCollection.RemoveAll(item => item.RelServerPath == serverPaths[i]);
                        }

                        string checkoutCosJsonString = JsonConvert.SerializeObject(checkOutItemInfoCollection, jsonSerializerSettings);
                        var SaveInCacheSuccess = RedisHelper.SaveInCache(checkOutFileUpdationModel.RedisCheckOutItemInfosKey, checkoutCosJsonString, cacheDuration);

                        operationResult = new OperationResult(OperationStatusTypes.Success);
                    }
                }
            }
            catch (Exception)
            {
                return operationResult;
            }
            return operationResult;
        }
        
        /// <summary>
        /// Renames entries in a collection supplied by the caller rather than one loaded here, then
        /// writes that collection over the key, replacing whatever was stored. Each dictionary
        /// entry maps a new name (Key) to an old name (Value), both relative to sourceControlPath.
        /// </summary>
        public static OperationResult UpdateCheckOutFileInfoCollection(CheckOutFileUpdationModel checkOutFileUpdationModel, CheckOutItemInfoCollection checkOutItemInfoCollection, Dictionary<string, string> scItemFileCollection, string sourceControlPath)
        {
            DebugLogger.LogInfo("RedisMediatorForCheckOutItem:UpdateRedisCheckOutFileInfo::Start");
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                lock (lockForCheckOutCollection)
                {
                    var jsonSerializerSettings = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Auto,
                        Formatting = Formatting.Indented
                    };

                    // Renames follow the dictionary's enumeration order, and each Find sees the
                    // renames made before it.
                    foreach (var item in scItemFileCollection)
                    {
                        // With sourceControlPath "$/Proj/" and the pair ("b.cs", "a.cs"), the
                        // entry at "$/Proj/a.cs" becomes "$/Proj/b.cs".
                        var oldRelServerPath = string.Concat(sourceControlPath, item.Value);
                        // Find returns only the first match, so a second entry with the same old
                        // path keeps its name.
                        CheckOutItemInfo checkOutItemInfo = checkOutItemInfoCollection.Find(it => it.RelServerPath == oldRelServerPath);

                        // Pairs whose old path is not in the list are skipped silently.
                        if (checkOutItemInfo != null)
                        {
                            var newRelServerPath = string.Concat(sourceControlPath, item.Key);
                            checkOutItemInfo.RelServerPath = newRelServerPath;
                        }
                    }

                    string checkoutCosJsonString = JsonConvert.SerializeObject(checkOutItemInfoCollection, jsonSerializerSettings);
                    var SaveInCacheSuccess = RedisHelper.SaveInCache(checkOutFileUpdationModel.RedisCheckOutItemInfosKey, checkoutCosJsonString,cacheDuration);
                    if (SaveInCacheSuccess)
                    {
                        DebugLogger.LogInfo("RedisMediatorForCheckOutItem:UpdateRedisCheckOutFileInfo::Save successfully");
                        operationResult = new OperationResult(OperationStatusTypes.Success);
                    }
                }
            }
            catch (Exception exc)
            {
                DebugLogger.LogError(exc, "RedisMediatorForCheckOutItem:UpdateRedisCheckOutFileInfo::End with exception");
                return operationResult;
            }

            DebugLogger.LogInfo("RedisMediatorForCheckOutItem:UpdateRedisCheckOutFileInfo::End");
            return operationResult;
        }
    }

}
