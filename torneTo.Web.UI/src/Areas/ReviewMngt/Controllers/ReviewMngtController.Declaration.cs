using System.Web;
using System.Web.Mvc;
using System.Windows;
using torneTo.Web.UI.Controllers;
using torneTo.Web.Common; 
using torneTo.Web.UI.Models;
using System.Web.Services;
using System.Web.UI;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI; 

namespace torneTo.Web.UI.Areas.ReviewMngt.Controllers
{
    public partial class ReviewMngtController : BaseController, IWIManagment, ICountableComponent, ISearchableComponent, IJobManagement, ISmartReportGenerator, torneTo.Web.UI.Models.Interfaces.IBaselineComponent, IVersionable
    {
    }
}
