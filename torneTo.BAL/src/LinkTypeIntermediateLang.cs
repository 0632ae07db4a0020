/*
 * Wraps a LinkType attribute's string value and, when asked to build its intermediate object for a
 * parse-tree node, checks that the node is a heading, paragraph, subparagraph, table, row or cell
 * and returns a LinkTypeMetaInfo carrying that value. GenerateILObject depends only on the node's
 * name and the value read back through ValueInfo, while ResolveConflict reads neither the tree nor
 * the old property.
 */
using System.Collections.Generic;

using torneTo.Web.Common;

namespace torneTo.BAL
{
    /// <summary>
    /// The LinkType attribute passes its string value on as a link type for headings, paragraphs
    /// and table parts.
    /// </summary>
    internal class LinkTypeIntermediateLang : IIntermediateLang
    {
        /// <summary>
        /// Set once by the constructor and never changed afterwards, so Value and ValueInfo always
        /// report the string passed in.
        /// </summary>
        private string mValue;

        internal LinkTypeIntermediateLang(string value)
        {
            mValue = value;
        }

        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return null;
            }
        }

        public List<SymbolEnums> AllowedTags
        {
            get { return new List<SymbolEnums> { SymbolEnums.Heading1, SymbolEnums.Heading2, SymbolEnums.Heading3, SymbolEnums.Heading4, SymbolEnums.Heading5, SymbolEnums.Heading6, SymbolEnums.Heading7, SymbolEnums.Heading8, SymbolEnums.Heading9, SymbolEnums.Paragraph, SymbolEnums.SubParagraph, SymbolEnums.Table, SymbolEnums.Row, SymbolEnums.Cell }; }
        }

        public List<AttributeInfo> AttributeInfos
        {
            get { return null; }
        }

        public bool IsAttribute
        {
            get { return true; }
        }

        public bool IsTag
        {
            get { return false; }
        }

        public SymbolEnums Name
        {
            get { return SymbolEnums.LinkType; }
        }

        public string Value
        {
            get { return mValue; }
        }

        public AttributeValueInfo ValueInfo
        {
            get
            {
                return new AttributeValueInfo
                {
                    AllowedValueType = SymbolValueType.String,
                    AllowedOperators = OperatorEnum.None,
                    AllowedIdentifiers = null,
                    AttributeValue = mValue
                };
            }
        }

        /// <summary>
        /// Fixed processing order relative to the other intermediate kinds.
        /// </summary>
        public int orderIndex
        {
            get { return 6; }
        }

        public OperationResult GenerateILObject(WordParseTreeItem paresTreeItem, Dictionary<string, string> variables)
        {
            // Every branch below replaces this default, so it is never returned as it stands.
            OperationResult oResult = new OperationResult(OperationStatusTypes.Failed);
            if (paresTreeItem == null)
            {
                oResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.InvalidEndPoint);
            }
            else
            {
                // Membership is exact enum equality against a freshly built list; for example a
                // Heading3 node passes, while an End or Unhandled node fails with
                // EndPointNotAllowed.
                if (AllowedTags.Exists(symbol =>
                {
                    return (symbol == paresTreeItem.Name);
                }))
                {
                    LinkTypeMetaInfo oLinkTypeInfo = new LinkTypeMetaInfo();
                    // The value is read through a newly built AttributeValueInfo rather than
                    // straight from mValue, so whatever that type applies to the raw text also
                    // applies here.
                    string strLinkType = ValueInfo.Value;
                    // Null or empty link text is rejected here, since the String rule keeps the
                    // value unchanged.
                    if (string.IsNullOrEmpty(strLinkType))
                    {
                        oResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.InvalidLinkType);
                    }
                    else
                    {
                        // Only the link type is set on the new meta object; nothing from the tree
                        // item, such as its Id or text, is copied into it.
                        oLinkTypeInfo.Linktype = strLinkType;
                        oResult = new OperationResult(OperationStatusTypes.Success, oLinkTypeInfo);
                    }
                }
                else
                {
                    DebugLogger.LogError("Work item type not supported in node: " + paresTreeItem.Name.ToString());
                    oResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.EndPointNotAllowed);
                }
            }

            return oResult;
        }

        /// <summary>
        /// On a clash the newer link type always wins.
        /// </summary>
        public OperationResult ResolveConflict(WordParseTreeItem paresTreeItem, WorkItemPropertyMetaInfo oldProperty, WorkItemPropertyMetaInfo newProperty)
        {
            // Because neither argument is read, a null tree item or old property still gives
            // Success; the returned object is the WorkItemPropertyMetaInfo passed in, not a
            // LinkTypeMetaInfo.
            return new OperationResult(OperationStatusTypes.Success, newProperty);
        }
    }
}
