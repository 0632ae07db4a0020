/*
 * Wraps three Azure DevOps lookups in a cache-aside pattern over Redis: the project, the user
 * profile and the work item relation types. Each method builds a key from the caller's token key.
 * It deserializes the cached JSON if the key exists; otherwise it calls the HTTP client, blocks on
 * the result and stores the serialized reply for 24 hours. Any failure is logged and the method
 * returns whatever it holds at that point, so callers must handle null. WITrackingHttpClientParam
 * builds a similar per-user key from a server URI and an email address.
 */
using torneTo.Web.Common;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Microsoft.VisualStudio.Services.Profile;
using Microsoft.VisualStudio.Services.Profile.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Integration.TFS.TFSVSO.Classes
{
    public static class RedisCacheUtility
    {

        /// <summary>
        /// Returns null without touching Redis or the client when accessTokenKey is null.
        /// </summary>
        public static TeamProject GetTeamProjectFromRedis(string accessTokenKey, ProjectHttpClient projectHttpClient, string projectId)
        {
            TeamProject redisTeamProject = null;
            try
            {
                if (accessTokenKey != null)
                {
                    // The project id leads the key, so each project is cached separately for the
                    // same token key; for example, project "p1" with token key "k" gives "p1:k :
                    // TeamProject".
                    string key = projectId + ":" + accessTokenKey + " : TeamProject";
                    if (!string.IsNullOrEmpty(key) && RedisHelper.KeyExist(key))
                    {
                        redisTeamProject = JsonConvert.DeserializeObject<TeamProject>(RedisHelper.LoadFromCache(key));
                    }
                    else
                    {
                        // .Result blocks until the call finishes, and a failed call surfaces as an
                        // AggregateException that the catch below handles.
                        redisTeamProject = projectHttpClient.GetProject(projectId, includeCapabilities: true).Result;
                        // If saving to the cache throws, the fetched project has already been
                        // assigned, so it is still returned after the error is logged.
                        RedisHelper.SaveInCache(key, JsonConvert.SerializeObject(redisTeamProject), TimeSpan.FromHours(24));
                    }

                }
            }
            catch (Exception ex)
            {
                // Covers cache misses, bad cached JSON and client errors alike; none of them reach
                // the caller.
                DebugLogger.LogError(ex);
            }

            return redisTeamProject;
        }

        public static Microsoft.VisualStudio.Services.Profile.Profile GetUserProfileFromRedis(string accessTokenKey, ProfileHttpClient profileHttpClient)
        {
            Microsoft.VisualStudio.Services.Profile.Profile profile = null;
            try
            {
                if (accessTokenKey != null)
                {
                    // Unlike the project key, this key is scoped only by the token key, so one
                    // cached profile serves every project for that token.
                    string key = accessTokenKey + " : UserProfile";
                    if (!string.IsNullOrEmpty(key) && RedisHelper.KeyExist(key))
                    {
                        profile = JsonConvert.DeserializeObject<Microsoft.VisualStudio.Services.Profile.Profile>(RedisHelper.LoadFromCache(key));
                    }
                    else
                    {
                        // Requests the core attribute scope with all core attributes.
                        profile = profileHttpClient.GetProfileAsync(
                        new ProfileQueryContext(AttributesScope.Core, CoreProfileAttributes.All)).Result;
                        RedisHelper.SaveInCache(key, JsonConvert.SerializeObject(profile), TimeSpan.FromHours(24));
                    }

                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return profile;
        }

        public static List<WorkItemRelationType> GetRelationTypesFromRedis(string accessTokenKey, WorkItemTrackingHttpClient workItemTrackingHttpClient)
        {
            List<WorkItemRelationType> relationTypes = null;
            try
            {
                if (accessTokenKey != null)
                {
                    // One cached list per token key; the relation types do not depend on a project
                    // here.
                    string key = accessTokenKey + " : RelationTypes";
                    if (!string.IsNullOrEmpty(key) && RedisHelper.KeyExist(key))
                    {
                        relationTypes = JsonConvert.DeserializeObject<List<WorkItemRelationType>>(RedisHelper.LoadFromCache(key));
                    }
                    else
                    {
                        relationTypes = workItemTrackingHttpClient.GetRelationTypesAsync().Result;
                        RedisHelper.SaveInCache(key, JsonConvert.SerializeObject(relationTypes), TimeSpan.FromHours(24));
                    }

                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return relationTypes;
        }

    }

    /// <summary>
    /// Holds the inputs for a work item tracking client and derives a per-user key from them.
    /// </summary>
    internal class WITrackingHttpClientParam
    {
        public Uri BaseUri { get; set; }
        /// <summary>
        /// Joins the URI text and the email with " # "; when BaseUri is null the ?. yields null,
        /// which concatenates as empty, so the key starts with " # ".
        /// </summary>
        public string VstsTokenKey { get { return this.BaseUri?.ToString() + " # " + this.UserEmailAddress; } }
        public string UserEmailAddress { get; set; }
    }
}
