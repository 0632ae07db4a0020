/*
 * Report formats; unlike ExportFiletOutputType, docx is 0 and pdf is 1 here.
 */
namespace torneTo.Web.Common
{
    public enum ReportOutputType
    {
        docx,

        pdf,

        html,

        docm
    }
}
