using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using torneTo.Web.UI.Utilities;
using log4net;
using Newtonsoft.Json;
using System.Web.Mvc;
namespace torneTo.Web.UI.Areas.VersionPackages.Controllers
{
    public partial class VersionPackagesController : torneTo.Web.UI.Controllers.BaseController, torneTo.Web.UI.Models.Interfaces.IFileManagement, torneTo.Web.UI.Models.IJobManagement, torneTo.Web.UI.Models.IWIManagment, torneTo.Web.UI.Models.IVersionable, torneTo.Web.UI.Models.IRollbackable, torneTo.Web.UI.Models.ISmartReportGenerator
    {
    }
}
