/*
 * Defines the rule objects used to filter and shape a parsed Word document tree, plus the tokens
 * that make up that tree. The semantic attribute classes (Condition, Contains, Index, Ignore,
 * Removed) each keep a raw string value and list the tags they may sit on. Each builds a fresh
 * AttributeValueInfo describing that value, and its ApplySymantics turns a WordParseTreeItem into
 * a SymanticInfo verdict. UntillNextSyntax is a syntax symbol that can be built from plain text or
 * from an XML tag node; in the tag form its value is read from the node's Value attribute, and it
 * can supply intermediate language symbols. The cell and heading tokens carry an id, a text value
 * and a shared XmlDocument of the complete HTML. For cells, HtmlValue finds the anchor named with
 * the token id and cuts out the surrounding table cell markup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using torneTo.Web.Common;
using System.Xml;
namespace torneTo.BAL
{
    /// <summary>
    /// Attribute that keeps or removes an item depending on whether the item's text starts with a
    /// configured prefix. Operator, Identifier and Value are never set in this class; they are read
    /// back from the AttributeValueInfo built around mValue, so that type must derive them from the
    /// raw attribute text.
    /// </summary>
    internal class ConditionSymantic : ISymantic, ISymbolBase
    {
        /// <summary>
        /// Raw attribute text exactly as passed to the constructor; it is only wrapped into
        /// AttributeValueInfo and not parsed here.
        /// </summary>
        private string mValue;
        internal ConditionSymantic(string value)
        {
            mValue = value;
        }


        #region ISymantic Members

        /// <summary>
        /// Returns null rather than an empty list, so callers must null-check before enumerating
        /// allowed children of this attribute.
        /// </summary>
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// A new list is built on every access, so a caller that changes it affects nobody else.
        /// Cell is accepted here but Table and Row are not.
        /// </summary>
        public List<SymbolEnums> AllowedTags
        {
            get
            {
                return new List<SymbolEnums> {SymbolEnums.Heading1,SymbolEnums.Heading2,SymbolEnums.Heading3, 
                                              SymbolEnums.Heading4,SymbolEnums.Heading5,SymbolEnums.Heading6, 
                                              SymbolEnums.Heading7,SymbolEnums.Heading8,SymbolEnums.Heading9,
                                              SymbolEnums.Paragraph,SymbolEnums.Cell};
            }
        }

        /// <summary>
        /// Built anew on each access, so ApplySymantics reads a separate instance for the
        /// identifier, the operator and the value. Only Equal and NotEqual are offered as
        /// operators, and "startswith" is the only identifier.
        /// </summary>
        public AttributeValueInfo AttributeValueInfo
        {
            get
            {
                return new AttributeValueInfo
                {
                    AllowedValueType = SymbolValueType.Condition,
                    AllowedOperators = OperatorEnum.Equal | OperatorEnum.NotEqual,
                    AllowedIdentifiers = new List<string> { "startswith".ToLower() },
                    AttributeValue = mValue
                };
            }
        }

        /// <summary>
        /// A null item is Removed. For Equal, the item text is trimmed and lowercased with the
        /// current culture, then tested for the lowercased prefix; NotEqual inverts the test but
        /// does not trim. Any other operator or identifier leaves the result NotSet.
        /// </summary>
        public SymanticInfo ApplySymantics(WordParseTreeItem parseTreeItem)
        {
            if (parseTreeItem == null)
            {
                return SymanticInfo.Removed;
            }

            SymanticInfo symanticInfo = SymanticInfo.NotSet;
            // Value is read without a null check; trimming and lowercasing follow, so the item is
            // expected to carry text.
            string itemValue = parseTreeItem.Value;
            string identifier = this.AttributeValueInfo.Identifier;

            // Example: value "intro" with Equal and item text "  Introduction" gives trimmed
            // "introduction", which starts with "intro", so the result is Allowed.
            if (this.AttributeValueInfo.Operator == OperatorEnum.Equal)
            {
                if (identifier.ToLower() == ("startswith".ToLower()))
                {
                    if (itemValue.Trim().ToLower(CultureInfo.CurrentCulture).StartsWith(this.AttributeValueInfo.Value.ToLower(CultureInfo.CurrentCulture), StringComparison.CurrentCulture))
                        symanticInfo = SymanticInfo.Allowed;
                    else symanticInfo = SymanticInfo.Removed;
                }
            }//If operator is equal end
            else if (this.AttributeValueInfo.Operator == OperatorEnum.NotEqual)
            {
                // Without the Trim used in the Equal branch, leading spaces count here. With
                // NotEqual and prefix "intro", the text "  Intro" does not start with "intro" and
                // is therefore Allowed.
                if (identifier.ToLower() == ("startswith".ToLower()))
                {
                    if (!itemValue.ToLower(CultureInfo.CurrentCulture).StartsWith(this.AttributeValueInfo.Value.ToLower(CultureInfo.CurrentCulture), StringComparison.CurrentCulture))
                        symanticInfo = SymanticInfo.Allowed;
                    else symanticInfo = SymanticInfo.Removed;
                }
            }//If operator is not equal ent
            return symanticInfo;
        }

        /// <summary>
        /// True here together with IsTag false, marking this symbol as an attribute placed on a tag
        /// rather than a tag of its own.
        /// </summary>
        public bool IsAttribute
        {
            get
            {
                return true;
            }
        }

        public bool IsTag
        {
            get
            {
                return false;
            }
        }

        public SymbolEnums Name
        {
            get
            {
                return SymbolEnums.Condition;
            }
        }

        public string Value
        {
            get
            {
                return mValue;
            }
        }

        /// <summary>
        /// Fixed position for this attribute kind. In this file Removed is 0, Ignore 1, Condition
        /// 2, Contains 3 and Index 4.
        /// </summary>
        public int OrderIndex
        {
            get
            {
                return 2;
            }
        }

        #endregion
    }

    /// <summary>
    /// Attribute that keeps an item only when one of its direct children has the symbol name given
    /// as the value.
    /// </summary>
    internal class ContainsSymantic : ISymantic, ISymbolBase
    {
        private string mValue;
        internal ContainsSymantic(string value)
        {
            this.mValue = value;
        }

        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Same tag list as the condition attribute: headings 1 to 9, paragraph and cell, but not
        /// table or row.
        /// </summary>
        public List<SymbolEnums> AllowedTags
        {

            get
            {
                return new List<SymbolEnums> {SymbolEnums.Heading1,SymbolEnums.Heading2,SymbolEnums.Heading3, 
                                              SymbolEnums.Heading4,SymbolEnums.Heading5,SymbolEnums.Heading6, 
                                              SymbolEnums.Heading7,SymbolEnums.Heading8,SymbolEnums.Heading9,
                                              SymbolEnums.Paragraph,SymbolEnums.Cell};
            }
        }

        /// <summary>
        /// No operators are allowed. The identifiers are the lowercased names of headings 1 to 9
        /// and paragraph, which are the child names the value is meant to hold.
        /// </summary>
        public AttributeValueInfo AttributeValueInfo
        {
            get
            {
                return new AttributeValueInfo
                {
                    AllowedValueType = SymbolValueType.String,
                    AllowedOperators = OperatorEnum.None,
                    AllowedIdentifiers = new List<string> { SymbolEnums.Heading1.ToString().ToLower(), SymbolEnums.Heading2.ToString().ToLower(),
                                                            SymbolEnums.Heading3.ToString().ToLower(), SymbolEnums.Heading4.ToString().ToLower(),
                                                            SymbolEnums.Heading5.ToString().ToLower(), SymbolEnums.Heading6.ToString().ToLower(),
                                                            SymbolEnums.Heading7.ToString().ToLower(), SymbolEnums.Heading8.ToString().ToLower(),
                                                            SymbolEnums.Heading9.ToString().ToLower(), SymbolEnums.Paragraph.ToString().ToLower()},
                    AttributeValue = mValue
                };
            }
        }

        public bool IsAttribute
        {
            get
            {
                return true;
            }
        }

        public bool IsTag
        {
            get
            {
                return false;
            }
        }

        public SymbolEnums Name
        {
            get
            {
                return SymbolEnums.Contains;
            }
        }

        public string Value
        {
            get
            {
                return mValue;
            }
        }

        /// <summary>
        /// A null item or a null child list yields Removed before anything else is checked. An
        /// empty value yields Allowed with a log entry. Otherwise each non-null direct child's Name
        /// is lowercased and compared with the lowercased value; grandchildren are not searched.
        /// </summary>
        public SymanticInfo ApplySymantics(WordParseTreeItem parseTreeItem)
        {
            if (parseTreeItem == null || parseTreeItem.Childern == null)
                return SymanticInfo.Removed;

            SymanticInfo symanticInfo = SymanticInfo.NotSet;
            string symbolName = this.AttributeValueInfo.Value;
            // Example: value "Paragraph" and an item with a child named Paragraph compare
            // "paragraph" with "paragraph", so the item is Allowed. A value of "Table" on an item
            // with only paragraph children gives Removed.
            if (string.IsNullOrEmpty(symbolName))
            {
                symanticInfo = SymanticInfo.Allowed;
                // Logs the stored raw value, which is the same text as symbolName here.
                DebugLogger.LogInfo("Contain symbol value is not allowed. Value is:" + Value);
            }
            else if (parseTreeItem.Childern.Exists(child => child != null && child.Name.ToString().ToLower() == symbolName.ToLower()))
                symanticInfo = SymanticInfo.Allowed;
            else
            {
                // The item's name and Id are logged so the rejected node can be traced back in the
                // document.
                symanticInfo = SymanticInfo.Removed;
                DebugLogger.LogInfo("Parse tree item did not contains symbol: " + symbolName);
                DebugLogger.LogInfo("Token Name: " + parseTreeItem.Name.ToString() + " Token Id: " + parseTreeItem.Id);
            }

            return symanticInfo;
        }

        #region ISymantic Members

        /// <summary>
        /// Contains is ranked after Condition (2) and before Index (4).
        /// </summary>
        public int OrderIndex
        {
            get
            {
                return 3;
            }
        }

        #endregion
    }
    /// <summary>
    /// Attribute that selects the item whose position Index equals the integer given as the value.
    /// Its verdict is SelectRule or NotSelectRule rather than Allowed or Removed.
    /// </summary>
    internal class IndexSymantic : ISymantic, ISymbolBase
    {
        private string mValue;

        internal IndexSymantic(string value)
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

        /// <summary>
        /// Unlike Condition and Contains, table and row items are also accepted, so a table or row
        /// can be picked by its index.
        /// </summary>
        public List<SymbolEnums> AllowedTags
        {
            get
            {
                return new List<SymbolEnums> {SymbolEnums.Heading1,SymbolEnums.Heading2,SymbolEnums.Heading3, 
                                              SymbolEnums.Heading4,SymbolEnums.Heading5,SymbolEnums.Heading6, 
                                              SymbolEnums.Heading7,SymbolEnums.Heading8,SymbolEnums.Heading9,
                                              SymbolEnums.Paragraph,SymbolEnums.Table,SymbolEnums.Row,SymbolEnums.Cell};
            }
        }

        /// <summary>
        /// Declares an integer value with no operators or identifiers; the value is matched by
        /// exact equality only.
        /// </summary>
        public AttributeValueInfo AttributeValueInfo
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

        public SymanticInfo ApplySymantics(WordParseTreeItem parseTreeItem)
        {
            //If Allowed then Symantic will be determine using the constraints like "Attribute values".
            //If its SelectRule then no constraint will be applied.
            //if Remove same as Select.
            SymanticInfo symanticInfo = SymanticInfo.NotSelectRule;
            // With a null item the default NotSelectRule is returned. Otherwise the item's
            // existing verdict is kept unless its name is one of AllowedTags and the value is
            // non-empty.
            if (parseTreeItem != null)
            {
                symanticInfo = parseTreeItem.SymanticInfo;
                var value = this.AttributeValueInfo.Value;
                // AllowedTags builds a new list for this lookup. An item of any other kind keeps
                // the verdict copied from it just above.
                if (AllowedTags.Exists(symbol => { return symbol == parseTreeItem.Name; }))
                {
                    // An empty value only logs and leaves the item's verdict unchanged. A
                    // non-numeric value makes int.Parse throw FormatException, which leaves this
                    // method uncaught.
                    if (string.IsNullOrEmpty(value))
                        DebugLogger.LogInfo("Invalid Attribute Value.");
                    else
                    {
                        //We need not to care about equal here just need to be exactly equal.
                        if (int.Parse(value) == parseTreeItem.Index)
                            symanticInfo = SymanticInfo.SelectRule;
                        else symanticInfo = SymanticInfo.NotSelectRule;
                    }
                }
            }
            // Example: value "2" on a paragraph with Index 2 gives SelectRule; the same value on a
            // paragraph with Index 3 gives NotSelectRule.
            return symanticInfo;
        }

        public int OrderIndex
        {
            get
            {
                return 4;
            }
        }

        public bool IsAttribute
        {
            get
            {
                return true;
            }
        }

        public bool IsTag
        {
            get
            {
                return false;
            }
        }

        public SymbolEnums Name
        {
            get
            {
                return SymbolEnums.Index;
            }
        }

        public string Value
        {
            get
            {
                return mValue;
            }
        }
    }
    /// <summary>
    /// Attribute that marks an item as Ignore. Its Boolean value is stored but is not read by
    /// ApplySymantics.
    /// </summary>
    internal class IgnoreSymantic : ISymantic, ISymbolBase
    {
        private string mValue;

        internal IgnoreSymantic(string value)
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
            get
            {
                return new List<SymbolEnums> {SymbolEnums.Heading1,SymbolEnums.Heading2,SymbolEnums.Heading3, 
                                              SymbolEnums.Heading4,SymbolEnums.Heading5,SymbolEnums.Heading6, 
                                              SymbolEnums.Heading7,SymbolEnums.Heading8,SymbolEnums.Heading9,
                                              SymbolEnums.Paragraph,SymbolEnums.Table,SymbolEnums.Row,SymbolEnums.Cell};
            }
        }

        public AttributeValueInfo AttributeValueInfo
        {
            get
            {
                return new AttributeValueInfo
                {
                    AllowedValueType = SymbolValueType.Boolean,
                    AllowedOperators = OperatorEnum.None,
                    AllowedIdentifiers = null,
                    AttributeValue = mValue
                };
            }
        }

        /// <summary>
        /// Every non-null item gets Ignore regardless of the attribute value; a null item gets
        /// NotSet.
        /// </summary>
        public SymanticInfo ApplySymantics(WordParseTreeItem parseTreeItem)
        {
            //For ignore symantic we just need to ignore the go to next visit process
            //this can mean its still applying symantic but simply ignroring the next visit.
            SymanticInfo symanticInfo = SymanticInfo.NotSet;
            if (parseTreeItem != null)
                symanticInfo = SymanticInfo.Ignore;
            return symanticInfo;
        }

        /// <summary>
        /// Ranked 1, directly after Removed (0).
        /// </summary>
        public int OrderIndex
        {
            get
            {
                return 1;
            }
        }

        public bool IsAttribute
        {
            get
            {
                return true;
            }
        }

        public bool IsTag
        {
            get
            {
                return false;
            }
        }

        public SymbolEnums Name
        {
            get
            {
                return SymbolEnums.Ignore;
            }
        }

        public string Value
        {
            get
            {
                return mValue;
            }
        }
    }
    /// <summary>
    /// Attribute that marks an item as Removed. Like Ignore, its Boolean value is stored but is not
    /// used in the verdict.
    /// </summary>
    internal class RemovedSymantic : ISymantic, ISymbolBase
    {
        private string mValue;
        internal RemovedSymantic(string value)
        {
            this.mValue = value;
        }

        #region ISymantic Members

        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return null;
            }
        }

        public List<SymbolEnums> AllowedTags
        {
            get
            {
                return new List<SymbolEnums> {SymbolEnums.Heading1,SymbolEnums.Heading2,SymbolEnums.Heading3, 
                                              SymbolEnums.Heading4,SymbolEnums.Heading5,SymbolEnums.Heading6, 
                                              SymbolEnums.Heading7,SymbolEnums.Heading8,SymbolEnums.Heading9,
                                              SymbolEnums.Paragraph,SymbolEnums.Table,SymbolEnums.Row,SymbolEnums.Cell};
            }
        }

        public AttributeValueInfo AttributeValueInfo
        {
            get
            {
                return new AttributeValueInfo
                {
                    AllowedValueType = SymbolValueType.Boolean,
                    AllowedOperators = OperatorEnum.None,
                    AllowedIdentifiers = null,
                    AttributeValue = mValue
                };
            }
        }

        /// <summary>
        /// The lowest order index in this file.
        /// </summary>
        public int OrderIndex
        {
            get
            {
                return 0;
            }
        }

        public bool IsAttribute
        {
            get
            {
                return true;
            }
        }

        public bool IsTag
        {
            get
            {
                return false;
            }
        }

        public SymbolEnums Name
        {
            get
            {
                return SymbolEnums.Removed;
            }
        }

        public string Value
        {
            get
            {
                return mValue;
            }
        }

        /// <summary>
        /// Returns Removed for any input, including null, and never reads mValue.
        /// </summary>
        public SymanticInfo ApplySymantics(WordParseTreeItem parseTreeItem)
        {
            return SymanticInfo.Removed;
        }
        #endregion
    }
    /// <summary>
    /// Syntax symbol whose SyntaxInfo is FollowSiblingRule and which reports whether a token block
    /// ends that rule. Text form: the value is the constructor string and no intermediate language
    /// symbols are carried. Tag form: the value comes from the node's Value attribute, and the node
    /// supplies intermediate language symbols.
    /// </summary>
    internal class UntillNextSyntax : ISyntax, ISymbolBase
    {
        /// <summary>
        /// Stays null in the text form; GetAttributeInfos and GetIntermediateLangs then return
        /// empty lists.
        /// </summary>
        private XmlNode mNode = null;
        private string mValue;
        private bool mIsTag;
        /// <summary>
        /// Set only by the tag constructor; it is what makes GetIntermediateLangs read from the
        /// node.
        /// </summary>
        private bool mContainsILSymbols;
        /// <summary>
        /// Text form: the given string is used directly as the value, for example "heading2" or
        /// "wiType".
        /// </summary>
        internal UntillNextSyntax(string value)
        {
            mValue = value;
            mIsTag = false;
            mContainsILSymbols = false;
        }

        /// <summary>
        /// Tag constructor
        /// </summary>
        /// <param name="node"></param>
        internal UntillNextSyntax(XmlNode node)
        {
            // Tag form: mValue is not assigned and stays null; Value is read from the node's
            // attributes instead.
            this.mNode = node;
            mIsTag = true;
            mContainsILSymbols = true;
        }

        public SymbolEnums Name
        {
            get
            {
                return SymbolEnums.UntillNext;
            }
        }

        /// <summary>
        /// Recomputed on each access; in tag form this rebuilds the attribute list from the node
        /// every time.
        /// </summary>
        public string Value
        {
            get
            {
                return GetValue();
            }
        }

        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return null;
            }
        }

        public int OrderIndex
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// A fixed value. CheckSyntaxInfo can change only the caller's copy, which is passed by
        /// ref, and can set it only to None.
        /// </summary>
        public SyntaxInfo SyntaxInfo
        {
            get
            {
                return SyntaxInfo.FollowSiblingRule;
            }
        }

        /// <summary>
        /// Same identifiers as the contains attribute plus the lowercased WiType name. WiType
        /// triggers a different check in CheckSyntaxInfo.
        /// </summary>
        public AttributeValueInfo AttributeValueInfo
        {
            get
            {
                return new AttributeValueInfo
                {
                    AllowedValueType = SymbolValueType.String,
                    AllowedOperators = OperatorEnum.None,
                    AllowedIdentifiers = new List<string> { 
                                                            SymbolEnums.Heading1.ToString().ToLower(), SymbolEnums.Heading2.ToString().ToLower(),
                                                            SymbolEnums.Heading3.ToString().ToLower(), SymbolEnums.Heading4.ToString().ToLower(),
                                                            SymbolEnums.Heading5.ToString().ToLower(), SymbolEnums.Heading6.ToString().ToLower(),
                                                            SymbolEnums.Heading7.ToString().ToLower(), SymbolEnums.Heading8.ToString().ToLower(),
                                                            SymbolEnums.Heading9.ToString().ToLower(), SymbolEnums.Paragraph.ToString().ToLower(), SymbolEnums.WiType.ToString().ToLower() },
                    AttributeValue = mValue
                };
            }
        }

        /// <summary>
        /// Rebuilt from mNode on every access, so the list never reflects changes made to an
        /// earlier returned list.
        /// </summary>
        public List<AttributeInfo> AttributeInfos
        {
            get
            {
                return GetAttributeInfos();
            }
        }

        public bool IsTag
        {
            get
            {
                return mIsTag;
            }
        }

        public bool ContainsILSymbol
        {
            get { return mContainsILSymbols; }
        }

        /// <summary>
        /// Sets currentSyntaxInfo to None when the token block ends the rule and otherwise leaves
        /// it as passed. A null block or empty value changes nothing. For WiType, the block ends
        /// the rule only if the production rule carries a WiType intermediate language symbol. For
        /// other identifiers, the block ends it when its name equals the value.
        /// </summary>
        public void CheckSyntaxInfo(TokenBlock tokenBlock, ProductionRules productionRule, ref SyntaxInfo currentSyntaxInfo)
        {
            if (tokenBlock != null)
            {
                string untilNextValue = GetValue();
                if (!string.IsNullOrEmpty(untilNextValue))
                {
                    // Because the identifier check below is an else-if, a WiType value without a
                    // matching IL symbol falls through and leaves the caller's value unchanged.
                    if (untilNextValue.ToLower(CultureInfo.CurrentCulture) == SymbolEnums.WiType.ToString().ToLower(CultureInfo.CurrentCulture))
                    {
                        if (productionRule != null)
                        {
                            List<IIntermediateLang> ilSymbols = productionRule.IntermediateLanguageSymbols;
                            if (ilSymbols != null)
                            {
                                if (ilSymbols.Exists(il => { return il != null && il.Name == SymbolEnums.WiType; }))
                                {
                                    //If its allowed symbol no need to process more.
                                    currentSyntaxInfo = SyntaxInfo.None;
                                    return;
                                }
                            }
                        }
                    }
                    else if (this.AttributeValueInfo.AllowedIdentifiers.
                            Exists(allowedIdentifier => { return allowedIdentifier.ToLower(CultureInfo.CurrentCulture) == untilNextValue.ToLower(CultureInfo.CurrentCulture); }))
                    {
                        // Example: value "heading2" and a Heading2 token block compare "heading2"
                        // with "heading2" and give None. A Heading3 block leaves currentSyntaxInfo
                        // as it was.
                        if (tokenBlock.Name.ToString().ToLower(CultureInfo.CurrentCulture) == untilNextValue.ToLower(CultureInfo.CurrentCulture))
                        {
                            currentSyntaxInfo = SyntaxInfo.None;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always returns a new list. In tag form it is filled by WordImportFactory from the same
        /// node, passing an empty string as the second argument.
        /// </summary>
        public List<IIntermediateLang> GetIntermediateLangs()
        {
            List<IIntermediateLang> ilSymbols = new List<IIntermediateLang>();
            if (ContainsILSymbol)
            {
                ilSymbols.AddRange(WordImportFactory.GetIntermediateLangs(mNode, string.Empty));
            }
            return ilSymbols;
        }

        /// <summary>
        /// Walks the node's attributes and keeps at most one entry each for Property, Value and
        /// PropertyType, matched by case-insensitive name. A later attribute whose name differs
        /// only in case replaces the earlier entry in its original position. Attributes with any
        /// other name are skipped.
        /// </summary>
        private List<AttributeInfo> GetAttributeInfos()
        {
            List<AttributeInfo> attInfos = new List<AttributeInfo>();
            if (mNode != null && mNode.Attributes != null)
            {
                foreach (XmlAttribute att in mNode.Attributes)
                {
                    if (att != null)
                    {
                        // Example: <x value="heading2" Property="usecontent"/> yields a Value
                        // entry, then a Property entry, in attribute order.
                        if (att.Name.ToLower(CultureInfo.CurrentCulture) == SymbolEnums.Property.ToString().ToLower(CultureInfo.CurrentCulture))
                        {
                            if (attInfos.Exists(attInfo => { return attInfo.Name == SymbolEnums.Property; }))
                            {
                                attInfos[attInfos.FindIndex(attInfo => { return attInfo.Name == SymbolEnums.Property; })] = GetPropertyAttributeInfo(att);
                            }
                            else attInfos.Add(GetPropertyAttributeInfo(att));
                        }
                        else if (att.Name.ToLower(CultureInfo.CurrentCulture) == SymbolEnums.Value.ToString().ToLower(CultureInfo.CurrentCulture))
                        {
                            if (attInfos.Exists(attInfo => { return attInfo.Name == SymbolEnums.Value; }))
                            {
                                attInfos[attInfos.FindIndex(attInfo => { return attInfo.Name == SymbolEnums.Value; })] = GetValueAttributeInfo(att);
                            }
                            else attInfos.Add(GetValueAttributeInfo(att));
                        }
                        else if (att.Name.ToLower(CultureInfo.CurrentCulture) == SymbolEnums.PropertyType.ToString().ToLower(CultureInfo.CurrentCulture))
                        {
                            if (attInfos.Exists(attInfo => { return attInfo.Name == SymbolEnums.PropertyType; }))
                            {
                                attInfos[attInfos.FindIndex(attInfo => { return attInfo.Name == SymbolEnums.PropertyType; })] = GetPropertyTypeAttributeInfo(att);
                            }
                            else attInfos.Add(GetPropertyTypeAttributeInfo(att));
                        }
                    }
                }
            }
            return attInfos;
        }

        /// <summary>
        /// Get PropertyType AttributeInfo
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        private AttributeInfo GetPropertyTypeAttributeInfo(XmlAttribute attribute)
        {
            // PropertyType values are declared as strings, limited to the identifiers "string" and
            // "html".
            return new AttributeInfo
            {
                Name = SymbolEnums.PropertyType,
                ValueInfo = new AttributeValueInfo
                {
                    AllowedValueType = SymbolValueType.String,
                    AllowedOperators = OperatorEnum.None,
                    AllowedIdentifiers = new List<string> { "string", "html" },
                    AttributeValue = attribute.Value
                }
            };
        }

        /// <summary>
        /// Get Value AttributeInfo
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        private AttributeInfo GetValueAttributeInfo(XmlAttribute attribute)
        {
            // Uses the same identifier list as AttributeValueInfo, so a tag's Value attribute
            // accepts the same names as the text form.
            return new AttributeInfo
            {
                Name = SymbolEnums.Value,
                ValueInfo = new AttributeValueInfo
                {
                    AllowedValueType = SymbolValueType.String,
                    AllowedOperators = OperatorEnum.None,
                    AllowedIdentifiers = new List<string> { 
                                                            SymbolEnums.Heading1.ToString().ToLower(), SymbolEnums.Heading2.ToString().ToLower(),
                                                            SymbolEnums.Heading3.ToString().ToLower(), SymbolEnums.Heading4.ToString().ToLower(),
                                                            SymbolEnums.Heading5.ToString().ToLower(), SymbolEnums.Heading6.ToString().ToLower(),
                                                            SymbolEnums.Heading7.ToString().ToLower(), SymbolEnums.Heading8.ToString().ToLower(),
                                                            SymbolEnums.Heading9.ToString().ToLower(), SymbolEnums.Paragraph.ToString().ToLower(), SymbolEnums.WiType.ToString().ToLower() },
                    AttributeValue = attribute.Value
                }
            };
        }

        /// <summary>
        /// Get Property AttributeInfo
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        private AttributeInfo GetPropertyAttributeInfo(XmlAttribute attribute)
        {
            // Value type is declared as both String and Object through combined flags.
            // "usecontent" is among the allowed identifiers.
            return new AttributeInfo
            {
                Name = SymbolEnums.Property,
                ValueInfo = new AttributeValueInfo
                {
                    AllowedValueType = SymbolValueType.String | SymbolValueType.Object,
                    AllowedOperators = OperatorEnum.None,
                    AllowedIdentifiers = new List<string> { 
                                                                string.Empty, 
                                                                "usecontent"
                                                            },
                    AttributeValue = attribute.Value
                }
            };
        }

        /// <summary>
        /// Returns the Value attribute's ValueInfo.Value for tag form, or an empty string when the
        /// node has no such attribute. In text form it returns mValue, which may be null if null
        /// was passed in.
        /// </summary>
        private string GetValue()
        {
            //If its not a tag then return the text value.
            //important but for tags we will return the Value attribute.
            string val = string.Empty;
            if (mIsTag)
            {
                var attInfos = this.AttributeInfos;
                if (attInfos != null)
                {
                    foreach (var attInfo in attInfos)
                    {
                        if (attInfo != null && attInfo.ValueInfo != null)
                        {
                            // GetAttributeInfos keeps a single Value entry, so breaking on the
                            // first match loses nothing.
                            if (attInfo.Name == SymbolEnums.Value)
                            {
                                val = attInfo.ValueInfo.Value; break;
                            }
                        }
                    }
                }
            }
            else val = mValue;
            return val;
        }
    }

    /// <summary>
    /// Token for a table cell. Its HtmlValue is the markup of the cell that contains the anchor
    /// named with the token's id, with the marker anchors stripped.
    /// </summary>
    internal class CellToken : IToken, ISymbolBase
    {
        /// <summary>
        /// The XmlDocument is kept by reference, so every token built with it reads the same
        /// complete HTML.
        /// </summary>
        internal CellToken(string id, string value, XmlDocument idsBasedCompleteHtml)
        {
            mId = id;
            mIdsBasedCompleteHtml = idsBasedCompleteHtml;
            mValue = value;
        }

        private string GetHTMLValue()
        {
            //As our Html from ILOAD not works with xmldocument so we have our custom attribute that will fetch the
            //html of specific tocken
            //Also its only to be used when producing the ILOAD. As it will require manual parsing of our complete html also
            //this method will work with our Complete Html and IDS Based Html.
            string htmlValue = string.Empty;
            try
            {
                // Takes the first anchor whose name equals the id. An id containing a single quote
                // breaks this XPath; the exception is caught below and an empty string is
                // returned.
                XmlNodeList nodes = mIdsBasedCompleteHtml.SelectNodes("//a[@name='" + this.mId + "']");
                if (nodes != null)
                {
                    if (nodes.Count > 0)
                    {
                        // The search starts from the anchor's parent and climbs until a td is
                        // found. Example: for <tr><td><p><a name="c5"/>x</p></td><td>y</td></tr>
                        // it stops at the first td.
                        XmlNode node = nodes[0].ParentNode;
                        if (node != null)
                        {
                            while (node != null && node.Name != "td") node = node.ParentNode;
                            // If no td ancestor exists the loop ends at null; this is logged and
                            // the result stays empty.
                            if (node == null)
                            {
                                DebugLogger.LogInfo("Unable to find td in parents.");
                            }
                            else
                            {
                                string xml = node.OuterXml;
                                XmlDocument doc = new XmlDocument();
                                // The td's parent, normally the row, is copied into a separate
                                // document so the edits below do not touch the shared complete
                                // HTML.
                                doc.LoadXml(node.ParentNode.OuterXml);
                                // Replacing the root's inner XML with only this td drops sibling
                                // cells. In the example the result is <tr><td><p><a
                                // name="c5"/>x</p></td></tr> before anchors are stripped.
                                doc.FirstChild.InnerXml = xml;
                                // The XmlDocument output writes the non-breaking space as
                                // `&#160;`. It is turned back into the named `&nbsp;` form for the
                                // HTML consumer.
                                htmlValue = removeAnchor(doc.FirstChild).OuterXml.Replace("&#160;", "&nbsp;");
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any XML or XPath failure is logged and the method returns whatever htmlValue
                // held, normally an empty string.
                DebugLogger.LogError(ex);
            }
            return htmlValue;
        }

        /// <summary>
        /// Unwraps marker anchors in place and returns the same node. Because each XPath starts
        /// with //, the search covers the whole document that owns parentNode, which from
        /// GetHTMLValue is the one-row copy. On an exception it logs and returns the node as far as
        /// it got.
        /// </summary>
        public XmlNode removeAnchor(XmlNode parentNode)
        {
            DebugLogger.LogStart("CellToken", "removeAnchor");
            try
            {
                // Handling Paragraph Structure in Table Cell
                var ParaGraphs = parentNode.SelectNodes("//a[contains(@name,'Paragraph')]");
                // For an anchor named with "Paragraph" that has children, its parent's entire
                // content is replaced by the anchor's content, so any other children of that
                // parent are dropped.
                if (ParaGraphs != null)
                {
                    foreach (XmlNode paragraph in ParaGraphs)
                    {
                        if (paragraph.HasChildNodes)
                        {
                            var anchorParent = paragraph.ParentNode;
                            if (anchorParent != null)
                                anchorParent.InnerXml = paragraph.InnerXml;
                        }

                    }
                }
                // Remove TableStart, TableRowStart, TableRowEnd, Cell, TableEnd And UnHandled
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'stratTable-')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'row-start')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'row-end')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'cell')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'endTable')]");
                removeInfoAnchorTag(parentNode, "//a[contains(@name,'Unhandled')]");
            }
            catch (Exception ex)
            {
                DebugLogger.LogDebug(ex);
            }
            DebugLogger.LogEnd("CellToken", "removeAnchor");
            return parentNode;
        }

        /// <summary>
        /// Unwraps each matched anchor by text replacement: the anchor's outer XML is replaced with
        /// its inner XML inside the parent's inner XML, and the parent is then reparsed. Identical
        /// anchor markup elsewhere in the same parent is replaced too. Example: parent content
        /// &lt;a name="cell-3"&gt;x&lt;/a&gt; y becomes x y.
        /// </summary>
        private void removeInfoAnchorTag(XmlNode parentNode, string XPath)
        {
            DebugLogger.LogStart("CellToken", "removeInfoAnchorTag");
            string anchorTag = string.Empty;
            string innerXml = string.Empty;
            var anchorNodeList = parentNode.SelectNodes(XPath);
            if (anchorNodeList != null)
            {
                foreach (XmlNode anchorNode in anchorNodeList)
                {
                    anchorTag = anchorNode.OuterXml;
                    innerXml = anchorNode.InnerXml;
                    var anchorParent = anchorNode.ParentNode;
                    if (anchorParent != null)
                    {
                        innerXml = anchorParent.InnerXml.Replace(anchorTag, innerXml);
                        anchorParent.InnerXml = innerXml;
                    }
                }
            }
            DebugLogger.LogEnd("CellToken", "removeInfoAnchorTag");
        }

        #region IToken Members

        /// <summary>
        /// Cells may contain headings at any level, paragraphs, nested tables and unhandled
        /// content.
        /// </summary>
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return new List<SymbolEnums> { SymbolEnums.Heading1,SymbolEnums.Heading2,SymbolEnums.Heading3, 
                                              SymbolEnums.Heading4,SymbolEnums.Heading5,SymbolEnums.Heading6, 
                                              SymbolEnums.Heading7,SymbolEnums.Heading8,SymbolEnums.Heading9,
                                              SymbolEnums.Paragraph, SymbolEnums.Table,SymbolEnums.Unhandled};
            }
        }

        /// <summary>
        /// A cell is a single token, not a collection.
        /// </summary>
        public bool IsCollection
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Recomputed on each access by searching the shared document.
        /// </summary>
        public string HtmlValue
        {
            get
            {
                return GetHTMLValue();
            }
        }

        /// <summary>
        /// Also used as the anchor name that GetHTMLValue looks up.
        /// </summary>
        private string mId;
        public string Id
        {
            get
            {
                return mId;
            }
        }

        private XmlDocument mIdsBasedCompleteHtml;


        public SymbolEnums Name
        {
            get { return SymbolEnums.Cell; }
        }

        private string mValue;
        public string Value
        {
            get { return mValue; }
        }

        /// <summary>
        /// Has a public setter and no assignment in this class; IndexSymantic compares its value
        /// against an item's Index.
        /// </summary>
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// The match is by runtime type through the "is" check, which also holds for any class
        /// derived from CellToken.
        /// </summary>
        public bool IsSameType(IToken token)
        {
            return token is CellToken;
        }
        #endregion
    }
    /// <summary>
    /// Token for a level 1 heading. Its HTML comes from the inherited GetHTMLValue, called with
    /// this token's id and document.
    /// </summary>
    internal class Heading1Token : HeadingToken, IToken, ISymbolBase
    {
        internal Heading1Token(string id, string value, XmlDocument idsBasedCompleteHtml)
        {
            mId = id;
            mIdsBasedCompleteHtml = idsBasedCompleteHtml;
            mValue = value;
        }
        #region IToken Members

        /// <summary>
        /// Heading 1 is not listed, so a heading can contain only deeper heading levels plus
        /// paragraphs, tables and unhandled content.
        /// </summary>
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return new List<SymbolEnums> {SymbolEnums.Heading2,SymbolEnums.Heading3,
                                              SymbolEnums.Heading4,SymbolEnums.Heading5,SymbolEnums.Heading6,
                                              SymbolEnums.Heading7,SymbolEnums.Heading8,SymbolEnums.Heading9,
                                              SymbolEnums.Paragraph, SymbolEnums.Table,SymbolEnums.Unhandled};
            }
        }

        public bool IsCollection
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike CellToken, the HTML lookup goes through the base class method with the id and
        /// document passed explicitly.
        /// </summary>
        public string HtmlValue
        {
            get
            {
                return GetHTMLValue(mId, mIdsBasedCompleteHtml);
            }
        }

        private string mId;
        public string Id
        {
            get
            {
                return mId;
            }
        }

        private XmlDocument mIdsBasedCompleteHtml;

        public SymbolEnums Name
        {
            get { return SymbolEnums.Heading1; }
        }

        private string mValue;
        public string Value
        {
            get { return mValue; }
        }

        /// <summary>
        /// Set from outside; the constructor leaves it at 0.
        /// </summary>
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// Runtime type test, so tokens of other heading levels are not the same type.
        /// </summary>
        public bool IsSameType(IToken token)
        {
            return token is Heading1Token;
        }
        #endregion


    }
    /// <summary>
    /// Token for a level 2 heading, built the same way as the level 1 token.
    /// </summary>
    internal class Heading2Token : HeadingToken, IToken, ISymbolBase
    {
        internal Heading2Token(string id, string value, XmlDocument idsBasedCompleteHtml)
        {
            mId = id;
            mIdsBasedCompleteHtml = idsBasedCompleteHtml;
            mValue = value;
        }
        #region IToken Members

        /// <summary>
        /// Headings 1 and 2 are excluded, so only levels 3 to 9, paragraphs, tables and unhandled
        /// content nest under it.
        /// </summary>
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return new List<SymbolEnums> { SymbolEnums.Heading3, SymbolEnums.Heading4, SymbolEnums.Heading5, SymbolEnums.Heading6, SymbolEnums.Heading7, SymbolEnums.Heading8, SymbolEnums.Heading9, SymbolEnums.Paragraph,SymbolEnums.Table,SymbolEnums.Unhandled };
            }
        }

        public bool IsCollection
        {
            get
            {
                return false;
            }
        }

        public string HtmlValue
        {
            get
            {
                return GetHTMLValue(mId, mIdsBasedCompleteHtml);
            }
        }

        private string mId;
        public string Id
        {
            get
            {
                return mId;
            }
        }

        private XmlDocument mIdsBasedCompleteHtml;

        public SymbolEnums Name
        {
            get { return SymbolEnums.Heading2; }
        }

        private string mValue;
        public string Value
        {
            get { return mValue; }
        }

        public int Index
        {
            get;
            set;
        }

        public bool IsSameType(IToken token)
        {
            return token is Heading2Token;
        }
        #endregion


    }
    /// <summary>
    /// Token for a level 3 heading.
    /// </summary>
    internal class Heading3Token : HeadingToken, IToken, ISymbolBase
    {
        internal Heading3Token(string id, string value, XmlDocument idsBasedCompleteHtml)
        {
            mId = id;
            mIdsBasedCompleteHtml = idsBasedCompleteHtml;
            mValue = value;
        }
        #region IToken Members

        /// <summary>
        /// Only levels 4 to 9 may nest under it, besides paragraphs, tables and unhandled content.
        /// </summary>
        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                return new List<SymbolEnums> { SymbolEnums.Heading4, SymbolEnums.Heading5, SymbolEnums.Heading6, SymbolEnums.Heading7, SymbolEnums.Heading8, SymbolEnums.Heading9, SymbolEnums.Paragraph,SymbolEnums.Table,SymbolEnums.Unhandled };
            }
        }

        public bool IsCollection
        {
            get
            {
                return false;
            }
        }

        public string HtmlValue
        {
            get
            {
                return GetHTMLValue(mId, mIdsBasedCompleteHtml);
            }
        }

        private string mId;
        public string Id
        {
            get
            {
                return mId;
            }
        }

        private XmlDocument mIdsBasedCompleteHtml;

        public SymbolEnums Name
        {
            get { return SymbolEnums.Heading3; }
        }

        private string mValue;
        public string Value
        {
            get { return mValue; }
        }

        public int Index
        {
            get;
            set;
        }

        public bool IsSameType(IToken token)
        {
            return token is Heading3Token;
        }
        #endregion


    }
    /// <summary>
    /// Token for a level 4 heading.
    /// </summary>
    internal class Heading4Token : HeadingToken, IToken, ISymbolBase
    {
        internal Heading4Token(string id, string value, XmlDocument idsBasedCompleteHtml)
        {
            mId = id;
            mIdsBasedCompleteHtml = idsBasedCompleteHtml;
            mValue = value;
        }
        #region IToken Members

        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                // Only levels 5 to 9 may nest under it, besides paragraphs, tables and unhandled
                // content.
                return new List<SymbolEnums> { SymbolEnums.Heading5, SymbolEnums.Heading6, SymbolEnums.Heading7, SymbolEnums.Heading8, SymbolEnums.Heading9, SymbolEnums.Paragraph,SymbolEnums.Table, SymbolEnums.Unhandled };
            }
        }

        public bool IsCollection
        {
            get
            {
                return false;
            }
        }

        public string HtmlValue
        {
            get
            {
                return GetHTMLValue(mId, mIdsBasedCompleteHtml);
            }
        }

        private string mId;
        public string Id
        {
            get
            {
                return mId;
            }
        }

        private XmlDocument mIdsBasedCompleteHtml;

        public SymbolEnums Name
        {
            get { return SymbolEnums.Heading4; }
        }

        private string mValue;
        public string Value
        {
            get { return mValue; }
        }

        public int Index
        {
            get;
            set;
        }

        public bool IsSameType(IToken token)
        {
            return token is Heading4Token;
        }
        #endregion


    }
    /// <summary>
    /// Token for a level 5 heading.
    /// </summary>
    internal class Heading5Token : HeadingToken, IToken, ISymbolBase
    {
        internal Heading5Token(string id, string value, XmlDocument idsBasedCompleteHtml)
        {
            mId = id;
            mIdsBasedCompleteHtml = idsBasedCompleteHtml;
            mValue = value;
        }
        #region IToken Members

        public List<SymbolEnums> AllowedChilds
        {
            get
            {
                // Only levels 6 to 9 may nest under it, besides paragraphs, tables and unhandled
                // content.
                return new List<SymbolEnums> { SymbolEnums.Heading6, SymbolEnums.Heading7, SymbolEnums.Heading8, SymbolEnums.Heading9, SymbolEnums.Paragraph,SymbolEnums.Table,SymbolEnums.Unhandled };
            }
        }

        public bool IsCollection
        {
            get
            {
                return false;
            }
        }

        public string HtmlValue
        {
            get
            {
                return GetHTMLValue(mId, mIdsBasedCompleteHtml);
            }
        }

        private string mId;
        public string Id
        {
            get
            {
                return mId;
            }
        }

        private XmlDocument mIdsBasedCompleteHtml;


        public SymbolEnums Name
        {
            get { return SymbolEnums.Heading5; }
        }

        private string mValue;
        public string Value
        {
            get { return mValue; }
        }

        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// True only for level 5 heading tokens and any class derived from this one.
        /// </summary>
        public bool IsSameType(IToken token)
        {
            return token is Heading5Token;
        }
        #endregion


    }
}
