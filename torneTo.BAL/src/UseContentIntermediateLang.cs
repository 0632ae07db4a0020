/*
 * Copies the text of a heading, paragraph or cell node into a shared dictionary of named
 * variables, so that other markers can read it later. Which form is used depends on the
 * constructor. The string form stores the whole text under the given name. The XML-node form reads
 * Name, Value and Condition attributes from the node and may store nothing when the condition does
 * not hold. GenerateILObject returns only a status with no property object, and ResolveConflict
 * simply keeps the newer property.
 */
using torneTo.Web.Common;
using System;
using System.Collections.Generic;
using System.Xml;

namespace torneTo.BAL
{
    /// <summary>
    /// Marker that stores paragraph text in a named variable, either as an attribute whose value is
    /// the variable name or as a tag with name, value and condition attributes.
    /// </summary>
    internal class UseContentIntermediateLang : IIntermediateLang
    {
        /// <summary>
        /// Set only by the string constructor, where it holds the variable name; it stays null in
        /// the tag form.
        /// </summary>
        private string mValue;
        /// <summary>
        /// Set only by the node constructor; the AttributeInfos getter re-reads its attributes on
        /// every access.
        /// </summary>
        private XmlNode mNode;
        /// <summary>
        /// Exactly one of mIsTag and mIsAttribute is set, according to which constructor was used,
        /// and GenerateILObject branches on them in that order.
        /// </summary>
        private bool mIsTag;
        private bool mIsAttribute;

        /// <summary>
        /// As an attribute the value is the variable name; as a tag the settings come from the
        /// node's attributes.
        /// </summary>
        internal UseContentIntermediateLang(string value)
        {
            mValue = value;
            mIsAttribute = true;
        }
        /// <summary>
        /// Only mNode and mIsTag are set, so mValue stays null and ValueInfo wraps a null value in
        /// this form.
        /// </summary>
        internal UseContentIntermediateLang(XmlNode node)
        {
            mNode = node;
            mIsTag = true;
        }

        /// <summary>
        /// Example: "usecontent:Kind" gives "Kind". The prefix check is case-sensitive, and a value
        /// without the prefix gives an empty string.
        /// </summary>
        internal static string ExtractVariableNameFromAttributeValue(string attributeValue)
        {
            string variableName = string.Empty;
            string prefix = "usecontent:";
            if (attributeValue.StartsWith(prefix))
            {
                // StartsWith has already matched, so IndexOf finds the prefix at position 0 and
                // the cut removes exactly its 11 characters. A null argument throws at StartsWith
                // before this point.
                variableName = attributeValue.Substring(attributeValue.IndexOf(prefix, System.StringComparison.CurrentCulture) + prefix.Length);
            }
            return variableName;
        }

        /// <summary>
        /// The result means different things in the two forms: the attribute form returns the
        /// variable name, while the tag form returns the text of the Value attribute. It is empty
        /// when the tag has no Value attribute, or when neither flag is set.
        /// </summary>
        private string GetValue()
        {
            string value = string.Empty;
            if (mIsAttribute)
            {
                value = mValue;
            }
            else if (mIsTag)
            {
                List<AttributeInfo> attInfos = AttributeInfos;
                if (attInfos != null)
                {
                    foreach (AttributeInfo attInfo in attInfos)
                    {
                        // If the node carried more than one matching attribute, the first one
                        // found wins because of the break that follows.
                        if (attInfo != null && attInfo.ValueInfo != null && attInfo.Name == SymbolEnums.Value)
                        {
                            value = attInfo.ValueInfo.Value;
                            break;
                        }
                    }
                }
            }
            return value;
        }
        #region ISymbolBase Members

        public List<SymbolEnums> AllowedChilds
        {
            get { return null; }
        }

