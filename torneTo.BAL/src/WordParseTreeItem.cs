/*
 * Models one node of a parse tree: it wraps an optional token and the production rule that matched
 * it, and holds child nodes. Per rule path key (a ParentIdsXpath string) it records which syntax
 * setting applies and which parent rule supplies that syntax. The constructor seeds both maps from
 * the given rule, or from the parent rule when no rule is given. AddSyntaxInfo and
 * AddProducitonRuleWiseSyntaxInfos register more keys, and
 * SetCurrentProductionRuleWithSyntaxApplied picks the active parent rule. SyntaxInfo and
 * IntermediateLanguageSymbols read that active state, so their results change after that call.
 */
using System;
using System.Collections.Generic;

namespace torneTo.BAL
{

    /// <summary>
    /// A word parsetree item.
    /// Stores the Token and the production rule behind it
    /// </summary>
    class WordParseTreeItem
    {
        #region Fields

        /// <summary>
        /// The token
        /// </summary>
        IToken mToken = null;

        /// <summary>
        /// The production symbol
        /// </summary>
        ProductionRules mProductionSymbol = null;

        /// <summary>
        /// Parent rule whose syntax the node currently follows; it may be null, and
        /// SetCurrentProductionRuleWithSyntaxApplied replaces it with an entry from the collection
        /// below, which changes both SyntaxInfo and IntermediateLanguageSymbols.
        /// </summary>
        ProductionRules mParentProductionRulesForSyntaxApplied = null;

        /// <summary>
        /// The childs
        /// </summary>
        List<WordParseTreeItem> mChilds = null;

        /// <summary>
        /// The list production rules
        /// </summary>
        List<ProductionRules> mLstProductionRules = null;

        /// <summary>
        /// The syntax info
        /// </summary>
        SyntaxInfo mSyntaxInfo = SyntaxInfo.None;

        /// <summary>
        /// Syntax setting per rule path key; the SyntaxInfo getter looks it up with the
        /// ParentIdsXpath of the production rule, or of the active parent rule when there is no
        /// production rule.
        /// </summary>
        Dictionary<string, SyntaxInfo> mLstProducitonRuleWiseSyntaxInfos = null;

        /// <summary>
        /// Parent rule per rule path key; entries may hold null, since the constructor stores its
        /// parent argument as given.
        /// </summary>
        Dictionary<string, ProductionRules> mParentProductionRulesForSyntaxAppliedCollection = null;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WordParseTreeItem"/> class.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="productionRule">The production rule.</param>
        /// <param name="parentProductionRulesForSyntaxApplied">The parent production rule whose syntax is applied.</param>
        /// <param name="syntaxInfo">The syntax info.</param>
        internal WordParseTreeItem(IToken token, ProductionRules productionRule, ProductionRules parentProductionRulesForSyntaxApplied = null, SyntaxInfo syntaxInfo = SyntaxInfo.None)
        {
            this.mToken = token;
            // The list starts with the given rule even when it is null; SymanticSymbols skips null
            // entries.
            this.mLstProductionRules = new List<ProductionRules>();
            this.mLstProductionRules.Add(productionRule);
            this.mProductionSymbol = productionRule;
            this.mSyntaxInfo = syntaxInfo;
            this.mParentProductionRulesForSyntaxApplied = parentProductionRulesForSyntaxApplied;
            this.mChilds = new List<WordParseTreeItem>();
            this.mLstProducitonRuleWiseSyntaxInfos = new Dictionary<string, SyntaxInfo>();
            mParentProductionRulesForSyntaxAppliedCollection = new Dictionary<string, ProductionRules>();
            // Key selection: the rule's own ParentIdsXpath, else the parent rule's, else empty.
            // For example, a null rule with a parent whose ParentIdsXpath is K registers K in both
            // maps; with both null nothing is registered and SyntaxInfo then reports None.
            var parentIdsXpath = productionRule == null ? (parentProductionRulesForSyntaxApplied == null ? string.Empty : parentProductionRulesForSyntaxApplied.ParentIdsXpath) : productionRule.ParentIdsXpath;
            if (!string.IsNullOrEmpty(parentIdsXpath))
            {
                mLstProducitonRuleWiseSyntaxInfos.Add(parentIdsXpath, syntaxInfo);
                // The parent rule is stored under the same key as the syntax setting, pairing each
                // setting with the rule that supplies it.
                this.mParentProductionRulesForSyntaxAppliedCollection.Add(parentIdsXpath, parentProductionRulesForSyntaxApplied);
            }
        }


