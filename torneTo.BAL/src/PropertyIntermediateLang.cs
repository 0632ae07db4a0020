/*
 * Turns a Property directive into a WorkItemPropertyMetaInfo for a parse-tree node, in one of two
 * forms fixed at construction. The attribute form takes the property name from a string, either
 * literal or a variable name, and uses the node's own text as the value. The tag form reads name,
 * value and type from an XML node's attributes; name and value may each name a variable, while the
 * type is taken as written. GenerateILObject first checks the node name against AllowedTags, then
 * follows whichever form flag is set, resolving Object-typed values through the variables
 * dictionary. ResolveConflict picks between two properties built for the same span, grouping them
 * when the node's SyntaxInfo asks for it.
 */
using System.Collections.Generic;
using System.Xml;
using torneTo.Web.Common;

namespace torneTo.BAL
{
    /// <summary>
    /// A Property comes either as an attribute, holding a name string, or as a tag, an XML node
    /// whose attributes give the name, value and type.
    /// </summary>
    internal class PropertyIntermediateLang : IIntermediateLang
    {
        private string mValue;
        /// <summary>
        /// Only the XmlNode constructor sets this; in the attribute form it stays null, so
        /// AttributeInfos yields an empty list.
        /// </summary>
        private XmlNode mNode = null;
        /// <summary>
        /// Each constructor sets exactly one of mIsTag and mIsAttribute, and GenerateILObject tests
        /// them in that order.
        /// </summary>
        private bool mIsTag = false;
        private bool mIsAttribute = false;
        /// <summary>
        /// Set only by the attribute-form constructor; the tag form takes its type from the
        /// PropertyType attribute instead, so this stays empty there.
        /// </summary>
        private string mPropertyType = string.Empty;

        /// <summary>
        /// Attribute form: the name comes from value, and the property value is the span's own
        /// text.
        /// </summary>
        internal PropertyIntermediateLang(string value, string propertyType)
        {
            // In this form mValue holds the property name, not its value; ValueInfo wraps it so it
            // can be read either as literal text or as a variable name.
            mValue = value;
            mIsAttribute = true;
            mPropertyType = propertyType;
        }

        /// <summary>
        /// Tag form: name, value and type are read from the node's attributes.
        /// </summary>
        internal PropertyIntermediateLang(XmlNode node)
        {
            // mValue stays null in this form, so ValueInfo carries a null AttributeValue, while
            // Value goes through GetValue and returns the Name attribute instead.
            mNode = node;
            mIsTag = true;
        }

        /// <summary>
        /// Backs the Value property: the attribute form returns the raw name string, the tag form
        /// the Name entry's value, and either form gives an empty string when nothing matches; a
        /// variable reference comes back as the variable name, not resolved.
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
                // AttributeInfos is rebuilt from the node on every access.
                List<AttributeInfo> attInfos = this.AttributeInfos;
                if (attInfos != null)
                {
                    foreach (AttributeInfo attInfo in attInfos)
                    {
                        // Entries and their value infos are null-checked, and the break takes the
                        // Name entry at once, since AttributeInfos keeps at most one entry per
                        // kind.
                        if ((attInfo != null) && (attInfo.ValueInfo != null) && (attInfo.Name == SymbolEnums.Name))
                        {
                            value = attInfo.ValueInfo.Value;
                            break;
                        }
                    }
                }
            }

