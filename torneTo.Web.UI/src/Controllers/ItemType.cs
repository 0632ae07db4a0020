/*
 * Exposes one static, settable value that every caller in the process shares.
 */
using torneTo.Web.UI.Models;
using log4net;
using Syncfusion.XlsIO;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Mvc;

namespace torneTo.Web.UI.Controllers {
	public class ItemType {
		/// <summary>
		/// Typed as object, so readers must cast it; it stays null until assigned.
		/// </summary>
		public static object Folder { get; set; }
	}
}
