/*
 * Plugin config choices; Default is 0, and 1 to 3 match ReviewReportType's values.
 */
namespace torneTo.Web.Common
{
    public enum SelectFilePluginConfig
    {
        Default = 0,
        ReviewAuditReport = 1,
        ApprovalAuditReport = 2,
        ReviewResultsReport = 3
    }
}