            return value;
        }

        public List<SymbolEnums> AllowedChilds
        {
            get { return null; }
        }

        public List<SymbolEnums> AllowedTags
        {
            // Unhandled is also accepted, unlike in the other intermediate kinds.
            get { return new List<SymbolEnums>{SymbolEnums.Heading1, SymbolEnums.Heading2, SymbolEnums.Heading3,
                SymbolEnums.Heading4, SymbolEnums.Heading5, SymbolEnums.Heading6, SymbolEnums.Heading7,
                SymbolEnums.Heading8, SymbolEnums.Heading9, SymbolEnums.Paragraph, SymbolEnums.SubParagraph,
                SymbolEnums.Table, SymbolEnums.Row,  SymbolEnums.Cell, SymbolEnums.Unhandled}; }
        }

        /// <summary>
        /// Attribute names match case-insensitively; a repeated attribute replaces the earlier
        /// entry, so the last one wins, and any other attribute is ignored.
        /// </summary>
        public List<AttributeInfo> AttributeInfos
        {
            get
            {
                // A new list is built on every read, so entries handed out by one call are never
                // shared with another.
                List<AttributeInfo> attsInfos = new List<AttributeInfo>();
                // Without a node, or with a node whose Attributes is null, the list comes back
                // empty rather than null.
                if ((mNode != null) && (mNode.Attributes != null))
                {
                    foreach (XmlAttribute att in mNode.Attributes)
                    {
                        if (att != null)
                        {
                            //name
                            if (att.Name.ToLower() == SymbolEnums.Name.ToString().ToLower())
                            {
                                // A repeated Name is overwritten at the slot of its first
                                // occurrence, so list order follows the first appearance of each
                                // kind on the node.
                                if (attsInfos.Exists(attInfo => attInfo.Name == SymbolEnums.Name))
                                {
                                    attsInfos[attsInfos.FindIndex(attInfo => attInfo.Name == SymbolEnums.Name)] = new AttributeInfo
                                    {
                                        Name = SymbolEnums.Name,
                                        ValueInfo = new AttributeValueInfo
                                        {
                                            AllowedValueType = SymbolValueType.String | SymbolValueType.Object,
                                            AllowedOperators = OperatorEnum.None,
                                            AllowedIdentifiers = new List<string> { string.Empty, "usecontent"},
                                            AttributeValue = att.Value
                                        }
                                    };
                                }
                                else
                                {
                                    // The first Name attribute appends an entry whose value may be
                                    // text or an object reference, with the empty string and
                                    // usecontent as identifiers, matching the rules ValueInfo
                                    // uses.
                                    attsInfos.Add(new AttributeInfo
                                    {
                                        Name = SymbolEnums.Name,
                                        ValueInfo = new AttributeValueInfo
                                        {
                                            AllowedValueType = SymbolValueType.String | SymbolValueType.Object,
                                            AllowedOperators = OperatorEnum.None,
                                            AllowedIdentifiers = new List<string> { string.Empty, "usecontent" },
                                            AttributeValue = att.Value
                                        }
                                    });
                                }
                            }
                            else if (att.Name.ToLower() == SymbolEnums.Value.ToString().ToLower())
                            {
                                // Value entries follow the same replace-or-append rule and carry
                                // the same value rules as Name.
                                if (attsInfos.Exists(attInfo => attInfo.Name == SymbolEnums.Value))
                                {
                                    attsInfos[attsInfos.FindIndex(attInfo => attInfo.Name == SymbolEnums.Value)] = new AttributeInfo
                                    {
                                        Name = SymbolEnums.Value,
                                        ValueInfo = new AttributeValueInfo
                                        {
                                            AllowedValueType = SymbolValueType.String | SymbolValueType.Object,
                                            AllowedOperators = OperatorEnum.None,
                                            AllowedIdentifiers = new List<string> { string.Empty, "usecontent"},
                                            AttributeValue = att.Value
                                        }
                                    };
                                }
                                else
                                {
                                    attsInfos.Add(new AttributeInfo
                                    {
                                        Name = SymbolEnums.Value,
                                        ValueInfo = new AttributeValueInfo
                                        {
                                            AllowedValueType = SymbolValueType.String | SymbolValueType.Object,
                                            AllowedOperators = OperatorEnum.None,
                                            AllowedIdentifiers = new List<string> { string.Empty, "usecontent"},
                                            AttributeValue = att.Value
                                        }
                                    });
                                }
                            }
                            else if (att.Name.ToLower() == SymbolEnums.PropertyType.ToString().ToLower())
                            {
                                // PropertyType differs from Name and Value: it allows only String
                                // as its value type and lists string and html as its identifiers.
                                if (attsInfos.Exists(attInfo => attInfo.Name == SymbolEnums.PropertyType))
                                {
                                    attsInfos[attsInfos.FindIndex(attInfo => attInfo.Name == SymbolEnums.PropertyType)] = new AttributeInfo
                                    {
                                        Name = SymbolEnums.PropertyType,
                                        ValueInfo = new AttributeValueInfo
                                        {
                                            AllowedValueType = SymbolValueType.String,
                                            AllowedOperators = OperatorEnum.None,
                                            AllowedIdentifiers = new List<string> { "string", "html" },
                                            AttributeValue = att.Value
                                        }
                                    };
                                }
                                else
                                {
                                    attsInfos.Add(new AttributeInfo
                                    {
                                        Name = SymbolEnums.PropertyType,
                                        ValueInfo = new AttributeValueInfo
                                        {
                                            AllowedValueType = SymbolValueType.String,
                                            AllowedOperators = OperatorEnum.None,
                                            AllowedIdentifiers = new List<string> { "string", "html" },
                                            AttributeValue = att.Value
                                        }
                                    });
                                }
                            }
                        }
                    }
                }

                return attsInfos;
            }
        }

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
            get { return SymbolEnums.Property; }
        }

        public string Value
        {
            get
            {
                return GetValue();
            }
        }

        public AttributeValueInfo ValueInfo
        {
            // Built afresh on each read around mValue, so in the tag form its AttributeValue is
            // null.
            get { return new AttributeValueInfo { AllowedValueType = SymbolValueType.String | SymbolValueType.Object,
                AllowedOperators = OperatorEnum.None, AllowedIdentifiers = new List<string>{ string.Empty, "usecontent"},
                AttributeValue = mValue };
            }
        }

        /// <summary>
        /// Fixed processing order relative to the other intermediate kinds.
        /// </summary>
        public int orderIndex
        {
            get { return 2; }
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
                // A null tree item is caught first, so Name is only read on a real node; a node
                // outside AllowedTags fails with EndPointNotAllowed and logs its name as an error.
                if (AllowedTags.Exists(symbol =>
                {
                    return (symbol == paresTreeItem.Name);
                }))
                {
                    // The tag form is tested first; as the constructors set only one flag, the
                    // else-if below is reached only in the attribute form.
                    if (mIsTag)
                    {
                        string propValue = string.Empty;
                        string propName = string.Empty;
                        // The tag form keeps the node's full HTML, while its text value comes from
                        // the Value attribute rather than from the node's own text.
                        string htmlValue = paresTreeItem.HtmlValue;
                        string propType = string.Empty;

                        if (AttributeInfos.Exists(attInfo => attInfo.Name == SymbolEnums.Name))
                        {
                            AttributeInfo attInfoName = AttributeInfos.Find(attInfo => attInfo.Name == SymbolEnums.Name);
                            // Find returns the Name entry that Exists has just confirmed; the null
                            // checks also guard its ValueInfo before Value is read.
                            if ((attInfoName == null) || (attInfoName.ValueInfo == null))
                            {
                                DebugLogger.LogInfo("Property name not found.");
                                oResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.PropertyNameNotFound);
                            }
                            else
                            {
                                // An Object value names a variable looked up in variables; when it
                                // is missing, the name stays empty and fails below.
                                if (attInfoName.ValueInfo.ValueType == SymbolValueType.Object)
                                {
                                    string varName = attInfoName.ValueInfo.Value;
                                    // variables must not be null whenever a value has type Object,
                                    // since ContainsKey is called on it directly; with a Name
                                    // attribute naming variable x and variables mapping x to
                                    // Title, propName becomes Title.
                                    if (variables.ContainsKey(varName))
                                    {
                                        propName = variables[varName];
                                    }
                                    else
                                    {
                                        DebugLogger.LogInfo("Variable with variable name: " + varName + " not found.");
                                    }
                                }
                                else
                                {
                                    // A literal name is used exactly as read, with no trimming or
                                    // change of case.
                                    propName = attInfoName.ValueInfo.Value;
                                }

                                // An empty literal Name attribute fails the same way as an
                                // unresolved variable, both giving PropertyNameNotFound.
                                if (string.IsNullOrEmpty(propName))
                                {
                                    DebugLogger.LogInfo("Property name not found.");
                                    oResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.PropertyNameNotFound);
                                }
                                else
                                {
                                    // A missing Value attribute, or a missing PropertyType, leaves
                                    // the result as the generic error with no status code.
                                    if (AttributeInfos.Exists(attInfo => attInfo.Name == SymbolEnums.Value))
                                    {
                                        AttributeInfo attInfoEnd = AttributeInfos.Find(attInfo => attInfo.Name == SymbolEnums.Value);
                                        if ((attInfoEnd != null) && (attInfoEnd.ValueInfo != null))
                                        {
                                            if (attInfoEnd.ValueInfo.ValueType == SymbolValueType.Object)
                                            {
                                                string varName = attInfoEnd.ValueInfo.Value;
                                                // Value resolves through variables just like Name,
                                                // but a missing variable only logs and leaves
                                                // propValue empty, which can still lead to Success,
                                                // because an empty value is never rejected.
                                                if (variables.ContainsKey(varName))
                                                {
                                                    propValue = variables[varName];
                                                }
                                                else
                                                {
                                                    DebugLogger.LogInfo("Variable with variable name: " + varName + " not found.");
                                                }
                                            }
                                            else
                                            {
                                                propValue = attInfoEnd.ValueInfo.Value;
                                            }

                                            #region handled at intermediates
                                            if (AttributeInfos.Exists(attInfo => attInfo.Name == SymbolEnums.PropertyType))
                                            {
                                                AttributeInfo attInfoProperty = AttributeInfos.Find(attInfo => attInfo.Name == SymbolEnums.PropertyType);
                                                if ((attInfoProperty != null) && (attInfoProperty.ValueInfo != null))
                                                {
                                                    // Both tag attributes are needed before a result is
                                                    // built.
                                                    propType = attInfoProperty.ValueInfo.Value;

                                                    // The type comes from the PropertyType attribute
                                                    // rather than mPropertyType, and the tag slot holds
                                                    // the node's enum name, for example Paragraph.
                                                    WorkItemPropertyMetaInfo propDetails = new WorkItemPropertyMetaInfo(paresTreeItem.Id, propName, propValue, htmlValue, propType, paresTreeItem.Name.ToString(), PropertyMappingType.Single);
                                                    oResult = new OperationResult(OperationStatusTypes.Success, propDetails);
                                                }
                                            }
                                            #endregion
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A node with no Name attribute at all fails here, before Value or
                            // PropertyType are looked at.
                            DebugLogger.LogInfo("Property name not found.");
                            oResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.PropertyNameNotFound);
                        }
                    }
                    else if (mIsAttribute)
                    {
                        // This text is passed on unchecked, so an empty node still gives a
                        // property with an empty value.
                        string propValue = paresTreeItem.Value;
                        string propName = string.Empty;
                        // The name may be a variable reference resolved through variables, or
                        // literal text.
                        if (ValueInfo.ValueType == SymbolValueType.Object)
                        {
                            string varName = ValueInfo.Value;
                            // The same variables lookup as in the tag form; a missing key leaves
                            // propName empty, which the check below turns into
                            // PropertyNameNotFound.
                            if (variables.ContainsKey(varName))
                            {
                                propName = variables[varName];
                            }
                            else
                            {
                                DebugLogger.LogInfo("Variable with variable name: " + varName + " not found.");
                            }
                        }
                        else
                        {
                            propName = ValueInfo.Value;
                        }

                        if (string.IsNullOrEmpty(propName))
                        {
                            DebugLogger.LogInfo("Property name not found.");
                            oResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.PropertyNameNotFound);
                        }
                        else
                        {
                            string htmlValue = paresTreeItem.HtmlValue;
                            // mPropertyType from the constructor goes in unchecked, so an empty
                            // type string is passed through as it is.
                            WorkItemPropertyMetaInfo propDetails = new WorkItemPropertyMetaInfo(paresTreeItem.Id, propName, propValue, htmlValue, mPropertyType, paresTreeItem.Name.ToString(), PropertyMappingType.Single);
                            oResult = new OperationResult(OperationStatusTypes.Success, propDetails);
                        }
                    }
                }
                else
                {
                    DebugLogger.LogError("Property not supported in node: " + paresTreeItem.Name.ToString());
                    oResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.EndPointNotAllowed);
                }
            }

            return oResult;
        }

        /// <summary>
        /// The newer property wins unless the span follows a parent or sibling rule; then the new
        /// one is grouped into the old one, which is returned and changed in place.
        /// </summary>
        public OperationResult ResolveConflict(WordParseTreeItem paresTreeItem, WorkItemPropertyMetaInfo oldProperty, WorkItemPropertyMetaInfo newProperty)
        {
            // Defaults to the new property, which is also the result for a null tree item or for
            // any other SyntaxInfo.
            OperationResult oResult = new OperationResult(OperationStatusTypes.Success, newProperty);
            if (paresTreeItem != null)
            {
                // Only these two syntax rules merge; for example a span marked FollowSiblingRule
                // folds the second property into the first instead of replacing it.
                if ((paresTreeItem.SyntaxInfo == SyntaxInfo.FollowParentRule) || (paresTreeItem.SyntaxInfo == SyntaxInfo.FollowSiblingRule))
                {
                    // This changes the old property object itself, so any caller still holding it
                    // sees the grouped result.
                    oldProperty.GroupProperties(newProperty);
                    oResult = new OperationResult(OperationStatusTypes.Success, oldProperty
                        );
                }
            }

            return oResult;
        }
    }
}
