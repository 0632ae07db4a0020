/*
 * Compiles an uploaded Word document against an XML rule set into a preview of work items and
 * HTML. Compile builds production rules (ordered symbol paths from the root) and document tokens
 * in parallel. It then groups the tokens into a TokenBlock tree, matches each tree level to rules
 * of that length to form a WordParseTree, and lets semantic symbols choose each item's rule and
 * state. Work items, properties and link types are generated from the finished tree. Each step's
 * OperationResult Tag feeds the next, and the recursive helpers share a ref token index, ref
 * SyntaxInfo flags or an Id-keyed work-item map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using torneTo.Web.Common;

namespace torneTo.BAL
{
    /// <summary>
    /// Holds the two inputs of one compile. Compile reads the document and the rule set only from
    /// the fields set by the constructor, and the helper methods below are private steps that
    /// Compile chains together.
    /// </summary>
    internal class WordImportCompiler
    {
        #region "Variables"

        /// <summary>
        /// The uploaded document. Compile requires it to be non-null with a non-zero Length, and
        /// the token step reads it on a thread-pool thread while the rule set is parsed on another.
        /// </summary>
        private Stream mWordDocument;

        /// <summary>
        /// The rule set as an XML string. It is parsed by GenerateProductionRule, and its document
        /// element must be RulesSets.
        /// </summary>
        private string mRuleSet;

        /// <summary>
        /// Used twice: as the XPath that selects the root element, and as the starting parent path
        /// for CreateProductionRule. Its single slash gives level 0 there, because the level is the
        /// slash count minus one.
        /// </summary>
        private const string CONST_RULESET_ROOT_XPATH = "/RulesSets";
        #endregion

        #region "Constructors"

        /// <summary>
        /// Stores both inputs without checking them; Compile does the validation and reports
        /// InvalidInputs for a null or empty value.
        /// </summary>
        internal WordImportCompiler(Stream wordDocument, string ruleSet)
        {
            this.mWordDocument = wordDocument;
            this.mRuleSet = ruleSet;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs the whole pipeline: rules and tokens, then parse tree, then semantics, then work
        /// items. The first step that fails returns its own result unchanged.
        /// </summary>
        public async Task<OperationResult> Compile()
        {
            // LogStart is paired with LogEnd at the bottom. There is no early return in between,
            // so both are logged on every path that does not throw.
            DebugLogger.LogStart(nameof(WordImportCompiler), nameof(Compile));
            // Start time in 100-nanosecond ticks; it is subtracted from the current ticks at the
            // end to get the elapsed time for the log line.
            long ticks = DateTime.Now.Ticks;
            // Placeholder only: each branch of the if/else below assigns its own result before the
            // method returns.
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            // A missing or empty stream or rule set fails at once with InvalidInputs, and no task
            // is started.
            if ((this.mWordDocument == null) || (this.mWordDocument.Length == 0) || string.IsNullOrEmpty(this.mRuleSet))
            {
                result = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.InvalidInputs);
            }
            else
            {
                // Rules and tokens are built in parallel; they do not depend on each other and
                // only meet at the parse-tree step.
                Task<OperationResult> productionRuleTask = new Task<OperationResult>(
                                            () =>
                                            {
                                                OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
                                                // Runs on a thread-pool thread once Start is called.
                                                // On success the Task's result carries a
                                                // ProductionRuleInfo in its Tag.
                                                return GenerateProductionRule(this.mRuleSet);

                                            });

                Task<OperationResult> tokensTask = new Task<OperationResult>(
                                           () =>
                                           {
                                               OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
                                               // Tokenizes the document in parallel with rule
                                               // parsing. On success the Tag is a TokenMetaInfo
                                               // holding both the token list and the HTML used
                                               // later for the preview.
                                               return GenerateTokens(this.mWordDocument);

                                           });
                // Both tasks are created cold with the Task constructor and must be started
                // explicitly; awaiting a task that was never started would never complete.
                productionRuleTask.Start();
                tokensTask.Start();
                // The rule result is awaited first; when it fails the tokens task is never
                // awaited, and its result and any exception it raised go unobserved.
                OperationResult productionRuleResult = await productionRuleTask;

                if (productionRuleResult.OperationStatus == OperationStatusTypes.Success)
                { 
                    // Awaited only after the rules succeed. If the tokenizer threw, this await
                    // rethrows the exception, and Compile has no catch around it.
                    OperationResult tokensResult = await tokensTask;
                    if (tokensResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // Each Tag is cast back to the type its step places there on success:
                        // rules from the first task, tokens and HTML from the second.
                        ProductionRuleInfo productionRuleInfo = productionRuleResult.Tag as ProductionRuleInfo;
                        TokenMetaInfo tokenMetaInfo = tokensResult.Tag as TokenMetaInfo;
                        
                        // The as-casts give null when a step returns a Tag of a different type;
                        // the later steps depend on these types.
                        List<IToken> tokens = tokenMetaInfo.TokenCollection;
                       
                        // Both token grouping and rule matching happen inside this call. On
                        // success its Tag is a WordParseTree whose Items are the top-level
                        // matches.
                        OperationResult wordParseTreeResult = GenerateWordParseTree(tokens, productionRuleInfo);
                        if (wordParseTreeResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            WordParseTree wordParseTree = wordParseTreeResult.Tag as WordParseTree;
                            // The semantic step changes the items in place and returns the same
                            // tree object as its Tag, so wordParseTree and the next variable refer
                            // to one tree.
                            OperationResult parseTreeWithSymanticsResult = ApplySymantics(wordParseTree);
                            if (parseTreeWithSymanticsResult.OperationStatus == OperationStatusTypes.Success)
                            {
                                WordParseTree wordParseTreeWithSymantics = parseTreeWithSymanticsResult.Tag as WordParseTree;
                                // The work-item step fails only when the tree or its Items is
                                // null. Failures on single items are logged inside it and do not
                                // change its status.
                                result = GenerateIntermediateLang(wordParseTreeWithSymantics);
                                if (result.OperationStatus == OperationStatusTypes.Success)
                                {
                                    // The preview pairs the work items with the HTML the tokenizer
                                    // produced, so both describe the same document.
                                    PreviewOutput previewOutput = new PreviewOutput
                                    {
                                        WorkItemMetaInfoColl = result.Tag as WorkItemMetaInfoCollection,
                                        Html = tokenMetaInfo.Html
                                    };
                                    // The final Success wraps the preview. On any earlier failure,
                                    // result keeps that step's own status and code instead.
                                    result = new OperationResult(OperationStatusTypes.Success, previewOutput);
                                }
                            }
                            else
                            {
                                result = parseTreeWithSymanticsResult;
                            }
                        }
                        else
                        {
                            result = wordParseTreeResult;
                        }
                    }
                    else
                    {
                        result = tokensResult;
                    }
                }
                else
                {
                    // Each else passes the failing step's result back unchanged, so the caller
                    // sees the original status code, for example RootNodeMissing from rule
                    // parsing.
                    result = productionRuleResult;
                }
            }

            ticks = DateTime.Now.Ticks - ticks;
            // The elapsed ticks are placed in a DateTime only to read minutes and seconds from it.
            // Hours are lost, so a run of 1 h 2 min 5 s is logged as 2 mins and 5 secs.
            DateTime lngTaskTimedifference = new DateTime(ticks);
            // Only minutes and seconds are printed, so a run shorter than one second is logged as
            // 0mins and 0secs.
            DebugLogger.LogInfo("Time taken to Word Import Compiler is: " + lngTaskTimedifference.Minute + "mins and " + lngTaskTimedifference.Second + "secs.");
            DebugLogger.LogEnd(nameof(WordImportCompiler), nameof(Compile));
            return result;

        }

        /// <summary>
        /// Turns the rule-set XML into a flat list of ProductionRules, one for each path of symbols
        /// from the root. Null or empty input fails with InvalidInputs.
        /// </summary>
        private OperationResult GenerateProductionRule(string ruleSet)
        {
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogStart(nameof(WordImportCompiler), nameof(this.GenerateProductionRule));
            long ticks = DateTime.Now.Ticks;
            if (!string.IsNullOrEmpty(ruleSet))
            {
                // Collects the rules from every direct child of the root, appended in document
                // order, one child's full result after another.
                List<ProductionRules> productionRules = new List<ProductionRules>();
                List<string> parentIds = new List<string>();
                try
                {
                    XmlDocument ruleSetXml = new XmlDocument();
                    // With no resolver set, LoadXml does not fetch external DTDs or entities that
                    // the rule set names.
                    ruleSetXml.XmlResolver = null;
                    // Parses the whole rule set into memory. The root XPath and every child walk
                    // below then work on this in-memory document.
                    ruleSetXml.LoadXml(ruleSet);
                    // Comments are removed first, so they are not walked as child nodes when the
                    // rules are built.
                    CommonUtility.RemoveCommentsFromXml(ruleSetXml);
                    // An absolute path, so it matches only the document element and only when that
                    // element is named RulesSets. An XML document has one document element, so the
                    // count is one or zero.
                    XmlNodeList rootNodes = ruleSetXml.SelectNodes(CONST_RULESET_ROOT_XPATH);
                    // Exactly one RulesSets root is accepted; zero or several roots fail with
                    // RootNodeMissing.
                    if (rootNodes == null || rootNodes.Count < 1 || rootNodes.Count > 1 || rootNodes[0] == null)
                    {
                        result = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.RootNodeMissing);
                    }
                    else
                    {
                        // ChildNodes includes any text nodes as well as elements.
                        // GetProductionSymbol decides which nodes yield a symbol, and a node that
                        // yields none makes CreateProductionRule return null.
                        XmlNodeList childs = rootNodes[0].ChildNodes;
                        // A root left with no children after comment removal fails with
                        // ChildNodesMissing instead of returning an empty rule list.
                        if (childs == null || childs.Count == 0)
                        {
                            result = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.ChildNodesMissing);
                        }
                        else
                        {
                            foreach (XmlNode node in childs)
                            {
                                // Each top-level child starts with a null parent list, so its
                                // rules never mix with a sibling's. The root XPath puts it at
                                // level 0.
                                List<ProductionRules> modifiedProductionRules = this.CreateProductionRule(node, CONST_RULESET_ROOT_XPATH, null);
                                // Null means the node yielded no symbol or no alternatives; such a
                                // node adds nothing to the rule list.
                                if (modifiedProductionRules != null)
                                {
                                    productionRules.AddRange(modifiedProductionRules);
                                }
                            }
                            // Succeeds even when every child returned null, in which case Rules is
                            // an empty list.
                            ProductionRuleInfo productionRuleInfo = new ProductionRuleInfo
                            {
                                Rules = productionRules
                            };
                            result = new OperationResult(OperationStatusTypes.Success, productionRuleInfo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLogger.LogError(ex);
                    // Malformed XML and any failure while building rules come back as Error with
                    // InvalidInputParameters, and the exception is logged.
                    result = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.InvalidInputParameters, ex);
                }
            }
            else
            {
                result = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.InvalidInputs);
            }

            ticks = DateTime.Now.Ticks - ticks;
            DateTime lngTaskTimedifference = new DateTime(ticks);
            DebugLogger.LogInfo($"Time taken to {nameof(this.GenerateProductionRule)} is: " + lngTaskTimedifference.Minute + "mins and " + lngTaskTimedifference.Second + "secs.");
            DebugLogger.LogEnd(nameof(WordImportCompiler), nameof(this.GenerateProductionRule));
            return result;
        }

        /// <summary>
        /// Creates the production rule.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="parentXPath">The parent x path.</param>
        /// <param name="parentRules">The parent rules.</param>
        /// <returns></returns>
        private List<ProductionRules> CreateProductionRule(XmlNode node, string parentXPath, List<ProductionRules> parentRules)
        {
            // Expands one XML node into rules and recurses into its children. It returns the rules
            // created at this node followed by every rule created below it, or null when the node
            // yields no symbol or no rule.
            DebugLogger.LogStart(nameof(WordImportCompiler), nameof(this.CreateProductionRule));
            long ticks = DateTime.Now.Ticks;

            // Top-level calls pass null, so a fresh list is made here. A deeper call may also get
            // null when its caller made no rules; the deeper branch then finds no parent rule to
            // extend and returns null.
            if (parentRules == null)
            {
                parentRules = new List<ProductionRules>();
            }
            // Stays null unless at least one rule is made at this node. Callers test for null to
            // mean that nothing came from this node.
            List<ProductionRules> currentrules = null;

            if (node != null)
            {
                // The factory builds a symbol from the node and its parent path. A null symbol
                // skips the whole subtree, because the children are only visited inside this if.
                IProductionSymbol currentSymbol = WordImportFactory.GetProductionSymbol(node, parentXPath);
                if (currentSymbol != null)
                {
                    // Get the level              
                    int level = parentXPath.Count(x => x == '/') - 1;
                    // Each entry is one alternative: the ordered symbols this node contributes to
                    // a rule.
                    List<ProductionRules> symbolsRuleList = currentSymbol.GeProductionSymbols();
                    // At depth 0 each alternative of the symbol starts a new rule. Deeper down
                    // every parent rule is combined with every alternative, so 2 parent rules and
                    // 3 alternatives yield 6 rules.
                    if (level == 0)
                    {
                        // Level 0: each alternative starts a fresh rule holding only that
                        // alternative's symbols, and the rule is also appended to the list passed
                        // in.
                        foreach (ProductionRules symbolRules in symbolsRuleList)
                        {
                            if (currentrules == null)
                            {
                                currentrules = new List<ProductionRules>();
                            }

                            ProductionRules tempRule = new ProductionRules();
                            foreach (IProductionSymbol symbol in symbolRules)
                            {
                                tempRule.Add(symbol);
                            }
                            parentRules.Add(tempRule);
                            currentrules.Add(tempRule);
                        }
                    }
                    else
                    {
                        foreach (ProductionRules uRule in parentRules)
                        {
                            foreach (ProductionRules currentsymbolRules in symbolsRuleList)
                            {
                                if (currentrules == null)
                                {
                                    currentrules = new List<ProductionRules>();
                                }

                                ProductionRules tempRule = new ProductionRules();
                                // Each new rule copies the parent rule's symbols first, so a rule
                                // always holds its full path from the root symbol.
                                tempRule.AddRange(uRule);
                                foreach (IProductionSymbol symbol in currentsymbolRules)
                                {
                                    tempRule.Add(symbol);
                                }
                                currentrules.Add(tempRule);
                            }
                        }

                        // Only the local parentRules is reassigned to a new list of the extended
                        // rules. The list the caller passed in keeps its old contents.
                        if (currentrules != null)
                        {
                            parentRules = new List<ProductionRules>();
                            parentRules.AddRange(currentrules);
                        }
                    }

                    // Only nodes that yielded a symbol get this far, and a node with no children
                    // ends its paths here.
                    XmlNodeList childs = node.ChildNodes;
                    if (childs != null && childs.Count != 0)
                    {
                        // Each child's rules are gathered here and appended only after the loop.
                        // Because currentrules is handed to every child, appending during the loop
                        // would make later children extend an earlier child's rules as well.
                        List<List<ProductionRules>> combinedMatched = new List<List<ProductionRules>>();

                        foreach (XmlNode childNode in childs)
                        {
                            // Children are expanded against currentrules, the rules built at this
                            // level, so every rule reached from the child path extends one of
                            // them.
                            List<ProductionRules> matched = this.CreateProductionRule(childNode, currentSymbol.Value, currentrules);
                            // A child that yields no symbol or no rule returns null and is not
                            // collected.
                            if (matched != null)
                            {
                                combinedMatched.Add(matched);
                            }
                        }

                        // Rules from all children are appended after this level's own rules, so
                        // the result holds both the partial paths and every longer path below
                        // them.
                        if (currentrules != null)
                        {
                            foreach (List<ProductionRules> modifiedRules in combinedMatched)
                            {
                                currentrules.AddRange(modifiedRules);
                            }
                        }
                    }
                }
            }

            ticks = DateTime.Now.Ticks - ticks;
            DateTime lngTaskTimedifference = new DateTime(ticks);
            DebugLogger.LogInfo($"Time taken to {nameof(this.CreateProductionRule)} is: " + lngTaskTimedifference.Minute + "mins and " + lngTaskTimedifference.Second + "secs.");

            DebugLogger.LogEnd(nameof(WordImportCompiler), nameof(this.CreateProductionRule));
            // Worked example: a root child with the alternative [A] and one child with the
            // alternatives [B] and [C] returns [A], [A,B], [A,C]. The first comes from level 0 and
            // the other two from crossing [A] with each child alternative.
            return currentrules;
        }

        /// <summary>
        /// Delegates tokenizing to a TokensFactory built from the mWordDocument field, and returns
        /// its result, Tag included, unchanged; only timing and logging are added here.
        /// </summary>
        private OperationResult GenerateTokens(Stream wordDocument)
        {
            DebugLogger.LogStart("CommonService", nameof(this.GenerateTokens));
            long ticks = DateTime.Now.Ticks;
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            TokensFactory tokensFactory = new TokensFactory(this.mWordDocument);
            operationResult = tokensFactory.GenerateTokens();
            ticks = DateTime.Now.Ticks - ticks;
            DateTime lngTaskTimedifference = new DateTime(ticks);
            DebugLogger.LogInfo($"Time taken to {nameof(this.GenerateTokens)} is: " + lngTaskTimedifference.Minute + "mins and " + lngTaskTimedifference.Second + "secs.");
            DebugLogger.LogEnd("CommonService", nameof(this.GenerateTokens));
            return operationResult;
        }

        /// <summary>
        /// Runs in two phases: group the flat tokens into TokenBlocks, then match the blocks to
        /// rules. If grouping fails, which happens only for a null token list, the default Failed
        /// is returned with no status code.
        /// </summary>
        private OperationResult GenerateWordParseTree(List<IToken> tokens, ProductionRuleInfo ruleInfo)
        {
            DebugLogger.LogStart(nameof(WordImportCompiler), nameof(this.GenerateWordParseTree));
            long ticks = DateTime.Now.Ticks;
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            // Grouping starts at the first token. The call advances this by ref, but the final
            // value is not read here.
            int index = 0;
            OperationResult tokenBlocksCollResult = this.CreateTokenBlockCollection(tokens, ref index);
            if (tokenBlocksCollResult.OperationStatus == OperationStatusTypes.Success)
            {
                List<TokenBlock> tokenBlocks = tokenBlocksCollResult.Tag as List<TokenBlock>;
                operationResult = this.CreateWordParseTree(tokenBlocks, ruleInfo);
            }

            ticks = DateTime.Now.Ticks - ticks;
            DateTime lngTaskTimedifference = new DateTime(ticks);
            DebugLogger.LogInfo($"Time taken to {nameof(this.GenerateWordParseTree)} is: " + lngTaskTimedifference.Minute + "mins and " + lngTaskTimedifference.Second + "secs.");
            DebugLogger.LogEnd(nameof(WordImportCompiler), nameof(this.GenerateWordParseTree));
            return operationResult;
        }

        /// <summary>
        /// Groups the flat token list into a tree of TokenBlock items. A token becomes a child of
        /// the open block when its Name is in that block's AllowedChilds, otherwise it starts a new
        /// top-level block or ends the current level. A null token list yields Failed with
        /// InvalidInputs.
        /// </summary>
        private OperationResult CreateTokenBlockCollection(List<IToken> tokens, ref int index, TokenBlock currenParentTokenBlock = null)
        {
            DebugLogger.LogStart(nameof(WordImportCompiler), nameof(this.CreateTokenBlockCollection));
            long ticks = DateTime.Now.Ticks;
            // All SymbolEnums values. The list is used to test whether a token's Name can start a
            // top-level block, and to cut each token's AllowedChilds down to known symbols.
            List<SymbolEnums> symbolCollection = Enum.GetValues(typeof(SymbolEnums)).Cast<SymbolEnums>().ToList<SymbolEnums>();
            // Only the top-level call fills this. Nested calls add their blocks straight into the
            // parent block's ChildBlocks, so the list they return stays empty and their results
            // are not read.
            List<TokenBlock> tokenBlockColl = new List<TokenBlock>();
            // Starts as Failed with InvalidInputs and is replaced only when tokens is non-null,
            // which is how a null list is reported.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.InvalidInputs);
            // At the top level this is null until the first symbol token makes a block, and from
            // then on it is the last top-level block made. In a nested call it is the block whose
            // children are being gathered.
            TokenBlock parentTokenBlock = currenParentTokenBlock;
            // Id of the open multiline or row start marker; empty means none is open. Only one Id
            // is tracked per call, so a second start marker replaces the first.
            string multilineBlockId = string.Empty;
            if (tokens != null)
            {
                // Tokens are read from index onward; index is shared by ref with nested calls,
                // which advance it as they consume tokens.
                for (int i = index; i < tokens.Count; i++)
                {
                    IToken token = tokens[i];
                    // Null entries make no block but still fall through to the increment at the
                    // bottom, so index keeps pace with i.
                    if (token != null)
                    {
                        // Only information tokens with these four values act as markers. Any other
                        // information token falls through and is treated like an ordinary token.
                        if (token is InformationToken)
                        {
                            // The comparison is case-insensitive because both sides are lowered
                            // before comparing.
                            if (token.Value.ToLower() == InformationEnum.MultilineStart.ToString().ToLower() || token.Value.ToLower() == InformationEnum.RowStart.ToString().ToLower())
                            {
                                // Start markers only record the open block Id and produce no token
                                // block; the next end marker with the same Id closes it.
                                multilineBlockId = token.Id;
                                // continue skips the increment at the bottom of the loop, so index
                                // is advanced here instead to stay in step with i.
                                index = index + 1;
                                continue;
                            }
                            else if (token.Value.ToLower() == InformationEnum.MultilineEnd.ToString().ToLower() || token.Value.ToLower() == InformationEnum.RowEnd.ToString().ToLower())
                            {
                                if (multilineBlockId == token.Id)
                                {
                                    multilineBlockId = string.Empty;
                                    index = index + 1;
                                    continue;
                                }
                                else
                                {
                                    // An end marker whose Id does not match the open start marker
                                    // belongs to an enclosing call; stepping index back one lets
                                    // the caller see the same marker again and close its own
                                    // block.
                                    index = index - 1;
                                    return new OperationResult(OperationStatusTypes.Success, tokenBlockColl);
                                }
                            }
                        }
                        // At the top level only tokens whose Name is a known SymbolEnums value
                        // open a block; inside a child call every token is examined so a
                        // disallowed one can end the level.
                        if (symbolCollection.Contains(token.Name) || parentTokenBlock != null)
                        {

                            // A token becomes a child only when the open block lists its Name in
                            // AllowedChilds. At the top level this also nests a token under the
                            // last top-level block when that block allows it.
                            if (parentTokenBlock != null && parentTokenBlock.AllowedChilds != null && parentTokenBlock.AllowedChilds.Contains(token.Name))
                            {
                                // The child's AllowedChilds is the token's own list cut down to
                                // SymbolEnums values, in the same way as for top-level blocks.
                                TokenBlock child = new TokenBlock(parentTokenBlock)
                                {
                                    Token = token,
                                    AllowedChilds = symbolCollection.Intersect(token.AllowedChilds).ToList()
                                };
                                child.SetIndex(parentTokenBlock.ChildBlocks);
                                parentTokenBlock.ChildBlocks.Add(child);
                                index = index + 1;
                                // Recursion builds the child's own children; on return index
                                // points at the last token the child consumed, so the loop resumes
                                // after it and that token is not read twice.
                                this.CreateTokenBlockCollection(tokens, ref index, child);
                                // Worked example: a child block is made at i = 4, so index becomes
                                // 5 and the nested call starts at token 5. It meets a token it
                                // cannot take at i = 8, sets index to 7 and returns. Here i
                                // becomes 7, and the increments at the bottom bring both i and
                                // index back to 8, so token 8 is read again at this level.
                                i = index;
                            }
                            else
                            {
                                // At the top level, a token not allowed under the current block
                                // starts a new top-level block, and later tokens are then tested
                                // against that new block.
                                if (currenParentTokenBlock == null)
                                {
                                    parentTokenBlock = new TokenBlock(null)
                                    {
                                        Token = token,
                                        AllowedChilds = symbolCollection.Intersect(token.AllowedChilds).ToList()
                                    };
                                    parentTokenBlock.SetIndex(tokenBlockColl);
                                    tokenBlockColl.Add(parentTokenBlock);

                                }
                                else
                                {
                                    // Inside a child call, a token that the parent block does not
                                    // allow ends this level; index is moved back so the caller's
                                    // loop, after its own increment, re-reads this token.
                                    index = index - 1;
                                    return new OperationResult(OperationStatusTypes.Success, tokenBlockColl);
                                }
                            }

                        }
                    }
                    // index moves in step with i so that callers reading it by ref learn how far
                    // this call consumed.
                    index = index + 1;
                }
                // Reaching the end of the list ends every level. A nested call returns here with
                // index at tokens.Count, so after its own increments the caller's loop ends as
                // well.
                operationResult = new OperationResult(OperationStatusTypes.Success, tokenBlockColl);
            }
            ticks = DateTime.Now.Ticks - ticks;
            DateTime lngTaskTimedifference = new DateTime(ticks);
            DebugLogger.LogInfo($"Time taken to {nameof(this.CreateTokenBlockCollection)} is: " + lngTaskTimedifference.Minute + "mins and " + lngTaskTimedifference.Second + "secs.");
            DebugLogger.LogEnd(nameof(WordImportCompiler), nameof(this.CreateTokenBlockCollection));
            return operationResult;
        }

        /// <summary>
        /// Wraps the top-level items from CreateWordParseTreeItems in a new WordParseTree. A null
        /// block list, null rule info or null Rules fails with InvalidInputs.
        /// </summary>
        private OperationResult CreateWordParseTree(List<TokenBlock> tokenBlocks, ProductionRuleInfo ruleInfo)
        {
            DebugLogger.LogStart(nameof(WordImportCompiler), nameof(this.CreateWordParseTree));
            long ticks = DateTime.Now.Ticks;
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (tokenBlocks == null || ruleInfo == null || ruleInfo.Rules == null)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.InvalidInputs);
            }
            else
            {
                WordParseTree wordParseTree = new WordParseTree();
                // Starts with no syntax rule to follow. It is passed by ref, but its final value
                // is not read here.
                SyntaxInfo parentSyntaxInfo = SyntaxInfo.None;
#pragma warning disable SA1114 // Parameter list should follow declaration
                // Level 1 with no parent rule, so top-level blocks are matched only against
                // one-symbol rules.
                operationResult = this.CreateWordParseTreeItems(tokenBlocks, ruleInfo, ref parentSyntaxInfo
                                        , null, 1);
#pragma warning restore SA1114 // Parameter list should follow declaration
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    List<WordParseTreeItem> items = operationResult.Tag as List<WordParseTreeItem>;
                    wordParseTree.Items = items;
                    operationResult = new OperationResult(OperationStatusTypes.Success, wordParseTree);
                }
            }

            ticks = DateTime.Now.Ticks - ticks;
            DateTime lngTaskTimedifference = new DateTime(ticks);
            DebugLogger.LogInfo($"Time taken to {nameof(this.CreateWordParseTree)} is: " + lngTaskTimedifference.Minute + "mins and " + lngTaskTimedifference.Second + "secs.");
            DebugLogger.LogEnd(nameof(WordImportCompiler), nameof(this.CreateWordParseTree));
            return operationResult;
        }

        /// <summary>
        /// Matches token blocks to production rules level by level, from 1 down the tree, and
        /// tracks which syntax rules later siblings and children must follow. parentSyntaxInfo is
        /// passed by ref so a child can end its parent's follow rule.
        /// </summary>
        private OperationResult CreateWordParseTreeItems(List<TokenBlock> tokenBlocks, ProductionRuleInfo ruleInfo, ref SyntaxInfo parentSyntaxInfo,
            ProductionRules parentProductionRules = null,
            int level = 1,
            List<ISyntax> parentSyntaxSymbols = null,
            ProductionRules parentProductionRulesWithSyntax = null,
            List<WordParseTreeItem> currentParentChilds = null)
        {
            DebugLogger.LogStart(nameof(WordImportCompiler), nameof(this.CreateWordParseTreeItems));
            long ticks = DateTime.Now.Ticks;
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            // A null block list, null rule info or a level below 1 returns the default Failed with
            // no status code.
            if (tokenBlocks != null && level >= 1 && ruleInfo != null)
            {
                // Only rules with exactly level symbols can match at this depth: top-level blocks
                // match one-symbol rules, their children two-symbol rules, and so on.
                List<ProductionRules> rulesToBeChecked = ruleInfo.Rules.FindAll(
                    rules => rules.Count == level).ToList<ProductionRules>();
                // Reset for each block. It stays null when no rule matches, and that sends the
                // block to the unmatched branch further down.
                ProductionRules currentMatchedRules = null;
                // Items made at this level. They are returned as Tag, and the caller attaches them
                // as children of its own item.
                List<WordParseTreeItem> items = new List<WordParseTreeItem>();
                // Syntax flags for the blocks at this level. The value lives across the loop, so a
                // rule matched by one block can govern the blocks after it.
                SyntaxInfo currentSyntaxInfo = SyntaxInfo.None;
                // Syntax symbols collected from rules matched at this level. They check later
                // siblings and are passed down to children as their parent symbols.
                List<ISyntax> currentRuleSyntaxSymbols = new List<ISyntax>();
                // The last matched rule that contributed a syntax symbol. It stands in as the
                // followed rule when the caller passed none.
                ProductionRules cachedProductionRules = null;

                // Blocks are handled in document order. The order matters because the syntax flags
                // set while handling one block change how the next one is matched and tagged.
                foreach (TokenBlock tokenBlock in tokenBlocks)
                {
                    WordParseTreeItem currentBlock = null;
                    currentMatchedRules = null;
                    if (tokenBlock != null)
                    {
                        // This sequence is compared element by element with each rule's
                        // SymbolsHierarchy below.
                        List<SymbolEnums> tokenSymbols = tokenBlock.SymbolHierachy;
                        // Every rule of this length is tried with no break, so a block can match
                        // several rules and the body below then runs once for each match.
                        foreach (ProductionRules rules in rulesToBeChecked)
                        {
                            if (rules != null)
                            {
                                List<SymbolEnums> ruleSymbols = rules.SymbolsHierarchy;
                                // A rule matches when its symbol sequence equals the block's
                                // sequence and, below level 1, it contains the parent's matched
                                // rule, so children only match paths that extend their parent.
                                if (tokenSymbols.SequenceEqual(ruleSymbols)
                                     && ((parentProductionRules == null && (level == 1))
                                     || rules.Contains(parentProductionRules)))
                                {
                                    currentMatchedRules = rules;
                                    // FollowParentRule comes down from the caller and
                                    // FollowSiblingRule is set by an earlier sibling at this
                                    // level. While either is active the stored syntax symbols
                                    // check this block and may clear the flag through the ref
                                    // argument.
                                    if ((parentSyntaxInfo == (parentSyntaxInfo | SyntaxInfo.FollowParentRule)) ||
                                        (currentSyntaxInfo == (currentSyntaxInfo | SyntaxInfo.FollowSiblingRule)))
                                    {
                                        List<ISyntax> currentsyntaxSymbols = null;
                                        // The test x == (x | F) is true exactly when every bit of
                                        // F is already set in x. The sibling rule is checked
                                        // before the parent rule, so when both are active only the
                                        // sibling symbols run.
                                        if (currentSyntaxInfo == (currentSyntaxInfo | SyntaxInfo.FollowSiblingRule))
                                        {
                                            currentsyntaxSymbols = currentRuleSyntaxSymbols;
                                            if (currentsyntaxSymbols != null)
                                            {
                                                foreach (ISyntax syntax in currentsyntaxSymbols)
                                                {
                                                    // CheckSyntaxInfo may change currentSyntaxInfo, and
                                                    // so whether later siblings keep following this
                                                    // rule.
                                                    syntax.CheckSyntaxInfo(tokenBlock, currentMatchedRules, ref currentSyntaxInfo);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            currentsyntaxSymbols = parentSyntaxSymbols;
                                            if (currentsyntaxSymbols != null)
                                            {
                                                foreach (ISyntax syntax in currentsyntaxSymbols)
                                                {
                                                    // The parent's symbols check the block against the
                                                    // parent's flags through the ref argument, so
                                                    // clearing FollowParentRule here also clears it for
                                                    // the caller and for the blocks after this one.
                                                    syntax.CheckSyntaxInfo(tokenBlock, currentMatchedRules, ref parentSyntaxInfo);
                                                }
                                            }
                                        }
                                    }
                                    // The follow flag recorded on a new item; for a reused item it
                                    // is stored with that rule's syntax info further down.
                                    SyntaxInfo childsyntaxInfo = SyntaxInfo.None;
                                    // Tested after the syntax checks above, so a flag cleared by
                                    // those checks no longer tags the item. The parent rule wins
                                    // over a sibling rule when both are still set.
                                    if (parentSyntaxInfo == (parentSyntaxInfo | SyntaxInfo.FollowParentRule))
                                    {
                                        childsyntaxInfo = SyntaxInfo.FollowParentRule;
                                        // The followed rule is the one the caller passed, or, when
                                        // that is null, the rule cached at this level.
                                        currentBlock = new WordParseTreeItem(tokenBlock.Token, currentMatchedRules, parentProductionRulesWithSyntax ?? cachedProductionRules, SyntaxInfo.FollowParentRule);
                                    }
                                    else if (currentSyntaxInfo == (currentSyntaxInfo | SyntaxInfo.FollowSiblingRule))
                                    {
                                        childsyntaxInfo = SyntaxInfo.FollowSiblingRule;
                                        currentBlock = new WordParseTreeItem(tokenBlock.Token, currentMatchedRules, parentProductionRulesWithSyntax ?? cachedProductionRules, SyntaxInfo.FollowSiblingRule);
                                    }
                                    else
                                    {
                                        // When no syntax is active, the matched rule's own syntax
                                        // symbols are ORed into currentSyntaxInfo and kept
                                        // together with the rule. Later siblings and children then
                                        // follow this rule.
                                        List<ISyntax> currentSymbolsSyntax = currentMatchedRules.SyntaxSymbols;
                                        if (currentSymbolsSyntax != null)
                                        {
                                            foreach (ISyntax symbol in currentSymbolsSyntax)
                                            {
                                                // Flags from all of the rule's syntax symbols are
                                                // ORed together. Once any flag is set, every later
                                                // symbol of the rule is kept as well, even one that
                                                // adds no flag itself.
                                                currentSyntaxInfo = currentSyntaxInfo | symbol.SyntaxInfo;
                                                if (currentSyntaxInfo != SyntaxInfo.None)
                                                {
                                                    currentRuleSyntaxSymbols.Add(symbol);
                                                    // Records which rule supplied the syntax, so that
                                                    // later items following it can name it as their
                                                    // followed rule.
                                                    cachedProductionRules = currentMatchedRules;
                                                }
                                            }
                                        }

                                        // ORing with None leaves the value unchanged, so this
                                        // tests that both flags are zero. Stored syntax state is
                                        // dropped once no rule is being followed.
                                        if ((parentSyntaxInfo | SyntaxInfo.None) == 0 &&
                                        (currentSyntaxInfo | SyntaxInfo.None) == 0)
                                        {
                                            // clear the current rules and syntaxes as they are no more required.
                                            if (parentSyntaxSymbols != null)
                                            {
                                                // Clears the list object the caller passed in, so
                                                // the caller's own list is emptied as well.
                                                parentSyntaxSymbols.Clear();
                                            }
                                            if (currentRuleSyntaxSymbols != null)
                                            {
                                                currentRuleSyntaxSymbols.Clear();
                                            }
                                            // With both references reset, later items at this
                                            // level get no followed rule until a newly matched
                                            // rule brings syntax symbols again.
                                            cachedProductionRules = null;
                                            parentProductionRulesWithSyntax = null;
                                        }
                                    }
                                    OperationResult childBlocksInfo = null;

                                    WordParseTreeItem currentChild = null;
                                    // A token can match several rules. When an item with this
                                    // token Id already exists, here or among the parent's existing
                                    // children, that item is reused and the rule is added to it,
                                    // so no duplicate item is made.
                                    if (items.Exists(item => item.Id == tokenBlock.Token.Id))
                                    {
                                        currentChild = items.Find(item => item.Id == tokenBlock.Token.Id);

                                    }
                                    else if (currentParentChilds != null && currentParentChilds.Exists(item => item.Id == tokenBlock.Token.Id))
                                    {
                                        currentChild = currentParentChilds.Find(item => item.Id == tokenBlock.Token.Id);
                                    }

                                    // While following the parent's rule, the children share the
                                    // same ref flag, so a child that ends the rule ends it for
                                    // this level and for the caller too.
                                    if ((parentSyntaxInfo == (parentSyntaxInfo | SyntaxInfo.FollowParentRule)))
                                    {
                                        // Children are matched one level deeper, and only against
                                        // rules that contain this block's matched rule.
                                        childBlocksInfo = this.CreateWordParseTreeItems(tokenBlock.ChildBlocks, ruleInfo, ref parentSyntaxInfo,
                                                                currentMatchedRules, level + 1,
                                                                (parentSyntaxInfo == (parentSyntaxInfo | SyntaxInfo.FollowParentRule)) ? parentSyntaxSymbols : currentRuleSyntaxSymbols,
                                                                parentProductionRulesWithSyntax ?? cachedProductionRules,
                                                                currentChild == null ? null : currentChild.Childern);
                                    }
                                    else
                                    {

                                        // Children are told to follow this rule only when syntax
                                        // is active at this level. When a child call clears the
                                        // flag, the sibling rule ends here too.
                                        SyntaxInfo tempsyntaxInfo = SyntaxInfo.None;
                                        if (currentSyntaxInfo != SyntaxInfo.None)
                                        {
                                            tempsyntaxInfo = SyntaxInfo.FollowParentRule;
                                        }

                                        childBlocksInfo = this.CreateWordParseTreeItems(tokenBlock.ChildBlocks, ruleInfo, ref tempsyntaxInfo,
                                                                currentMatchedRules, level + 1,
                                                                (parentSyntaxInfo == (parentSyntaxInfo | SyntaxInfo.FollowParentRule)) ? parentSyntaxSymbols : currentRuleSyntaxSymbols,
                                                                parentProductionRulesWithSyntax ?? cachedProductionRules,
                                                                currentChild == null ? null : currentChild.Childern);

                                        if (tempsyntaxInfo == SyntaxInfo.None)
                                        {
                                            currentSyntaxInfo = SyntaxInfo.None;
                                        }
                                    }

                                    // A collection token under an active follow rule does not take
                                    // on the children found here.
                                    if (!tokenBlock.IsCollectionToken || (parentSyntaxInfo != (parentSyntaxInfo | SyntaxInfo.FollowParentRule)
                                                        && currentSyntaxInfo != (currentSyntaxInfo | SyntaxInfo.FollowSiblingRule)))
                                    {
                                        // In this branch childBlocksInfo has always been set by
                                        // one of the two calls above, so it is read without a null
                                        // check.
                                        if (childBlocksInfo.OperationStatus == OperationStatusTypes.Success)
                                        {
                                            List<WordParseTreeItem> childblocks = childBlocksInfo.Tag as List<WordParseTreeItem>;
                                            if (childblocks != null && childblocks.Count > 0)
                                            {
                                                // A block that has children but follows no rule gets
                                                // an item holding its matched rule and no syntax.
                                                if (currentBlock == null)
                                                {
                                                    currentBlock = new WordParseTreeItem(tokenBlock.Token, currentMatchedRules, null, SyntaxInfo.None);
                                                }
                                                foreach (WordParseTreeItem childblock in childblocks)
                                                {
                                                    if (childblock != null)
                                                    {
                                                        currentBlock.Childern.Add(childblock);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // A reused item records the extra rule and its syntax against
                                    // the rule's ParentIdsXpath instead of being added to items
                                    // again.
                                    if (currentChild != null)
                                    {
                                        currentBlock = currentChild;
                                        currentBlock.AddProductionRule(currentMatchedRules);
                                        currentBlock.AddSyntaxInfo(currentMatchedRules.ParentIdsXpath, childsyntaxInfo, null);
                                    }
                                    else
                                    {
                                        if (currentBlock == null)
                                        {
                                            // A block with no children and no follow rule gets a
                                            // plain item carrying its matched rule and
                                            // SyntaxInfo.None.
                                            currentBlock = new WordParseTreeItem(tokenBlock.Token, currentMatchedRules, null, SyntaxInfo.None);
                                        }
                                        items.Add(currentBlock);
                                    }
                                }
                            }
                        }

                        // No rule matched this block. It is kept only while a parent or sibling
                        // syntax rule is still being followed; otherwise the block is dropped.
                        if (currentMatchedRules == null)
                        {
                            WordParseTreeItem child = null;

                            if ((parentSyntaxInfo == (parentSyntaxInfo | SyntaxInfo.FollowParentRule)) ||
                                (currentSyntaxInfo == (currentSyntaxInfo | SyntaxInfo.FollowSiblingRule)))
                            {
                                List<ISyntax> syntaxSymbols = null;
                                if (currentSyntaxInfo == (currentSyntaxInfo | SyntaxInfo.FollowSiblingRule))
                                {
                                    syntaxSymbols = currentRuleSyntaxSymbols;
                                    if (syntaxSymbols != null)
                                    {
                                        foreach (ISyntax syntax in syntaxSymbols)
                                        {
                                            // With no matched rule, null is passed as the rule;
                                            // the symbols still see the block and may clear the
                                            // sibling flag.
                                            syntax.CheckSyntaxInfo(tokenBlock, null, ref currentSyntaxInfo);
                                        }
                                    }
                                }
                                else
                                {
                                    syntaxSymbols = parentSyntaxSymbols;
                                    if (syntaxSymbols != null)
                                    {
                                        foreach (ISyntax syntax in syntaxSymbols)
                                        {
                                            syntax.CheckSyntaxInfo(tokenBlock, null, ref parentSyntaxInfo);
                                        }
                                    }
                                }
                                // Tested again because the checks above may have cleared the flag.
                                // A block that ends the followed rule gets no item and is dropped.
                                if ((parentSyntaxInfo == (parentSyntaxInfo | SyntaxInfo.FollowParentRule)) ||
                                (currentSyntaxInfo == (currentSyntaxInfo | SyntaxInfo.FollowSiblingRule)))
                                {
                                    OperationResult childBlocksInfo = null;
                                    // Collection tokens get no child pass in this branch and
                                    // therefore no children, but they still get an item below.
                                    if (!tokenBlock.IsCollectionToken)
                                    {
                                        if (items.Exists(item => item.Id == tokenBlock.Token.Id))
                                        {
                                            child = items.Find(item => item.Id == tokenBlock.Token.Id);

                                        }
                                        else if (currentParentChilds != null && currentParentChilds.Exists(item => item.Id == tokenBlock.Token.Id))
                                        {
                                            child = currentParentChilds.Find(item => item.Id == tokenBlock.Token.Id);
                                        }

                                        if ((parentSyntaxInfo == (parentSyntaxInfo | SyntaxInfo.FollowParentRule)))
                                        {
                                            // With no matched rule of its own, the block's
                                            // children are matched against the parent's rules.
                                            childBlocksInfo = this.CreateWordParseTreeItems(tokenBlock.ChildBlocks, ruleInfo, ref parentSyntaxInfo,
                                                                   parentProductionRules, level + 1,
                                                                   (parentSyntaxInfo == (parentSyntaxInfo | SyntaxInfo.FollowParentRule)) ? parentSyntaxSymbols : currentRuleSyntaxSymbols,
                                                                   parentProductionRulesWithSyntax ?? cachedProductionRules,
                                                                   child == null ? null : child.Childern);
                                        }
                                        else
                                        {
                                            SyntaxInfo tempSyntaxInfo = SyntaxInfo.None;
                                            if (currentSyntaxInfo != SyntaxInfo.None)
                                            {
                                                tempSyntaxInfo = SyntaxInfo.FollowParentRule;
                                            }

                                            childBlocksInfo = this.CreateWordParseTreeItems(tokenBlock.ChildBlocks, ruleInfo, ref tempSyntaxInfo,
                                                                    parentProductionRules, level + 1,
                                                                    (parentSyntaxInfo == (parentSyntaxInfo | SyntaxInfo.FollowParentRule)) ? parentSyntaxSymbols : currentRuleSyntaxSymbols,
                                                                    parentProductionRulesWithSyntax ?? cachedProductionRules,
                                                                    child == null ? null : child.Childern);

                                            if (tempSyntaxInfo == SyntaxInfo.None)
                                            {
                                                currentSyntaxInfo = SyntaxInfo.None;
                                            }
                                        }
                                    }
                                    // childBlocksInfo is still null for a collection token, hence
                                    // the extra null check here.
                                    if (childBlocksInfo != null && childBlocksInfo.OperationStatus == OperationStatusTypes.Success)
                                    {
                                        List<WordParseTreeItem> childblocks = childBlocksInfo.Tag as List<WordParseTreeItem>;
                                        if (childblocks != null && childblocks.Count > 0)
                                        {
                                            if (currentBlock == null)
                                            {
                                                // An unmatched item has no rule of its own. It
                                                // records the followed rule and which of the two
                                                // flags it is following.
                                                currentBlock = new WordParseTreeItem(tokenBlock.Token, null, parentProductionRulesWithSyntax ?? cachedProductionRules,
                                                    (parentSyntaxInfo == (parentSyntaxInfo | SyntaxInfo.FollowParentRule)) ? SyntaxInfo.FollowParentRule : SyntaxInfo.FollowSiblingRule);
                                            }
                                            foreach (WordParseTreeItem childblock in childblocks)
                                            {
                                                if (childblock != null)
                                                {
                                                    currentBlock.Childern.Add(childblock);
                                                }
                                            }
                                        }
                                    }

                                    // A reused item gets the followed rule recorded against its
                                    // ParentIdsXpath, together with the cached rule, instead of
                                    // being added to items a second time.
                                    if (child != null)
                                    {
                                        currentBlock = child;
                                        // When parentProductionRulesWithSyntax is null,
                                        // cachedProductionRules is used in its place.
                                        currentBlock.AddProducitonRuleWiseSyntaxInfos(parentProductionRulesWithSyntax == null ? cachedProductionRules.ParentIdsXpath : parentProductionRulesWithSyntax.ParentIdsXpath,
                                            parentProductionRulesWithSyntax ?? cachedProductionRules, cachedProductionRules == null ? null : cachedProductionRules.ParentIdsXpath, cachedProductionRules);
                                        currentBlock.AddSyntaxInfo(parentProductionRulesWithSyntax == null ? cachedProductionRules.ParentIdsXpath : parentProductionRulesWithSyntax.ParentIdsXpath,
                                                                    (parentSyntaxInfo == (parentSyntaxInfo | SyntaxInfo.FollowParentRule)) ? SyntaxInfo.FollowParentRule : SyntaxInfo.FollowSiblingRule,
                                                                    cachedProductionRules == null ? null : cachedProductionRules.ParentIdsXpath);
                                    }
                                    else
                                    {
                                        if (currentBlock == null)
                                        {
                                            currentBlock = new WordParseTreeItem(tokenBlock.Token, null, parentProductionRulesWithSyntax ?? cachedProductionRules,
                                                (parentSyntaxInfo == (parentSyntaxInfo | SyntaxInfo.FollowParentRule)) ? SyntaxInfo.FollowParentRule : SyntaxInfo.FollowSiblingRule);
                                        }
                                        items.Add(currentBlock);
                                    }
                                }
                                else
                                {
                                    //clear the syntax symbols
                                    parentSyntaxSymbols = null;
                                }
                            }
                        }
                    }
                }
                // Success is returned even when no block matched; the list is then empty.
                operationResult = new OperationResult(OperationStatusTypes.Success, items);
            }
            ticks = DateTime.Now.Ticks - ticks;
            DateTime lngTaskTimedifference = new DateTime(ticks);
            DebugLogger.LogInfo($"Time taken to {nameof(this.CreateWordParseTreeItems)} is: " + lngTaskTimedifference.Minute + "mins and " + lngTaskTimedifference.Second + "secs.");
            DebugLogger.LogEnd(nameof(WordImportCompiler), nameof(this.CreateWordParseTreeItems));
            return operationResult;
        }

        /// <summary>
        /// Entry point for the semantic step. It validates the tree, runs the list overload on the
        /// top-level items with no parent rule, and on success returns the same tree object whose
        /// items were changed in place.
        /// </summary>
        private OperationResult ApplySymantics(WordParseTree wordParseTree)
        {
            DebugLogger.LogStart(nameof(WordImportCompiler), nameof(this.ApplySymantics));
            long ticks = DateTime.Now.Ticks;
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (wordParseTree == null || wordParseTree.Items == null)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.InvalidInputs);
            }
            else
            {
                operationResult = this.ApplySymantics(wordParseTree.Items);
                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Success, wordParseTree);
                }
            }
            ticks = DateTime.Now.Ticks - ticks;
            DateTime lngTaskTimedifference = new DateTime(ticks);
            DebugLogger.LogInfo($"Time taken to {nameof(this.ApplySymantics)} is: " + lngTaskTimedifference.Minute + "mins and " + lngTaskTimedifference.Second + "secs.");
            DebugLogger.LogEnd(nameof(WordImportCompiler), nameof(this.ApplySymantics));
            return operationResult;
        }

        /// <summary>
        /// Works out each item's SymanticInfo from its semantic symbols and then does the same for
        /// its children, passing the item's chosen rule. Only rules that contain the parent's rule
        /// are used.
        /// </summary>
        private OperationResult ApplySymantics(List<WordParseTreeItem> items, ProductionRules parentProductionRules = null)
        {
            DebugLogger.LogStart(nameof(WordImportCompiler), nameof(this.ApplySymantics));
            long ticks = DateTime.Now.Ticks;
            // Starts as Success, so an empty list, or items whose Childern is null, returns
            // Success.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Success);
            if (items == null)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.InvalidInputs);
            }
            else
            {
                try
                {
                    foreach (WordParseTreeItem item in items)
                    {
                        if (item != null)
                        {
                            // Holds one entry per rule, keyed by the rule, each with that rule's
                            // semantic symbols.
                            Dictionary<ProductionRules, List<ISymantic>> symantics = item.SymanticSymbols;
                            if (symantics == null)
                            {
                                // An item with no semantic map keeps its current SymanticInfo, and
                                // its children are still processed below.
                                DebugLogger.LogInfo("Symantics are null");
                            }
                            else
                            {
                                Dictionary<ProductionRules, List<SymanticInfo>> symanticsInfo
                                    = new Dictionary<ProductionRules, List<SymanticInfo>>();
                                foreach (KeyValuePair<ProductionRules, List<ISymantic>> symanticsCollection in symantics)
                                {
                                    // At the top level every rule counts; below it, only rules
                                    // that contain the parent's chosen rule.
                                    if (parentProductionRules == null || symanticsCollection.Key.Contains(parentProductionRules))
                                    {
                                        // A rule whose symbol list is null is left out entirely,
                                        // unlike an empty list, which counts as Allowed.
                                        if (symanticsCollection.Value != null)
                                        {
                                            List<ISymantic> symanticsList = symanticsCollection.Value;
                                            List<SymanticInfo> symanticValues = new List<SymanticInfo>();
                                            foreach (ISymantic symantic in symanticsList)
                                            {
                                                if (symantic != null)
                                                {
                                                    // Each symbol evaluates the item and gives one
                                                    // SymanticInfo. The list is only read with Contains
                                                    // below, so order and repeats inside it do not
                                                    // matter.
                                                    symanticValues.Add(symantic.ApplySymantics(item));
                                                }
                                            }
                                            // A rule with no semantic symbols, or only null ones,
                                            // counts as Allowed.
                                            if (symanticValues.Count == 0)
                                            {
                                                symanticValues.Add(SymanticInfo.Allowed);
                                            }
                                            symanticsInfo.Add(symanticsCollection.Key, symanticValues);
                                        }

                                    }
                                }
                                // No rule applied. An item following its parent's rule is kept
                                // only when that rule already had syntax applied, otherwise it is
                                // marked with all three exclusion flags. A sibling follower takes
                                // the parent's rule, and any other item is Removed.
                                if (symanticsInfo.Count == 0)
                                {
                                    // Uses equality, not a flag test: an item carrying both follow
                                    // flags matches neither branch and is marked Removed.
                                    if (item.SyntaxInfo == SyntaxInfo.FollowParentRule)
                                    {
                                        if (parentProductionRules != null)
                                        {
                                            // The item's own record for the parent's
                                            // ParentIdsXpath decides whether it is kept or given
                                            // the three-flag mark that CreateWorkItemMetaInfo
                                            // leaves out with its whole subtree.
                                            if (item.IsCurrentParentProductionRuleWithSyntaxApplied(parentProductionRules.ParentIdsXpath))
                                            {
                                                item.SetCurrentProductionRuleWithSyntaxApplied(parentProductionRules.ParentIdsXpath);
                                            }
                                            else
                                            {
                                                // This exact combination of flags is what
                                                // CreateWorkItemMetaInfo tests for when it skips an
                                                // item and everything under it.
                                                item.SymanticInfo = SymanticInfo.Removed | SymanticInfo.Ignore | SymanticInfo.NotSelectRule;
                                            }
                                        }
                                    }
                                    else if (item.SyntaxInfo == SyntaxInfo.FollowSiblingRule)
                                    {
                                        if (parentProductionRules != null)
                                        {
                                            item.SetCurrentProductionRuleWithSyntaxApplied(parentProductionRules.ParentIdsXpath);
                                        }
                                    }
                                    else
                                    {
                                        // An item with no applicable rule and no follow flag is
                                        // Removed, but its children are still visited below.
                                        item.SymanticInfo = SymanticInfo.Removed;
                                    }
                                }
                                else
                                {
                                    // Rules are tried in the dictionary's order. Each outcome
                                    // depends on the SymanticInfo left by earlier rules in this
                                    // loop, starting from whatever value the item already had.
                                    foreach (KeyValuePair<ProductionRules, List<SymanticInfo>> symanticInfo in symanticsInfo)
                                    {
                                        if (symanticInfo.Value != null)
                                        {
                                            // NotSelectRule removes the item but the loop goes on,
                                            // so a later rule can still set Allowed or Ignore.
                                            if (symanticInfo.Value.Contains(SymanticInfo.NotSelectRule))
                                            {
                                                item.SymanticInfo = SymanticInfo.Removed;
                                            }
                                            else
                                            {
                                                // A rule holding SelectRule wins at once: it is set
                                                // as the item's rule and the loop stops.
                                                if (symanticInfo.Value.Contains(SymanticInfo.SelectRule))
                                                {
                                                    item.SetProductionRule(symanticInfo.Key);
                                                    // Within the selecting rule, Removed wins over
                                                    // Ignore and Ignore wins over Allowed.
                                                    if (symanticInfo.Value.Contains(SymanticInfo.Removed))
                                                    {
                                                        item.SymanticInfo = SymanticInfo.Removed;
                                                        break;
                                                    }
                                                    else if (symanticInfo.Value.Contains(SymanticInfo.Ignore))
                                                    {
                                                        item.SymanticInfo = SymanticInfo.Ignore;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        item.SymanticInfo = SymanticInfo.Allowed;
                                                        break;
                                                    }
                                                }
                                                else if (item.SymanticInfo == SymanticInfo.Removed)
                                                {
                                                    // From Removed, a later rule can raise the item to
                                                    // Ignore, and the loop goes on, or to Allowed, which
                                                    // ends the loop.
                                                    if (symanticInfo.Value.Contains(SymanticInfo.Ignore))
                                                    {
                                                        item.SetProductionRule(symanticInfo.Key);
                                                        item.SymanticInfo = SymanticInfo.Ignore;
                                                    }
                                                    else if (symanticInfo.Value.Contains(SymanticInfo.Allowed))
                                                    {
                                                        item.SetProductionRule(symanticInfo.Key);
                                                        item.SymanticInfo = SymanticInfo.Allowed;
                                                        break;
                                                    }
                                                }
                                                else if (item.SymanticInfo == SymanticInfo.Ignore)
                                                {
                                                    // From Ignore, only an Allowed rule changes the item
                                                    // here, and it ends the loop. A later NotSelectRule
                                                    // rule can still set Removed through the first test.
                                                    if (symanticInfo.Value.Contains(SymanticInfo.Allowed))
                                                    {
                                                        item.SetProductionRule(symanticInfo.Key);
                                                        item.SymanticInfo = SymanticInfo.Allowed;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    // Any other starting value takes the first of
                                                    // Removed, Ignore and Allowed found in the rule, and
                                                    // only Allowed ends the loop. With rules giving
                                                    // Ignore and then Allowed, the first sets Ignore
                                                    // with rule 1 and the second moves the item to
                                                    // Allowed with rule 2 and stops.
                                                    if (symanticInfo.Value.Contains(SymanticInfo.Removed))
                                                    {
                                                        item.SetProductionRule(symanticInfo.Key);
                                                        item.SymanticInfo = SymanticInfo.Removed;
                                                    }
                                                    else if (symanticInfo.Value.Contains(SymanticInfo.Ignore))
                                                    {
                                                        item.SetProductionRule(symanticInfo.Key);
                                                        item.SymanticInfo = SymanticInfo.Ignore;
                                                    }
                                                    else if (symanticInfo.Value.Contains(SymanticInfo.Allowed))
                                                    {
                                                        item.SetProductionRule(symanticInfo.Key);
                                                        item.SymanticInfo = SymanticInfo.Allowed;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Children are handled after this item's rule has been chosen, so they
                            // are filtered against the rule the item now holds.
                            if (item.Childern != null)
                            {
                                // The child call's result overwrites operationResult, so the
                                // status checked just below is the child's.
                                operationResult = this.ApplySymantics(item.Childern, item.ProductionRules);
                            }

                            // The first failure in a subtree stops the siblings after it, and the
                            // failure is returned to the caller.
                            if (operationResult.OperationStatus != OperationStatusTypes.Success)
                            {
                                break;
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any exception thrown by a semantic symbol or an item method fails the whole
                    // step with that exception and no status code.
                    DebugLogger.LogError(ex);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, ex);
                }
            }
            ticks = DateTime.Now.Ticks - ticks;
            DateTime lngTaskTimedifference = new DateTime(ticks);
            DebugLogger.LogInfo($"Time taken to {nameof(this.ApplySymantics)} on items is: " + lngTaskTimedifference.Minute + "mins and " + lngTaskTimedifference.Second + "secs.");
            DebugLogger.LogEnd(nameof(WordImportCompiler), nameof(this.ApplySymantics));
            return operationResult;
        }

        /// <summary>
        /// Builds work items from each top-level item. An item that fails is logged and skipped, so
        /// the overall result is still Success.
        /// </summary>
        private OperationResult GenerateIntermediateLang(WordParseTree wordParseTree)
        {
            DebugLogger.LogStart(nameof(WordImportCompiler), nameof(this.GenerateIntermediateLang));
            long ticks = DateTime.Now.Ticks;
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            if (wordParseTree == null || wordParseTree.Items == null)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.InvalidInputs);
            }
            else
            {
                // Top-level work items from all parse items, gathered in parse-item order.
                WorkItemMetaInfoCollection result = new WorkItemMetaInfoCollection();
                // Work items are stored by parse item Id across the whole tree, so an item reached
                // through more than one path makes only one work item.
                Dictionary<string, WorkItemMetaInfo> catteredList = new Dictionary<string, WorkItemMetaInfo>();
                // The same dictionary is handed to every IL symbol across the whole tree.
                Dictionary<string, string> variables = new Dictionary<string, string>();
                OperationResult subWorkItemInfo = null;
                foreach (WordParseTreeItem item in wordParseTree.Items)
                {
                    // Each top-level item starts with no parent and no current work item.
                    subWorkItemInfo = this.CreateWorkItemMetaInfo(item, catteredList, variables);
                    if (subWorkItemInfo.OperationStatus == OperationStatusTypes.Success)
                    {
                        // A Success whose Tag is not a collection is logged like a failure and
                        // adds nothing to the result.
                        if (subWorkItemInfo.Tag is WorkItemMetaInfoCollection)
                        {
                            result.AddRange(subWorkItemInfo.Tag as WorkItemMetaInfoCollection);
                        }
                        else
                        {
                            DebugLogger.LogError("Some error occured in parsing parse tree item: " + item.Id);
                        }
                    }
                    else
                    {
                        DebugLogger.LogError("Some error occured in parsing parse tree item: " + item.Id);
                        DebugLogger.LogError(subWorkItemInfo.Message);
                    }
                }
                operationResult = new OperationResult(OperationStatusTypes.Success, result);
            }
            ticks = DateTime.Now.Ticks - ticks;
            DateTime lngTaskTimedifference = new DateTime(ticks);
            DebugLogger.LogInfo($"Time taken to {nameof(this.GenerateIntermediateLang)} is: " + lngTaskTimedifference.Minute + "mins and " + lngTaskTimedifference.Second + "secs.");
            DebugLogger.LogEnd(nameof(WordImportCompiler), nameof(this.GenerateIntermediateLang));
            return operationResult;
        }

        /// <summary>
        /// Recursively turns one parse item and its subtree into work items. Work items that have a
        /// parent are added to that parent's Childern, so only those with no parent come back in
        /// the returned collection, which is empty once a parent work item exists.
        /// </summary>
        private OperationResult CreateWorkItemMetaInfo(WordParseTreeItem parseTreeItem
                                                        , Dictionary<string, WorkItemMetaInfo> catteredList
                                                        , Dictionary<string, string> variables
                                                        , WorkItemMetaInfo parentWorkItemMetaInfo = null
                                                        , WorkItemMetaInfo currentWorkItemMetaInfo = null)
        {
            DebugLogger.LogStart(nameof(WordImportCompiler), nameof(CreateWorkItemMetaInfo));
            long ticks = DateTime.Now.Ticks;
            OperationResult result = new OperationResult(OperationStatusTypes.Failed);
            // A null item is the only input for which this method returns Failed; the caller logs
            // it and moves on to the next item.
            if (parseTreeItem == null)
            {
                result = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.InvalidInputs);
            }
            else
            {
                // Work items this call could not attach to a parent; they are returned as the Tag.
                WorkItemMetaInfoCollection subResult = new WorkItemMetaInfoCollection();
                // This exact mix of three flags marks an item that followed a parent rule with no
                // syntax applied; the item and its whole subtree are left out.
                if (parseTreeItem.SymanticInfo != (SymanticInfo.Removed | SymanticInfo.Ignore | SymanticInfo.NotSelectRule))
                {
                    // A Removed or Ignore item is left out only when it has a rule and no syntax. A
                    // Removed item is left out with its children; an Ignore item's children are
                    // still visited.
                    if (parseTreeItem.SymanticInfo != SymanticInfo.Removed || parseTreeItem.SyntaxInfo != SyntaxInfo.None
                            || parseTreeItem.ProductionRules == null)
                    {
                        if (parseTreeItem.SymanticInfo != SymanticInfo.Ignore || parseTreeItem.SyntaxInfo != SyntaxInfo.None
                            || parseTreeItem.ProductionRules == null)
                        {
                            // An item already turned into a work item is not converted again. Its
                            // existing work item becomes the current one, so this item's children
                            // attach to it.
                            if (catteredList.ContainsKey(parseTreeItem.Id))
                            {
                                currentWorkItemMetaInfo = catteredList[parseTreeItem.Id];
                            }
                            else
                            {
                                // The IL symbols attached to this item; each can produce one
                                // object in the loop below.
                                List<IIntermediateLang> intermediateLangList = parseTreeItem.IntermediateLanguageSymbols;
                                if (intermediateLangList == null)
                                {
                                    result = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.InvalidInputs);
                                }
                                else
                                {
                                    OperationResult statementResolverinfo = null, conflictResolverInfo = null;
                                    WorkItemPropertyMetaInfo property = null;
                                    // Order matters here: a property or link symbol attaches to
                                    // the current work item, so it must come after the work-item
                                    // symbol of the same item, or rely on one passed down from an
                                    // ancestor.
                                    foreach (IIntermediateLang intermediate in intermediateLangList)
                                    {
                                        // Each IL symbol gives a work item, a property or a link
                                        // type. Properties and links attach to the last work item
                                        // made in this call or passed down.
                                        statementResolverinfo = intermediate.GenerateILObject(parseTreeItem, variables);
                                        // A symbol that fails is logged and skipped, and the
                                        // remaining symbols of the item still run.
                                        if (statementResolverinfo.OperationStatus == OperationStatusTypes.Success)
                                        {
                                            if (statementResolverinfo.Tag is WorkItemMetaInfo)
                                            {
                                                currentWorkItemMetaInfo = statementResolverinfo.Tag as WorkItemMetaInfo;
                                                // Recording the Id here stops a later visit to this
                                                // same item from making another work item.
                                                catteredList.Add(parseTreeItem.Id, currentWorkItemMetaInfo);
                                                // The first work item with no parent becomes the
                                                // parent for further work items from this same item,
                                                // which then nest under it instead of becoming
                                                // siblings.
                                                if (parentWorkItemMetaInfo == null)
                                                {
                                                    parentWorkItemMetaInfo = currentWorkItemMetaInfo;
                                                    subResult.Add(currentWorkItemMetaInfo);
                                                }
                                                else
                                                {
                                                    parentWorkItemMetaInfo.Childern.Add(currentWorkItemMetaInfo);
                                                }
                                            }

                                            else if (statementResolverinfo.Tag is WorkItemPropertyMetaInfo)
                                            {
                                                if (currentWorkItemMetaInfo == null)
                                                {
                                                    DebugLogger.LogInfo("Work item property can not be set without workitem.");
                                                }
                                                else
                                                {
                                                    property = statementResolverinfo.Tag as WorkItemPropertyMetaInfo;
                                                    // A property whose name is already present is merged
                                                    // through ResolveConflict; on failure the old value
                                                    // is kept.
                                                    if (currentWorkItemMetaInfo.Properties.Exists(prop => prop.Name == property.Name))
                                                    {
                                                        // The merged property replaces the old one at the
                                                        // same index, so the order of properties is kept.
                                                        int index = currentWorkItemMetaInfo.Properties.FindIndex(prop => prop.Name == property.Name);
                                                        conflictResolverInfo = intermediate.ResolveConflict(parseTreeItem
                                                                                    , currentWorkItemMetaInfo.Properties[index]
                                                                                    , property);
                                                        if (conflictResolverInfo.OperationStatus == OperationStatusTypes.Success)
                                                        {
                                                            currentWorkItemMetaInfo.Properties[index] = conflictResolverInfo.Tag as WorkItemPropertyMetaInfo;
                                                        }
                                                    }
                                                    else if (string.IsNullOrEmpty(property.Name))
                                                    {
                                                        // A property with no name is merged into the last
                                                        // property that has a name. When there is no named
                                                        // property, it is dropped.
                                                        WorkItemPropertyMetaInfo oldProperty
                                                                        = currentWorkItemMetaInfo.Properties.FindLast(prop => !string.IsNullOrEmpty(prop.Name));
                                                        if (oldProperty != null)
                                                        {
                                                            // Looked up by name. Named properties are only
                                                            // appended when their name is new, so this finds the
                                                            // same property as FindLast.
                                                            int index = currentWorkItemMetaInfo.Properties.FindIndex(prop => prop.Name == oldProperty.Name);
                                                            conflictResolverInfo = intermediate.ResolveConflict(parseTreeItem
                                                                                        , oldProperty
                                                                                        , property);
                                                            if (conflictResolverInfo.OperationStatus == OperationStatusTypes.Success)
                                                            {
                                                                currentWorkItemMetaInfo.Properties[index] = conflictResolverInfo.Tag as WorkItemPropertyMetaInfo;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Properties with a new, non-empty name are appended
                                                        // to the current work item.
                                                        currentWorkItemMetaInfo.Properties.Add(property);
                                                    }
                                                }
                                            }
                                            else if (statementResolverinfo.Tag is LinkTypeMetaInfo)
                                            {
                                                if (currentWorkItemMetaInfo == null)
                                                {
                                                    DebugLogger.LogInfo("Work item link type can not be set without workitem.");
                                                }
                                                else
                                                {
                                                    // A later link-type symbol for the same work item
                                                    // replaces the earlier link type.
                                                    currentWorkItemMetaInfo.LinkTypeWithParent = statementResolverinfo.Tag as LinkTypeMetaInfo;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            DebugLogger.LogInfo("Unable to generate IL Object.");
                                        }
                                    }
                                }
                            }
                        }
                        // Also reached for items that were already converted, so their subtree is
                        // walked again; children already converted find their Id in catteredList
                        // and make no new work item.
                        if (parseTreeItem.Childern != null)
                        {
                            foreach (WordParseTreeItem item in parseTreeItem.Childern)
                            {
                                // Children attach to this item's work item or, when there is none,
                                // to the nearest ancestor's. At the top with no ancestor they are
                                // returned to the caller.
                                OperationResult childIlResult = this.CreateWorkItemMetaInfo(item, catteredList, variables, currentWorkItemMetaInfo == null ? parentWorkItemMetaInfo : currentWorkItemMetaInfo, currentWorkItemMetaInfo);
                                if (childIlResult.OperationStatus == OperationStatusTypes.Success)
                                {
                                    WorkItemMetaInfoCollection childCollection = childIlResult.Tag as WorkItemMetaInfoCollection;
                                    if (childCollection == null)
                                    {
                                        result = new OperationResult(OperationStatusTypes.Failed);
                                    }
                                    else
                                    {
                                        if (currentWorkItemMetaInfo == null)
                                        {
                                            if (parentWorkItemMetaInfo == null)
                                            {
                                                subResult.AddRange(childCollection);
                                            }
                                            else
                                            {
                                                parentWorkItemMetaInfo.Childern.AddRange(childCollection);
                                            }
                                        }
                                        else
                                        {
                                            currentWorkItemMetaInfo.Childern.AddRange(childCollection);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Success with subResult for any non-null item, whether or not it produced work
                // items.
                result = new OperationResult(OperationStatusTypes.Success, subResult);
            }
            ticks = DateTime.Now.Ticks - ticks;
            DateTime lngTaskTimedifference = new DateTime(ticks);
            DebugLogger.LogInfo($"Time taken to {nameof(CreateWorkItemMetaInfo)} is: " + lngTaskTimedifference.Minute + "mins and " + lngTaskTimedifference.Second + "secs.");
            DebugLogger.LogEnd(nameof(WordImportCompiler), nameof(CreateWorkItemMetaInfo));
            return result;
        }
        #endregion "Methods"

    }
}
