using System.Text.RegularExpressions;
using Aspose.Words;

namespace SFUtility
{
    public enum ConvertHtmlToDocOutputType
    {
        Docx
    }

    /// <summary>
    /// HTML (a chunk of a generated report) to a Word document. Links and images given relative
    /// to the server root ("/...") are made absolute on the server the HTML came from.
    /// </summary>
    public static class HTMLToWordConverter
    {
        public static Document ConvertHtmlToDoc(string html, string server, ConvertHtmlToDocOutputType outputType, bool useBuilderFormatting = false)
        {
            if (!string.IsNullOrEmpty(server))
            {
                html = Regex.Replace(html ?? string.Empty, "(src|href)=\"/(?!/)", "$1=\"" + server.TrimEnd('/') + "/");
            }
            Document document = new Document();
            new DocumentBuilder(document).InsertHtml(html, useBuilderFormatting);
            return document;
        }
    }
}
