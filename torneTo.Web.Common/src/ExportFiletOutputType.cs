/*
 * Export file formats by position: pdf 0, docx 1, html 2, docm 3, rtf 4.
 */
namespace torneTo.Web.Common
{
    public enum ExportFiletOutputType
    {
        pdf,

        docx,

        html,

        docm,

        rtf
    }
}
