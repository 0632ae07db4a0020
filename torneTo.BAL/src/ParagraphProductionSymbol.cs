/*
 * Represents a paragraph as a leaf grammar symbol over one XML node and its parent's XPath. It
 * allows no child symbols, and its single production rule contains just itself. Its XML-derived
 * lists come from WordImportFactory on each read.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace torneTo.BAL
{
    internal class ParagraphProductionSymbol : IProductionSymbol
    {
        XmlNode mNode;
        string mParentXPath;
        private string mId;

        internal ParagraphProductionSymbol(XmlNode node, string parentXPath)
        {
            mNode = node;
            mParentXPath = parentXPath;
            // A new GUID per instance, so two symbols over the same node differ by Id.
            mId = Guid.NewGuid().ToString();
        }
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                // An empty list rather than null, so callers can iterate it without a null check.
                return new List<SymbolEnums>();
            }
        }

        public List<SymbolEnums> AllowedTags => null;
        public Dictionary<string, string> Attributes => null;
        public List<IIntermediateLang> IntermediateLangsSymbols => WordImportFactory.GetIntermediateLangs(mNode, mParentXPath);
        /// <summary>
        /// Never assigned, so it always reads false.
        /// </summary>
        public bool IsRecursive { get; }
        public bool IsAttribute { get { return false; } }
        public bool IsTag { get { return true; } }
        public SymbolEnums Name { get { return SymbolEnums.Paragraph; } }
        public List<ISymantic> SymanticSymbols { get { return WordImportFactory.GetSymantics(mNode); } }
        /// <summary>
        /// E.g. a parent path of "/Cell" gives "/Cell/Paragraph".
        /// </summary>
        public string Value { get { return mParentXPath + "/" + SymbolEnums.Paragraph.ToString(); } }
        public string Id { get { return mId; } }
        public List<ISyntax> SyntaxSymbols { get { return WordImportFactory.GetSyntaxSymbols(mNode); } }
        public List<ProductionRules> GeProductionSymbols()
        {
            // A single rule holding only this symbol.
            return new List<ProductionRules>
                {
                    new ProductionRules
                        {
                            this
                        },

                };
        }
    }
}
