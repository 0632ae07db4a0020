/*
 * Calls CommonUtility.HasConfigurationState in a new application domain whose appSettings give a
 * ConfigurationStateFields value, and checks which flags it reports.
 */
using System;
using torneTo.Web.Common;
using Xunit;

namespace torneTo.Tests.Common
{
    public class ConfigurationStateTests
    {
        /// <summary>
        /// Derives from MarshalByRefObject, so SettingsDomain can create it in the other domain and
        /// its calls run there, where the setting is read.
        /// </summary>
        public class Probe : MarshalByRefObject
        {
            public bool Has(ConfigurationStateFields state) => CommonUtility.HasConfigurationState(state);
        }

        [Fact]
        public void HasConfigurationStateAnswersFromTheSetting()
        {
            var probe = SettingsDomain.Create<Probe>("ConfigurationStateFields", "Embed, OM, AIEnabled");

            Assert.True(probe.Has(ConfigurationStateFields.Embed));
            // A combined argument holds only when every flag in it is set. Embed|OM is true here,
            // while Embed|Vso below is false because Vso is not set.
            Assert.True(probe.Has(ConfigurationStateFields.Embed | ConfigurationStateFields.OM));
            Assert.True(probe.Has(ConfigurationStateFields.AIEnabled));
            Assert.False(probe.Has(ConfigurationStateFields.Vso));
            Assert.False(probe.Has(ConfigurationStateFields.Embed | ConfigurationStateFields.Vso));
        }

        [Fact]
        public void NoStateHoldsWithoutTheSetting()
        {
            // No settings are given, so the value is absent and no flag holds.
            var probe = SettingsDomain.Create<Probe>();

            Assert.False(probe.Has(ConfigurationStateFields.Embed));
            Assert.False(probe.Has(ConfigurationStateFields.Standalone));
        }
    }
}
