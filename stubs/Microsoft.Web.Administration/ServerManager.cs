// Stands in for Microsoft.Web.Administration (IIS configuration). Plain stand-in: there is no IIS here, so the
// server has no sites or application pools and CommitChanges has nothing to write.
using System;
using System.Collections.Generic;

namespace Microsoft.Web.Administration
{
    public enum ProcessModelIdentityType { LocalSystem, LocalService, NetworkService, SpecificUser, ApplicationPoolIdentity }

    public class ConfigurationAttribute { public object Value { get; set; } }

    public class ConfigurationAttributeCollection
    {
        private readonly Dictionary<string, ConfigurationAttribute> items = new Dictionary<string, ConfigurationAttribute>();
        public ConfigurationAttribute this[string name] { get { ConfigurationAttribute a; if (!items.TryGetValue(name, out a)) items[name] = a = new ConfigurationAttribute(); return a; } }
    }

    public class ApplicationPoolProcessModel
    {
        public ProcessModelIdentityType IdentityType { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public TimeSpan IdleTimeout { get; set; }
        public ConfigurationAttributeCollection Attributes { get; } = new ConfigurationAttributeCollection();
    }

    public class ApplicationPoolPeriodicRestart { public TimeSpan Time { get; set; } }
    public class ApplicationPoolRecycling { public ApplicationPoolPeriodicRestart PeriodicRestart { get; } = new ApplicationPoolPeriodicRestart(); }

    public class ApplicationPool
    {
        public string Name { get; set; }
        public ApplicationPoolProcessModel ProcessModel { get; } = new ApplicationPoolProcessModel();
        public ApplicationPoolRecycling Recycling { get; } = new ApplicationPoolRecycling();
        public ConfigurationAttributeCollection Attributes { get; } = new ConfigurationAttributeCollection();
    }

    public class Application { public string ApplicationPoolName { get; set; } }

    public class Site { public string Name { get; set; } public List<Application> Applications { get; } = new List<Application>(); }

    public class NamedCollection<T> : List<T> where T : class
    {
        private readonly Func<T, string> name;
        public NamedCollection(Func<T, string> name) { this.name = name; }
        public T this[string key] => Find(i => name(i) == key);
    }

    public class ServerManager : IDisposable
    {
        public NamedCollection<Site> Sites { get; } = new NamedCollection<Site>(s => s.Name);
        public NamedCollection<ApplicationPool> ApplicationPools { get; } = new NamedCollection<ApplicationPool>(p => p.Name);
        public void CommitChanges() { }
        /// <summary>
        /// Dispose releases nothing here, while the library's ServerManager frees the hold it keeps
        /// on the IIS configuration system.
        /// </summary>
        public void Dispose() { }
    }
}
