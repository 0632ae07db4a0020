using System.Web.Mvc;

namespace torneTo.Web.UI
{
    public static class FilterConfig
    {
        /// <summary>An unhandled error shows the shared Error view.</summary>
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
