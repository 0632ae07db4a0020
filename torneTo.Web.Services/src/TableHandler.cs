namespace torneTo.Web.Services
{
    using System.Linq;
    using HtmlAgilityPack;

    /// <summary>
    /// Tables of a report's HTML before the Word export.
    /// </summary>
    internal static class TableHandler
    {
        /// <summary>
        /// Puts each table's caption where HTML wants it, as the table's first child; other content is kept as it is.
        /// </summary>
        internal static string ValidateTableCaptionHtml(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }
            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(html);
            bool changed = false;
            foreach (HtmlNode table in document.DocumentNode.Descendants("table").ToList())
            {
                HtmlNode caption = table.ChildNodes.FirstOrDefault(node => node.Name == "caption");
                if (caption != null && table.ChildNodes.First(node => node.NodeType == HtmlNodeType.Element) != caption)
                {
                    table.RemoveChild(caption);
                    table.PrependChild(caption);
                    changed = true;
                }
            }
            return changed ? document.DocumentNode.OuterHtml : html;
        }
    }
}
