/*
 * Represents a fifth-level heading as a grammar symbol over one XML node and its parent's XPath.
 * Headings of levels six to nine, paragraphs and tables may sit under it. The removed flag from
 * the constructor becomes IsRecursive and is forwarded to WordImportFactory.GetSymantics. The
 * other lists are fetched from the factory on each read.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace torneTo.BAL
{
    internal class Heading5ProductionSymbol : IHeadingProductionSymbol
    {
        XmlNode mNode;
        string mParentXPath;
        bool mRemoved;
        /// <summary>
        /// A new GUID per instance, so two symbols over the same node differ by Id.
        /// </summary>
        private string mId;

        internal Heading5ProductionSymbol(XmlNode node, string parentXPath, bool removed = false)
        {
            mNode = node;
            mParentXPath = parentXPath;
            mId = Guid.NewGuid().ToString();
            // False unless the caller passes true.
            mRemoved = removed;
        }
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                // Built anew on each read. Only levels deeper than five are listed.
                return new List<SymbolEnums>
                {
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
        public bool IsRecursive { get { return mRemoved; } }
        public bool IsAttribute { get { return false; } }
        public bool IsTag { get { return true; } }
        public SymbolEnums Name { get { return SymbolEnums.Heading5; } }
        public List<ISymantic> SymanticSymbols { get { return WordImportFactory.GetSymantics(mNode, mRemoved); } }
        /// <summary>
        /// E.g. a parent path of "/Headings" gives "/Headings/Heading5".
        /// </summary>
        public string Value { get { return mParentXPath + "/" + SymbolEnums.Heading5.ToString(); } }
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
