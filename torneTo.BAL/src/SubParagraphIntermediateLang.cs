/*
 * Handles a subparagraph tag inside a paragraph node. It keeps the template's XmlNode and turns
 * the node's property, start, end and property-type attributes into AttributeInfo entries.
 * GenerateILObject then uses those entries to cut a range of the paragraph's plain text and HTML
 * into a WorkItemPropertyMetaInfo. The property name may be literal or looked up in the variables
 * dictionary, and without a resolvable name the call fails with NoPropertyFoundWithGivenName.
 * Start and end are optional and go through the CommonUtility word-index helpers when they fall
 * inside the text. The result uses Backward mapping, and ResolveConflict keeps the newer property.
 */
using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.Xml;

namespace torneTo.BAL
{
    internal class SubParagraphIntermediateLang : IIntermediateLang
    {
        /// <summary>
        /// Template node whose attributes drive the whole conversion; if it is null, AttributeInfos
        /// is empty and GenerateILObject fails for lack of a property name.
        /// </summary>
        private XmlNode mNode;
        private const string CONST_PROP_TYPE = "string";

        internal SubParagraphIntermediateLang(XmlNode node)
        {
            mNode = node;
        }

        #region ISymbolBase Members

        public List<SymbolEnums> AllowedChilds
        {
            get { return null; }
        }

        /// <summary>
        /// Only a paragraph can hold a subparagraph; any other tree item gets WiTypeNotSupported
        /// from GenerateILObject.
        /// </summary>
        public List<SymbolEnums> AllowedTags
        {
            get { return new List<SymbolEnums> { SymbolEnums.Paragraph }; }
        }

        #endregion

        #region IIntermediateLang Members

        public List<AttributeInfo> AttributeInfos
        {
            // Rebuilt from mNode on every read. GenerateILObject reads it repeatedly, with an
            // Exists and then a Find per attribute, so each lookup walks the node's attributes
            // again. Attribute names match enum names case-insensitively through ToLower, and
            // unrecognised attributes are dropped.
            get
            {
                List<AttributeInfo> lstAttrInfos = new List<AttributeInfo>();
                if (mNode != null && mNode.Attributes != null)
                {
                    foreach (XmlAttribute attr in mNode.Attributes)
                    {
                        if (attr != null)
                        {
                            // A repeated property, start or end attribute is appended again, and
                            // the Find calls in GenerateILObject pick the first one in attribute
                            // order.
                            if (attr.Name.ToLower() == SymbolEnums.Property.ToString().ToLower())
                            {
                                lstAttrInfos.Add(new AttributeInfo
                                {
                                    Name = SymbolEnums.Property,
                                    ValueInfo = new AttributeValueInfo
                                    {
                                        AllowedValueType = SymbolValueType.String | SymbolValueType.Object,
                                        AllowedOperators = OperatorEnum.None,
                                        AllowedIdentifiers = new List<string> { string.Empty, "usecontent" },
                                        AttributeValue = attr.Value
                                    }
                                });
                            }
                            else if (attr.Name.ToLower() == SymbolEnums.Start.ToString().ToLower())
                            {
                                lstAttrInfos.Add(new AttributeInfo
                                {
                                    Name = SymbolEnums.Start,
                                    ValueInfo = new AttributeValueInfo
                                    {
                                        AllowedValueType = SymbolValueType.Integer,
                                        AllowedOperators = OperatorEnum.None,
                                        AllowedIdentifiers = null,
                                        AttributeValue = attr.Value
                                    }
                                });
                            }
                            else if (attr.Name.ToLower() == SymbolEnums.End.ToString().ToLower())
                            {
                                lstAttrInfos.Add(new AttributeInfo
                                {
                                    Name = SymbolEnums.End,
                                    ValueInfo = new AttributeValueInfo
                                    {
                                        AllowedValueType = SymbolValueType.Integer,
                                        AllowedOperators = OperatorEnum.None,
                                        AllowedIdentifiers = null,
                                        AttributeValue = attr.Value
                                    }
                                });
                            }
                            else if (attr.Name.ToLower() == SymbolEnums.PropertyType.ToString().ToLower())
                            {
                                // PropertyType is the only attribute deduplicated: a later match
                                // replaces the earlier entry in place, so the last one wins. XML
                                // forbids identical attribute names, but names differing only in
                                // case both match here. With PropertyType="string" followed by
                                // propertytype="html", the list holds one entry whose value is
                                // html.
                                if (lstAttrInfos.Exists(attInfo => attInfo.Name == SymbolEnums.PropertyType))
                                {
                                    lstAttrInfos[lstAttrInfos.FindIndex(attInfo => attInfo.Name == SymbolEnums.PropertyType)] = new AttributeInfo
                                    {
                                        Name = SymbolEnums.PropertyType,
                                        ValueInfo = new AttributeValueInfo
                                        {
                                            AllowedValueType = SymbolValueType.String,
                                            AllowedOperators = OperatorEnum.None,
                                            AllowedIdentifiers = new List<string> { CONST_PROP_TYPE, "html" },
                                            AttributeValue = attr.Value
                                        }
                                    };
                                }
                                else
                                {
                                    lstAttrInfos.Add(new AttributeInfo
                                    {
                                        Name = SymbolEnums.PropertyType,
                                        ValueInfo = new AttributeValueInfo
                                        {
                                            AllowedValueType = SymbolValueType.String,
                                            AllowedOperators = OperatorEnum.None,
                                            AllowedIdentifiers = new List<string> { CONST_PROP_TYPE, "html" },
                                            AttributeValue = attr.Value
                                        }
                                    });
                                }

                            }
                        }
                    }
                }
                // Returns an empty list, not null, when the node or its attributes are missing.
                return lstAttrInfos;
            }
        }