        #endregion

        #region Methods


        /// <summary>
        /// Adds the production rule.
        /// </summary>
        /// <param name="rule">The rule.</param>
        internal void AddProductionRule(ProductionRules rule)
        {
            // Null rules are ignored; the added rule joins the list read by SymanticSymbols but
            // does not replace the active ProductionRules, which only the constructor and
            // SetProductionRule set.
            if (rule != null)
            {
                this.mLstProductionRules.Add(rule);
            }
        }

        /// <summary>
        /// Sets the production rule.
        /// </summary>
        /// <param name="rule">The rule.</param>
        internal void SetProductionRule(ProductionRules rule)
        {
            // A null argument keeps the current rule. The new rule is not added to
            // AllProductionRules, and it changes the key that SyntaxInfo looks up.
            if (rule != null)
            {
                this.mProductionSymbol = rule;
            }
        }

        /// <summary>
        /// Adds the syntax info.
        /// </summary>
        internal void AddSyntaxInfo(string parentIdsXpath, SyntaxInfo syntaxInfo, string currentIdsXpath)
        {
            // An empty or null parent key is ignored. The first setting for a parent key wins; a
            // later one for that key is stored under currentIdsXpath instead, and Dictionary.Add
            // throws if that key is already present. currentIdsXpath is checked only for null, so
            // an empty string is accepted as a key.
            if (!string.IsNullOrEmpty(parentIdsXpath))
            {
                if (!mLstProducitonRuleWiseSyntaxInfos.ContainsKey(parentIdsXpath))
                {
                    this.mLstProducitonRuleWiseSyntaxInfos.Add(parentIdsXpath, syntaxInfo);
                }
                else
                {
                    if (currentIdsXpath != null)
                    {
                        this.mLstProducitonRuleWiseSyntaxInfos.Add(currentIdsXpath, syntaxInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the parent production rules whose syntax is applied.
        /// </summary>
        internal void AddProducitonRuleWiseSyntaxInfos(string parentIdsXpath, ProductionRules productionRules, string currentIdsXpath, ProductionRules currentProductionRules)
        {
            // Same first-wins pattern as AddSyntaxInfo, but for the parent-rule map:
            // productionRules goes under parentIdsXpath the first time, and later calls store
            // currentProductionRules under currentIdsXpath, throwing if that key already exists.
            if (!string.IsNullOrEmpty(parentIdsXpath))
            {
                if (!mParentProductionRulesForSyntaxAppliedCollection.ContainsKey(parentIdsXpath))
                {
                    this.mParentProductionRulesForSyntaxAppliedCollection.Add(parentIdsXpath, productionRules);
                }
                else
                {
                    if (currentIdsXpath != null)
                    {
                        this.mParentProductionRulesForSyntaxAppliedCollection.Add(currentIdsXpath, currentProductionRules);
                    }
                }
            }
        }

        /// <summary>
        /// Makes the parent rule registered under the key the active one; an unknown key leaves the
        /// active rule unchanged, and a null key throws from ContainsKey.
        /// </summary>
        internal void SetCurrentProductionRuleWithSyntaxApplied(string parentIdsXpath)
        {
            if (mParentProductionRulesForSyntaxAppliedCollection.ContainsKey(parentIdsXpath))
            {
                this.mParentProductionRulesForSyntaxApplied = mParentProductionRulesForSyntaxAppliedCollection[parentIdsXpath];
            }
        }

        /// <summary>
        /// True exactly when SetCurrentProductionRuleWithSyntaxApplied would replace the active
        /// rule for this key; an entry holding null still counts as registered.
        /// </summary>
        internal bool IsCurrentParentProductionRuleWithSyntaxApplied( string parentIdsXpath)
        {
            if(mParentProductionRulesForSyntaxAppliedCollection.ContainsKey(parentIdsXpath))
            {
                return true;
            }
            return false;

        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the production rules.
        /// </summary>
        /// <value>The production rules.</value>
        internal ProductionRules ProductionRules
        {
            get { return this.mProductionSymbol; }
        }

        /// <summary>
        /// Gets or sets the childern.
        /// </summary>
        /// <value>The childern.</value>
        internal List<WordParseTreeItem> Childern
        {
            get
            {
                return this.mChilds;
            }
            set
            {
                // The setter keeps the caller's list as is, so later changes through either
                // reference are shared; null is accepted.
                this.mChilds = value;
            }
        }

        /// <summary>
        /// Gets or sets the symantic info.
        /// </summary>
        /// <value>The symantic info.</value>
        internal SymanticInfo SymanticInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the syntax info.
        /// </summary>
        /// <value>The syntax info.</value>
        internal SyntaxInfo SyntaxInfo
        {
            get
            {
                // Defaults to None when no key matches.
                SyntaxInfo syntaxInfo = SyntaxInfo.None;
                // Without a production rule the key comes from the active parent rule, so the
                // result follows SetCurrentProductionRuleWithSyntaxApplied; with a rule it comes
                // from that rule's ParentIdsXpath. Example: rule R with key K and an entry K →
                // FollowParentRule gives FollowParentRule; after SetProductionRule to a rule whose
                // key has no entry, it gives None.
                if (this.mProductionSymbol == null)
                {
                    if (mParentProductionRulesForSyntaxApplied != null && mLstProducitonRuleWiseSyntaxInfos.ContainsKey(mParentProductionRulesForSyntaxApplied.ParentIdsXpath))
                    {
                        syntaxInfo = mLstProducitonRuleWiseSyntaxInfos[mParentProductionRulesForSyntaxApplied.ParentIdsXpath];
                    }
                }
                else if (mLstProducitonRuleWiseSyntaxInfos.ContainsKey(mProductionSymbol.ParentIdsXpath))
                {
                    syntaxInfo = mLstProducitonRuleWiseSyntaxInfos[mProductionSymbol.ParentIdsXpath];
                }
                return syntaxInfo;
            }
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        internal string Id
        {
            get
            {
                // Without a token, Id, Value and HtmlValue return empty strings, so a token-less
                // node does not yield null from these getters.
                if (this.mToken != null)
                {
                    return this.mToken.Id;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        internal SymbolEnums Name
        {
            get
            {
                if (this.mToken != null)
                {
                    return this.mToken.Name;
                }
                else
                {
                    // Unhandled stands in for the symbol kind when the node has no token.
                    return SymbolEnums.Unhandled;
                }
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        internal string Value
        {
            get
            {
                if (this.mToken != null)
                {
                    return this.mToken.Value;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the html value.
        /// </summary>
        /// <value>The html value.</value>
        internal string HtmlValue
        {
            get
            {
                if (this.mToken != null)
                {
                    return this.mToken.HtmlValue;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the symantic symbols.
        /// </summary>
        /// <value>The symantic symbols.</value>
        internal Dictionary<ProductionRules, List<ISymantic>> SymanticSymbols
        {
            get
            {
                // A fresh dictionary is built on every read, keyed by each non-null rule in the
                // list; Dictionary.Add throws if the list holds the same rule twice or two rules
                // that compare equal.
                Dictionary<ProductionRules, List<ISymantic>> symanticSymbols = new Dictionary<ProductionRules, List<ISymantic>>();
                if (this.mLstProductionRules != null)
                {
                    foreach (var rule in this.mLstProductionRules)
                    {
                        if (rule != null)
                        {
                            symanticSymbols.Add(rule, rule.SymanticSymbols);
                        }
                    }
                }
                return symanticSymbols;
            }
        }

        /// <summary>
        /// Gets the intermediate language symbols.
        /// </summary>
        /// <value>The intermediate language symbols.</value>
        internal List<IIntermediateLang> IntermediateLanguageSymbols
        {
            get
            {
                List<IIntermediateLang> intermediateLanguageSymbols = new List<IIntermediateLang>();

                // The parent rule's symbols apply only when the node follows its parent or sibling
                // rule; otherwise only the node's own rule contributes.
                if (this.SyntaxInfo == SyntaxInfo.FollowParentRule || this.SyntaxInfo == SyntaxInfo.FollowSiblingRule)
                {
                    if (mParentProductionRulesForSyntaxApplied != null)
                    {
                        // When the parent rule has syntax symbols that carry IL symbols, their IL
                        // is collected first, in list order.
                        if (mParentProductionRulesForSyntaxApplied.SyntaxSymbols != null && mParentProductionRulesForSyntaxApplied.SyntaxSymbols.Exists(syntax => syntax.ContainsILSymbol == true))
                        {
                            foreach (var ruleSyntax in mParentProductionRulesForSyntaxApplied.SyntaxSymbols.FindAll(syntax => syntax.ContainsILSymbol == true))
                            {
                                if (ruleSyntax != null)
                                {
                                    intermediateLanguageSymbols.AddRange(ruleSyntax.GetIntermediateLangs());
                                }
                            }
                            // If the parent also has syntax symbols without IL, the parent rule's
                            // own IL list and then the node's are appended after them; with only
                            // IL-carrying syntax symbols, the result holds just those.
                            if (mParentProductionRulesForSyntaxApplied.SyntaxSymbols != null && mParentProductionRulesForSyntaxApplied.SyntaxSymbols.Exists(syntax => syntax.ContainsILSymbol == false))
                            {
                                intermediateLanguageSymbols.AddRange(mParentProductionRulesForSyntaxApplied.IntermediateLanguageSymbols);
                                // The node's rule is added only when IsSame reports it differs
                                // from the parent rule, so one rule's symbols are not appended
                                // twice.
                                if (this.mProductionSymbol != null && !this.mParentProductionRulesForSyntaxApplied.IsSame(this.mProductionSymbol))
                                {
                                    intermediateLanguageSymbols.AddRange(this.mProductionSymbol.IntermediateLanguageSymbols);
                                }
                            }
                        }
                        else
                        {

                            // No IL-carrying syntax symbols, or none at all: the parent rule's IL,
                            // then the node's own when different.
                            intermediateLanguageSymbols.AddRange(mParentProductionRulesForSyntaxApplied.IntermediateLanguageSymbols);
                            if (this.mProductionSymbol != null && !this.mParentProductionRulesForSyntaxApplied.IsSame(this.mProductionSymbol))
                            {
                                intermediateLanguageSymbols.AddRange(this.mProductionSymbol.IntermediateLanguageSymbols);
                            }
                        }
                    }
                    else if (this.mProductionSymbol != null)
                    {
                        // Following a parent or sibling rule with no active parent rule falls back
                        // to the node's own rule.
                        intermediateLanguageSymbols.AddRange(this.mProductionSymbol.IntermediateLanguageSymbols);
                    }
                }
                else
                {
                    if (this.mProductionSymbol != null)
                    {
                        intermediateLanguageSymbols.AddRange(this.mProductionSymbol.IntermediateLanguageSymbols);
                    }
                }
                // A new list is returned on each read and is empty when no rule applies.
                return intermediateLanguageSymbols;
            }
        }

        internal List<ProductionRules> AllProductionRules
        {
            get
            {
                // Returns the internal list itself, so changes made through it alter what
                // SymanticSymbols reports.
                return mLstProductionRules;
            }
        }

        internal int Index
        {
            get
            {
                // Without a token the index is 0, which cannot be told apart from a token at index
                // 0.
                if (this.mToken != null)
                {
                    return this.mToken.Index;
                }
                else
                {
                    return 0;
                }
            }
        }

        #endregion

    }
}
