/*
 * Tracks file check-out locks as entries in a shared store reached through
 * RedisMediatorForCheckOutItem; each entry holds a host name, a server path and a user name. Every
 * call builds a CheckOutFileUpdationModel from the project URI, the team name and a repository
 * name derived from the project, collection name and collection id, so instances built with the
 * same values read the same entries. LockFile and ReleaseFile ask IsFileLocked before adding or
 * removing one entry, and ReleaseFiles asks AreFilesLocked before a bulk removal. The queries load
 * the whole collection and scan it, and most methods catch exceptions and fall back to false or an
 * empty result.
 */
using System;

using torneTo.Web.Common;


using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Integration.TFS.Utility
{
    public class TfsFileCommonLockingManager
    {
        /// <summary>
        /// Written into new entries and compared with each entry's UserName by exact,
        /// case-sensitive string equality to decide whether the current user holds a lock.
        /// </summary>
        private string mLoggedInUser;
        private string mProjectUri;
        /// <summary>
        /// Resolved once when the object is built, then stored in every entry this instance adds or
        /// asks to remove.
        /// </summary>
        private string mHostName;
        private string mTeamName;
        private string mProjectName;
        /// <summary>
        /// Collection name and id default to null in the constructor and are passed as given to
        /// CommonUtility.GetGitProjectBasedRepoName on every store call.
        /// </summary>
        private string mCollectionName;
        private string mCollectionId;
        /// <summary>
        /// Only stores the context for later store requests. The one outside call made here is the
        /// host name lookup.
        /// </summary>
        public TfsFileCommonLockingManager(string loggedInUser, string projectUri, string teamName, string projectName, string collectionName = null, string collectionId = null)
        {
            mLoggedInUser = loggedInUser;
            mProjectUri = projectUri;
            mHostName = GetHostName();
            mTeamName = teamName;
            mProjectName = projectName;
            mCollectionName = collectionName;
            mCollectionId = collectionId;
        }

        #region private methods

        /// <summary>
        /// If Dns.GetHostName throws, the fixed text "[HostName]" is kept, so building the object
        /// never fails on name resolution.
        /// </summary>
        private string GetHostName()
        {
            string hostName = "[HostName]";
            try
            {
                hostName = Dns.GetHostName();
            }
            catch (Exception)
            {
            }

            return hostName;
        }

        #endregion

        #region Tfs Contoller Utility Methods

        /// <summary>
        /// Returns true when the current user already holds the lock, and false when another user
        /// holds it.
        /// </summary>
        public bool LockFile(string serverPath)
        {
            bool result = false;
            try
            {
                // When any entry already exists for the path, nothing is written and the second
                // lookup decides the answer. IsFileLocked reports false when its read fails, so a
                // failed read leads on to the add attempt.
                if (IsFileLocked(serverPath, false))
                {
                    return IsFileLocked(serverPath, true);
                }
                CheckOutItemInfo checkOutItemInfo = new CheckOutItemInfo()
                {
                    ApplicationServerName = mHostName,
                    RelServerPath = serverPath,
                    UserName = mLoggedInUser,

                };

                // The result becomes true only when the mediator reports Success. Any other
                // status, or an exception, leaves it false.
                torneTo.Web.Common.OperationResult operationStatus = RedisMediatorForCheckOutItem.AddRedisCheckOutFileInfo(new CheckOutFileUpdationModel()
                {
                    CheckOutItemInfo = checkOutItemInfo,
                    TFSProjectUri = mProjectUri,
                    TeamName = mTeamName,
                    GitRepoName = CommonUtility.GetGitProjectBasedRepoName(mProjectName, mCollectionName, mCollectionId)
                });

                if (operationStatus.OperationStatus == OperationStatusTypes.Success)
                {
                    result = true;
                }

            }
            catch (Exception)
            {
                //Exceptions need to be eaten because the information is not sensitive 
            }
            finally
            {

            }
            return result;
        }
        /// <summary>
        /// With currentUser false, this asks whether any entry exists for serverPath. With true, it
        /// asks whether the first such entry belongs to this user.
        /// </summary>
        public bool IsFileLocked(string serverPath, bool currentUser)
        {
            DebugLogger.LogInfo("TfsFileCommonLockingManager:IsFileLocked::Start!");
            bool isLocked = false;
            try
            {
                CheckOutItemInfoCollection retItemsInfo = RedisMediatorForCheckOutItem.GetCheckOutFileInfoCollection(new CheckOutFileUpdationModel()
                {
                    TFSProjectUri = mProjectUri,
                    TeamName = mTeamName,
                    GitRepoName = CommonUtility.GetGitProjectBasedRepoName(mProjectName, mCollectionName, mCollectionId)
                });
                if (retItemsInfo != null)
                {
                    // Only the first entry whose path equals serverPath is examined. For example,
                    // entries [(/a, other user), (/a, this user)] with currentUser true give
                    // false, because the loop stops at the first match.
                    for (int i = 0; i < retItemsInfo.Count; i++)
                    {
                        CheckOutItemInfo item = retItemsInfo[i];
                        if (item.RelServerPath == serverPath)
                        {
                            if (currentUser)
                            {
                                if (item.UserName == mLoggedInUser)
                                {
                                    isLocked = true;
                                }
                                break;
                            }
                            else
                            {
                                isLocked = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Read errors are logged and reported as not locked.
                DebugLogger.LogInfo("TfsFileCommonLockingManager:IsFileLocked err " + ex);
                //Exceptions need to be eaten because the information is not sensitive 

            }
            finally
            {

            }
            DebugLogger.LogInfo("TfsFileCommonLockingManager:IsFileLocked::End isLocked!= "+isLocked);
            return isLocked;
        }


        public bool ReleaseFile(string serverPath)
        {
            DebugLogger.LogInfo("TfsFileCommonLockingManager:ReleaseFile::Start!");

            bool result = false;
            try
            {
                // Only a lock held by this user is removed. A file that is unlocked, or locked by
                // someone else, returns false without touching the store.
                if (!IsFileLocked(serverPath, currentUser: true))
                {
                    return false;
                }
                CheckOutItemInfo checkOutItemInfo = new CheckOutItemInfo()
                {
                    ApplicationServerName = mHostName,
                    RelServerPath = serverPath,
                    UserName = mLoggedInUser,
                };

                // The removal request carries this instance's host name, the path and the user
                // name. True comes back only on a Success status.
                OperationResult operationStatus = RedisMediatorForCheckOutItem.RemoveRedisCheckOutFileInfo(new CheckOutFileUpdationModel()
                {
                    CheckOutItemInfo = checkOutItemInfo,
                    TFSProjectUri = mProjectUri,
                    TeamName = mTeamName,
                    GitRepoName = CommonUtility.GetGitProjectBasedRepoName(mProjectName, mCollectionName, mCollectionId)
                });
                if (operationStatus.OperationStatus == OperationStatusTypes.Success)
                {
                    DebugLogger.LogInfo("TfsFileCommonLockingManager:ReleaseFile result.OperationStatus is Success! ");
                    result = true;
                }

            }
            catch (Exception ex)
            {
                // Failures are logged and leave the result false.
                DebugLogger.LogInfo("TfsFileCommonLockingManager:ReleaseFile err " + ex);
                
            }
            DebugLogger.LogInfo("TfsFileCommonLockingManager:ReleaseFile::End!");
            return result;
        }

        #region BulkLocking

        /// <summary>
        /// Removal runs only when AreFilesLocked finds one of the paths locked by the current user.
        /// </summary>
        public bool ReleaseFiles(string[] serverPaths)
        {
            bool result = false;
            try
            {
                if (!AreFilesLocked(serverPaths, currentUser: true))
                {
                    return false;
                }

                // All of serverPaths is passed unfiltered to RemoveRedisCheckOutFileInfos, even
                // when only one of the paths passed the AreFilesLocked check.
                torneTo.Web.Common.OperationResult operationStatus = RedisMediatorForCheckOutItem.RemoveRedisCheckOutFileInfos(new CheckOutFileUpdationModel()
                {
                    TFSProjectUri = mProjectUri,
                    TeamName = mTeamName,
                    GitRepoName = CommonUtility.GetGitProjectBasedRepoName(mProjectName, mCollectionName, mCollectionId)
                },
                    serverPaths);

                if (operationStatus.OperationStatus == OperationStatusTypes.Success)
                {
                    result = true;
                }
            }
            catch (Exception)
            {
                //Exceptions need to be eaten because the information is not sensitive 
            }
            finally
            {

            }
            return result;
        }

        /// <summary>
        /// The cached entries are scanned until one matches a given path (with currentUser, one
        /// held by the current user); an empty cache gives false.
        /// </summary>
        public bool AreFilesLocked(string[] serverPaths, bool currentUser)
        {
            bool result = false;
            try
            {
                CheckOutItemInfoCollection retItemsInfo = RedisMediatorForCheckOutItem.GetCheckOutFileInfoCollection(new CheckOutFileUpdationModel()
                {
                    TFSProjectUri = mProjectUri,
                    TeamName = mTeamName,
                    GitRepoName = CommonUtility.GetGitProjectBasedRepoName(mProjectName, mCollectionName, mCollectionId)
                });
                if (retItemsInfo != null)
                {
                    // The outer loop runs over cached entries and the inner loop over the given
                    // paths. Example with currentUser true and paths {/a, /b}: entry (/b, other
                    // user) matches a path but not the user, so the scan continues; entry (/a,
                    // this user) then gives true.
                    for (int i = 0; i < retItemsInfo.Count; i++)
                    {
                        CheckOutItemInfo item = retItemsInfo[i];
                        if (currentUser)
                        {
                            for (int j = 0; j < serverPaths.Length; j++)
                            {
                                // Paths are compared as LockFile stored them, as in IsFileLocked
                                // and GetLockOwner.
                                if (item.RelServerPath == serverPaths[j])
                                {
                                    if (item.UserName == mLoggedInUser)
                                    {
                                        result = true;
                                        break;
                                    }
                                }
                            }
                            // A match in the inner loop also ends the outer loop. Without one, the
                            // scan moves on to the next entry, and an empty serverPaths never
                            // matches.
                            if (!result)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            for (int j = 0; j < serverPaths.Length; j++)
                            {
                                if (item.RelServerPath == serverPaths[j])
                                {
                                    result = true;
                                    break;
                                }

                            }
                            if (!result)
                            {
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                //Exceptions need to be eaten because the information is not sensitive
            }
            finally
            {

            }
            return result;
        }

        #endregion

        /// <summary>
        /// Returns the user name on the first entry for serverPath, or an empty string if there is
        /// no entry, no collection, or the read failed.
        /// </summary>
        public string GetLockOwner(string serverPath)
        {
            DebugLogger.LogInfo("TfsFileCommonLockingManager:GetLockOwner::Start");
            string lockOwner = string.Empty;
            try
            {
                CheckOutItemInfoCollection retItemsInfo = RedisMediatorForCheckOutItem.GetCheckOutFileInfoCollection(new CheckOutFileUpdationModel()
                {
                    TFSProjectUri = mProjectUri,
                    TeamName = mTeamName,
                    GitRepoName = CommonUtility.GetGitProjectBasedRepoName(mProjectName, mCollectionName, mCollectionId)
                });
                if (retItemsInfo != null)
                {
                    CheckOutItemInfo info = retItemsInfo.Find(item => item.RelServerPath == serverPath);
                    if (info != null)
                    {
                        lockOwner = info.UserName;
                    }
                }
                else
                {
                    DebugLogger.LogInfo("TfsFileCommonLockingManager:GetLockOwner:: No checked-out file found");
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex, "TfsFileCommonLockingManager:GetLockOwner::End with Exception");
                return lockOwner;
            }
            DebugLogger.LogInfo("TfsFileCommonLockingManager:GetLockOwner::Lock owner is "+ lockOwner);
            DebugLogger.LogInfo("TfsFileCommonLockingManager:GetLockOwner::End");
            return lockOwner;

        }
        /// <summary>
        /// Lists every non-null entry as a tuple of host name, user name and server path, in that
        /// order.
        /// </summary>
        public List<Tuple<string,string,string>> GetCheckOutFilesInfo()
        {
            List  <Tuple< string, string, string>> lockOwner = new List<Tuple<string, string, string>>();
            string appServerName = string.Empty;
            string username = string.Empty;
            string serverPath= string.Empty;
            try
            {
                CheckOutItemInfoCollection retItemsInfo = RedisMediatorForCheckOutItem.GetCheckOutFileInfoCollection(new CheckOutFileUpdationModel()
                {
                    TFSProjectUri = mProjectUri,
                    TeamName = mTeamName,
                    GitRepoName = CommonUtility.GetGitProjectBasedRepoName(mProjectName, mCollectionName, mCollectionId)
                });
                if (retItemsInfo != null)
                {
                    for (int i = 0; i < retItemsInfo.Count; i++)
                    {
                        CheckOutItemInfo item = retItemsInfo[i];
                        if (item != null)
                        {
                            appServerName = item.ApplicationServerName;
                            username = item.UserName;
                            serverPath = item.RelServerPath;
                            lockOwner.Add(new Tuple<string, string, string>(appServerName, username, serverPath));
                        }
                    }
                }

            }
            catch (Exception){

                //Exceptions need to be eaten because the information is not sensitive 
            }
            // If the read or the scan throws, the tuples added before the failure are still
            // returned.
            return lockOwner;

        }
        /// <summary>
        /// Unlike the other queries, this one has no exception handling, so a failing read reaches
        /// the caller.
        /// </summary>
        public string[] GetLockedFilesByCurrentUser()
        {
            CheckOutItemInfoCollection retItemsInfo = RedisMediatorForCheckOutItem.GetCheckOutFileInfoCollection(new CheckOutFileUpdationModel()
            {
                TFSProjectUri = mProjectUri,
                TeamName = mTeamName,
                GitRepoName =CommonUtility.GetGitProjectBasedRepoName(mProjectName, mCollectionName, mCollectionId)
            });
            if (retItemsInfo != null)
            {
                // Null entries are skipped, and only entries whose user name exactly equals the
                // logged-in user contribute their server paths.
                return retItemsInfo.Where(checkOutItemInfo => checkOutItemInfo != null)
                    .Where(checkOutItemInfo => checkOutItemInfo.UserName == mLoggedInUser)
                    .Select(checkOutItemInfo => checkOutItemInfo.RelServerPath).ToArray();
            }

            // A null collection yields an empty array rather than null.
            return new string[] {};
        }
        #endregion
    }
}
