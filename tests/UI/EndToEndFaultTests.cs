using System;
using System.ServiceModel.Dispatcher;
using Xunit;

namespace torneTo.Tests.UI
{
    /// <summary>Faults met on the walk from sign-in through the UI to the services, checked without a web server.</summary>
    public class EndToEndFaultTests
    {
        /// <summary>
        /// The System.ServiceModel.Web that the services (and these tests) load from bin/ is Mono's, reassembled with
        /// WebFaultException&lt;T&gt; added; every URI template value of every operation goes through its QueryStringConverter.
        /// </summary>
        [Fact]
        public void BridgeQueryStringConverterConvertsTemplateValues()
        {
            var converter = new QueryStringConverter();
            Assert.Equal(false, converter.ConvertStringToValue("False", typeof(bool)));
            Assert.Equal(TimeSpan.FromMinutes(1), converter.ConvertStringToValue("00:01:00", typeof(TimeSpan)));
        }
    }
}
