/*
 * Stands for a group of headings in the grammar, wrapping one XML node and its parent's XPath. Its
 * own allowed children are only paragraphs and tables. Its production rules come from
 * WordImportFactory.GetHeadingsProductionRuleList, fed with the node, the parent path and the
 * IsRecursive result read from the node's attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace torneTo.BAL
{
    internal class HeadingsProductionSymbol : IProductionSymbol
    {
        XmlNode mNode;
        string mParentXPath;
        private string mId;

        internal HeadingsProductionSymbol(XmlNode node, string parentXPath)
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
                return new List<SymbolEnums>{SymbolEnums.Paragraph, SymbolEnums.Table };
            }
        }

        public List<SymbolEnums> AllowedTags => null;
        public Dictionary<string, string> Attributes => null;
        public List<IIntermediateLang> IntermediateLangsSymbols => WordImportFactory.GetIntermediateLangs(mNode, mParentXPath); 
        public bool IsRecursive {
            get
            {
                // Starts true, so a null node, a node without attributes or one lacking a matching
                // attribute counts as recursive.
                var value = true;
                if (mNode != null && mNode.Attributes != null)
                {
                    foreach (XmlAttribute item in mNode.Attributes)
                    {
                        if (item != null)
                        {
                            // The name match ignores case against the Recursive enum name, so
                            // "recursive" and "RECURSIVE" both match.
                            if (item.Name.ToLower() == SymbolEnums.Recursive.ToString().ToLower())
                            {
                                // TryParse writes false when the text is not "true" or "false" in
                                // any case, so recursive="yes" yields false. The break keeps only
                                // the first matching attribute.
                                bool.TryParse(item.Value, out value);
                                break;
                            }
                        }
                    }
                }
                return value;
            }
        }
        public bool IsAttribute { get { return false; } }
        public bool IsTag { get { return true; } }
        public SymbolEnums Name { get { return SymbolEnums.Headings; } }
        public List<ISymantic> SymanticSymbols { get { return WordImportFactory.GetSymantics(mNode); } }
        public string Value { get { return mParentXPath + "/" + SymbolEnums.Headings.ToString(); } }
        public string Id { get { return mId; } }
        public List<ISyntax> SyntaxSymbols { get { return WordImportFactory.GetSyntaxSymbols(mNode); } }
        public List<ProductionRules> GeProductionSymbols()
        {

            // IsRecursive is re-read from the attributes on every call, so the rules follow the
            // node's current attributes.
            return WordImportFactory.GetHeadingsProductionRuleList(mNode, mParentXPath, IsRecursive);
        }
    }
}
