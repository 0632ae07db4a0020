/*
 * Represents an eighth-level heading as a grammar symbol over one XML node and its parent's XPath.
 * Only a ninth-level heading, paragraphs and tables may sit under it. The removed flag from the
 * constructor becomes IsRecursive and is forwarded to WordImportFactory.GetSymantics. The other
 * lists are fetched from the factory on each read.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace torneTo.BAL
{
    internal class Heading8ProductionSymbol : IHeadingProductionSymbol
    {
        XmlNode mNode;
        string mParentXPath;
        bool mRemoved;
        /// <summary>
        /// A new GUID per instance, so two symbols over the same node differ by Id.
        /// </summary>
        private string mId;

        internal Heading8ProductionSymbol(XmlNode node, string parentXPath, bool removed = false)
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
                // Built anew on each read. Heading9 is the only heading level listed.
                return new List<SymbolEnums>
                {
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
        public SymbolEnums Name { get { return SymbolEnums.Heading8; } }
        public List<ISymantic> SymanticSymbols { get { return WordImportFactory.GetSymantics(mNode, mRemoved); } }
        /// <summary>
        /// E.g. a parent path of "/Headings" gives "/Headings/Heading8".
        /// </summary>
        public string Value { get { return mParentXPath + "/" + SymbolEnums.Heading8.ToString(); } }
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
