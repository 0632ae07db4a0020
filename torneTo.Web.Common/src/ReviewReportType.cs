/*
 * Review report kinds numbered from 1; SelectFilePluginConfig uses the same values 1 to 3.
 */
namespace torneTo.Web.Common
{
    public enum ReviewReportType
    {
        ReviewAuditReport = 1,
        ApprovalAuditReport = 2,
        ReviewResultsReport = 3,
        LegacyReport = 4
    }
}
