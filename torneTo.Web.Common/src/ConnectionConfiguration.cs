namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// How a server is addressed: the host it applies to and how its account name is read from its
    /// URL. Loaded from the connection configuration file of the workspace.
    /// </summary>
    [Serializable]
    public class ConnectionConfiguration
    {
        public string Host { get; set; }
        public AccountIdentifier AccountIdentifier { get; set; }
    }

    [Serializable]
    public class ConnectionConfigurationCollection : List<ConnectionConfiguration>
    {
    }
}
