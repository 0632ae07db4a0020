/*
 * Represents a table as a grammar symbol over one XML node and its parent's XPath, whose only
 * allowed child is a row. Rows in turn allow cells, which can again hold headings, paragraphs or
 * tables. Its single production rule holds just itself.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace torneTo.BAL
{
    internal class TableProductionSymbol : IProductionSymbol
    {
        XmlNode mNode;
        string mParentXPath;
        private string mId;
        internal TableProductionSymbol(XmlNode node, string parentXPath)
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
                return new List<SymbolEnums> { SymbolEnums.Row };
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
        public SymbolEnums Name { get { return SymbolEnums.Table; } }
        public List<ISymantic> SymanticSymbols { get { return WordImportFactory.GetSymantics(mNode); } }
        /// <summary>
        /// E.g. a parent path of "/Cell" gives "/Cell/Table".
        /// </summary>
        public string Value { get { return mParentXPath + "/" + SymbolEnums.Table.ToString(); } }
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
