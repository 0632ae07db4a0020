/*
 * Checks that LicenseService.ValidateLicense, called for one user with three flags, reports the
 * product as not activated.
 */
using torneTo.Web.Common;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    public class LicenseServiceTests
    {
        [Fact]
        public void ValidateLicenseRefusesWhenTheLicenceServerRefuses()
        {
            LicenseInfo info = new LicenseService().ValidateLicense("alice", false, false, true);
            Assert.False(info.ProductActivated);
        }
    }
}
