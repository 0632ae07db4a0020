/*
 * Renders the SFBAAssistant view as a partial view and passes the request's speech API key and
 * embed flag to it through ViewData.
 */
using System.Web.Mvc;

namespace BA_Assistant.Areas.SFBAAssistant.Controllers {
    public class BAAssistantController : Controller {
        // GET: SFBAAssistant/BAAssistant
        public ActionResult BAAssistant(string bingSpeechAPIKey, bool isEmbed) {
            ViewData["bingSpeechAPIKey"] = bingSpeechAPIKey;
            ViewData["isEmbed"] = isEmbed;
            return PartialView("~/Areas/SFBAAssistant/Views/BAAssistant/BAAssistant.cshtml");
        }
    }
}
