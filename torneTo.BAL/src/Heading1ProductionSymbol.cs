/*
 * Represents a first-level heading as a grammar symbol over one XML node and its parent's XPath.
 * Headings of levels two to nine, paragraphs and tables may sit under it, so it never nests a
 * heading of its own level. The constructor's removed flag is reported as IsRecursive and passed
 * on to WordImportFactory.GetSymantics. The other XML-derived lists are fetched from the factory
 * on each read.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace torneTo.BAL
{
    internal class Heading1ProductionSymbol : IHeadingProductionSymbol
    {
        XmlNode mNode;
        string mParentXPath;
        bool mRemoved;
        /// <summary>
        /// Set once to a new GUID, so every instance has a distinct Id even for the same node.
        /// </summary>
        private string mId;

        internal Heading1ProductionSymbol(XmlNode node, string parentXPath, bool removed = false)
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
                // Built anew on each read. Only deeper levels are listed, so Heading1 itself is
                // absent.
                return new List<SymbolEnums>
                {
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
        public bool IsRecursive { get { return mRemoved; } }
        public bool IsAttribute { get { return false; } }
        public bool IsTag { get { return true; } }
        public SymbolEnums Name { get { return SymbolEnums.Heading1; } }
        public List<ISymantic> SymanticSymbols { get { return WordImportFactory.GetSymantics(mNode, mRemoved); } }
        /// <summary>
        /// E.g. a parent path of "/Headings" gives "/Headings/Heading1".
        /// </summary>
        public string Value { get { return mParentXPath + "/" + SymbolEnums.Heading1.ToString(); } }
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
