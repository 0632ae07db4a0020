using System;
using System.ServiceModel.Web;
using System.Web;
using torneTo.Web.Common;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>Version-package operations of the services app on the sample project, as the UI calls them.</summary>
    public class VariantManagementServiceTests
    {
        [Fact]
        public void AVariantOfAMissingPackageIsRefusedWithTheSaveAsCode()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                string missing = Guid.NewGuid().ToString();
                var fault = Assert.Throws<WebFaultException<ExceptionDetails>>(() => new VariantManagementService().CreatePackageVariant(missing, "Variant 1", "/", "Template", linkSubPackageType: 2, prefix: "v_"));
                Assert.Equal((int)SmartDocsExceptionCodes.FailedToSaveAsPackage, fault.Detail.Status);
                Assert.Contains(missing, fault.Detail.Details);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
