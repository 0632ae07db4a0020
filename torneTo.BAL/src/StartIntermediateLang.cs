/*
 * Handles a start-position attribute on a paragraph or subparagraph node. It holds the position
 * text given at construction. GenerateILObject cuts the node's plain text from that position and
 * its HTML through CommonUtility.SplitHtml, then wraps the result in a WorkItemPropertyMetaInfo
 * with an empty name, type "string" and Forward mapping. A null item, an empty position or an
 * unsupported node type gives a failed OperationResult with a status code. ResolveConflict merges
 * two such properties.
 */
using torneTo.Web.Common;
using System;
using System.Collections.Generic;

namespace torneTo.BAL
{
    internal class StartIntermediateLang : IIntermediateLang
    {
        /// <summary>
        /// Raw position text from the template; it is parsed as an integer only inside
        /// GenerateILObject, so a bad value surfaces there.
        /// </summary>
        private string mValue;
        private const string CONST_PROP_TYPE = "string";
        internal StartIntermediateLang(string value)
        {
            mValue = value;
        }

        #region ISymbolBase Members

        public List<SymbolEnums> AllowedChilds
        {
            get { return null; }
        }

        /// <summary>
        /// Node types this attribute may sit on; GenerateILObject rejects any tree item whose Name
        /// is absent. A new list is built on every read.
        /// </summary>
        public List<SymbolEnums> AllowedTags
        {
            get { return new List<SymbolEnums> { SymbolEnums.Paragraph, SymbolEnums.SubParagraph }; }
        }

        #endregion

        #region IIntermediateLang Members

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
            get { return SymbolEnums.Start; }
        }

        public string Value
        {
            get { return mValue; }
        }

        public AttributeValueInfo ValueInfo
        {
            get { return new AttributeValueInfo()
                        {
                AllowedValueType = SymbolValueType.Integer,
                        AllowedOperators = OperatorEnum.None,
                        AllowedIdentifiers = null,
                AttributeValue = mValue
                        };
        }
        }

        public int orderIndex
        {
            get { return (int)IndexEnum.Value; }
        }

        public OperationResult GenerateILObject(WordParseTreeItem paresTreeItem, Dictionary<string, string> variables)
        {
            OperationResult oprResult = new OperationResult(OperationStatusTypes.Failed);
            if (paresTreeItem == null)
            {
                oprResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.NullWordParseTreeItem);
            }
            else if (AllowedTags.Exists(symbol => symbol == paresTreeItem.Name))
            {
                string startIndex = this.ValueInfo.Value;
                if (string.IsNullOrEmpty(startIndex))
                {
                    DebugLogger.LogInfo("Invalid Attribute Value.");
                    oprResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.InvalidValueTypeError);
                }
                else
                {
                    // The position must be integer text; int.Parse throws on anything else, and
                    // nothing here catches it.
                    int startpos = int.Parse(startIndex);
                    string value = string.Empty;
                    string parseValue = paresTreeItem.Value;
                    // A start at or past the text length keeps the value empty, and a start of
                    // zero or less keeps the whole text; the start position still goes unchanged
                    // to SplitHtml.
                    if (startpos > 0 && parseValue.Length > startpos)
                    {
                        // Replaces the start with the index returned by the word-index helper. For
                        // text of length 11 and start 3, the check 11 > 3 passes, and that
                        // returned index, not 3, becomes both the Substring start and the index
                        // given to SplitHtml.
                        startpos = CommonUtility.GetCompleteWordIndexForStartIndex(parseValue, startpos);
                        value = parseValue.Substring(startpos);
                    }
                    else if (startpos <= 0)
                    {
                        value = parseValue;
                    }
                    string propName = string.Empty;
                    // The HTML is cut from the same start with -1 as the end argument, whereas the
                    // subparagraph handler passes an explicit end.
                    string htmlValue = CommonUtility.SplitHtml(paresTreeItem.HtmlValue, startpos, -1);
                    WorkItemPropertyMetaInfo wiPropInfo = new WorkItemPropertyMetaInfo(paresTreeItem.Id, propName, value, htmlValue, CONST_PROP_TYPE, paresTreeItem.Name.ToString(), PropertyMappingType.Forward);
                    oprResult = new OperationResult(OperationStatusTypes.Success, wiPropInfo);
                }
            }
            else
            {
                DebugLogger.LogError("Work item type not supported in node: " + paresTreeItem.Name.ToString());
                oprResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.WiTypeNotSupported);
            }
            return oprResult;
        }

        public OperationResult ResolveConflict(WordParseTreeItem paresTreeItem, WorkItemPropertyMetaInfo oldProperty, WorkItemPropertyMetaInfo newProperty)
        {
            OperationResult oprResult = new OperationResult(OperationStatusTypes.Failed);

            // Keeps every field of the old property except the value, which comes from the new
            // one; oldProperty.Name fills both the name and the argument where GenerateILObject
            // passes the node's symbol name.
            WorkItemPropertyMetaInfo wiPropInfo = new WorkItemPropertyMetaInfo(paresTreeItem.Id, oldProperty.Name, newProperty.Value,
                oldProperty.HtmlValue,
                oldProperty.Propertytype, oldProperty.Name, oldProperty.PropertyMappingType);
            return new OperationResult(OperationStatusTypes.Success, wiPropInfo);
        }

        #endregion
    }
}
