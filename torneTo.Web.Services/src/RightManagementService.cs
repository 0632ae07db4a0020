/*
 * Right-management operations exposed as a service layer over RightManagementRepository. Every
 * method follows the same path: get the persistence server from BALCommon, read the "tokenkey" and
 * "oauthtoken" headers of the current HTTP request, build a new repository from those three values
 * and delegate to it. When no persistence server is available, the method logs that and returns an
 * empty object, an empty array or false instead of calling the repository. The class holds no
 * state between calls. The request headers are read only when a persistence server exists, and
 * those calls need to run inside a web request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web;
using torneTo.BAL;
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using torneTo.Web.Persistence;

namespace torneTo.Web.Services
{
    /// <summary>
    /// It contains all methods of Right Management Area
    /// </summary>
    public class RightManagementService : IRightManagementService
    {
        /// <summary>
        /// Returns the repository's groups and teams. The empty collection built below is returned
        /// only when the persistence server is null.
        /// </summary>
        public TfsGroupCollection GetTfsGroupsAndTeams()
        {
            DebugLogger.LogStart("RightManagementService", "GetTfsGroupsAndTeams");

            // get persistence server object
            IPersistenceServer persistanceServer = BALCommon.GetPersistenceServer(null, null, null);
            TfsGroupCollection tfsGroupCollection = new TfsGroupCollection();

            if (persistanceServer == null)
                DebugLogger.LogInfo("Persistance Server is Null.");
            else
            {
                //Get TokenKey from request headers
                string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];
                //Get AzureOAuthToken from request headers
                string oauthToken = HttpContext.Current.Request.Headers["oauthtoken"];

                // A repository is created per call from the persistence server and the caller's
                // headers. A header missing from the request comes back as null and is passed on
                // as null.
                RightManagementRepository repository = new RightManagementRepository(persistanceServer, tokenKey, oauthToken);

                // End is logged before the repository call runs, so the logged start and end do
                // not span the time spent fetching groups.
                DebugLogger.LogEnd("RightManagementService", "GetTfsGroupsAndTeams");
                return repository.GetTfsGroupsAndTeams();
            }

            DebugLogger.LogEnd("RightManagementService", "GetTfsGroupsAndTeams");

            return tfsGroupCollection;
        }

        /// <summary>
        /// Loads the features and permissions for the group named by groupGuid, which goes to the
        /// repository as given. On a null persistence server, the freshly constructed
        /// RightManagementFeaturesAndPermissions is returned unchanged.
        /// </summary>
        public RightManagementFeaturesAndPermissions GetFeaturesAndPermissions(string groupGuid)
        {
            DebugLogger.LogStart("RightManagementService", "GetFeaturesAndPermissions");

            RightManagementFeaturesAndPermissions rightManagementFeatures = new RightManagementFeaturesAndPermissions();

            // get persistence server object
            IPersistenceServer persistanceServer = BALCommon.GetPersistenceServer(null, null, null);
            if (persistanceServer == null)
                DebugLogger.LogInfo("Persistance Server is Null.");
            else
            {
                //Get TokenKey from request headers
                string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];
                //Get AzureOAuthToken from request headers
                string oauthToken = HttpContext.Current.Request.Headers["oauthtoken"];

                RightManagementRepository repository = new RightManagementRepository(persistanceServer, tokenKey, oauthToken);

                // The stopwatch times only the repository call. Elapsed is logged as separate
                // parts, e.g. 75,250 ms logs as "1 mins 15 secs 250 ms".
                Stopwatch duration = new Stopwatch();
                duration.Start();

                rightManagementFeatures = repository.GetFeaturesAndPermissions(groupGuid);

                duration.Stop();
                DebugLogger.LogInfo("Time taken to get features and permissions is: " + duration.Elapsed.Minutes + " mins " + duration.Elapsed.Seconds + " secs " + duration.Elapsed.Milliseconds + " ms.");
            }
            DebugLogger.LogEnd("RightManagementService", "GetFeaturesAndPermissions");

            return rightManagementFeatures;
        }

        /// <summary>
        /// Returns the caller's effective permissions as an array. A null persistence server yields
        /// an empty array rather than null, so callers can enumerate the result without a null
        /// check.
        /// </summary>
        public EffectivePersmission[] GetTfsUserEffectiveRights()
        {
            DebugLogger.LogStart("RightManagementService", "GetTfsUserEffectiveRights");

            // get persistence server object
            IPersistenceServer persistanceServer = BALCommon.GetPersistenceServer(null, null, null);

            // Left unassigned here because each branch below assigns it before the return.
            EffectivePersmission[] rightManagementEffectivepermission;

            if (persistanceServer == null)
            {
                rightManagementEffectivepermission = new EffectivePersmission[0];
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                //Get TokenKey from request headers
                string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];
                //Get AzureOAuthToken from request headers
                string oauthToken = HttpContext.Current.Request.Headers["oauthtoken"];

                RightManagementRepository repository = new RightManagementRepository(persistanceServer, tokenKey, oauthToken);

                Stopwatch timer = new Stopwatch();
                timer.Start();

                rightManagementEffectivepermission = repository.GetTfsUserEffectiveRights();

                timer.Stop();

                DebugLogger.LogInfo("Time taken to get effective permissions: " + timer.Elapsed.Minutes + " mins " + timer.Elapsed.Seconds + " secs " + timer.Elapsed.Milliseconds + " ms");
                DebugLogger.LogEnd("RightManagementService", "GetTfsUserEffectiveRights");
            }

            return rightManagementEffectivepermission;
        }

        /// <summary>
        /// Applies featureState to the listed feature groups for the group tfsGroupGuid and returns
        /// the repository's result.
        /// </summary>
        public bool SetGroupPermissions(List<string> featureGroupIds, Guid tfsGroupGuid, string featureState, Guid projectGuid)
        {
            DebugLogger.LogStart("RightManagementService", "SetGroupPermissions");
            Stopwatch timer = new Stopwatch();
            timer.Start();
            // Stays false when there is no persistence server, which is what the caller then
            // receives.
            bool result = false;
            // get persistence server object
            IPersistenceServer persistanceServer = BALCommon.GetPersistenceServer(null, null, null);
            if (persistanceServer == null)
                DebugLogger.LogInfo("Persistance Server is Null.");
            else
            {
                //Get TokenKey from request headers
                string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];
                //Get AzureOAuthToken from request headers
                string oauthToken = HttpContext.Current.Request.Headers["oauthtoken"];

                RightManagementRepository repository = new RightManagementRepository(persistanceServer, tokenKey, oauthToken);

                // The repository takes the group guid first and the feature group ids second, the
                // reverse of this method's parameter order.
                result = repository.SetGroupPermissions(tfsGroupGuid, featureGroupIds, featureState);
                DebugLogger.LogEnd("RightManagementService", "SetGroupPermissions");
                return result;
            }
            timer.Stop();
            DebugLogger.LogInfo("Time taken to set group permissions: " + timer.Elapsed.Minutes + " mins " + timer.Elapsed.Seconds + " secs " + timer.Elapsed.Milliseconds + " ms");

            DebugLogger.LogEnd("RightManagementService", "SetGroupPermissions");
            return result;
        }

        /// <summary>
        /// Sets the UI-disable value, given as a string, for one module section of a group. Returns
        /// false without a persistence server, otherwise the repository's result.
        /// </summary>
        public bool SetModuleSectionDisableOnUi(Guid tfsGroupGuid, string moduleSectionId, string disableOnUi, Guid projectGuid)
        {
            DebugLogger.LogStart("RightManagementService", "SetModuleSectionDisableOnUi");

            // get persistence server object
            IPersistenceServer persistanceServer = BALCommon.GetPersistenceServer(null, null, null);
            bool result = false;
            if (persistanceServer == null)
                DebugLogger.LogInfo("Persistance Server is Null.");
            else
            {
                //Get TokenKey from request headers
                string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];
                //Get AzureOAuthToken from request headers
                string oauthToken = HttpContext.Current.Request.Headers["oauthtoken"];

                RightManagementRepository repository = new RightManagementRepository(persistanceServer, tokenKey, oauthToken);

                // End is logged before the repository call so that the call's result can be
                // returned directly on the next line.
                DebugLogger.LogEnd("RightManagementService", "SetModuleSectionDisableOnUi");

                return repository.SetModuleSectionDisableOnUi(tfsGroupGuid, moduleSectionId, disableOnUi);
            }
            DebugLogger.LogEnd("RightManagementService", "SetModuleSectionDisableOnUi");
            return result;
        }
    }
}
