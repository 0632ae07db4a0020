/*
 * Keeps a work item info collection in the user's ASP.NET session, so it survives between requests
 * from the same session and reads back as null when nothing has been stored.
 */
using torneTo.Web.Common;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;
using Kendo.Mvc.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StackExchange.Redis;
using Syncfusion.XlsIO;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Syncfusion.HtmlConverter;

namespace torneTo.Web.UI.Controllers
{
    public partial class VSOTorneTo4TFSController : BaseController, ISmartReportGenerator, ICopyWorkItem, IWIManagment, IJobManagement, ICopyTestPlan
    {
        #region "Fields"

        /// <summary>
        /// The getter and setter both use this key, so a collection written by the setter is the
        /// one the getter finds on a later request.
        /// </summary>
        const string SESSION_VSOWORKITEM_INFO_COLLECTION = "VSOWorkItemInfoCollection";        
        ExceptionDetails mLastExceptionOccured;

        /// <summary>Path of the AI edit page under the AI application's address (setting COPILOT_APPLICATION_URL names).</summary>
        const string COPILOT_AI_EDIT_URL = "aiedit";
        #endregion

        #region "Properties"
                      

        public WorkItemInfoCollection VSOWorkItemInfoCollection
        {
            get
            {
                // The cast throws InvalidCastException if something of another type is stored
                // under this key.
                WorkItemInfoCollection workItemInformationCollection = (WorkItemInfoCollection)Session[SESSION_VSOWORKITEM_INFO_COLLECTION];
                // Null means nothing has been stored yet in this session or the session was reset,
                // so callers must check before use.
                if (workItemInformationCollection == null)
                {
                    return null;
                }
                return workItemInformationCollection;
            }
            set
            {
                // Assigning null stores null, so the next get returns null.
                Session[SESSION_VSOWORKITEM_INFO_COLLECTION] = value;
            }
        }


        #endregion
    }
}
