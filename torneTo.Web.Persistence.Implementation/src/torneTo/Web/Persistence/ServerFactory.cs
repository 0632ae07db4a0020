using System;
using System.Collections.Generic;
using System.Net;
using torneTo.Web.Persistence.Implementation;
using torneTo.Web.Persistence.Implementation.TFS;
using torneTo.Web.Common;

namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Responsible for creating the persistent servers.
    /// </summary>
    public sealed class ServerFactory : FactoryBase
    {
        #region Constructor
        /// <summary>
        /// Private constructor, so the type is used only through its static members.
        /// </summary>
        private ServerFactory()
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Creates a server based on the given server type and the given settings.
        /// </summary>
        /// <param name="serverTypes">The Server type that has to be produced.</param>
        /// <param name="serverSettings">The Settings for the server to be produced.</param>
        /// <param name="serverCredentials">The Server credential to access.</param>
        /// <returns>A OperationResult is returned, which makes a catch-all place for the result.</returns>
        public static OperationResult CreateServer(ServerTypes serverTypes, IDictionary<string, object> serverSettings,
            IDictionary<string, object> serverCredentials, bool useWithOutCredentialsForTeams = false)
        {
            // Passes a null credentials object so the dictionary credentials are used when
            // building the settings.
            return CreateServer(serverTypes, serverSettings, serverCredentials, null, useWithOutCredentialsForTeams);
        }

        /// <summary>
        /// Creates the Server.
        /// </summary>
        /// <param name="serverTypes">The Server type.</param>
        /// <param name="serverSettings">The Server Settings.</param>
        /// <param name="serverCredentials">The crendential object to connect to server.</param>
        /// <returns>A <see cref="OperationResult"/> is returned, which makes a catch-all place for the result.</returns>
        public static OperationResult CreateServer(ServerTypes serverTypes, IDictionary<string, object> serverSettings,
            ICredentials serverCredentials)
        {
            // Passes null for the dictionary credentials; useWithOutCredentialsForTeams stays
            // false on this path.
            return CreateServer(serverTypes, serverSettings, null, serverCredentials);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates the server.
        /// </summary>
        /// <param name="serverTypes">The server types to create</param>
        /// <param name="serverSettings">The sever settings to populate the server with.</param>
        /// <param name="serverCredentials">The server credentials to populate the server with.</param>
        /// <param name="serverCredentialsObject">The crendential object to connect to server.</param>
        /// <param name="useWithOutCredentialsForTeams">Indicates whether to use credentials to access TeamServices.</param>
        /// <returns>An <see cref="OperationResult"/> is returned, which makes a catch-all place for to make the result compitable.</returns>
        private static OperationResult CreateServer(ServerTypes serverTypes, IDictionary<string, object> serverSettings,
            IDictionary<string, object> serverCredentials, ICredentials serverCredentialsObject, bool useWithOutCredentialsForTeams = false)
        {
            OperationResult operationResult = null;

            try
            {
                // Only TeamFoundationServer builds a server; every other value, including None,
                // returns Failure without throwing.
                switch (serverTypes)
                {
                    case ServerTypes.TeamFoundationServer:
                        
                        // The GitLooseSource configuration state is read here, once, and passed to
                        // the Server constructor.
                        var tfsServer = new Server(CommonUtility.HasConfigurationState(ConfigurationStateFields.GitLooseSource));
                        IServerSettings tfsServerSettings = null;

                        // A supplied ICredentials object takes precedence; the credential
                        // dictionary is used only when that object is null.
                        if (serverCredentialsObject == null)
                        {
                            tfsServerSettings = new ServerSettings(serverSettings, serverCredentials);
                        }
                        else
                        {
                            tfsServerSettings = new ServerSettings(serverSettings, serverCredentialsObject); 
                        }

                        operationResult = tfsServer.Initialize(tfsServerSettings, useWithOutCredentialsForTeams);
                        // On success the result is replaced so that Tag holds the initialized
                        // server. On any other status the Initialize result is returned unchanged,
                        // and the server is not handed back.
                        if (operationResult.OperationStatus.Equals(OperationStatusTypes.Success))
                        {
                            operationResult = new OperationResult(OperationStatusTypes.Success, tfsServer);
                        }

                        break;


                    case ServerTypes.None:
                        operationResult = new OperationResult(OperationStatusTypes.Failed,
                            "No server type defined.");
                        break;

                    default:
                        operationResult = new OperationResult(OperationStatusTypes.Failed,
                            "Server type not supported.");
                        break;
                }
            }
            catch (Exception exception)
            {
                PersistenceUtility.Log(LogLevel.Error, exception);
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, exception);
            }

            return operationResult;
        }
        #endregion
    }
}
