/*
 * Defines the token types for a parsed Word-derived HTML document: heading levels 6 to 9,
 * paragraphs, tables, rows, information and unhandled content. It also defines the TokenBlock tree
 * that holds those tokens. Each token keeps an id, a text value and a shared XmlDocument, and
 * HtmlValue finds the first anchor whose name equals the id. From that anchor it rebuilds a small
 * HTML fragment around the matching element, working on a fresh copy so the shared document is
 * never edited. Table, row and unhandled fragments then have their marker anchors unwrapped before
 * the numeric non-breaking-space entity is rewritten as &nbsp;.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace torneTo.BAL
{
    #region TokenClasses
    /// <summary>
    /// Heading token for level 6, whose HTML comes from the shared HeadingToken.GetHTMLValue
    /// lookup.
    /// </summary>
    internal class Heading6Token : HeadingToken, IToken, ISymbolBase
    {
        private string mId;
        /// <summary>
        /// The document is searched for an anchor named by mId on every HtmlValue read; the token
        /// only reads it and never changes it.
        /// </summary>
        private XmlDocument mIdsBasedCompleteHtml;
        private string mValue;
        internal Heading6Token(string id, string value, XmlDocument idsBasedCompleteHtml)
        {
            this.mId = id;
            this.mIdsBasedCompleteHtml = idsBasedCompleteHtml;
            this.mValue = value;
        }
        /// <summary>
        /// A new list is built on each read, so callers may change it freely. Level 6 accepts the
        /// deeper headings 7 to 9 but not another level 6.
        /// </summary>
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return new List<SymbolEnums>() { SymbolEnums.Heading7, SymbolEnums.Heading8, SymbolEnums.Heading9, SymbolEnums.Paragraph, SymbolEnums.Table, SymbolEnums.Unhandled };
            }
        }
        public bool IsCollection
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Computed on every read, not cached, so each access runs a new XPath search and XML load.
        /// </summary>
        public string HtmlValue
        {
            get
            {
                return GetHTMLValue(mId, mIdsBasedCompleteHtml);
            }
        }
        public string Id
        {
            get
            {
                return mId;
            }
        }
        public SymbolEnums Name
        {
            get
            {
                return SymbolEnums.Heading6;
            }
        }
        public string Value
        {
            get
            {
                return mValue;
            }
        }
        /// <summary>
        /// Set from outside, for example by TokenBlock.SetIndex, which numbers tokens of the same
        /// class.
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// Matches only when the other token is a Heading6Token, so headings of other levels never
        /// count as the same type.
        /// </summary>
        public bool IsSameType(IToken token)
        {
            return token is Heading6Token;
        }
    }
    internal class Heading7Token : HeadingToken, IToken, ISymbolBase
    {
        private string mId;
        private XmlDocument mIdsBasedCompleteHtml;
        private string mValue;
        internal Heading7Token(string id, string value, XmlDocument idsBasedCompleteHtml)
        {
            this.mId = id;
            this.mIdsBasedCompleteHtml = idsBasedCompleteHtml;
            this.mValue = value;
        }
        /// <summary>
        /// Level 7 accepts headings 8 and 9 plus body content; shallower levels are never valid
        /// children.
        /// </summary>
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return new List<SymbolEnums>() { SymbolEnums.Heading8, SymbolEnums.Heading9, SymbolEnums.Paragraph, SymbolEnums.Table, SymbolEnums.Unhandled };
            }
        }
        public bool IsCollection
        {
            get
            {
                return false;
            }
        }
        public string HtmlValue
        {
            get
            {
                return GetHTMLValue(mId, mIdsBasedCompleteHtml);
            }
        }
        public string Id
        {
            get
            {
                return this.mId;
            }
        }
        public SymbolEnums Name
        {
            get
            {
                return SymbolEnums.Heading7;
            }
        }
        public string Value
        {
            get
            {
                return this.mValue;
            }
        }
        public int Index { get; set; }
        public bool IsSameType(IToken token)
        {
            return token is Heading7Token;
        }
    }
    internal class Heading8Token : HeadingToken, IToken, ISymbolBase
    {
        private string mId;
        private XmlDocument mIdsBasedCompleteHtml;
        private string mValue;
        internal Heading8Token(string id, string value, XmlDocument idsBasedCompleteHtml)
        {
            this.mId = id;
            this.mIdsBasedCompleteHtml = idsBasedCompleteHtml;
            this.mValue = value;
        }
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                // Level 8 accepts only heading 9 among the headings.
                return new List<SymbolEnums>() { SymbolEnums.Heading9, SymbolEnums.Paragraph, SymbolEnums.Table, SymbolEnums.Unhandled };
            }
        }
        public bool IsCollection
        {
            get
            {
                return false;
            }
        }
        public string HtmlValue
        {
            get
            {
                return GetHTMLValue(mId, mIdsBasedCompleteHtml);
            }
        }
        public string Id
        {
            get
            {
                return this.mId;
            }
        }
        public SymbolEnums Name
        {
            get
            {
                return SymbolEnums.Heading8;
            }
        }
        public string Value
        {
            get
            {
                return this.mValue;
            }
        }
        public int Index { get; set; }
        public bool IsSameType(IToken token)
        {
            return token is Heading8Token;
        }
    }
    internal class Heading9Token : HeadingToken, IToken, ISymbolBase
    {
        private string mId;
        private XmlDocument mIdsBasedCompleteHtml;
        private string mValue;
        internal Heading9Token(string id, string value, XmlDocument idsBasedCompleteHtml)
        {
            this.mId = id;
            this.mIdsBasedCompleteHtml = idsBasedCompleteHtml;
            this.mValue = value;
        }
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                // Heading 9 is the deepest level, so only body content (paragraph, table,
                // unhandled) may nest under it.
                return new List<SymbolEnums>() { SymbolEnums.Paragraph, SymbolEnums.Table, SymbolEnums.Unhandled };
            }
        }
        public bool IsCollection
        {
            get
            {
                return false;
            }
        }
        public string HtmlValue
        {
            get
            {
                return GetHTMLValue(mId, mIdsBasedCompleteHtml);
            }
        }
        public string Id
        {
            get
            {
                return mId;
            }
        }
        public SymbolEnums Name
        {
            get
            {
                return SymbolEnums.Heading9;
            }
        }
        public string Value
        {
            get
            {
                return mValue;
            }
        }
        public int Index { get; set; }
        public bool IsSameType(IToken token)
        {
            return token is Heading9Token;
        }
    }
    /// <summary>
    /// Base class whose only member is the HTML lookup shared by the four heading tokens.
    /// </summary>
    internal class HeadingToken : IHeadingToken
    {
        /// <summary>
        /// Finds the first anchor named id and returns a copy of its parent element whose whole
        /// content is replaced by the anchor's inner markup. For example, the parent
        /// &lt;h6&gt;&lt;a name="h"&gt;Title&lt;/a&gt; tail&lt;/h6&gt; gives
        /// &lt;h6&gt;Title&lt;/h6&gt;, so siblings of the anchor are dropped. Returns an empty
        /// string when the document is null, no anchor matches, the anchor has no parent, or any
        /// step throws.
        /// </summary>
        internal string GetHTMLValue(string id, XmlDocument mIdsBasedCompleteHtmlDoc)
        {
            string result = string.Empty;
            try
            {
                if (mIdsBasedCompleteHtmlDoc != null)
                {
                    // The id is placed between single quotes inside the XPath predicate, so only
                    // an exact name match is found; with several matches, only the first is used.
                    XmlNodeList xnl = mIdsBasedCompleteHtmlDoc.SelectNodes("//a[@name='" + id + "']");
                    if (xnl != null && xnl.Count > 0)
                    {
                        XmlNode node = xnl[0];
                        string innerXml = node.InnerXml;
                        XmlNode parent = node.ParentNode;
                        if (parent != null)
                        {
                            // The parent is copied into a separate document so the edit below does
                            // not touch the shared source document.
                            XmlDocument xd = new XmlDocument();
                            xd.LoadXml(parent.OuterXml);
                            // Loading an element's outer XML makes that element the root, so
                            // FirstChild is the copied parent; setting its InnerXml removes the
                            // anchor wrapper and any sibling content.
                            xd.FirstChild.InnerXml = innerXml;
                            // Numeric non-breaking-space entities in the output are written as the
                            // named &nbsp; form.
                            result = xd.OuterXml.Replace("&#160;", "&nbsp;");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged rather than rethrown, so callers see an empty string in
                // their place.
                Web.Common.DebugLogger.LogError(ex);
            }

            return result;
        }
    }
    /// <summary>
    /// Collection token that may contain only cells; it keeps an id and document like the others,
    /// but its HTML value does not use them.
    /// </summary>
    internal class InformationToken : IToken, ISymbolBase
    {
        private string mId;
        private XmlDocument mIdsBasedCompleteHtml;
        private string mValue;
        internal InformationToken(string id, string value, XmlDocument idsBasedCompleteHtml)
        {
            this.mId = id;
            this.mIdsBasedCompleteHtml = idsBasedCompleteHtml;
            this.mValue = value;
        }
        /// <summary>
        /// Always returns the empty string, whatever id or document the token holds.
        /// </summary>
        private string GetHTMLValue()
        {
            return "";
        }

        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return new List<SymbolEnums>() { SymbolEnums.Cell };
            }
        }

        /// <summary>
        /// True here, as for rows and tables, in contrast to the heading, paragraph and unhandled
        /// tokens.
        /// </summary>
        public bool IsCollection
        {
            get
            {
                return true;
            }
        }

        public string HtmlValue
        {
            get
            {
                return GetHTMLValue();
            }
        }

        public string Id
        {
            get
            {
                return this.mId;
            }
        }

        public SymbolEnums Name
        {
            get
            {
                return SymbolEnums.Information;
            }
        }

        public string Value
        {
            get
            {
                return this.mValue;
            }
        }
        public int Index { get; set; }
        public bool IsSameType(IToken token)
        {
            return token is InformationToken;
        }
    }
    /// <summary>
    /// Paragraph token; it builds its HTML the same way the heading tokens do and is a leaf, with
    /// no allowed children.
    /// </summary>
    internal class ParagraphToken : IToken, ISymbolBase
    {
        private string mId;
        private XmlDocument mIdsBasedCompleteHtml;
        private string mValue;
        internal ParagraphToken(string id, string value, XmlDocument idsBasedCompleteHtml)
        {
            this.mId = id;
            this.mIdsBasedCompleteHtml = idsBasedCompleteHtml;
            this.mValue = value;
        }
        /// <summary>
        /// Same result as HeadingToken.GetHTMLValue: the anchor's parent element copied with only
        /// the anchor's inner markup as its content. Any exception, including one raised by the
        /// lookup itself, is logged and yields an empty string.
        /// </summary>
        private string GetHTMLValue()
        {
            string result = string.Empty;
            try
            {
                XmlNodeList xnl = mIdsBasedCompleteHtml.SelectNodes("//a[@name='" + mId + "']");
                if (xnl != null && xnl.Count > 0)
                {
                    XmlNode node = xnl[0];
                    // An anchor with no parent has no enclosing element to copy, so the method
                    // logs this and returns the empty result.
                    if (node.ParentNode == null)
                    {
                        Web.Common.DebugLogger.LogInfo("Anchor parent node is null.");
                        return result;
                    }
                    string innerXml = node.InnerXml;
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(node.ParentNode.OuterXml);
                    xd.FirstChild.InnerXml = innerXml;
                    result = xd.OuterXml.Replace("&#160;", "&nbsp;");
                }
            }
            catch (Exception ex)
            {
                Web.Common.DebugLogger.LogError(ex);
            }

            return result;
        }
        /// <summary>
        /// An empty list marks the paragraph as a leaf in the token tree.
        /// </summary>
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return new List<SymbolEnums>();
            }
        }
        public bool IsCollection
        {
            get
            {
                return false;
            }
        }
        public string HtmlValue
        {
            get
            {
                return GetHTMLValue();
            }
        }
        public string Id
        {
            get
            {
                return mId;
            }
        }
        public SymbolEnums Name
        {
            get
            {
                return SymbolEnums.Paragraph;
            }
        }
        public string Value
        {
            get
            {
                return mValue;
            }
        }
        public int Index { get; set; }

        public bool IsSameType(IToken token)
        {
            return token is ParagraphToken;
        }
    }
    /// <summary>
    /// Row token; its HTML is the nearest enclosing table row, wrapped in a copy of that row's own
    /// parent element and stripped of marker anchors.
    /// </summary>
    internal class RowToken : IToken, ISymbolBase
    {
        private string mId;
        private XmlDocument mIdsBasedCompleteHtml;
        private string mValue;
        internal RowToken(string id, string value, XmlDocument idsBasedCompleteHtml)
        {
            this.mId = id;
            this.mIdsBasedCompleteHtml = idsBasedCompleteHtml;
            this.mValue = value;
        }
        /// <summary>
        /// Searches from the anchor's parent up to the nearest tr element. It loads a copy of the
        /// tr's parent, for example tbody or table, and replaces that copy's content with only this
        /// row, so sibling rows are left out. Then it unwraps marker anchors. Returns an empty
        /// string when no anchor, parent or tr is found, or when a step throws.
        /// </summary>
        private string GetHTMLValue()
        {
            string result = string.Empty;
            try
            {
                XmlNodeList xnl = this.mIdsBasedCompleteHtml.SelectNodes("//a[@name='" + this.mId + "']");
                if (xnl != null && xnl.Count > 0)
                {
                    XmlNode node = xnl[0].ParentNode;
                    if (node != null)
                    {
                        // Element names are compared exactly, so only a lowercase tr ends the
                        // walk.
                        while (node != null && node.Name != "tr")
                        {
                            node = node.ParentNode;
                        }
                        if (node == null)
                        {
                            Web.Common.DebugLogger.LogInfo("Unable to find tr in parents.");
                            return result;
                        }
                        string innerNodes = node.OuterXml;
                        XmlDocument xd = new XmlDocument();
                        // The row's parent becomes the root of a new document; the next line swaps
                        // its children for this one row's markup.
                        xd.LoadXml(node.ParentNode.OuterXml);
                        xd.FirstChild.InnerXml = innerNodes;
                        result = removeAnchor(xd.FirstChild).OuterXml.Replace("&#160;", "&nbsp;");
                    }
                }
            }
            catch (Exception ex)
            {
                Web.Common.DebugLogger.LogError(ex);
            }

            return result;
        }
        /// <summary>
        /// Unwraps marker anchors in the copied fragment and returns the same node. A leading // in
        /// XPath searches the whole owner document, which here holds only the copied fragment.
        /// Errors are logged at debug level, and the node is returned in whatever state it reached.
        /// </summary>
        private XmlNode removeAnchor(XmlNode parentNode)
        {
            Web.Common.DebugLogger.LogStart("RowToken", "removeAnchor");
            try
            {
                XmlNodeList paragraphAnchors = parentNode.SelectNodes("//a[contains(@name,'Paragraph')]");
                if (paragraphAnchors != null)
                {
                    foreach (XmlNode paragraphAnchor in paragraphAnchors)
                    {
                        // A Paragraph anchor with content replaces the entire content of its
                        // parent, so text beside the anchor in that parent is dropped; empty
                        // Paragraph anchors are left in place.
                        if (paragraphAnchor.HasChildNodes)
                        {
                            XmlNode parent = paragraphAnchor.ParentNode;
                            if (parent != null)
                            {
                                parent.InnerXml = paragraphAnchor.InnerXml;
                            }
                        }
                    }
                }
                // Each call unwraps anchors whose name contains the given fragment. contains() is
                // case-sensitive, so each name fragment must match its exact spelling, such as
                // 'stratTable-'.
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'stratTable-')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'row-start')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'row-end')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'cell')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'endTable')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'Unhandled')]");
            }
            catch (Exception ex)
            {
                Web.Common.DebugLogger.LogDebug(ex);
            }

            Web.Common.DebugLogger.LogEnd("RowToken", "removeAnchor");
            return parentNode;
        }
        /// <summary>
        /// Replaces each matching anchor with its own inner markup by string substitution on the
        /// parent's InnerXml. For example, &lt;td&gt;&lt;a name="cell-1"&gt;x&lt;/a&gt;&lt;/td&gt;
        /// becomes &lt;td&gt;x&lt;/td&gt;, and an empty anchor is removed entirely.
        /// </summary>
        private void removeInfoAnchorTag(XmlNode parentNode, string XPath)
        {
            Web.Common.DebugLogger.LogStart("RowToken", "removeInfoAnchorTag");
            string outerXML = string.Empty;
            string innerXML = string.Empty;
            XmlNodeList unhandledNodes = parentNode.SelectNodes(XPath);
            if (unhandledNodes != null)
            {
                foreach (XmlNode unhandleTag in unhandledNodes)
                {
                    outerXML = unhandleTag.OuterXml;
                    innerXML = unhandleTag.InnerXml;
                    XmlNode parentXMLNode = unhandleTag.ParentNode;
                    if (parentXMLNode != null)
                    {
                        // String.Replace changes every identical copy of the anchor's markup
                        // within this parent, not only the matched node.
                        innerXML = parentXMLNode.InnerXml.Replace(outerXML, innerXML);
                        parentXMLNode.InnerXml = innerXML;
                    }
                }
            }

            Web.Common.DebugLogger.LogEnd("RowToken", "removeInfoAnchorTag");
        }

        /// <summary>
        /// Rows hold cells only.
        /// </summary>
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return new List<SymbolEnums>() { SymbolEnums.Cell };
            }
        }

        public bool IsCollection
        {
            get
            {
                return true;
            }
        }

        public string HtmlValue
        {
            get
            {
                return GetHTMLValue();
            }
        }

        public string Id
        {
            get
            {
                return this.mId;
            }
        }

        public SymbolEnums Name
        {
            get
            {
                return SymbolEnums.Row;
            }
        }

        public string Value
        {
            get
            {
                return this.mValue;
            }
        }
        public int Index { get; set; }

        public bool IsSameType(IToken token)
        {
            return token is RowToken;
        }
    }
    /// <summary>
    /// Table token; its HTML is the nearest enclosing table element, wrapped in a copy of its
    /// parent and stripped of marker anchors with the same steps RowToken uses.
    /// </summary>
    internal class TableToken : IToken, ISymbolBase
    {
        private string mId;
        private XmlDocument mIdsBasedCompleteHtml;
        private string mValue;
        internal TableToken(string id, string value, XmlDocument idsBasedCompleteHtml)
        {
            this.mId = id;
            this.mIdsBasedCompleteHtml = idsBasedCompleteHtml;
            this.mValue = value;
        }

        /// <summary>
        /// Searches up from the anchor's parent to the first element named exactly table, copies
        /// that table's parent and replaces the copy's content with the table alone. Then it runs
        /// removeAnchor. Returns an empty string when no anchor, parent or table is found, or on
        /// any exception.
        /// </summary>
        private string GetHTMLValue()
        {
            string result = string.Empty;
            try
            {
                XmlNodeList xnl = mIdsBasedCompleteHtml.SelectNodes("//a[@name='" + mId + "']");
                if (xnl != null && xnl.Count > 0)
                {
                    XmlNode node = xnl[0].ParentNode;
                    if (node != null)
                    {
                        while (node != null && node.Name != "table")
                        {
                            node = node.ParentNode;
                        }
                        if (node == null)
                        {
                            Web.Common.DebugLogger.LogInfo("Unable to find table in parents.");
                            return result;
                        }
                        string innerNodes = node.OuterXml;
                        XmlDocument xd = new XmlDocument();
                        // Content that shares the table's parent element is left out of the
                        // result, because the copied parent's content is replaced by the table
                        // only.
                        xd.LoadXml(node.ParentNode.OuterXml);
                        xd.FirstChild.InnerXml = innerNodes;
                        result = removeAnchor(xd.FirstChild).OuterXml.Replace("&#160;", "&nbsp;");
                    }
                }
            }
            catch (Exception ex)
            {
                Web.Common.DebugLogger.LogError(ex);
            }

            return result;
        }
        /// <summary>
        /// Same unwrapping as RowToken.removeAnchor, but public. It changes and returns the node it
        /// is given, searching that node's whole owner document because the XPath starts with //.
        /// </summary>
        public XmlNode removeAnchor(XmlNode parentNode)
        {
            Web.Common.DebugLogger.LogStart("TableToken", "removeAnchor");
            try
            {
                XmlNodeList paragraphAnchors = parentNode.SelectNodes("//a[contains(@name,'Paragraph')]");
                if (paragraphAnchors != null)
                {
                    foreach (XmlNode paragraphAnchor in paragraphAnchors)
                    {
                        if (paragraphAnchor.HasChildNodes)
                        {
                            XmlNode parent = paragraphAnchor.ParentNode;
                            if (parent != null)
                            {
                                parent.InnerXml = paragraphAnchor.InnerXml;
                            }
                        }
                    }
                }
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'stratTable-')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'row-start')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'row-end')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'cell')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'endTable')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'Unhandled')]");
            }
            catch (Exception ex)
            {
                Web.Common.DebugLogger.LogDebug(ex);
            }

            Web.Common.DebugLogger.LogEnd("TableToken", "removeAnchor");
            return parentNode;
        }
        private void removeInfoAnchorTag(XmlNode parentNode, string XPath)
        {
            Web.Common.DebugLogger.LogStart("TableToken", "removeInfoAnchorTag");
            string outerXML = string.Empty;
            string innerXML = string.Empty;
            XmlNodeList unhandledNodes = parentNode.SelectNodes(XPath);
            if (unhandledNodes != null)
            {
                foreach (XmlNode unhandleTag in unhandledNodes)
                {
                    outerXML = unhandleTag.OuterXml;
                    innerXML = unhandleTag.InnerXml;
                    XmlNode parentXMLNode = unhandleTag.ParentNode;
                    if (parentXMLNode != null)
                    {
                        innerXML = parentXMLNode.InnerXml.Replace(outerXML, innerXML);
                        parentXMLNode.InnerXml = innerXML;
                    }
                }
            }

            Web.Common.DebugLogger.LogEnd("TableToken", "removeInfoAnchorTag");
        }

        /// <summary>
        /// A table's direct children are rows; cells are reached through RowToken.
        /// </summary>
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return new List<SymbolEnums>() { SymbolEnums.Row };
            }
        }

        public bool IsCollection
        {
            get
            {
                return true;
            }
        }

        public string HtmlValue
        {
            get
            {
                return GetHTMLValue();
            }
        }

        public string Id
        {
            get
            {
                return this.mId;
            }
        }

        public SymbolEnums Name
        {
            get
            {
                return SymbolEnums.Table;
            }
        }

        public string Value
        {
            get
            {
                return this.mValue;
            }
        }

        public int Index { get; set; }

        /// <summary>
        /// Only the table token declares this property, and it always returns true.
        /// </summary>
        public bool AllowedInRoot
        {
            get
            {
                return true;
            }
        }

        public bool IsSameType(IToken token)
        {
            return token is TableToken;
        }
    }
    /// <summary>
    /// Token for content that the parser does not classify; its HTML is the nearest enclosing
    /// paragraph element with marker anchors unwrapped.
    /// </summary>
    internal class UnhandledToken : IToken, ISymbolBase
    {
        private string mId;
        private XmlDocument mIdsBasedCompleteHtml;
        private string mValue;
        internal UnhandledToken(string id, string value, XmlDocument idsBasedCompleteHtml)
        {
            this.mId = id;
            this.mIdsBasedCompleteHtml = idsBasedCompleteHtml;
            this.mValue = value;
        }
        /// <summary>
        /// Unlike the row and table versions, the upward walk starts at the anchor itself and stops
        /// at the first element named p. That p is placed alone inside a copy of its parent, and
        /// the marker anchors are then unwrapped. If no p encloses the anchor, the walk ends at
        /// null and the exception that follows is logged, so an empty string is returned.
        /// </summary>
        private string GetHTMLValue()
        {
            string result = string.Empty;
            try
            {
                XmlNodeList xnl = mIdsBasedCompleteHtml.SelectNodes("//a[@name='" + mId + "']");
                if (xnl != null && xnl.Count > 0)
                {
                    XmlNode node = xnl[0];
                    if (node.ParentNode == null)
                    {
                        Web.Common.DebugLogger.LogInfo("Anchor parent node is null.");
                        return result;
                    }
                    // Element names are compared exactly, so only a lowercase p ends the walk.
                    while (node != null && node.Name != "p")
                    {
                        node = node.ParentNode;
                    }
                    var innerXml = node.OuterXml;
                    var xd = new XmlDocument();
                    xd.LoadXml(node.ParentNode.OuterXml);
                    xd.FirstChild.InnerXml = innerXml;
                    result = removeAnchor(xd.FirstChild).OuterXml.Replace("&#160;", "&nbsp;");
                }
            }
            catch (Exception ex)
            {
                Web.Common.DebugLogger.LogError(ex);
            }

            return result;
        }
        /// <summary>
        /// Same unwrapping steps as the table and row versions, logged under the name "Unhandled";
        /// the passed node is changed in place and returned.
        /// </summary>
        public XmlNode removeAnchor(XmlNode parentNode)
        {
            Web.Common.DebugLogger.LogStart("Unhandled", "removeAnchor");
            try
            {
                XmlNodeList paragraphAnchors = parentNode.SelectNodes("//a[contains(@name,'Paragraph')]");
                if (paragraphAnchors != null)
                {
                    foreach (XmlNode paragraphAnchor in paragraphAnchors)
                    {
                        if (paragraphAnchor.HasChildNodes)
                        {
                            XmlNode parent = paragraphAnchor.ParentNode;
                            if (parent != null)
                            {
                                parent.InnerXml = paragraphAnchor.InnerXml;
                            }
                        }
                    }
                }
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'stratTable-')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'row-start')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'row-end')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'cell')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'endTable')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'Unhandled')]");
            }
            catch (Exception ex)
            {
                Web.Common.DebugLogger.LogDebug(ex);
            }

            Web.Common.DebugLogger.LogEnd("Unhandled", "removeAnchor");
            return parentNode;
        }
        private void removeInfoAnchorTag(XmlNode parentNode, string XPath)
        {
            Web.Common.DebugLogger.LogStart("Unhandled", "removeInfoAnchorTag");
            string outerXML = string.Empty;
            string innerXML = string.Empty;
            XmlNodeList unhandledNodes = parentNode.SelectNodes(XPath);
            if (unhandledNodes != null)
            {
                foreach (XmlNode unhandleTag in unhandledNodes)
                {
                    outerXML = unhandleTag.OuterXml;
                    innerXML = unhandleTag.InnerXml;
                    XmlNode parentXMLNode = unhandleTag.ParentNode;
                    if (parentXMLNode != null)
                    {
                        innerXML = parentXMLNode.InnerXml.Replace(outerXML, innerXML);
                        parentXMLNode.InnerXml = innerXML;
                    }
                }
            }

            Web.Common.DebugLogger.LogEnd("Unhandled", "removeInfoAnchorTag");
        }

        /// <summary>
        /// An empty list makes unhandled content a leaf.
        /// </summary>
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return new List<SymbolEnums>();
            }
        }

        public bool IsCollection
        {
            get
            {
                return false;
            }
        }

        public string HtmlValue
        {
            get
            {
                return GetHTMLValue();
            }
        }

        public string Id
        {
            get
            {
                return this.mId;
            }
        }

        public SymbolEnums Name
        {
            get
            {
                return SymbolEnums.Unhandled;
            }
        }

        public string Value
        {
            get
            {
                return this.mValue;
            }
        }
        public int Index { get; set; }

        public bool IsSameType(IToken token)
        {
            return token is UnhandledToken;
        }
    }
    #endregion
    /// <summary>
    /// Pairs a list of production rules with a list of XPath strings; nothing in this code links
    /// the two lists by position.
    /// </summary>
    internal class ProductionRuleInfo
    {
        internal List<ProductionRules> Rules { get; set; }
        internal List<string> XPaths { get; set; }
    }
    /// <summary>
    /// A node in the token tree: it holds one token, its child blocks, and a link to the parent
    /// block passed to the constructor.
    /// </summary>
    internal class TokenBlock
    {
        /// <summary>
        /// Null for a root block; SymbolHierachy stops its climb here.
        /// </summary>
        private TokenBlock mParenTokenBlock;
        internal TokenBlock(TokenBlock parenTokenBlock)
        {
            this.ChildBlocks = new List<TokenBlock>();
            this.mParenTokenBlock = parenTokenBlock;
        }
        /// <summary>
        /// Falls back to Unhandled while no token has been assigned.
        /// </summary>
        internal SymbolEnums Name
        {
            get
            {
                SymbolEnums result = SymbolEnums.Unhandled;
                if ((this.Token != null))
                {
                    result = this.Token.Name;
                }
                return result;
            }
        }
        /// <summary>
        /// False while no token is assigned; otherwise it reports the token's IsCollection value.
        /// </summary>
        internal bool IsCollectionToken
        {
            get
            {
                bool result = false;
                if ((this.Token != null))
                {
                    result = this.Token.IsCollection;
                }
                return result;
            }
        }
        internal IToken Token { get; set; }

        internal List<TokenBlock> ChildBlocks { get; set; }
        /// <summary>
        /// Unlike ChildBlocks, this list is not created by the constructor, so it stays null until
        /// set.
        /// </summary>
        internal List<SymbolEnums> AllowedChilds { get; set; }
        /// <summary>
        /// Builds the symbol path from the root down to this block, for example [Heading6, Table,
        /// Row] for a row under a table under a level-6 heading. This block and every ancestor must
        /// have Token set, because each level reads Token.Name directly.
        /// </summary>
        internal List<SymbolEnums> SymbolHierachy
        {
            get
            {
                List<SymbolEnums> result = new List<SymbolEnums>();
                if (this.mParenTokenBlock != null)
                {
                    result.AddRange(this.mParenTokenBlock.SymbolHierachy);
                }
                result.Add(this.Token.Name);
                return result;
            }
        }

        /// <summary>
        /// Sets Token.Index to one more than the number of blocks in the list whose token is the
        /// same class as this token. For example, a list holding two paragraph blocks gives a
        /// paragraph token index 3. If this block is itself in the list, it is counted too.
        /// </summary>
        internal void SetIndex(List<TokenBlock> blocks)
        {
            if (blocks == null || Token == null)
            {
                return;
            }

            int i = 1;
            foreach (TokenBlock block in blocks)
            {
                // Null blocks and blocks without tokens are skipped, so they never add to the
                // count.
                if (block == null || block.Token == null || !Token.IsSameType(block.Token))
                {
                    continue;
                }

                i++;
            }
            // With a null list or no token, the method returns early and Index keeps its previous
            // value.
            Token.Index = i;
        }
    }
    /// <summary>
    /// Holds the parse tree's items as a flat list, which starts empty.
    /// </summary>
    internal class WordParseTree
    {
        private List<WordParseTreeItem> mItems;
        internal WordParseTree()
        {
            mItems = new List<WordParseTreeItem>();
        }
        internal List<WordParseTreeItem> Items
        {
            get
            {
                return mItems;
            }
            // The setter replaces the whole list, and a null value is stored as given.
            set
            {
                mItems = value;
            }
        }
    }
}
