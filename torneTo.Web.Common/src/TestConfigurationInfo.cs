/*
 * An id and name pair for one test configuration, set through the constructor; the private setters
 * keep code outside the class from changing them while serialization can still write both.
 */
using System.Runtime.Serialization;
using System;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "TestConfigurationInfo", Namespace = "")]
    public class TestConfigurationInfo
    {
        public TestConfigurationInfo(int id, string configurationName)
        {
            this.id = id;
            this.configurationName = configurationName;
        }

        [DataMember(Name = "id")]
        public int id { get; private set; }

        [DataMember(Name = "configurationName")]
        public string configurationName { get; private set; }
    }
}
