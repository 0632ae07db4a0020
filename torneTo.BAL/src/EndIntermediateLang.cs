/*
 * Implements the End attribute, which cuts a paragraph's or sub-paragraph's text after a given
 * number of characters, moved to a whole-word boundary. GenerateILObject reads the integer through
 * ValueInfo, trims the plain text and the HTML at the same index, and wraps the result in a work
 * item property inside an OperationResult. When two such properties meet for one tree item,
 * ResolveConflict merges them into a span from where the old text starts to where the new text
 * ends. Failures come back as Failed results carrying a status code.
 */
using System;
using System.Collections.Generic;
using torneTo.Web.Common;

namespace torneTo.BAL
{
    internal class EndIntermediateLang : IIntermediateLang
    {
        private string mValue;
        private const string CONST_PROP_TYPE = "string";

        /// <summary>
        /// The raw attribute text; it is parsed only later, through ValueInfo.
        /// </summary>
        internal EndIntermediateLang(string value)
        {
            mValue = value;
        }

        /// <summary>
        /// End takes no children and no nested attributes, so both lists are null rather than
        /// empty.
        /// </summary>
        public List<SymbolEnums> AllowedChilds
        {
            get { return null; }
        }

        /// <summary>
        /// A new list on each read; these are the only tree item kinds GenerateILObject accepts.
        /// </summary>
        public List<SymbolEnums> AllowedTags
        {
            get { return new List<SymbolEnums> { SymbolEnums.Paragraph, SymbolEnums.SubParagraph }; }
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
            get { return SymbolEnums.End; }
        }

        public string Value
        {
            get { return mValue; }
        }

        /// <summary>
        /// Built fresh on each read and typed as Integer, so Value comes back empty for anything
        /// int.TryParse rejects, null included.
        /// </summary>
        public AttributeValueInfo ValueInfo
        {
            get
            {
                return new AttributeValueInfo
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
            get { return 4; }
        }

        public OperationResult GenerateILObject(WordParseTreeItem paresTreeItem, Dictionary<string, string> variables)
        {
            OperationResult oResult = new OperationResult(OperationStatusTypes.Failed);
            if (paresTreeItem == null)
            {
                oResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.InvalidEndPoint);
            }
            else
            {
                // Any item not named Paragraph or SubParagraph gets EndPointNotAllowed.
                if (AllowedTags.Exists(symbol =>
                {
                    return (symbol == paresTreeItem.Name);
                }))
                {
                    string strEndValue = ValueInfo.Value;
                    if (string.IsNullOrEmpty(strEndValue))
                    {
                        DebugLogger.LogInfo("Invalid Attribute Value.");
                        oResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.InvalidAttributeValue);
                    }
                    else
                    {
                        // Cannot throw here: a non-empty Value is exactly text that int.TryParse
                        // already accepted.
                        int iEndValue = int.Parse(strEndValue);
                        string strFirstPart = string.Empty;

                        string strText = paresTreeItem.Value;
                        // When the count is zero or negative, the plain text part stays empty; when
                        // it is not shorter than the text, the whole text is kept. For example, with
                        // 100 characters and End 40, the cut moves to the whole-word index nearest 40.
                        if ((iEndValue > 0) && (strText.Length > iEndValue))
                        {
                            // The adjusted index, not the requested count, is also passed to
                            // SplitHtml below, so the HTML is cut at the same word boundary as the
                            // text.
                            iEndValue = CommonUtility.GetCompleteWordIndexForEndIndex(strText, iEndValue);
                            strFirstPart = strText.Substring(0, iEndValue);
                        }
                        else if (iEndValue >= strText.Length)
                        {
                            strFirstPart = strText;
                        }

                        string strValue = string.Empty;
                        string strHTMLValue = CommonUtility.SplitHtml(paresTreeItem.HtmlValue, 0, iEndValue);
                        WorkItemPropertyMetaInfo prop = new WorkItemPropertyMetaInfo(paresTreeItem.Id, strValue, strFirstPart, strHTMLValue, CONST_PROP_TYPE, paresTreeItem.Name.ToString(), PropertyMappingType.Single);
                        oResult = new OperationResult(OperationStatusTypes.Success, prop);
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
        /// Finds the old text's start and the new text's end in the item's whole text, with
        /// current-culture search, clamping a missing start to 0 and a missing end to the text
        /// length. For example, in "alpha beta gamma delta" with old "alpha beta" and new "alpha
        /// beta gamma", the span is 0 to 16 and the merged text is "alpha beta gamma".
        /// </summary>
        public OperationResult ResolveConflict(WordParseTreeItem paresTreeItem, WorkItemPropertyMetaInfo oldProperty, WorkItemPropertyMetaInfo newProperty)
        {
            OperationResult oResult = new OperationResult(OperationStatusTypes.Failed);

            string Value1 = oldProperty.Value;
            string Value2 = newProperty.Value;

            string wholeText = paresTreeItem.Value;
            string wholeHtml = paresTreeItem.HtmlValue;
            string mergedText = Value2;
            string newHtml = newProperty.HtmlValue;

            int firstIndex = wholeText.IndexOf(Value1, StringComparison.CurrentCulture);
            // An empty new value, as an End of zero or less gives, made no cut, so it counts as not
            // found and the span runs to the end of the text.
            int lastIndex = string.IsNullOrEmpty(Value2) ? -1 : wholeText.IndexOf(Value2, StringComparison.CurrentCulture) + Value2.Length;

            if ((firstIndex < 0) || (firstIndex > wholeText.Length))
            {
                firstIndex = 0;
            }

            if ((lastIndex < 0) || (lastIndex > wholeText.Length))
            {
                lastIndex = wholeText.Length;
            }

            // When the span is empty or reversed, the new property's text and HTML are kept
            // unchanged.
            if (firstIndex < lastIndex)
            {
                mergedText = wholeText.Substring(firstIndex, lastIndex - firstIndex);
                newHtml = CommonUtility.SplitHtml(wholeHtml, firstIndex, lastIndex);
            }

            // Name, property type and mapping come from the old property; its name is passed in
            // two argument positions.
            WorkItemPropertyMetaInfo mergedProp = new WorkItemPropertyMetaInfo(
                    paresTreeItem.Id,
                    oldProperty.Name,
                    mergedText,
                    newHtml,
                    oldProperty.Propertytype,
                    oldProperty.Name,
                    oldProperty.PropertyMappingType
                    );

            oResult = new OperationResult(OperationStatusTypes.Success, mergedProp);

            return oResult;
        }
    }
}
