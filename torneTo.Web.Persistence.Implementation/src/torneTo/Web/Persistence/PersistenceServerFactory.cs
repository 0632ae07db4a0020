using System;
using System.Collections.Generic;
using System.Net;
using torneTo.Web.Persistence.Implementation;
using torneTo.Web.Persistence.Implementation.TFS;
using torneTo.Web.Common;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Responsible for creating the peristence servers.
    /// </summary>
    public sealed class PersistenceServerFactory : FactoryBase
    {
        #region Constructor

        /// <summary>
        /// Private constructor, so the factory is used only through its static members.
        /// </summary>
        private PersistenceServerFactory()
        {
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Creates a server based on the given server type and the given settings.
        /// </summary>
        /// <param name="persitenceServerTypes">The Server type that has to be produced.</param>
        /// <param name="serverSettings">The Settings for the server to be produced.</param>
        /// <param name="serverCredentials">The Server credential to access.</param>
        /// <param name="workingfolder">The age's local source code path.</param>
        /// <param name="accessTokenKey">The access token to use the OAuth API's</param>
        /// <param name="enableLoadBalancer">Indicates if load balancer is enabled</param>
        /// <param name="useCredentialsForChangeServer">specifies if we need get profile usig credentials for tfs</param>
        /// <returns>A OperationResult is returned, which makes a catch-all place for the result.</returns>
        public static OperationResult CreateServer(PersitenceServerTypes persitenceServerTypes,
            IDictionary<string, object> serverSettings,
            IDictionary<string, object> serverCredentials, string workingfolder, string accessTokenKey, bool enableLoadBalancer, bool useCredentialsForChangeServer)
        {
            return CreateServer(persitenceServerTypes, serverSettings, serverCredentials, null, workingfolder, accessTokenKey, enableLoadBalancer, useCredentialsForChangeServer);
        }

        /// <summary>
        /// Creates the Server.
        /// </summary>
        /// <param name="persitenceServerTypes">The Server type.</param>
        /// <param name="serverSettings">The Server Settings.</param>
        /// <param name="serverCredentials">The crendential object to connect to server.</param>
        /// <param name="workingfolder">The age's local source code path.</param>
        /// <param name="useCredentialsForChangeServer">specifies if we need get profile usig credentials for tfs</param>
        /// <returns>A <see cref="OperationResult"/> is returned, which makes a catch-all place for the result.</returns>
        public static OperationResult CreateServer(PersitenceServerTypes persitenceServerTypes,
            IDictionary<string, object> serverSettings, ICredentials serverCredentials, string workingfolder, bool useCredentialsForChangeServer)
        {
            // With an ICredentials object there is no access token and the load balancer is always
            // disabled.
            return CreateServer(persitenceServerTypes, serverSettings, null, serverCredentials, workingfolder, null, false, useCredentialsForChangeServer);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates the server.
        /// </summary>
        /// <param name="persitenceServerTypes">The server types to create</param>
        /// <param name="serverSettings">The sever settings to populate the server with.</param>
        /// <param name="serverCredentials">The server credentials to populate the server with.</param>
        /// <param name="serverCredentialsObject">The crendential object to connect to server.</param>
        /// <param name="workingfolder">The age's local source code path.</param>
        /// <param name="accessTokenKey">The access token to use the OAuth API's</param>
        /// <param name="enableLoadBalancer">Indicates if load balancer is enabled</param>
        /// <param name="useCredentialsForChangeServer">specifies if we need get profile usig credentials for tfs</param>
        /// <returns>An <see cref="OperationResult"/> is returned, which makes a catch-all place for to make the result compitable.</returns>
        private static OperationResult CreateServer(PersitenceServerTypes persitenceServerTypes,
            IDictionary<string, object> serverSettings,
            IDictionary<string, object> serverCredentials, ICredentials serverCredentialsObject, string workingfolder, string accessTokenKey, bool enableLoadBalancer, bool useCredentialsForChangeServer)
        {
            DebugLogger.LogDebug("PersistenceServerFactory.CreateServer() :: START");
            // Ticks are captured before the try block, so the timing also covers failed and thrown
            // creations.
            long startTime = DateTime.Now.Ticks;
            OperationResult operationResult = null;
            try
            {
				// Read once before the switch and passed to Initialize as isConfigStateSet.
				bool isConfigStateSet = CommonUtility.HasConfigurationState(ConfigurationStateFields.GitLooseSource);

                switch (persitenceServerTypes)
                {
					case PersitenceServerTypes.TeamFoundationServer:
                        
						var tfsPersistenceServer = new PersistenceServer();
                        IPersistenceServerSettings tfsPersistenceServerSettings;
                        // An explicit credentials object wins over the credential dictionary.
                        if (serverCredentialsObject == null)
                        {
                            tfsPersistenceServerSettings = new PersistenceServerSettings(serverSettings, serverCredentials);
                        }
                        else
                        {
                            tfsPersistenceServerSettings = new PersistenceServerSettings(serverSettings, serverCredentialsObject);
                        }

                        operationResult = tfsPersistenceServer.Initialize(tfsPersistenceServerSettings, workingfolder, isConfigStateSet, accessTokenKey, enableLoadBalancer, useCredentialsForChangeServer);
                        // Only a successful Initialize has its Tag replaced with the persistence
                        // server; failure results pass through as returned.
                        if (operationResult.OperationStatus.Equals(OperationStatusTypes.Success))
                        {
                            operationResult = new OperationResult(OperationStatusTypes.Success, tfsPersistenceServer);
                        }

                        break;

                    // None and unknown types both return Failure, but with different messages so
                    // callers can tell them apart.
                    case PersitenceServerTypes.None:
                        operationResult = new OperationResult(OperationStatusTypes.Failed,
                            "No persistence server type defined.");
                        break;

                    default:
                        operationResult = new OperationResult(OperationStatusTypes.Failed,
                            "Persistence Server type not supported.");
                        break;
                }
            }
            catch (Exception exception)
            {
                PersistenceUtility.Log(LogLevel.Error, exception);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, exception);
            }
            
            startTime = DateTime.Now.Ticks - startTime;
            // The tick difference is used as a DateTime to split it into parts. Only the minute,
            // second and millisecond parts are printed, so any whole hours are dropped. For
            // example, 1h 2m 3s shows as "2 mins 3 secs 0 millisec."
            DateTime elapsedTime = new DateTime(startTime);
            DebugLogger.LogInfo("Time taken to Create Server is: " + elapsedTime.Minute.ToString() + " mins " + elapsedTime.Second.ToString() + " secs " + elapsedTime.Millisecond.ToString() + " millisec.");

            DebugLogger.LogDebug("PersistenceServerFactory.CreateServer() :: END");
            return operationResult;
        }
        #endregion
    }
}