        /// <summary>
        /// A new list is built on every read. GenerateILObject in this class does not check the
        /// node name against it.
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
                SymbolEnums.Cell
            };
            }
        }

        #endregion

        #region IIntermediateLang Members

        /// <summary>
        /// Parsed fresh from the node on each read; always empty for the attribute form, which has
        /// no node.
        /// </summary>
        public List<AttributeInfo> AttributeInfos
        {
            get
            {
                List<AttributeInfo> lstAttrInfos = new List<AttributeInfo>();
                // Attribute names other than name, value and condition are skipped. Duplicates of
                // a known name each add an entry, and Find later returns the first of them.
                if (mNode != null && mNode.Attributes != null)
                {
                    foreach (XmlAttribute attr in mNode.Attributes)
                    {
                        if (attr != null)
                        {
                            // The comparison lower-cases both sides, so name, Name and NAME all
                            // match the Name symbol.
                            if (attr.Name.ToLower() == SymbolEnums.Name.ToString().ToLower())
                            {
                                lstAttrInfos.Add(new AttributeInfo
                                {
                                    Name = SymbolEnums.Name,
                                    ValueInfo = new AttributeValueInfo
                                    {
                                        AllowedValueType = SymbolValueType.Object,
                                        AllowedOperators = OperatorEnum.None,
                                        AllowedIdentifiers = null,
                                        AttributeValue = attr.Value
                                    }
                                });
                            }
                            else if (attr.Name.ToLower() == SymbolEnums.Value.ToString().ToLower())
                            {
                                lstAttrInfos.Add(new AttributeInfo
                                {
                                    Name = SymbolEnums.Value,
                                    ValueInfo = new AttributeValueInfo
                                    {
                                        AllowedValueType = SymbolValueType.String,
                                        AllowedOperators = OperatorEnum.None,
                                        AllowedIdentifiers = null,
                                        AttributeValue = attr.Value
                                    }
                                });
                            }
                            else if (attr.Name.ToLower() == SymbolEnums.Condition.ToString().ToLower())
                            {
                                // The condition allows an equal or not-equal test against either
                                // the whole value or its start.
                                lstAttrInfos.Add(new AttributeInfo
                                {
                                    Name = SymbolEnums.Condition,
                                    ValueInfo = new AttributeValueInfo
                                    {
                                        AllowedValueType = SymbolValueType.Condition,
                                        AllowedOperators = OperatorEnum.Equal | OperatorEnum.NotEqual,
                                        AllowedIdentifiers = new List<string> { "value", "startswith" },
                                        AttributeValue = attr.Value
                                    }
                                });
                            }
                        }
                    }
                }
                return lstAttrInfos;
            }
        }

        /// <summary>
        /// This is true only for an instance built from a string.
        /// </summary>
        public bool IsAttribute
        {
            get { return mIsAttribute; }
        }

        public bool IsTag
        {
            get { return mIsTag; }
        }

        public SymbolEnums Name
        {
            get { return SymbolEnums.UseContent; }
        }

        /// <summary>
        /// In the tag form this reads the Value attribute rather than mValue.
        /// </summary>
        public string Value
        {
            get { return GetValue(); }
        }

        /// <summary>
        /// A new object is built on each read. In the tag form it carries a null value, because
        /// mValue is never set there.
        /// </summary>
        public AttributeValueInfo ValueInfo
        {
            get
            {
                return new AttributeValueInfo
                {
                    AllowedValueType = SymbolValueType.Object,
                    AllowedOperators = OperatorEnum.None,
                    AllowedIdentifiers = null,
                    AttributeValue = mValue
                };
            }
        }

        public int orderIndex
        {
            get { return (int)IndexEnum.UseContentTag; }
        }

        /// <summary>
        /// Writes into the shared variables dictionary, so a later marker reads what an earlier one
        /// stored and the latest write for a name wins.
        /// </summary>
        public OperationResult GenerateILObject(WordParseTreeItem paresTreeItem, Dictionary<string, string> variables)
        {
            // Null here means no failure has been recorded yet. The check at the end turns a null
            // into Success, so every path that does not assign a failure reports Success.
            OperationResult oprResult = null;
            // A null Value is rejected together with a null item, because the tag branch calls
            // Trim on it. The variables dictionary is not checked and must not be null when a
            // write is reached.
            if (paresTreeItem == null || paresTreeItem.Value == null)
            {
                oprResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.NullWordParseTreeItem);
            }
            else
            {
                if (mIsTag)
                {
                    // Both sides of the condition are lower-cased and the paragraph text is
                    // trimmed, but the stored value is the untrimmed original.
                    string parseTreeItemValue = paresTreeItem.Value.Trim().ToLower(System.Globalization.CultureInfo.CurrentCulture);
                    string value = paresTreeItem.Value;
                    string variableName = string.Empty;
                    // Each access to AttributeInfos re-parses the node into a new list, so the
                    // Exists and Find calls here and below each rebuild it.
                    if (AttributeInfos.Exists(attInfo => attInfo.Name == SymbolEnums.Name))
                    {
                        AttributeInfo nameInfo = AttributeInfos.Find(attInfo => attInfo.Name == SymbolEnums.Name);
                        if (nameInfo == null || nameInfo.ValueInfo == null)
                        {
                            DebugLogger.LogInfo("Variable name not found.");
                            oprResult = new OperationResult(OperationStatusTypes.Failed);
                        }
                        else
                        {
                            variableName = nameInfo.ValueInfo.Value;
                            // An empty name attribute fails without a status code, while a missing
                            // one fails below with NoPropertyFoundWithGivenName.
                            if (string.IsNullOrEmpty(variableName))
                            {
                                DebugLogger.LogInfo("Variable name not found.");
                                oprResult = new OperationResult(OperationStatusTypes.Failed);
                            }
                            else
                            {
                                if (AttributeInfos.Exists(attInfo => attInfo.Name == SymbolEnums.Value))
                                {
                                    AttributeInfo valueInfo = AttributeInfos.Find(attInfo => attInfo.Name == SymbolEnums.Value);
                                    if (valueInfo != null && valueInfo.ValueInfo != null)
                                    {
                                        // A Value attribute overrides the paragraph text as the
                                        // content stored in the variable.
                                        value = valueInfo.ValueInfo.Value;
                                    }
                                }
                                else
                                {
                                    // Without a Value attribute, the untrimmed paragraph text
                                    // remains the content to store.
                                    DebugLogger.LogInfo("usecontent value not found");
                                }
                                // A condition that does not match, or that cannot be read, only
                                // logs. Nothing is written and the method still reports Success.
                                if (AttributeInfos.Exists(attInfo => attInfo.Name == SymbolEnums.Condition))
                                {
                                    AttributeInfo conditionInfo = AttributeInfos.Find(attInfo => attInfo.Name == SymbolEnums.Condition);
                                    if (conditionInfo != null && conditionInfo.ValueInfo != null && conditionInfo.ValueInfo.Value != null)
                                    {
                                        // The condition text is lower-cased here, matching the
                                        // lower-cased and trimmed paragraph text, so the
                                        // comparisons below ignore case and surrounding whitespace
                                        // in the paragraph. Example: with the compared text bug, a
                                        // paragraph of " Bug " passes Equal.
                                        string conditionAttributeValue = conditionInfo.ValueInfo.Value.ToLower(System.Globalization.CultureInfo.CurrentCulture);
                                        // The identifier is compared case-insensitively against
                                        // value, which compares the whole text, and startswith,
                                        // which tests only its beginning.
                                        string conditionValue = conditionInfo.ValueInfo.Identifier;

                                        // An unknown identifier or an operator other than Equal or
                                        // NotEqual stores nothing and only logs.
                                        if (string.IsNullOrEmpty(conditionValue))
                                        {
                                            DebugLogger.LogInfo("usecontent: Invalid condition");
                                        }
                                        else if (conditionValue.ToLower() == "value".ToLower())
                                        {
                                            if (conditionInfo.ValueInfo.Operator == OperatorEnum.Equal)
                                            {
                                                // A result of zero from the culture-sensitive
                                                // compare means the two lower-cased strings are
                                                // equal. Only then is the variable written.
                                                if (string.Compare(parseTreeItemValue, conditionAttributeValue, StringComparison.CurrentCulture) == 0)
                                                {
                                                    if (variables.ContainsKey(variableName))
                                                    {
                                                        variables[variableName] = value;
                                                    }
                                                    else
                                                    {
                                                        variables.Add(variableName, value);
                                                    }
                                                }
                                                else
                                                {
                                                    // A mismatch leaves any earlier value of the
                                                    // variable in place.
                                                    DebugLogger.LogInfo("Condition did not matched.");
                                                }
                                            }
                                            else if (conditionInfo.ValueInfo.Operator == OperatorEnum.NotEqual)
                                            {
                                                // NotEqual inverts the test: every paragraph whose
                                                // trimmed, lower-cased text differs from the
                                                // condition text is stored.
                                                if (string.Compare(parseTreeItemValue, conditionAttributeValue, StringComparison.CurrentCulture) != 0)
                                                {
                                                    if (variables.ContainsKey(variableName))
                                                    {
                                                        variables[variableName] = value;
                                                    }
                                                    else
                                                    {
                                                        variables.Add(variableName, value);
                                                    }
                                                }
                                                else
                                                {
                                                    DebugLogger.LogInfo("Condition did not matched.");
                                                }
                                            }
                                        }
                                        else if (conditionValue.ToLower() == "startswith".ToLower())
                                        {
                                            if (conditionInfo.ValueInfo.Operator == OperatorEnum.Equal)
                                            {
                                                // Example: the paragraph "Feature: Login" becomes
                                                // "feature: login", which starts with the compared
                                                // text feature, so the variable is written.
                                                if (parseTreeItemValue.StartsWith(conditionAttributeValue, StringComparison.CurrentCulture))
                                                {
                                                    if (variables.ContainsKey(variableName))
                                                    {
                                                        variables[variableName] = value;
                                                    }
                                                    else
                                                    {
                                                        variables.Add(variableName, value);
                                                    }
                                                }
                                                else
                                                {
                                                    DebugLogger.LogInfo("Condition did not matched.");
                                                }
                                            }
                                            else if (conditionInfo.ValueInfo.Operator == OperatorEnum.NotEqual)
                                            {
                                                // NotEqual with startswith stores the text when the
                                                // paragraph does not begin with the compared text.
                                                if (!parseTreeItemValue.StartsWith(conditionAttributeValue, StringComparison.CurrentCulture))
                                                {
                                                    if (variables.ContainsKey(variableName))
                                                    {
                                                        variables[variableName] = value;
                                                    }
                                                    else
                                                    {
                                                        variables.Add(variableName, value);
                                                    }
                                                }
                                                else
                                                {
                                                    DebugLogger.LogInfo("Condition did not matched.");
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // With no condition the variable is always written.
                                    DebugLogger.LogInfo("Condition did not found.");
                                    // ContainsKey followed by set or Add amounts to an overwrite:
                                    // a later marker with the same name replaces the earlier value
                                    // instead of throwing on a duplicate key.
                                    if (variables.ContainsKey(variableName))
                                    {
                                        variables[variableName] = value;
                                    }
                                    else
                                    {
                                        variables.Add(variableName, value);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        DebugLogger.LogInfo("usecontent name not found.");
                        oprResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.NoPropertyFoundWithGivenName);
                    }
                }
                else if (mIsAttribute)
                {
                    // In the attribute form the whole paragraph text is stored without any
                    // condition.
                    string variableName = this.ValueInfo.Value;
                    // The stored text is neither trimmed nor lower-cased. Once the item and its
                    // value are non-null, this form reaches Success.
                    string value = paresTreeItem.Value;
                    // The key is the variable name taken from ValueInfo, which was built from the
                    // constructor string.
                    if (variables.ContainsKey(variableName))
                    {
                        variables[variableName] = value;
                    }
                    else
                    {
                        variables.Add(variableName, value);
                    }
                }
                // Success is set only when no failure was recorded above.
                if (oprResult == null)
                {
                    oprResult = new OperationResult(OperationStatusTypes.Success);
                }
            }
            return oprResult;
        }

        public OperationResult ResolveConflict(WordParseTreeItem paresTreeItem, WorkItemPropertyMetaInfo oldProperty, WorkItemPropertyMetaInfo newProperty)
        {
            // The old property and the tree item are not read. The new property is returned
            // unchanged inside a Success result, without null checks.
            return new OperationResult(OperationStatusTypes.Success, newProperty);
        }

        #endregion
    }
}
