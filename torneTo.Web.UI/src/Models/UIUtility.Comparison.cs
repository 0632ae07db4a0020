using System;
using System.Text;
using System.Web;
using torneTo.Web.UI.RequirementToolKit.Models;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// A field comparison as the work item panel shows it, in the marks the comparison reports use.
    /// </summary>
    public static partial class UIUtility
    {
        /// <summary>
        /// The field's markup: the first value alone when it is unchanged, otherwise the first value
        /// struck through in red followed by the second value in red. Values are HTML-encoded; no
        /// comparison gives an empty string.
        /// </summary>
        public static string GetComparisonHtmlString(FieldComparisonResult fieldComparisonResult)
        {
            if (fieldComparisonResult == null)
            {
                return string.Empty;
            }
            string firstValue = Convert.ToString(fieldComparisonResult.FieldFirstValue);
            string secondValue = Convert.ToString(fieldComparisonResult.FieldSecondValue);
            if (fieldComparisonResult.FieldComparisonStatus == ComparisonResultEnum.None || fieldComparisonResult.FieldComparisonStatus == ComparisonResultEnum.NotApplicable)
            {
                return HttpUtility.HtmlEncode(firstValue);
            }
            StringBuilder html = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(firstValue))
            {
                html.Append("<span style=\"color:Red;text-decoration:line-through;\">").Append(HttpUtility.HtmlEncode(firstValue)).Append("</span>");
            }
            if (!string.IsNullOrWhiteSpace(secondValue))
            {
                html.Append(html.Length > 0 ? " " : string.Empty).Append("<span style=\"color:Red;\">").Append(HttpUtility.HtmlEncode(secondValue)).Append("</span>");
            }
            return html.ToString();
        }
    }
}
