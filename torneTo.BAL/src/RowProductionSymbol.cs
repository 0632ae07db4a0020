/*
 * Represents a table row as a grammar symbol over one XML node and its parent's XPath. Its only
 * allowed child is a cell. Each row keeps its own list of rows, which starts with the row itself
 * and is handed out by reference through Rows.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace torneTo.BAL
{
    internal class RowProductionSymbol : IProductionSymbol
    {
        XmlNode mNode;
        string mParentXPath;
        private string mId;
        /// <summary>
        /// Each instance gets its own list, so rows do not share one.
        /// </summary>
        private List<RowProductionSymbol> mRows = new List<RowProductionSymbol>();

        internal RowProductionSymbol(XmlNode node, string parentXPath)
        {
            mNode = node;
            mParentXPath = parentXPath;
            // The row adds itself first, so Rows is never empty.
            mRows.Add(this);
            mId = Guid.NewGuid().ToString();
        }
        /// <summary>
        /// Returns the live list, so items a caller adds show up in later reads.
        /// </summary>
        internal List<RowProductionSymbol> Rows { get { return mRows; } }
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return new List<SymbolEnums> { SymbolEnums.Cell };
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
        public SymbolEnums Name { get { return SymbolEnums.Row; } }
        public List<ISymantic> SymanticSymbols { get { return WordImportFactory.GetSymantics(mNode); } }
        /// <summary>
        /// E.g. a parent path of "/Table" gives "/Table/Row".
        /// </summary>
        public string Value { get { return mParentXPath + "/" + SymbolEnums.Row.ToString(); } }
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
