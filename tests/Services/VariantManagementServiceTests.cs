using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Web;
using System.Web;
using Newtonsoft.Json;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Entities.Variant_Management;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>Version-package operations of the services app on the sample project, as the UI calls them.</summary>
    public class VariantManagementServiceTests
    {
        [Fact]
        public void ATemplateIsSavedAndAVersionPackageIsMadeFromIt()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                string name = "T" + Guid.NewGuid().ToString("N");
                var template = new SmartDocsTemplate { TemplateGuid = name, RootWI = "Feature", AlternateLinkType = "", WIMappings = new List<SmartDocsTemplateItem> { new SmartDocsTemplateItem { wiType = "Feature" } } };
                new ResourceService().SaveAsTemplate(new TemplateFile { Name = name, FileType = FileType.SmartDocs, FileServerPath = "/" + name + ".smd", FileContent = JsonConvert.SerializeObject(new SmartDocsFile { Template = template }) });

                var info = new CreateVersionPackageInfo { RootElements = new List<RevWorkItemInfo> { new RevWorkItemInfo { WorkItemId = 1, IsLive = true, WorkItemRev = -1 } } };
                RevVersionPackage package = new VariantManagementService().CreateRevVersionPackage("P" + name, "/", "My Templates/" + name, "d", "a|b", info);

                Assert.Equal("Feature", package.PackageRoot.Type);
                Assert.Equal(1, Assert.Single(package.RootItems).WorkItemId);
                var listed = new VariantManagementService().GetSmartDocsOnRevVersionPackage("/P" + name + ".vaf", null, Guid.NewGuid().ToString(), 0, 50).SmartDocsSectionCollection;
                Assert.Equal("Sign-in", listed.Single(s => s.Id == 1).Title);
                var missing = Assert.Throws<WebFaultException<ExceptionDetails>>(() => new VariantManagementService().CreateRevVersionPackage("Q" + name, "/", "My Templates/none", "d", null, info));
                Assert.Equal((int)SmartDocsExceptionCodes.FailedToCreatePackage, missing.Detail.Status);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void AVersionPackageGetsTwoItemsUnderItsRootAndListsThem()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                string name = "T" + Guid.NewGuid().ToString("N");
                var story = new SmartDocsTemplateItem { wiType = "User Story", linkTypes = new List<string> { "System.LinkTypes.Hierarchy-Forward" }, links = new SmartDocsTemplateItemCollection() };
                var template = new SmartDocsTemplate { TemplateGuid = name, RootWI = "Feature", AlternateLinkType = "", WIMappings = new List<SmartDocsTemplateItem> { story } };
                new ResourceService().SaveAsTemplate(new TemplateFile { Name = name, FileType = FileType.SmartDocs, FileServerPath = "/" + name + ".smd", FileContent = JsonConvert.SerializeObject(new SmartDocsFile { Template = template }) });
                var service = new VariantManagementService();
                RevVersionPackage package = service.CreateRevVersionPackage("P" + name, "/", "My Templates/" + name, "d", null, new CreateVersionPackageInfo());
                Assert.True(package.PackageRoot.WorkItemId > 0);
                string path = "/P" + name + ".vaf", paging = Guid.NewGuid().ToString();

                SmartDocsSection root = Assert.Single(service.GetSmartDocsOnRevVersionPackage(path, null, paging, 0, 50).SmartDocsSectionCollection);
                Assert.Equal("P" + name, root.Title);
                service.AddExistingWorkItem(new AddExistingWorkItemDTO { ContextSmartDocsSection = root, PagingUniqueId = paging,
                    WorkItemsToAdd = new[] { new RevWorkItemInfo { WorkItemId = 2, Type = "User Story", IsLive = true, WorkItemRev = -1, WorkItemUpdateId = -1 }, new RevWorkItemInfo { WorkItemId = 3, Type = "User Story", IsLive = true, WorkItemRev = -1, WorkItemUpdateId = -1 } } });

                var sections = service.GetSmartDocsOnRevVersionPackage(path, null, Guid.NewGuid().ToString(), 0, 50).SmartDocsSectionCollection;
                Assert.Equal(new[] { package.PackageRoot.WorkItemId, 2, 3 }, sections.Select(s => s.Id));
                Assert.Equal("User signs in with a password", sections[1].Title);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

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
