/*
 * Builds lists of ISearchPart clauses and passes them to a MongoSearchController bound to a named
 * collection such as "Files", "FileChangesets", "Users" or "FileContents". SearchBy chains these
 * lookups: it goes from meta files to File records, then to their initial and current changesets,
 * then to the users behind those changesets, and resolves account details through the persistence
 * server into ArtifactInfo entries. QueryMongoToMongoImport loads files by id, classifies each by
 * extension and opens its content stream. A separate group reads, caches and deletes MrUser
 * accounts, converting account names with the CommonUtility AES-256 key and IV constants. No state
 * is held between calls, and every database call creates its own controller.
 */
using Integration.Mongo.Search;
using Integration.Mongo.SourceControl;
using Integration.Mongo.Utility;
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using File = Integration.Mongo.SourceControl.File;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    using MongoUtility = Integration.Mongo.Utility.MongoUtility;

    /// <summary>
    /// Provides Search in mongo database , by using its implemented driver search models.
    /// </summary>
    public static class MongoSearchHelper
    {
        #region Public Methods

        /// <summary>
        ///Generic Search method used to search any given type T in mongo database
        /// </summary>
        /// <typeparam name="T">Generic type parameter specified as a type of the object in which search has to be performed on the given collection in table</typeparam>
        /// <param name="mongoColName">Collection name where search has to be performed </param>
        /// <param name="searchParts">List of all the search clauses which has to be used in search </param>
        /// <returns>A type T list containing all the document stored in the mongo database post search </returns>
        public static List<T> Search<T>(string mongoColName, List<ISearchPart> searchParts)
        {
            // A new controller is bound to the collection name on every call, so searches share
            // nothing; the clause list is forwarded unchanged and its results are returned as is.
            MongoSearchController<T> MongoSearchController = new MongoSearchController<T>(mongoColName);
            return MongoSearchController.Search(searchParts);
        }

        /// <summary>
        /// Generic SearchAndProject method used to search any given type T in mongo database and project the selected columns required
        /// </summary>
        /// <typeparam name="T">Generic type parameter specified as a type of the object in which search has to be performed on the given collection in table</typeparam>
        /// <param name="mongoColName">Collection name where search has to be performed</param>
        /// <param name="searchParts">List of all the search clauses which has to be used in search</param>
        /// <param name="projectionList">List of column names to be projected for the search operation</param>
        /// <param name="excludeId">Flag deciding whether to include or exlude the '_id' in the projected columns</param>
        /// <returns>A type T list containing all the document stored in the mongo database post search</returns>
        public static List<T> SearchAndProject<T>(string mongoColName, List<ISearchPart> searchParts, List<string> projectionList, bool excludeId)
        {
            // The projection list and the excludeId flag are forwarded as given; FindMetaFiles
            // always passes true here, so projected results from that path carry no _id.
            MongoSearchController<T> MongoSearchController = new MongoSearchController<T>(mongoColName);
            return MongoSearchController.SearchAndProject(searchParts, projectionList, excludeId);
        }

        /// <summary>
        /// Find all the files based on the ids present in the list fileIds 
        /// </summary>
        /// <typeparam name="T">Type param for the Files collection type</typeparam>
        /// <param name="fileIds">List of file ids i.e. GUIDs for which the files need to be found in mongo.</param>
        /// <returns>List of files present in mongo based on the given file ids</returns>
        public static List<File> FindFiles<T>(List<System.Guid> fileIds)
        {
            DebugLogger.LogStart("MongoSearchHelper", "FindFiles");
            List<ISearchPart> searchPartList = new List<ISearchPart>();
            // The clause list alternates: a SearchParam, a SearchOperator joining it to the next
            // clause, then another SearchParam. These three clauses read as "_id in fileIds AND
            // isDeleted equals false".
            searchPartList.Add(new SearchParam() { Name = "_id", Value = fileIds, Operator = OperatorInParam.In, TypeofValue = typeof(List<Guid>) });
            searchPartList.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.And });
            searchPartList.Add(new SearchParam() { Name = "isDeleted", Value = false, Operator = OperatorInParam.Equals, TypeofValue = typeof(bool) });

            // Ids with no matching document, or whose document is flagged as deleted, are simply
            // absent from the result, so it can be shorter than fileIds.
            List<File> files = Search<File>("Files", searchPartList);
            DebugLogger.LogEnd("MongoSearchHelper", "FindFiles");
            return files;
        }

        /// <summary>
        /// Runs the caller's clauses against Files, maps the matches to server paths and returns
        /// the FileContentId of the first file whose path equals folderPath exactly. If nothing
        /// matches or any step throws, the default Guid set below is returned.
        /// </summary>
        public static System.Guid GetFileContentGuid(List<ISearchPart> searchParts, string folderPath)
        {
            DebugLogger.LogStart("MongoSearchHelper", "GetFileContentGuid");
            List<File> files = null;
            // Kept as the result when no path matches or the search fails, so callers cannot tell
            // those two cases apart.
            System.Guid fileContentID = new System.Guid();
            try
            {
                files = Search<File>("Files", searchParts);
                
                // The path dictionary is keyed by FileId. If several files share the same path,
                // the dictionary's enumeration order decides which one wins. The string comparison
                // is ordinal and case-sensitive.
                foreach(KeyValuePair<System.Guid, string> fileInfo in MongoUtility.GetServerFilePath(files))
                {
                    if(fileInfo.Value == folderPath)
                    {
                        // The key comes from the same files list, so Find is expected to succeed.
                        // If it returned null, the dereference would throw, and the catch below
                        // would leave the default result in place.
                        fileContentID = files.Find(x => x.FileId == fileInfo.Key).FileContentId;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed. Because LogEnd sits after the try/catch, it
                // runs on both paths.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("MongoSearchHelper", "GetFileContentGuid");
            return fileContentID;
        }

        /// <summary>
        /// Two lists are built from the same files: their ids and their CurrentChangesetId values.
        /// The query is "fileId in ids AND _id in current changeset ids". For files A (current c1)
        /// and B (current c2), the result is c1 and c2, each returned only if it exists and belongs
        /// to A or B. A null files list throws at the Select.
        /// </summary>
        public static List<FileChangeset> FindLatestFileChangesets(List<File> files)
        {
            DebugLogger.LogStart("MongoSearchHelper", "FindLatestFileChangesets");
            List<System.Guid> fileIds = files.Select(mf => mf.FileId).ToList();
            List<System.Guid> latestFileChangesetIds = files.Select(mf => mf.CurrentChangesetId).ToList();

            List<ISearchPart> searchPartList = new List<ISearchPart>();
            searchPartList.Add(new SearchParam() { Name = "fileId", Value = fileIds, Operator = OperatorInParam.In, TypeofValue = typeof(List<Guid>) });
            searchPartList.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.And });
            searchPartList.Add(new SearchParam() { Name = "_id", Value = latestFileChangesetIds, Operator = OperatorInParam.In, TypeofValue = typeof(List<Guid>) });

            List<FileChangeset> fileChangesets = Search<FileChangeset>("FileChangesets", searchPartList);
            DebugLogger.LogEnd("MongoSearchHelper", "FindLatestFileChangesets");
            return fileChangesets;
        }

        /// <summary>
        /// Collects ChangedBy from every changeset, duplicates included; the In filter still
        /// returns each matching user once. SearchBy later matches these users to changesets
        /// through UserUniqueId.
        /// </summary>
        public static List<User> FindFileChangesetUser(List<FileChangeset> newFileChangesets)
        {
            DebugLogger.LogStart("MongoSearchHelper", "FindFileChangesetUser");
            List<System.Guid> userIds = newFileChangesets.Select(fc => fc.ChangedBy).ToList();

            List<ISearchPart> searchPartList = new List<ISearchPart>();
            searchPartList.Add(new SearchParam() { Name = "_id", Value = userIds, Operator = OperatorInParam.In, TypeofValue = typeof(List<Guid>) });

            List<User> users = Search<User>("Users", searchPartList);
            DebugLogger.LogEnd("MongoSearchHelper", "FindFileChangesetUser");
            return users;
        }

        /// <summary>
        /// A null or empty projection list means full documents are returned. Otherwise only the
        /// listed fields come back, always with _id excluded.
        /// </summary>
        public static List<T> FindMetaFiles<T>(string mongoCollectionName, List<ISearchPart> searchParts, List<string> projectionList=null)
        {
            DebugLogger.LogStart("MongoSearchHelper", "FindMetaFiles");
            List<T> metaFiles = null;
            if (projectionList == null || projectionList.Count == 0)
            {
                metaFiles = Search<T>(mongoCollectionName, searchParts);
            }
            else
            {
                metaFiles = SearchAndProject<T>(mongoCollectionName, searchParts, projectionList, true);
            }
            DebugLogger.LogEnd("MongoSearchHelper", "FindMetaFiles");
            return metaFiles;
        }
        /// <summary>
        /// Selects the changesets of the given files whose ChangeType equals InitialCreate. The
        /// value is declared as int for the clause, and SearchBy treats these as each file's
        /// creation record.
        /// </summary>
        public static List<FileChangeset> FindNewFileChangesets(List<File> files)
        {
            DebugLogger.LogStart("MongoSearchHelper", "FindNewFileChangesets");
            List<System.Guid> fileIds = files.Select(mf => mf.FileId).ToList();
            List<ISearchPart> searchPartList = new List<ISearchPart>();
            searchPartList.Add(new SearchParam() { Name = "fileId", Value = fileIds, Operator = OperatorInParam.In, TypeofValue = typeof(List<Guid>) });
            searchPartList.Add(new SearchOperator() { OperatorBtwClauses = OperatorBtwClause.And });
            // The field name is "ChangeType", while the other clauses use lowercase names such as
            // "fileId"; the name must match the stored field exactly.
            searchPartList.Add(new SearchParam() { Name = "ChangeType", Value = FileChangesetTypes.InitialCreate, Operator = OperatorInParam.Equals, TypeofValue = typeof(int) });
            List<FileChangeset> newFileChangesets = Search<FileChangeset>("FileChangesets", searchPartList);
            DebugLogger.LogEnd("MongoSearchHelper", "FindNewFileChangesets");
            return newFileChangesets;
        }

        /// <summary>
        /// SearchBy any generic type ArtifactsInfoCollection
        /// </summary>
        /// <typeparam name="T">ArtifactsInfoCollection</typeparam>
        /// <param name="persistenceServer">Instance of persistence server</param>
        /// <param name="metaFiles">List object of type metafile</param>
        /// <param name="fileType">Enum specifying the collection of file</param>
        /// <returns>An instance of ArtifactsInfoCollection containing all information regarding the type of MetaFile</returns>
        public static ArtifactsInfoCollection SearchBy<T>(IPersistenceServer persistenceServer, List<MetaFile<T>> metaFiles, FileType fileType)
        {
            DebugLogger.LogStart("MongoSearchHelper", "SearchBy");
            ArtifactsInfoCollection artifactsInfoCollection = new ArtifactsInfoCollection();
            List<File> files = null;
            List<User> latestFileChangesetUsers = null;
            List<User> newFileChangesetUsers = null;
            TfsUserInfo tfsUserInfo = null;

            // A null or empty metaFiles list returns an empty collection without touching the
            // database.
            if (metaFiles != null && metaFiles.Count > 0)
            {
                List<System.Guid> metaFileIds = metaFiles.Select(mf => mf.FileId).ToList();
                // FindFiles drops deleted files, so a meta file whose file is deleted produces no
                // entry. The loop below walks files, not metaFiles.
                files = FindFiles<System.Guid>(metaFileIds);
                if (files != null && files.Count > 0)
                {
                    // All four changeset and user queries run once for the whole batch, before the
                    // per-file loop, rather than once per file.
                    List<FileChangeset> newFileChangesets = FindNewFileChangesets(files);
                    if (newFileChangesets != null && newFileChangesets.Count > 0)
                    {
                        newFileChangesetUsers = FindFileChangesetUser(newFileChangesets);
                    }

                    // Each changeset list and its user list is only queried when the previous step
                    // returned something. Otherwise the user list stays null and the matching
                    // blocks below are skipped.
                    List<FileChangeset> latestFileChangesets = FindLatestFileChangesets(files);
                    if (latestFileChangesets != null && latestFileChangesets.Count > 0)
                    {
                        latestFileChangesetUsers = FindFileChangesetUser(latestFileChangesets);
                    }

                    Dictionary<Guid, string> serverFilePaths = MongoUtility.GetServerFilePath(files);
                    for (int index = 0; index < files.Count; index++)
                    {
                        // Each file has its own try block, and the Add at the end sits inside it.
                        // Any exception therefore drops only that file's entry, and the loop goes
                        // on.
                        try
                        {
                            // Takes the first meta file with the same FileId. If none exists,
                            // matchedMetaFile is null, the CollectionId read throws, and this file
                            // is skipped.
                            MetaFile<T> matchedMetaFile = metaFiles.Find(delegate (MetaFile<T> t)
                            {
                                return t.FileId == files[index].FileId;
                            });
                            ArtifactInfo artifactInfo = new ArtifactInfo();
                            artifactInfo.Name = files[index].Name;
                            artifactInfo.FileId = files[index].FileId;
                            artifactInfo.FileType = fileType.ToString();
                            artifactInfo.CollectionId = matchedMetaFile.CollectionId;
                            artifactInfo.CollectionName = matchedMetaFile.CollectionName;
                            artifactInfo.ProjectId = matchedMetaFile.ProjectId;
                            artifactInfo.ProjectName = matchedMetaFile.ProjectName;
                            artifactInfo.TeamId = matchedMetaFile.TeamId;
                            artifactInfo.TeamName = matchedMetaFile.TeamName;

                            // When no current changesets were found at all, the dates and users
                            // stay unset, but Name, ids and Path are still filled.
                            if (latestFileChangesets != null && latestFileChangesets.Count > 0)
                            {                        
                                FileChangeset latestChangeSet = null;
                                FileChangeset initialChangeSet = null;
                                if (latestFileChangesets.Exists(nf => nf.FileId == files[index].FileId))
                                {
                                    // If a file has several matching changesets, the first one in
                                    // query order is used.
                                    latestChangeSet = latestFileChangesets.Where(nf => nf.FileId == files[index].FileId).FirstOrDefault();
                                    if (latestChangeSet != null)
                                    {
                                        // Document and Rms artifacts keep the real date but show
                                        // "N/A" as its string. Every other type gets
                                        // Date.ToString() in the current culture.
                                        if (fileType == FileType.Document || fileType == FileType.Rms)
                                        {
                                            artifactInfo.LastModifiedDate = latestChangeSet.Date;
                                            artifactInfo.LastModifiedDateString = "N/A";
                                        }
                                        else
                                        {
                                            string modifiedDate = string.Empty;
                                            // The string form is used only when it is non-empty;
                                            // otherwise LastModifiedDateString stays empty.
                                            if (!string.IsNullOrEmpty(latestChangeSet.Date.ToString()))
                                            {
                                                modifiedDate = latestChangeSet.Date.ToString();
                                            }                                            
                                            artifactInfo.LastModifiedDate = latestChangeSet.Date;
                                            artifactInfo.LastModifiedDateString = modifiedDate;
                                        }

                                        if (latestFileChangesetUsers != null && latestFileChangesetUsers.Count > 0)
                                        {
                                            // Changesets link to users through ChangedBy ==
                                            // UserUniqueId. If no user matches, LastModifiedBy and
                                            // LastModifiedDisplayName are left unset rather than
                                            // set to "N/A".
                                            if (latestFileChangesetUsers.Exists(u => u.UserUniqueId == latestChangeSet.ChangedBy))
                                            {
                                                User changesetUser = latestFileChangesetUsers.Where(u => u.UserUniqueId == latestChangeSet.ChangedBy).FirstOrDefault();
                                                if (changesetUser != null)
                                                {
                                                    // For Document and Rms, both last-modified fields
                                                    // become "N/A" without calling the persistence
                                                    // server.
                                                    if (fileType == FileType.Document || fileType == FileType.Rms)
                                                    {
                                                        artifactInfo.LastModifiedDisplayName = "N/A";
                                                        artifactInfo.LastModifiedBy = "N/A";
                                                    }
                                                    else
                                                    {
                                                        // The persistence server is called once per file
                                                        // with no caching, so N files can cost up to 2N
                                                        // lookups counting the creator lookup below.
                                                        // tfsUserInfo is shared across iterations but always
                                                        // reassigned before it is read.
                                                        tfsUserInfo = persistenceServer.GetTfsUserByAccountName(changesetUser.AccountName);
                                                        if (tfsUserInfo == null)
                                                        {
                                                            artifactInfo.LastModifiedBy = "N/A";
                                                            artifactInfo.LastModifiedDisplayName = "N/A";
                                                        }
                                                        else
                                                        {
                                                            artifactInfo.LastModifiedBy = tfsUserInfo.AccountName;
                                                            artifactInfo.LastModifiedDisplayName = tfsUserInfo.DisplayName;
                                                        }
                                                    }                                                   
                                                }
                                            }
                                        }

                                        // This block is nested inside the current-changeset
                                        // branch, so creation data is only filled for files that
                                        // have a current changeset. newFileChangesets is safe to
                                        // use here: a non-empty user list means it was non-empty
                                        // too.
                                        if (newFileChangesetUsers != null && newFileChangesetUsers.Count > 0)
                                        {
                                            string createdDate = string.Empty;
                                            // The first InitialCreate changeset for the file is
                                            // used. If there is none, only CreatedDateString is
                                            // set, to an empty string.
                                            initialChangeSet = newFileChangesets.Where(nf => nf.FileId == files[index].FileId).FirstOrDefault();
                                            if (initialChangeSet != null && newFileChangesetUsers.Exists(u => u.UserUniqueId == initialChangeSet.ChangedBy))
                                            {
                                                User changesetUser = newFileChangesetUsers.Where(u => u.UserUniqueId == initialChangeSet.ChangedBy).FirstOrDefault();
                                                if (changesetUser != null)
                                                {
                                                    if (!string.IsNullOrEmpty(initialChangeSet.Date.ToString()))
                                                    {
                                                        createdDate = initialChangeSet.Date.ToString();
                                                    }
                                                    // Unlike the last-modified block, the creator is
                                                    // resolved through the persistence server for every
                                                    // file type, including Document and Rms.
                                                    tfsUserInfo = persistenceServer.GetTfsUserByAccountName(changesetUser.AccountName);
                                                    if (tfsUserInfo == null)
                                                    {
                                                        artifactInfo.CreatedByAccountName = "N/A";
                                                        artifactInfo.CreatedByDisplayName = "N/A";
                                                    }
                                                    else
                                                    {
                                                        artifactInfo.CreatedByAccountName = tfsUserInfo.AccountName;
                                                        artifactInfo.CreatedByDisplayName = tfsUserInfo.DisplayName;
                                                    }
                                                    // CreatedDate is only set when the creating user is
                                                    // found. CreatedDateString is set below either way,
                                                    // to an empty string when the user is missing.
                                                    artifactInfo.CreatedDate = initialChangeSet.Date;
                                                }
                                            }
                                            artifactInfo.CreatedDateString = createdDate;
                                        }
                                    }
                                }
                            }
                            // Uses the batch-resolved path when present; otherwise it computes the
                            // path for this single file.
                            artifactInfo.Path = serverFilePaths.ContainsKey(files[index].FileId)?serverFilePaths[files[index].FileId]: MongoUtility.GetServerFilePath(files[index]);
                            artifactsInfoCollection.Add(artifactInfo);
                        }
                        catch (Exception ex)
                        {
                            // The failure is logged and the file has no entry in the returned
                            // collection.
                            DebugLogger.LogError(ex);
                        }
                    }
                }
            }
            DebugLogger.LogEnd("MongoSearchHelper", "SearchBy");
            return artifactsInfoCollection;
        }

        /// <summary>
        /// Gets a stream based on the content id provided
        /// </summary>
        /// <param name="contentId">Content id of the file</param>
        /// <returns>Stream to the contents of the file</returns>
        public static Stream GetFileStreamByContentId(System.Guid contentId)
        {
            // Looks up a single FileContents document by _id and wraps its bytes in a stream.
            // First() throws when no document matches. There is no catch here, so the exception
            // reaches the caller; QueryMongoToMongoImport catches it per file.
            DebugLogger.LogStart("MongoSearchHelper", "GetFileStreamByContentId");
            List<ISearchPart> searchPartList = new List<ISearchPart>();
            searchPartList.Add(new SearchParam() { Name = "_id", Operator = OperatorInParam.Equals, Value = contentId, TypeofValue = typeof(System.Guid) });
            List<FileContent> fileContents = Search<FileContent>("FileContents", searchPartList);
            // MemoryStream(byte[]) wraps the array without copying it, starts at position 0 and
            // cannot grow. The caller owns disposal.
            Stream theStream = new MemoryStream(fileContents.First().Contents);
            DebugLogger.LogEnd("MongoSearchHelper", "GetFileStreamByContentId");
            return theStream;
        }

        /// <summary>
        /// Get List of UnIndexed File Guids
        /// </summary>
        /// <param name="searchParts">List of queryable filters</param>
        /// <param name="projectionList">List of columns to be present in projection</param>
        /// <param name="excludeId">Boolean flag to exclude id</param>
        /// <returns>List of guids which are not Indexed</returns>
        public static List<System.Guid> SearchUnIndexedFileIds(List<ISearchPart> searchParts, List<string> projectionList, bool excludeId)
        {
            // Only FileId is kept from each projected File. Which files count as unindexed is
            // decided entirely by the caller's clauses.
            return SearchAndProject<File>("Files", searchParts, projectionList, excludeId).Select(f => f.FileId).ToList();
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Decrypt all user account name to compare it again MrUser DB
        /// </summary>
        /// <param name="userList">List of all users in dircretory</param>
        /// <param name="domain">current cluster domain</param>
        private static List<MrUser> DecryptUserAccountEmail(List<MrUser> userList, string domain)
        {
            DebugLogger.LogStart("AdminPanelRepository", "DecryptUserAccountEmail");
            try
            {
                if (userList.Count > 0)
                {
                    foreach (MrUser user in userList)
                    {
                        // Contains && EndsWith reduces to EndsWith, so this test is simply "does
                        // not end with domain". Such names are treated as Base64 AES-256
                        // ciphertext and replaced in place; names ending with the domain are kept.
                        if(!user.AccountName.Contains(domain) || !user.AccountName.EndsWith(domain))
                        {
                            string account = CommonUtility.DescryptCipherTextAES256(Convert.FromBase64String(user.AccountName), CommonUtility.CONST_AES256_KEY, CommonUtility.CONST_AES256_IV);
                            // The MrUser objects are changed in place, so every holder of these
                            // objects sees the decrypted name.
                            user.AccountName = account;
                        }
                    }
                }
                // Returns the same list instance; an empty list comes back unchanged.
                return userList;
            }
            catch (Exception ex)
            {
                // A bad Base64 string or a failed decryption leads to a null return. Users before
                // the failing one have already been changed in place.
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("AdminPanelRepository", "DecryptUserAccountEmail");
            return null;

        }
        
        /// <summary>
        /// Get MrUser from Mongo Database
        /// </summary>
        /// <returns>MrUser Account name List</returns>
        public static List<MrUser> GetMrUser(string domain)
        {
            // The controller is constructed with "AccountName" as its collection argument, and
            // GetMrUserFromMongo narrows the result by domain.
            MongoSearchController<MrUser> searchController = new MongoSearchController<MrUser>("AccountName");
            List<MrUser> mrUserFromMongo = searchController.GetMrUserFromMongo(domain);

            // Adding all users data in cache as a string (All users data does not vary much much)
            string jsonString = JsonConvert.SerializeObject(mrUserFromMongo);
            // The cache entry is written before decryption, so it holds account names as stored in
            // Mongo. Each call overwrites the "mrUsers" key.
            RedisHelper.SaveInCache("mrUsers", jsonString);

            // If decryption fails this becomes null, and null is returned without sorting.
            mrUserFromMongo = DecryptUserAccountEmail(mrUserFromMongo, domain);
            if (mrUserFromMongo != null && mrUserFromMongo.Count > 0)
            {
                // Sorting uses the decrypted names with the default culture-sensitive string
                // comparer.
                mrUserFromMongo = mrUserFromMongo.OrderBy(user => user.AccountName).ToList();
            }
            
            return mrUserFromMongo;
        }

        /// <summary>
        /// Encrypts the account names that are not present in the given MrUser list
        /// </summary>
        private static List<string> EncryptUserAccountEmail(List<string> userList, List<MrUser> allMrUsers)
        {
            DebugLogger.LogStart("AdminPanelRepository", "DecryptUserAccountEmail");
            List<string> cipherTextList = new List<string>();
            try
            {
                // An empty userList produces an empty result list, not null.
                if (userList.Count > 0)
                {
                    List<string> mrUserList = allMrUsers.Select(obj => obj.AccountName).ToList();
                    // Except removes every name already stored among the MrUsers; whatever remains
                    // is encrypted below. For userList ["a@d","b@d"] and stored names ["a@d"],
                    // dupUserList is ["b@d"], and the output is ["a@d", ciphertext of "b@d"].
                    List<string> dupUserList = userList.Except(mrUserList).ToList();
                    // Iterating userList rather than dupUserList keeps the input order and any
                    // duplicates, so the output lines up one-to-one with the input.
                    foreach (string user in userList)
                    {
                        if (dupUserList.Contains(user))
                        {
                            string cipherText = CommonUtility.EncryptStringAES256(user, CommonUtility.CONST_AES256_KEY, CommonUtility.CONST_AES256_IV);
                            cipherTextList.Add(cipherText);
                        }
                        else
                        {
                            cipherTextList.Add(user);
                        }
                            
                    }
                    
                }
                return cipherTextList;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogEnd("AdminPanelRepository", "DecryptUserAccountEmail");
            // Reached only after an exception, so callers get null instead of a partial list.
            return null;

        }

        /// <summary>
        /// Converts the requested names with EncryptUserAccountEmail, so names found in allMrUsers
        /// pass through as is and the rest are encrypted, then hands them to DeleteMrUserFromMongo.
        /// Its success flag is returned unchanged; if encryption failed, the list passed on is
        /// null.
        /// </summary>
        public static bool DeleteMrUsers(List<string> usersToDelete, List<MrUser> allMrUsers)
        {
            MongoSearchController<MrUser> searchController = new MongoSearchController<MrUser>("AccountName");
            List<string> cipherTextList = EncryptUserAccountEmail(usersToDelete, allMrUsers);
            bool isSuccess = searchController.DeleteMrUserFromMongo(cipherTextList);            
            return isSuccess;
        }

        /// <summary>
        /// Queries Mongo To Mongo Import Artifacts
        /// </summary>
        /// <returns>An instance of MongoToMongoFileInfoCollection</returns>
        public static MongoToMongoFileInfoCollection QueryMongoToMongoImport(List<System.Guid> fileIds)
        {
            DebugLogger.LogStart("MongoSearchHelper", "QueryMongoToMongoImport");
            MongoToMongoFileInfoCollection mongoToMongoFileInfoCollection = new MongoToMongoFileInfoCollection();

            List<ISearchPart> searchPartList = new List<ISearchPart>();
            // Unlike FindFiles, this query has no isDeleted clause, so deleted files are also
            // considered.
            searchPartList.Add(new SearchParam() { Name = "_id", Operator = OperatorInParam.In, Value = fileIds, TypeofValue = typeof(List<Guid>) });
            List<File> files = Search<File>("Files", searchPartList);
            Dictionary<Guid, string> serverFilePaths = MongoUtility.GetServerFilePath(files);

            // Prepare Mongo to Mongo import mongotomongofileinfo list
            foreach (File file in files)
            {
                try
                {
                    FileType fileType = FileType.None;

                    // Determine the FileType based on file extension
                    string fileExtension = "";
                    // LastIndexOf finds the last dot, so "a.b.ext" yields ".ext", including the
                    // dot. A name with no dot gives -1, and Substring then throws, which the catch
                    // logs with the file name.
                    int seperatorPos = file.Name.LastIndexOf(".");
                    fileExtension = file.Name.Substring(seperatorPos);

                    // Extension comparisons are exact and case-sensitive, and the first matching
                    // constant decides the type.
                    if (fileExtension == CommonUtility.CONST_SMARTDOCS_FILE_EXTENSION) // Smartdoc file
                    {
                        fileType = FileType.SmartDocs;
                    }
                    else if (fileExtension == CommonUtility.CONST_BASELINING_FILE_EXTENSION) // Baselining file
                    {
                        fileType = FileType.Document;
                    }
                    else if (fileExtension == CommonUtility.CONST_REVIEW_MANAGEMENT_FILE_EXTENSION) // Review Management file
                    {
                        fileType = FileType.Rms;
                    }
                    else if (fileExtension == CommonUtility.CONST_ALICEBOT_FILE_EXTENSION) // AliceBot file
                    {
                        fileType = FileType.AliceBot;
                    }
                    else if (fileExtension == CommonUtility.CONST_SMARTNOTE_FILE_EXTENSION) // Smart Note file
                    {
                        fileType = FileType.SmartNote;
                    }
                    else if (fileExtension == CommonUtility.CONST_QWIZARD_FILE_EXTENSION) // Q Wizard file
                    {
                        fileType = FileType.QWizard;
                    }

                    // Make sure file type is not unknown
                    if (fileType != FileType.None)
                    {
                        // The whole content is loaded into memory for each kept file. A missing
                        // content document throws and drops this file.
                        Stream fileContent = GetFileStreamByContentId(file.FileContentId);

                        string path = serverFilePaths.ContainsKey(file.FileId) ? serverFilePaths[file.FileId] : MongoUtility.GetServerFilePath(file);
                        // The path is split on '/', and the first segment that parses as a Guid
                        // becomes TeamId. For "Root/<guid>/Folder", that guid is used. If no
                        // segment parses, TryParse leaves teamID as Guid.Empty.
                        string[] directories = path.Split('/').ToList().ToArray();
                        Guid teamID = Guid.Empty;
                        foreach (string dir in directories)
                        {
                            if (Guid.TryParse(dir, out teamID))
                            {
                                break;
                            }
                        }

                        // ProjectId comes from the File record, while TeamId comes only from the
                        // path segments above.
                        mongoToMongoFileInfoCollection.Add(new MongoToMongoFileInfo()
                        {
                            ProjectId = file.ProjectId
                            ,
                            TeamId = teamID
                            ,
                            FileId = file.FileId
                            ,
                            FileContent = fileContent
                            ,
                            Type = fileType
                        });
                    }
                }
                catch (Exception ex)
                {
                    // The error and the file name are logged, and the loop moves on to the next
                    // file.
                    DebugLogger.LogError(ex);
                    DebugLogger.LogInfo("File Name : " + file.Name);
                }
            }
            DebugLogger.LogEnd("MongoSearchHelper", "QueryMongoToMongoImport");
            return mongoToMongoFileInfoCollection;
        }
        #endregion Private Methods
    }
}
