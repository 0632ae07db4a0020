/*
 * Describes a table cell as a grammar symbol over one XML node and the XPath of its parent. Its
 * allowed children are all nine heading levels, paragraphs and tables. Its XML-derived lists are
 * fetched again from WordImportFactory on every read instead of being stored.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace torneTo.BAL
{
    internal class CellProductionSymbol : IProductionSymbol
    {
        XmlNode mNode;
        string mParentXPath;
        private string mId;

        internal CellProductionSymbol(XmlNode node, string parentXPath)
        {
            mNode = node;
            mParentXPath = parentXPath;
            // A fresh GUID per instance, so two symbols built over the same node still carry
            // different Ids.
            mId = Guid.NewGuid().ToString();
        }
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                // A new list is built on each read, so a caller that edits the result changes
                // nothing here.
                return new List<SymbolEnums>
                {
                    SymbolEnums.Heading1,
                    SymbolEnums.Heading2,
                    SymbolEnums.Heading3,
                    SymbolEnums.Heading4,
                    SymbolEnums.Heading5,
                    SymbolEnums.Heading6,
                    SymbolEnums.Heading7,
                    SymbolEnums.Heading8,
                    SymbolEnums.Heading9,
                    SymbolEnums.Paragraph,
                    SymbolEnums.Table
                };
            }
        }
        public List<SymbolEnums> AllowedTags => null;
        public Dictionary<string, string> Attributes => null;
        public List<IIntermediateLang> IntermediateLangsSymbols => WordImportFactory.GetIntermediateLangs(mNode, mParentXPath);
        /// <summary>
        /// Get-only and never assigned, so it always reads false.
        /// </summary>
        public bool IsRecursive { get; }
        public bool IsAttribute { get { return false; } }
        public bool IsTag { get { return true; } }
        public SymbolEnums Name { get { return SymbolEnums.Cell; } }
        public List<ISymantic> SymanticSymbols { get { return WordImportFactory.GetSymantics(mNode); } }
        /// <summary>
        /// Appends the enum member name to the parent path, e.g. a parent path of "/Table/Row"
        /// gives "/Table/Row/Cell".
        /// </summary>
        public string Value { get { return mParentXPath + "/" + SymbolEnums.Cell.ToString(); } }
        public string Id { get { return mId; } }
        public List<ISyntax> SyntaxSymbols { get { return WordImportFactory.GetSyntaxSymbols(mNode); } }
        public List<ProductionRules> GeProductionSymbols()
        {
            // A single production rule whose only member is this symbol.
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
