using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using torneTo.Web.Persistence;
using Microsoft.SharePoint.Client;

namespace torneTo.Web.Services.OAuth
{
    /// <summary>
    /// Data contract. Wire names come from the Name values, not the property names. The
    /// interface-typed members need their concrete types known to the serializer.
    /// </summary>
    [DataContract(Name = "WorkSpaceSession")]
    public class WorkSpaceSession
    {
        /// <summary>
        /// Default constructor, It is required for the serialization or deserialization
        /// of this object
        /// </summary>
        public WorkSpaceSession()
        {
            // Every new instance gets a fresh GUID key. DataContractSerializer does not run
            // constructors, so a deserialized session keeps the key from its data.
            SessionKey = Guid.NewGuid().ToString();
        }


        /// <summary>
        /// Get Automatically Initialized Property for Session Key
        /// </summary>
        [DataMember(Name = "SessionKey")]
        public string SessionKey { get; private set; }


        /// <summary>
        /// Get Automatically Initialized Property for Persistence Server
        /// </summary>
        [DataMember(Name = "PersistenceServer")]
        public IPersistenceServer PersistenceServer { get; set; }

        /// <summary>
        /// Get Automatically Initialized Property for User
        /// </summary>
        [DataMember(Name = "User")]
        public User User { get; set; }


        /// <summary>
        /// Gets or sets the name of the Server
        /// </summary>
        [DataMember(Name = "ServerUrl")]
        public string ServerUrl { get; set; }

        /// <summary>
        /// Gets or sets the Server Object
        /// </summary>
        [DataMember(Name = "Server")]
        public IServer Server { get; set; }


        /// <summary>
        /// Gets or Sets the client context
        /// </summary>
        [DataMember(Name = "ClientContext")]
        public Dictionary<Uri, ClientContext> ClientContext { get; set; }

        /// <summary>
        /// Gets or Sets the library folders
        /// </summary>
        [DataMember(Name = "LibraryFolders")]
        public List<Folder> LibraryFolders { get; set; }

        /// <summary>
        /// Gets or Sets the secondary connection info
        /// </summary>
        [DataMember(Name = "SecondaryConnectionInfo")]
        public Dictionary<string, IPersistenceServer> SecondaryConnectionInfo { get; set; }

    }
}
