/*
 * Keeps the OAuth token secrets that DotNetOpenAuth asks for, together with per-client
 * WorkSpaceSession objects. Sessions live in this process or, when Global.EnableLoadBalancer is
 * set, in Redis. There each session is JSON for a one-entry dictionary stored under tokenKey + " :
 * WorkSpaceSession", with a JSON list under "WorkSpaceTokensList" indexing the keys. AddSession
 * and RemoveSession keep the list and the sessions in step, and writes set a 24-hour expiry. Token
 * secrets stay in memory in either mode. GetPersistanceServer and ClearPersistanceServer use
 * IsSessionExists and the session store to hand out or detach the persistence server tied to a
 * session.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Web;
using DotNetOpenAuth.Messaging;
using DotNetOpenAuth.OAuth.ChannelElements;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace torneTo.Web.Services.OAuth
{
    /// <summary>
    /// Class which manage the OAuth tokens and toke secrets.
    /// </summary>
    public class OAuthConsumerTokenManager : IConsumerTokenManager
    {


        #region Data Members
        
        /// <summary>
        /// Dictionary of opened project sessions against unique url or token key.
        /// key is unnique url and value is WorkSpaceSession
        /// </summary>
        private IDictionary<string, WorkSpaceSession> mTokenCacheCollection = new ConcurrentDictionary<string, WorkSpaceSession>();
        /// <summary>
        /// A dictionary containing access tokens and secrets, and the token they're associated with.
        /// </summary>
        private Dictionary<string, string> mTokensAndSecrets = new Dictionary<string, string>();
        #endregion
        /// <summary>
        /// Constructor of OAuthConsumerTokenManager class
        /// </summary>
        /// <param name="consumerKey">The consumer key/</param>
        /// <param name="consumerSecret">The consumer secret.</param>
        public OAuthConsumerTokenManager(string consumerKey, string consumerSecret)
        {
            // Validate and set consumer key
            if (string.IsNullOrEmpty(consumerKey))
            {
                throw new ArgumentNullException("consumerKey");
            }
            // Validate and set consumer secret
            if (consumerSecret == null)
            {
                // Only a null secret is refused, so an empty consumer secret is accepted, while an
                // empty consumer key is rejected above.
                throw new ArgumentNullException("consumerSecret");
            }
            ConsumerKey = consumerKey;
            ConsumerSecret = consumerSecret;
        }
        #region Implementation of IConsumerTokenManager
        /// <summary>
        /// Gets the Consumer Key / API Key
        /// </summary>
        public string ConsumerKey
        {
            get;
            // Set only by the constructor, so the key is never null or empty once the object
            // exists.
            private set;
        }
        /// <summary>
        /// Gets the Consumer Secret. Used to sign requests
        /// </summary>
        public string ConsumerSecret
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the tokens - IList of token responses
        /// </summary>
        public IList<string> AuthorizedTokenResponses
        {
            get 
            {
                // In Redis mode this returns null, not an empty list, when the index key is
                // absent, so callers must check for null. The in-memory branch returns a new list
                // that later session changes do not affect.
                if (Global.EnableLoadBalancer)
                {
                    List<string> tokensList = null;
                    if (RedisHelper.KeyExist("WorkSpaceTokensList"))
                    {
                        var tokens = RedisHelper.LoadFromCache("WorkSpaceTokensList");
                        tokensList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(tokens);
                    }
                    return tokensList;
                }
                else
                {
                    return mTokenCacheCollection.Keys.ToList();
                }
            }
        }
        /// <summary>
        /// Gets a token secret given the specified token.
        /// </summary>
        /// <param name="token">The token whose secret is sought.</param>
        /// <returns>The secret associated with the given token.</returns>
        /// <exception cref="ArgumentException">Thrown if the secret cannot be found for the given token.</exception>
        public string GetTokenSecret(string token)
        {
            string tokenSecret= string.Empty;
            DebugLogger.LogInfo(string.Format("Search for token:{0}",token));
            // Every stored token is written to the log before the argument check, so this loop
            // runs even for an empty token.
            foreach (var item in this.mTokensAndSecrets)
            {
                DebugLogger.LogInfo(string.Format("Token:{0}", item.Key));
            }            
            // A null or empty token gives ArgumentNullException, and an unknown token gives
            // ArgumentException. A missing secret never produces an empty result.
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token");
            }
            if (this.mTokensAndSecrets.ContainsKey(token))
            {
                tokenSecret = this.mTokensAndSecrets[token];
                DebugLogger.LogInfo(string.Format("Searched token is successfully retrieved. Token:{0}", token));
            }
            else
            {                
                throw new ArgumentException(string.Format("Cannot find the Token:{0}  ",token));
            }
            return tokenSecret;
        }
        /// <summary>
        /// Stores a newly generated unauthorized request token, secret, and optional
        /// application-specific parameters for later recall.
        /// </summary>
        /// <param name="request">The request message that resulted in the generation of a new unauthorized request token.</param>
        /// <param name="response">The response message that includes the unauthorized request token.</param>
        public void StoreNewRequestToken(DotNetOpenAuth.OAuth.Messages.UnauthorizedTokenRequest request, DotNetOpenAuth.OAuth.Messages.ITokenSecretContainingMessage response)
        {
            DebugLogger.LogDebug(string.Format("StoreNewRequestToken:{0}", response.Token));

            // The indexer overwrites any existing secret for the same token instead of throwing.
            this.mTokensAndSecrets[response.Token] = response.TokenSecret;

        }
        /// <summary>
        /// Deletes a request token and its associated secret and stores a new access token and secret.
        /// </summary>
        /// <param name="consumerKey">The Consumer that is exchanging its request token for an access token.</param>
        /// <param name="requestToken">The Consumer's request token that should be deleted/expired.</param>
        /// <param name="accessToken">The new access token that is being issued to the Consumer.</param>
        /// <param name="accessTokenSecret">The secret associated with the newly issued access token.</param>
        /// <remarks>
        /// Any scope of granted privileges associated with the request token from the
        /// original call to <see cref="StoreNewRequestToken"/> should be carried over
        /// to the new Access Token.
        /// </remarks>
        public void ExpireRequestTokenAndStoreNewAccessToken(string consumerKey, string requestToken, string accessToken, string accessTokenSecret)
        {
            DebugLogger.LogDebug(string.Format("Expiring Token {0}", requestToken));
            
                // Remove does nothing for an unknown request token, and the access token is stored
                // either way.
                this.mTokensAndSecrets.Remove(requestToken);

                // Only {0} appears in the format string, so the secret argument is not written to
                // the log.
                DebugLogger.LogDebug(string.Format("AddingNew Token {0} with Secret", accessToken, accessTokenSecret));
                
                this.mTokensAndSecrets[accessToken] = accessTokenSecret;
        }
        /// <summary>
        /// Classifies a token as a request token or an access token.
        /// </summary>
        /// <param name="token">The token to classify.</param>
        public TokenType GetTokenType(string token)
        {
            // Any caller asking for a token type gets NotSupportedException, so nothing may depend
            // on it.
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Add new session against unquie url or consumer key.
        /// </summary>
        /// <param name="tokenKey"> unquie url or token key.</param>
        /// <param name="session">WorkSpaceSession instanse</param>
        public void AddSession(string tokenKey, WorkSpaceSession session)
        {
            DebugLogger.LogDebug("OAuthConsumerTokenManager.AddSession() :: START");
            // Start ticks. The difference below is turned into a DateTime only to read its minute,
            // second and millisecond parts. For example, 15,000,000 ticks (1.5 s) logs 0 mins 1
            // secs 500 millisec, and an elapsed time over an hour loses its hours.
            long timeTaken = DateTime.Now.Ticks;
            if (Global.EnableLoadBalancer)
            {
                // The one-entry dictionary keyed by tokenKey is the stored shape that GetSession,
                // UpdateSession, ClearPersistanceServer and IsUserLoggedIn read back with
                // tempTokenCollection[key].
                Dictionary<string, WorkSpaceSession> tempTokenCollection = new Dictionary<string, WorkSpaceSession>();
                tempTokenCollection.Add(tokenKey, session);
                // The index is touched only when the session write succeeded, so a failed save
                // adds no index entry. Saving again under an existing key overwrites the session.
                if (RedisHelper.SaveInCache(tokenKey + " : WorkSpaceSession", JsonConvert.SerializeObject(tempTokenCollection), TimeSpan.FromHours(24)))
                {
                    // Read-modify-write of the shared list. Adding a new key rewrites the list and
                    // resets its 24-hour expiry, while a key already listed leaves the list and
                    // its expiry unchanged.
                    if (!RedisHelper.KeyExist("WorkSpaceTokensList" ))
                    {
                        List<string> tokenList = new List<string>();
                        tokenList.Add(tokenKey);
                        RedisHelper.SaveInCache("WorkSpaceTokensList", JsonConvert.SerializeObject(tokenList), TimeSpan.FromHours(24));
                    }
                    else
	                {
		                 var tokens =  RedisHelper.LoadFromCache("WorkSpaceTokensList" );
                    List<string> tokenList = JsonConvert.DeserializeObject<List<string>>(tokens);
                    if (!tokenList.Contains(tokenKey))
                    {
                        tokenList.Add(tokenKey);
                        RedisHelper.SaveInCache("WorkSpaceTokensList", JsonConvert.SerializeObject(tokenList), TimeSpan.FromHours(24));
                    }
	                }
                }
            }
            else
            {
                // IDictionary.Add throws ArgumentException for a key that is already present,
                // whereas the Redis branch overwrites it.
                this.mTokenCacheCollection.Add(tokenKey, session);
            }
            timeTaken = DateTime.Now.Ticks - timeTaken;
            DateTime tt = new DateTime(timeTaken);
            DebugLogger.LogInfo("Time taken to Add Session is: " + tt.Minute.ToString() + " mins "
                + tt.Second.ToString() + " secs " + tt.Millisecond.ToString() + " millisec.");
            DebugLogger.LogDebug("OAuthConsumerTokenManager.AddSession() :: END");
        }

        /// <summary>
        /// Remove session against unquie url or consumer key.
        /// </summary>
        /// <param name="tokenKey"> unquie url or token key.</param>
        public void RemoveSession(string tokenKey)
        {
            DebugLogger.LogDebug("OAuthConsumerTokenManager.RemoveSession() :: START");
            long timeTaken = DateTime.Now.Ticks;
            if (Global.EnableLoadBalancer)
            {
                // The index entry goes only after the session key was deleted. An unknown key
                // changes nothing, and List.Remove ignores a key that is not listed.
                if (RedisHelper.KeyExist(tokenKey + " : WorkSpaceSession"))
                {
                    if(RedisHelper.RemoveFromCache(tokenKey + " : WorkSpaceSession"))
                    {
                        if (RedisHelper.KeyExist("WorkSpaceTokensList" ))
                        {
                        var tokens =  RedisHelper.LoadFromCache("WorkSpaceTokensList" );
                        List<string> tokenList = JsonConvert.DeserializeObject<List<string>>(tokens);
                        tokenList.Remove(tokenKey);
                        RedisHelper.SaveInCache("WorkSpaceTokensList", JsonConvert.SerializeObject(tokenList), TimeSpan.FromHours(24));
                        }
                    }
                }
            }
            else
            {
                if (this.mTokenCacheCollection.ContainsKey(tokenKey))
                {
                        DebugLogger.LogDebug("Token Key removed.");
                    this.mTokenCacheCollection.Remove(tokenKey);
                }
            }
            timeTaken = DateTime.Now.Ticks - timeTaken;
            DateTime tt = new DateTime(timeTaken);
            DebugLogger.LogInfo("Time taken to Remove Session is: " + tt.Minute.ToString() + " mins "
                + tt.Second.ToString() + " secs " + tt.Millisecond.ToString() + " millisec.");
            DebugLogger.LogDebug("OAuthConsumerTokenManager.RemoveSession() :: END");
        }


        /// <summary>
        /// Get Session Data
        /// </summary>
        /// <param name="tokenKey"> unquie url or token key.</param>
        /// <returns>WorkSpaceSession</returns>
        public WorkSpaceSession GetSession(string tokenKey)
        {
            
            DebugLogger.LogDebug("OAuthConsumerTokenManager.GetSession() :: START");
            long timeTaken = DateTime.Now.Ticks;
            WorkSpaceSession session = null;
            if (Global.EnableLoadBalancer)
            {
                // Each read in Redis mode slides the session's expiry back to 24 hours, so
                // sessions in use stay alive. The index list's expiry is not refreshed here.
                if (RedisHelper.KeyExist(tokenKey + " : WorkSpaceSession"))
                {
                    var tokenSession = RedisHelper.LoadFromCache(tokenKey + " : WorkSpaceSession");
                    Dictionary<string, WorkSpaceSession> tempTokenCollection = JsonConvert.DeserializeObject<Dictionary<string, WorkSpaceSession>>(tokenSession);
                    RedisHelper.SetKeyExpire(tokenKey + " : WorkSpaceSession", TimeSpan.FromHours(24));
                    session = tempTokenCollection[tokenKey];
                }
            }
            else
            {
                // ConcurrentDictionary.ContainsKey throws ArgumentNullException for a null key, so
                // a null tokenKey fails here in in-memory mode.
                if (this.mTokenCacheCollection.ContainsKey(tokenKey))
                {
                     session  = this.mTokenCacheCollection[tokenKey];
                }
            }
            // A session without a persistence server is only logged and is still returned.
            if (!(string.IsNullOrEmpty(tokenKey)) && session != null && session.PersistenceServer == null)
            {
                DebugLogger.LogInfo("TokenKey: " + tokenKey + " & pesistance server is null");
            }            

            timeTaken = DateTime.Now.Ticks - timeTaken;
            DateTime tt = new DateTime(timeTaken);
            DebugLogger.LogInfo("Time taken to Get Session is: " + tt.Minute.ToString() + " mins "
                + tt.Second.ToString() + " secs " + tt.Millisecond.ToString() + " millisec.");
            DebugLogger.LogDebug("OAuthConsumerTokenManager.GetSession() :: END");
            return session;
        }

        /// <summary>
        /// Update Session by providing unquie url or token key.
        /// </summary>
        /// <param name="tokenKey">The code.</param>
        /// <param name="session">The session.</param>
        public bool UpdateSession(string tokenKey, WorkSpaceSession session)
        {
            DebugLogger.LogDebug("OAuthConsumerTokenManager.UpdateSession() :: START");
            long timeTaken = DateTime.Now.Ticks;
            bool isUpdated = false;
            if (Global.EnableLoadBalancer)
            {
                // Only an existing session is replaced. An unknown key returns false and creates
                // nothing, so AddSession must have run first. In Redis mode the result is whether
                // the save succeeded, and that save resets the 24-hour expiry.
                if (RedisHelper.KeyExist(tokenKey + " : WorkSpaceSession"))
                {
                    var tokenSession = RedisHelper.LoadFromCache(tokenKey + " : WorkSpaceSession");
                    Dictionary<string, WorkSpaceSession> tempTokenCollection = JsonConvert.DeserializeObject<Dictionary<string, WorkSpaceSession>>(tokenSession);
                    if (tempTokenCollection.ContainsKey(tokenKey))
                    {
                        tempTokenCollection[tokenKey] = session;
                        isUpdated = RedisHelper.SaveInCache(tokenKey + " : WorkSpaceSession", JsonConvert.SerializeObject(tempTokenCollection), TimeSpan.FromHours(24));
                    }
                }
            }
            else
            {
                if (this.mTokenCacheCollection.ContainsKey(tokenKey))
                {
                    this.mTokenCacheCollection[tokenKey] = session;
                    isUpdated = true;
                }
            }
            timeTaken = DateTime.Now.Ticks - timeTaken;
            DateTime tt = new DateTime(timeTaken);
            DebugLogger.LogInfo("Time taken to Update Session is: " + tt.Minute.ToString() + " mins "
                + tt.Second.ToString() + " secs " + tt.Millisecond.ToString() + " millisec.");
            DebugLogger.LogDebug("OAuthConsumerTokenManager.UpdateSession() :: END");
            return isUpdated;
        }

        /// <summary>
        /// Determines whether a user with the given username is already loggedin.
        /// </summary>
        /// <param name="username">The username of the user to be checked for loggedin.</param>
        /// <returns></returns>
        public bool IsUserLoggedIn(string username)
        {            
            bool isLoggedIn = false;
            // With the load balancer enabled, the sessions listed in the shared index are searched
            // first; the in-memory dictionary is always searched. The compare is culture-aware and
            // case-sensitive, and every session must have a non-null User.
            if (Global.EnableLoadBalancer)
            {
                // Keys still in the index whose session entry has already expired are skipped.
                IList<string> tokenList = AuthorizedTokenResponses;
                if (tokenList != null)
                {
                    foreach (var itemKey in tokenList)
                    {
                        if (RedisHelper.KeyExist(itemKey + " : WorkSpaceSession"))
                        {
                            var itemSessionData = RedisHelper.LoadFromCache(itemKey + " : WorkSpaceSession");
                            Dictionary<string, WorkSpaceSession> tempTokenCollection = JsonConvert.DeserializeObject<Dictionary<string, WorkSpaceSession>>(itemSessionData);
                            WorkSpaceSession itemSession = tempTokenCollection[itemKey];
                            if (string.Compare(username, itemSession.User.Login, StringComparison.CurrentCulture) == 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            foreach (var session in mTokenCacheCollection.Values)
            {
                if (string.Compare(username, session.User.Login, StringComparison.CurrentCulture) == 0)
                {
                    isLoggedIn = true;
                    break;
                }
            }
            return isLoggedIn;
        }

        /// <summary>
        /// Initializes the persistence server.
        /// </summary>       
        public IPersistenceServer GetPersistanceServer(string tokenKey )
        {
            DebugLogger.LogDebug("OAuthConsumerTokenManager.GetPersistanceServer() :: START");
            long timeTaken = DateTime.Now.Ticks;
            // When Open API state is set, the start ticks (the current time) are recorded as this
            // token's last access in the shared Global.mAccessTokenLastAccessCollection, adding or
            // overwriting the entry.
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.OpenApi)) //update the last access of the Open Api method.
            {
                if (Global.mAccessTokenLastAccessCollection.ContainsKey(tokenKey))
                {
                    Global.mAccessTokenLastAccessCollection[tokenKey] = timeTaken;
                }
                else
                {
                    Global.mAccessTokenLastAccessCollection.Add(tokenKey, timeTaken);
                }
            }

            // IsSessionExists accepts a session found in either store. A null or empty key yields
            // null.
            if (IsSessionExists(tokenKey) )
            {
                if (Global.EnableLoadBalancer)
                {
                    // In Redis mode a persistence server is built anew on every call, from the
                    // session user's credentials and the project settings JSON stored under
                    // tokenKey + " : ProjectSettings".
                    WorkSpaceSession session = Global.TokenManager.GetSession(tokenKey);
                    var credentials = BALCommon.GetCredentials(session.User);
                    var projectSettings = RedisHelper.LoadFromCache(tokenKey + " : ProjectSettings");
                    IDictionary<string, object> dicSettings = JsonConvert.DeserializeObject<IDictionary<string, object>>(projectSettings);

                    OperationResult connectionResult = BALCommon.CreatePersistanceServer(dicSettings, credentials, tokenKey, false);
                    timeTaken = DateTime.Now.Ticks - timeTaken;
                    DateTime tt = new DateTime(timeTaken);
                    DebugLogger.LogInfo("Time taken to Get Persistence Server is: " + tt.Minute.ToString() + " mins "
                        + tt.Second.ToString() + " secs " + tt.Millisecond.ToString() + " millisec.");
                    DebugLogger.LogDebug("OAuthConsumerTokenManager.GetPersistanceServer() :: END");
                    // The 'as' cast yields null when the operation's Tag is not an
                    // IPersistenceServer.
                    return connectionResult.Tag as IPersistenceServer;
                }
                else
                {
                    // In memory the stored instance itself is returned, so every caller for this
                    // session shares one server object.
                    return mTokenCacheCollection[tokenKey].PersistenceServer;
                }
            }
            else
            {
                return null;
            }
        }
                
        /// <summary>
        /// Clears the persistance server connection if exist.
        /// </summary>
        /// <param name="tokenKey">Unique URL against consumerkey of client application.</param>
        /// <param name="disconnectServer">if set to <c>true</c> [disconnect server].</param>
        public void ClearPersistanceServer(string tokenKey, bool disconnectServer)
        {
            DebugLogger.LogDebug("OAuthConsumerTokenManager.ClearPersistanceServer() :: START");
            long timeTaken = DateTime.Now.Ticks;
            if (IsSessionExists(tokenKey))
            {
                IPersistenceServer ps = null;
                Dictionary<string, WorkSpaceSession> tempTokenCollection;
                if (Global.EnableLoadBalancer)
                {
                    // In Redis mode the session is read from JSON, detached and written back with
                    // a fresh 24-hour expiry. The server taken from that copy is not disposed.
                    var tokenSession = RedisHelper.LoadFromCache(tokenKey + " : WorkSpaceSession");
                    tempTokenCollection = JsonConvert.DeserializeObject<Dictionary<string, WorkSpaceSession>>(tokenSession);
                    ps = tempTokenCollection[tokenKey].PersistenceServer;
                    tempTokenCollection[tokenKey].PersistenceServer = null;
                    // With disconnectServer, the client context, library folders and server are
                    // cleared as well; without it, only the persistence server is detached.
                    if (disconnectServer)
                    {                        
                        tempTokenCollection[tokenKey].ClientContext = null;
                        tempTokenCollection[tokenKey].LibraryFolders = null;
                        tempTokenCollection[tokenKey].Server = null;
                    }
                    RedisHelper.SaveInCache(tokenKey + " : WorkSpaceSession", JsonConvert.SerializeObject(tempTokenCollection), TimeSpan.FromHours(24));
                }
                else
                {
                    // In memory the live instance is disposed before its reference is cleared. The
                    // session object is changed in place, so anything holding it sees the change.
                    ps = mTokenCacheCollection[tokenKey].PersistenceServer;
                    if (ps != null)
                    {
                        ps.Dispose();                        
                    }
                    mTokenCacheCollection[tokenKey].PersistenceServer = null;
                    DebugLogger.LogInfo("TokenKey: " + tokenKey + " & Clear persistance server.");
                    if (disconnectServer)
                    {
                        mTokenCacheCollection[tokenKey].ClientContext = null;
                        mTokenCacheCollection[tokenKey].LibraryFolders = null;
                        mTokenCacheCollection[tokenKey].Server = null;
                    }
                }

                // Reads the detached server's "SetProjectUri" setting and compares it, by ordinal
                // string equality, with the same setting of every other session in the active
                // store. A match sets otherClientsHasSameServer, and the current token is excluded
                // from the scan.
                if (ps != null)
                {
                    bool otherClientsHasSameServer = false;
                    if (ps.ServerSettings != null && ps.ServerSettings.Settings != null &&
                        ps.ServerSettings.Settings.ContainsKey("SetProjectUri"))
                    {
                        string serverUrl = ps.ServerSettings.Settings["SetProjectUri"] as string;
                        if (Global.EnableLoadBalancer)
                        {   
                            List<string> tokenList = null;
                            if (RedisHelper.KeyExist("WorkSpaceTokensList"))
                            {
                                var tokens =  RedisHelper.LoadFromCache("WorkSpaceTokensList" );
                                tokenList = JsonConvert.DeserializeObject<List<string>>(tokens);
                            }
                            if (tokenList != null && tokenList.Count > 0)
                            {
                                foreach (var itemKey in tokenList)
                                {
                                    var itemSessionData = RedisHelper.LoadFromCache(itemKey + " : WorkSpaceSession");
                                    tempTokenCollection = JsonConvert.DeserializeObject<Dictionary<string, WorkSpaceSession>>(itemSessionData);
                                    WorkSpaceSession itemSession = tempTokenCollection[itemKey];
                                    if (itemKey != tokenKey)
                                    {
                                        if (itemSession != null && itemSession.PersistenceServer != null && itemSession.PersistenceServer.ServerSettings != null &&
                                            itemSession.PersistenceServer.ServerSettings.Settings != null &&
                                            itemSession.PersistenceServer.ServerSettings.Settings.ContainsKey("SetProjectUri"))
                                        {
                                            string otherServer = itemSession.PersistenceServer.ServerSettings.Settings["SetProjectUri"] as string;
                                            if (otherServer == serverUrl)
                                            {
                                                otherClientsHasSameServer = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (var itemKey in mTokenCacheCollection.Keys)
                            {
                                if (itemKey != tokenKey)// exclude current token key from cached tokens.
                                {
                                    var item = mTokenCacheCollection[itemKey];
                                    if (item != null && item.PersistenceServer != null && item.PersistenceServer.ServerSettings != null &&
                                        item.PersistenceServer.ServerSettings.Settings != null &&
                                        item.PersistenceServer.ServerSettings.Settings.ContainsKey("SetProjectUri"))
                                    {
                                        string otherServer = item.PersistenceServer.ServerSettings.Settings["SetProjectUri"] as string;
                                        if (otherServer == serverUrl)
                                        {
                                            otherClientsHasSameServer = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // When the session had no persistence server, the marker "Disconnected" is stored
                // under tokenKey + "ProjectConnectionKey". That key has no separator and is
                // written without an expiry argument, in either storage mode.
                if (ps == null)
                {
                    RedisHelper.SaveInCache(tokenKey + "ProjectConnectionKey", "Disconnected");
                } 
            }
            timeTaken = DateTime.Now.Ticks - timeTaken;
            DateTime tt = new DateTime(timeTaken);
            // Only the seconds part is logged here, unlike the other timings, which also show
            // minutes and milliseconds.
            DebugLogger.LogInfo("Time taken to Clear Persistence Server is: " + tt.Second.ToString() + "secs.");
            DebugLogger.LogDebug("OAuthConsumerTokenManager.ClearPersistanceServer() :: END");
        }

        /// <summary>
        /// Check whether a session exists against the given uniqe url.
        /// </summary>
        /// <param name="tokenKey">Unique URL against consumerkey of client application.</param>
        /// <returns></returns>
        public bool IsSessionExists(string tokenKey)
        {
            // A null or empty key returns false before any lookup. Otherwise Redis is queried
            // whatever EnableLoadBalancer says, and a match in either store counts.
            if (!string.IsNullOrEmpty(tokenKey) && (RedisHelper.KeyExist(tokenKey + " : WorkSpaceSession") || mTokenCacheCollection.ContainsKey(tokenKey)))
            {
                return true;
            }
            return false;
        }
                        
    }
}
