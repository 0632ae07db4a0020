using System;
using System.IO;
using System.Linq;
using System.Security;

namespace torneTo.Tests.Common
{
    /// <summary>
    /// Creates T in a new application domain whose configuration file is the tests' own (binding
    /// redirects) plus the given appSettings (key, value, key, value ...), so code that reads its
    /// settings at start sees them.
    /// </summary>
    internal static class SettingsDomain
    {
        public static T Create<T>(params string[] settings) where T : MarshalByRefObject
        {
            string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            string adds = string.Concat(Enumerable.Range(0, settings.Length / 2).Select(i =>
                "<add key=\"" + SecurityElement.Escape(settings[2 * i]) + "\" value=\"" + SecurityElement.Escape(settings[2 * i + 1]) + "\" />"));
            string own = new Uri(typeof(T).Assembly.CodeBase).LocalPath + ".config";
            string xml = File.Exists(own) ? File.ReadAllText(own) : "<?xml version=\"1.0\"?><configuration></configuration>";
            File.WriteAllText(config, xml.Replace("</configuration>", "<appSettings>" + adds + "</appSettings></configuration>"));
            var setup = new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(new Uri(typeof(T).Assembly.CodeBase).LocalPath),
                ConfigurationFile = config
            };
            AppDomain domain = AppDomain.CreateDomain(Guid.NewGuid().ToString(), null, setup);
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }
    }
}
