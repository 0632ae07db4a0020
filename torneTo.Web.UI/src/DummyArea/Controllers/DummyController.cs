/*
 * Serves two DummyArea actions, each rendering the view named after the action; the area's default
 * route targets DummyMethod.
 */
using System;
using System.Web;
using System.Web.Mvc;
namespace torneTo.Web.UI.DummyArea.Controllers
{
    public class DummyController : Controller
    {
        // GET: Dummy
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult DummyMethod()
        {
            return View();
        }
    }
}