        public bool IsAttribute
        {
            get { return false; }
        }

        public bool IsTag
        {
            get { return true; }
        }

        public SymbolEnums Name
        {
            get { return SymbolEnums.SubParagraph; }
        }

        /// <summary>
        /// Value and ValueInfo carry nothing for this tag; its data comes only from AttributeInfos.
        /// </summary>
        public string Value
        {
            get { return string.Empty; }
        }

        public AttributeValueInfo ValueInfo
        {
            get { return null; }
        }

        public int orderIndex
        {
            get { return (int)IndexEnum.SubParagraphTag; }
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
                // value starts as the whole plain text and is narrowed only when start or end fall
                // inside it. So, unlike the start attribute handler, an out-of-range start leaves
                // the full text rather than an empty one.
                string value = paresTreeItem.Value;
                string htmlvalue = paresTreeItem.HtmlValue;
                string parseValue = paresTreeItem.Value;
                int start = 0;
                // Without an End attribute, this text length is the end handed to SplitHtml.
                int end = parseValue.Length;
                string propname = string.Empty;
                string htmlValue = paresTreeItem.HtmlValue;
                // Default property type, kept when no PropertyType attribute is present.
                string proptype = CONST_PROP_TYPE;

                if (AttributeInfos.Exists(attInfo => attInfo.Name == SymbolEnums.Property))
                {
                    AttributeInfo propNameInfo = AttributeInfos.Find(attInfo => attInfo.Name == SymbolEnums.Property);
                    if (propNameInfo != null && propNameInfo.ValueInfo != null)
                    {
                        if (propNameInfo.ValueInfo.ValueType == SymbolValueType.Object)
                        {
                            //This means object contains variable
                            string varName = propNameInfo.ValueInfo.Value;
                            // A name absent from variables is only logged; propname stays empty,
                            // and the check below turns that into NoPropertyFoundWithGivenName.
                            if (variables.ContainsKey(varName))
                            {
                                propname = variables[varName];
                            }
                            else
                            {
                                DebugLogger.LogInfo("Variable with variable name: " + varName + " not found.");
                            }
                        }
                        else
                        {
                            propname = propNameInfo.ValueInfo.Value;
                        }
                        if (string.IsNullOrEmpty(propname))
                        {
                            DebugLogger.LogInfo("Property name not found.");
                            oprResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.NoPropertyFoundWithGivenName);
                        }
                        else
                        {
                            if (AttributeInfos.Exists(attInfo => attInfo.Name == SymbolEnums.PropertyType))
                            {
                                AttributeInfo propTypeInfo = AttributeInfos.Find(attInfo => attInfo.Name == SymbolEnums.PropertyType);
                                if (propTypeInfo != null && propTypeInfo.ValueInfo != null)
                                {
                                    // The attribute text is taken as is; nothing here checks it
                                    // against the string/html identifiers declared in
                                    // AttributeInfos.
                                    proptype = propTypeInfo.ValueInfo.Value;
                                }
                            }
                            if (AttributeInfos.Exists(attInfo => attInfo.Name == SymbolEnums.Start))
                            {
                                AttributeInfo startInfo = AttributeInfos.Find(attInfo => attInfo.Name == SymbolEnums.Start);
                                if (startInfo != null && startInfo.ValueInfo != null && !string.IsNullOrEmpty(startInfo.ValueInfo.Value))
                                {
                                    // start takes the parsed number even when the range check
                                    // below fails, and that raw number still goes to SplitHtml;
                                    // int.Parse throws on non-integer text.
                                    start = int.Parse(startInfo.ValueInfo.Value);
                                    if (start > 0 && parseValue.Length > start)
                                    {
                                        // start is replaced by the helper's returned index, and
                                        // value becomes the rest of the text from there; for text
                                        // of length 20 and start 5, the cut begins at whatever
                                        // index the helper returns for 5.
                                        start = CommonUtility.GetCompleteWordIndexForStartIndex(parseValue, start);
                                        value = parseValue.Substring(start);
                                    }
                                }
                            }
                            if (AttributeInfos.Exists(attInfo => attInfo.Name == SymbolEnums.End))
                            {
                                AttributeInfo endInfo = AttributeInfos.Find(attInfo => attInfo.Name == SymbolEnums.End);
                                if (endInfo != null && endInfo.ValueInfo != null && !string.IsNullOrEmpty(endInfo.ValueInfo.Value))
                                {
                                    // As with start, end keeps the parsed number even when the
                                    // check fails. With start 5 and end 3, the test end > start
                                    // fails, value keeps its start-only cut, and SplitHtml still
                                    // receives 5 and 3.
                                    end = int.Parse(endInfo.ValueInfo.Value);
                                    if (end > 0 && end > start && parseValue.Length > end)
                                    {
                                        end = CommonUtility.GetCompleteWordIndexForEndIndex(parseValue, end);
                                        // Takes end - start characters from start, so end is
                                        // exclusive: if start is 5 and the helper returns 12,
                                        // value holds seven characters.
                                        value = parseValue.Substring(start, end - start);
                                    }
                                }
                            }

                            // The HTML is cut from the original HtmlValue with the same start and
                            // end used for the text, whether or not the helpers changed them.
                            htmlValue = CommonUtility.SplitHtml(
                            htmlvalue,
                            start,
                            end);
                            // Backward mapping here, while the start and type handlers use
                            // Forward; the sixth argument is the node's symbol name.
                            WorkItemPropertyMetaInfo wiPropInfo = new WorkItemPropertyMetaInfo(paresTreeItem.Id,
                                propname, value, htmlValue,
                                proptype, paresTreeItem.Name.ToString(), PropertyMappingType.Backward);
                            oprResult = new OperationResult(OperationStatusTypes.Success, wiPropInfo);
                        }
                    }
                    else
                    {
                        // Reached when the Property entry has no ValueInfo; a missing Property
                        // attribute takes the outer else below with the same status.
                        DebugLogger.LogInfo("Property name not found.");
                        oprResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.NoPropertyFoundWithGivenName);
                    }
                }
                else
                {
                    DebugLogger.LogInfo("Property name not found.");
                    oprResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.NoPropertyFoundWithGivenName);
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
            // No merging: the newer property replaces the older one unchanged.
            return new OperationResult(OperationStatusTypes.Success, newProperty);
        }

        #endregion
    }
}
