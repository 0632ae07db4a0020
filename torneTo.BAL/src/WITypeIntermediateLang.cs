/*
 * Handles the work-item type attribute. It holds the type text given at construction and accepts
 * heading, paragraph, subparagraph, table, row and cell nodes. For these it returns a
 * WorkItemMetaInfo whose WorkItemType is a property named "Type", carrying the resolved type name
 * and the node's full HTML. The type is either literal or the name of an entry in the variables
 * dictionary. An empty or unresolved type fails with TypeMissingInTemplate, and ResolveConflict
 * keeps the newer property.
 */
using torneTo.Web.Common;
using System;
using System.Collections.Generic;

namespace torneTo.BAL
{
    internal class WITypeIntermediateLang : IIntermediateLang
    {
        /// <summary>
        /// Type text from the template, used either as the type itself or as a variable name,
        /// depending on ValueInfo's value type.
        /// </summary>
        private string mValue;
        private const string CONST_PROP_NAME = "Type";
        private const string CONST_PROP_TYPE = "string";

        internal WITypeIntermediateLang(string value)
        {
            mValue = value;
        }

        #region ISymbolBase Members

        public List<SymbolEnums> AllowedChilds
        {
            get { return null; }
        }

        /// <summary>
        /// The widest list among these handlers; a new list is built on each read, and
        /// GenerateILObject rejects other node types with WiTypeNotSupported.
        /// </summary>
        public List<SymbolEnums> AllowedTags
        {
            get
            {
                return new List<SymbolEnums> {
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
                SymbolEnums.SubParagraph,
                SymbolEnums.Table,
                SymbolEnums.Row,
                SymbolEnums.Cell
                };
            }
        }

        #endregion

        #region IIntermediateLang Members

        public List<AttributeInfo> AttributeInfos
        {
            get { return null; }
        }

        public int orderIndex
        {
            get { return (int)IndexEnum.Type; }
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
            get { return SymbolEnums.WiType; }
        }

        public string Value
        {
            get { return mValue; }
        }

        /// <summary>
        /// Rebuilt on each read, so every access in GenerateILObject creates a new object around
        /// the same mValue.
        /// </summary>
        public AttributeValueInfo ValueInfo
        {
            get
            {
                return new AttributeValueInfo
                {
                    AllowedValueType = SymbolValueType.String | SymbolValueType.Object,
                    AllowedOperators = OperatorEnum.None,
                    AllowedIdentifiers = new List<string> { string.Empty, "usecontent" },
                    AttributeValue = mValue
                };
            }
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
                // Unlike the other handlers, the success payload is a WorkItemMetaInfo rather than
                // a bare property, and only its WorkItemType is filled here.
                WorkItemMetaInfo wiMetaInfo = new WorkItemMetaInfo();
                string wiType = string.Empty;
                if (ValueInfo.ValueType == SymbolValueType.Object)
                {
                    //This means object contains variable
                    string varName = ValueInfo.Value;
                    // A missing variable is only logged; wiType stays empty and the check below
                    // fails the call, so a variable name absent from variables yields
                    // TypeMissingInTemplate.
                    if (variables.ContainsKey(varName))
                    {
                        wiType = variables[varName];
                    }
                    else
                    {
                        DebugLogger.LogInfo("Variable with variable name: " + varName + " not found.");
                    }
                }
                else
                {
                    wiType = ValueInfo.Value;
                }
                if (string.IsNullOrEmpty(wiType))
                {
                    oprResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.TypeMissingInTemplate);
                }
                else
                {
                    // The HTML is passed whole, with no start or end cut through SplitHtml.
                    string htmlValue = paresTreeItem.HtmlValue;
                    // The property name is fixed to Type, the type to string, and the mapping to
                    // Forward.
                    WorkItemPropertyMetaInfo wiPropInfo = new WorkItemPropertyMetaInfo(paresTreeItem.Id,
                        CONST_PROP_NAME, wiType, htmlValue,
                        CONST_PROP_TYPE, paresTreeItem.Name.ToString(), PropertyMappingType.Forward);
                    wiMetaInfo.WorkItemType = wiPropInfo;
                    oprResult = new OperationResult(OperationStatusTypes.Success, wiMetaInfo);
                }
            }
            else
            {
                DebugLogger.LogError("Work item type not supported in node: " + paresTreeItem.Name.ToString());
                oprResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.WiTypeNotSupported);
            }
            return oprResult;
        }

        /// <summary>
        /// The newer property replaces the older one unchanged.
        /// </summary>
        public OperationResult ResolveConflict(WordParseTreeItem paresTreeItem, WorkItemPropertyMetaInfo oldProperty, WorkItemPropertyMetaInfo newProperty)
        {
            return new OperationResult(OperationStatusTypes.Success, newProperty);
        }

        #endregion
    }
}
