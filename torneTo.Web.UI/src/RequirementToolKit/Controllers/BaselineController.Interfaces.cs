using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;

namespace torneTo.Web.UI.RequirementToolKit.Controllers
{
    public partial class BaselineController : BaseController, ISearchableComponent, ICountableComponent, IFileManagement,
       ISmartReportGenerator, IJobManagement, IWIManagment, IProjectConnection, IBaselineComponent, ICopyWorkItem
    {
    }
}
