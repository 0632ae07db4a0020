/*
 * Turns nodes of an XML rule definition into the objects the import works with.
 * GetProductionSymbol maps an element name to a production symbol. GetSyntaxSymbols, GetSymantics
 * and GetIntermediateLangs read a node's attributes and, for two of them, its child elements into
 * typed lists. Each list is sorted by its items' order index before it is returned. Names are
 * matched case-insensitively against SymbolEnums member names, and anything that matches nothing
 * is skipped. GetHeadingsProductionRuleList builds heading rules for the levels from the first
 * heading level not named in the parent XPath down to level nine.
 */
using System;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using torneTo.Web.Common;

namespace torneTo.BAL
{
    /// <summary>
    /// The class is static and holds no fields, so each method works only from its arguments and
    /// the calls can be made in any order.
    /// </summary>
    internal static class WordImportFactory
    {
        #region Factory methods
        /// <summary>
        /// Returns a new symbol for node, chosen by comparing its lowercased element name with each
        /// lowercased SymbolEnums name in turn. A null node, or a name matching none of the
        /// fourteen cases, gives null, so callers must check the result. parentXPath is passed
        /// unchanged to whichever constructor is chosen.
        /// </summary>
        internal static IProductionSymbol GetProductionSymbol(XmlNode node, string parentXPath)
        {
            // Stays null unless one of the branches below matches.
            IProductionSymbol productionSymbol = null;
            if (node != null)
            {
                // Example: an element named HEADING1 or heading1 both lower to heading1 and land
                // here. Only the element name decides the branch; the node itself is handed to the
                // constructor whole.
                if (node.Name.ToLower() == SymbolEnums.Heading1.ToString().ToLower())
                {
                    productionSymbol = new Heading1ProductionSymbol(node, parentXPath);
                }
                else if (node.Name.ToLower() == SymbolEnums.Heading2.ToString().ToLower())
                {
                    productionSymbol = new Heading2ProductionSymbol(node, parentXPath);
                }
                else if (node.Name.ToLower() == SymbolEnums.Heading3.ToString().ToLower())
                {
                    productionSymbol = new Heading3ProductionSymbol(node, parentXPath);
                }
                else if (node.Name.ToLower() == SymbolEnums.Heading4.ToString().ToLower())
                {
                    productionSymbol = new Heading4ProductionSymbol(node, parentXPath);
                }
                else if (node.Name.ToLower() == SymbolEnums.Heading5.ToString().ToLower())
                {
                    productionSymbol = new Heading5ProductionSymbol(node, parentXPath);
                }
                else if (node.Name.ToLower() == SymbolEnums.Heading6.ToString().ToLower())
                {
                    productionSymbol = new Heading6ProductionSymbol(node, parentXPath);
                }
                else if (node.Name.ToLower() == SymbolEnums.Heading7.ToString().ToLower())
                {
                    productionSymbol = new Heading7ProductionSymbol(node, parentXPath);
                }
                else if (node.Name.ToLower() == SymbolEnums.Heading8.ToString().ToLower())
                {
                    productionSymbol = new Heading8ProductionSymbol(node, parentXPath);
                }
                else if (node.Name.ToLower() == SymbolEnums.Heading9.ToString().ToLower())
                {
                    productionSymbol = new Heading9ProductionSymbol(node, parentXPath);
                }
                else if (node.Name.ToLower() == SymbolEnums.Headings.ToString().ToLower())
                {
                    // Headings is compared as its own exact name, so an element called headings
                    // never falls into a numbered heading branch, and the reverse holds too.
                    productionSymbol = new HeadingsProductionSymbol(node, parentXPath);
                }
                else if (node.Name.ToLower() == SymbolEnums.Paragraph.ToString().ToLower())
                {
                    productionSymbol = new ParagraphProductionSymbol(node, parentXPath);
                }
                else if (node.Name.ToLower() == SymbolEnums.Table.ToString().ToLower())
                {
                    // Table, Row and Cell are matched by name alone; nothing here checks that a
                    // Row sits inside a Table or a Cell inside a Row.
                    productionSymbol = new TableProductionSymbol(node, parentXPath);
                }
                else if (node.Name.ToLower() == SymbolEnums.Row.ToString().ToLower())
                {
                    productionSymbol = new RowProductionSymbol(node, parentXPath);
                }
                else if (node.Name.ToLower() == SymbolEnums.Cell.ToString().ToLower())
                {
                    productionSymbol = new CellProductionSymbol(node, parentXPath);
                }
            }
            // Null reaches the caller both for a null node and for an unknown element name, and
            // the two cases cannot be told apart.
            return productionSymbol;
        }

        /// <summary>
        /// Collects UntillNext syntax items from node, first from an attribute of that name and
        /// then from child elements of that name. At most one UntillNextSyntax survives, because
        /// each later find overwrites the earlier one at the same index. Children are read after
        /// attributes, so a child element wins over an attribute. The list returned is never null
        /// and is empty when nothing matches.
        /// </summary>
        internal static List<ISyntax> GetSyntaxSymbols(XmlNode node)
        {
            List<ISyntax> syntaxs = new List<ISyntax>();
            // XmlNode.Attributes is null for node kinds other than elements, hence the second
            // check before the attribute loop.
            if (node != null
                && node.Attributes != null)
            {
                foreach (XmlAttribute item in node.Attributes)
                {
                    if (item != null)
                    {
                        // XML forbids two attributes with the same name on one element, but this
                        // match ignores case. Duplicates therefore arise only from variants such
                        // as UntillNext and untillnext on the same element, and for those the
                        // replace logic below decides which value wins.
                        if (item.Name.ToLower() == SymbolEnums.UntillNext.ToString().ToLower())
                        {
                            // Replacing rather than appending keeps the list at a single
                            // UntillNext entry. The new item takes the list position of the first
                            // one found.
                            if (syntaxs.Exists(syntax => syntax is UntillNextSyntax))
                            {
                                int index = syntaxs.FindIndex(syntax => syntax is UntillNextSyntax);
                                syntaxs[index] = new UntillNextSyntax(item.Value);
                            }
                            else
                            {
                                // Attribute form: the constructor receives only the attribute's
                                // string value.
                                syntaxs.Add(new UntillNextSyntax(item.Value));
                            }
                        }
                    }
                }
            }
            // Child elements are read after the attribute pass, so any item built from them
            // replaces the attribute-built one.
            XmlNodeList childXmlNodes = node.ChildNodes;
            if (childXmlNodes != null)
            {
                foreach (XmlNode childNode in childXmlNodes)
                {
                    if (childNode != null)
                    {
                        if (childNode.Name.ToLower() == SymbolEnums.UntillNext.ToString().ToLower())
                        {
                            // Same single-entry rule as in the attribute pass. With several
                            // UntillNext child elements, the last one in document order is kept.
                            if (syntaxs.Exists(syntax => syntax is UntillNextSyntax))
                            {
                                int index = syntaxs.FindIndex(syntax => syntax is UntillNextSyntax);
                                syntaxs[index] = new UntillNextSyntax(childNode);
                            }
                            else
                            {
                                // Element form: the whole child node goes to the constructor
                                // rather than a single string value.
                                syntaxs.Add(new UntillNextSyntax(childNode));
                            }
                        }
                    }
                }
            }
            // OrderBy is a stable sort, so items with equal OrderIndex keep the order in which
            // they were found. ToList builds a new list, which replaces the local one.
            syntaxs = syntaxs.OrderBy(il => il.OrderIndex).ToList();
            return syntaxs;
        }

        /// <summary>
        /// Builds the semantic items for node from its attributes only; child elements are not
        /// read. Contains and Condition append one item per matching attribute. Ignore and Index
        /// keep one item holding the last value seen. Removed keeps the first item it finds. With
        /// addRemoved set, a RemovedSymantic with value true is placed first, so any Removed
        /// attribute on the node is then ignored.
        /// </summary>
        internal static List<ISymantic> GetSymantics(XmlNode node, bool addRemoved = false)
        {
            List<ISymantic> symantics = new List<ISymantic>();
            // This is added before the attribute pass so that the keep-first Removed check below
            // already sees it.
            if (addRemoved)
                symantics.Add(new RemovedSymantic("true"));
            if (node.Attributes != null)
            {
                foreach (XmlAttribute item in node.Attributes)
                {
                    if (item != null)
                    {
                        // Contains is never deduplicated. Case variants such as Contains and
                        // contains on one element each add their own ContainsSymantic.
                        if (item.Name.ToLower() == SymbolEnums.Contains.ToString().ToLower())
                        {
							symantics.Add(new ContainsSymantic(item.Value));
						}
                        else if (item.Name.ToLower() == SymbolEnums.Ignore.ToString().ToLower())
                        {
                            // Replacement happens in place, so with variants such as Ignore and
                            // IGNORE on one element the later attribute in document order wins.
                            // The item still sits where the first one was added.
                            if (symantics.Exists(symantic => symantic is IgnoreSymantic))
                            {
                                int index = symantics.FindIndex(symantic => symantic is IgnoreSymantic);
                                symantics[index] = new IgnoreSymantic(item.Value);
                            }
                            else
                            {
                                symantics.Add(new IgnoreSymantic(item.Value));
                            }
                        }
                        else if (item.Name.ToLower() == SymbolEnums.Condition.ToString().ToLower())
                        {
                            // Condition is appended each time, unlike Ignore and Index, so several
                            // conditions can coexist.
                            symantics.Add(new ConditionSymantic(item.Value));
                        }
                        else if (item.Name.ToLower() == SymbolEnums.Index.ToString().ToLower())
                        {
                            // Index follows the same replace-in-place rule as Ignore: one
                            // IndexSymantic at most, holding the last value read.
                            if (symantics.Exists(symantic => symantic is IndexSymantic))
                            {
                                int index = symantics.FindIndex(symantic => symantic is IndexSymantic);
                                symantics[index] = new IndexSymantic(item.Value);
                            }
                            else
                            {
                                symantics.Add(new IndexSymantic(item.Value));
                            }
                        }
                        else if (item.Name.ToLower() == SymbolEnums.Removed.ToString().ToLower())
                        {
                            // Removed keeps the first item, unlike Ignore and Index. An existing
                            // RemovedSymantic, including the one added for addRemoved, is never
                            // overwritten. Example: with addRemoved true and removed="false" on
                            // the node, the list still holds only the true item.
                            if (!symantics.Exists(symantic => symantic is RemovedSymantic))
                            {
                                symantics.Add(new RemovedSymantic(item.Value));
                            }
                        }
                    }
                }
            }

            // The list is sorted by OrderIndex with a stable sort. The order of items with equal
            // index therefore depends on the order of the attributes and on the addRemoved item
            // placed first.
            symantics = symantics.OrderBy(il => il.OrderIndex).ToList();
            return symantics;
        }

        /// <summary>
        /// Builds intermediate-language items from node's attributes, then from its child elements.
        /// Among attributes, WiType, Property, LinkType, Start and End each keep one item holding
        /// the last value, while UseContent appends. Child Property, UseContent and SubParagraph
        /// elements always append, so a node can give several property items: one from an attribute
        /// plus one per child element. When node or its Attributes is null, children are not read
        /// either and the list comes back empty.
        /// </summary>
        internal static List<IIntermediateLang> GetIntermediateLangs(XmlNode node, string parentXPath)
        {
            List<IIntermediateLang> intermediateLangs = new List<IIntermediateLang>();
            if (node != null
                && node.Attributes != null)
            {
                foreach (XmlAttribute item in node.Attributes)
                {
                    if (item != null)
                    {
                        if (item.Name.ToLower() == SymbolEnums.WiType.ToString().ToLower())
                        {
                            // WiType keeps a single item. A case variant read later replaces the
                            // earlier one at its original position.
                            if (intermediateLangs.Exists(il => il is WITypeIntermediateLang))
                            {
                                int index = intermediateLangs.FindIndex(il => il is WITypeIntermediateLang);
                                intermediateLangs[index] = new WITypeIntermediateLang(item.Value);
                            }
                            else
                            {
                                intermediateLangs.Add(new WITypeIntermediateLang(item.Value));
                            }
                        }
                        else if (item.Name.ToLower() == SymbolEnums.Property.ToString().ToLower())
                        {
                            // PropertyType is looked up by a separate scan of all attributes, so
                            // it pairs with Property whatever order the two attributes come in,
                            // and it stays empty when absent. Example: property="X"
                            // propertytype="Y" gives a PropertyIntermediateLang of X and Y, while
                            // property="X" alone gives X with an empty type.
                            string propertyType = string.Empty;
                            if (node.Attributes != null)
                            {
                                foreach (XmlAttribute childitem in node.Attributes)
                                {
                                    if (childitem != null)
                                    {
                                        // The break means the first matching PropertyType
                                        // attribute wins. The outer loop has no PropertyType
                                        // branch, so that attribute adds no item of its own.
                                        if (childitem.Name.ToLower() == SymbolEnums.PropertyType.ToString().ToLower())
                                        {
                                            propertyType = childitem.Value;
                                            break;
                                        }
                                    }
                                }
                            }
                            // Only the attribute pass reaches this replace logic, so a Property
                            // attribute never overwrites a property item built from a child
                            // element.
                            if (intermediateLangs.Exists(il => il is PropertyIntermediateLang))
                            {
                                int index = intermediateLangs.FindIndex(il => il is PropertyIntermediateLang);
                                intermediateLangs[index] = new PropertyIntermediateLang(item.Value, propertyType);
                            }
                            else
                            {
                                intermediateLangs.Add(new PropertyIntermediateLang(item.Value, propertyType));
                            }
                        }
                        else if (item.Name.ToLower() == SymbolEnums.UseContent.ToString().ToLower())
                        {
                            // UseContent attributes are appended, not replaced, so case variants
                            // each add an item.
                            intermediateLangs.Add(new UseContentIntermediateLang(item.Value));
                        }
                        else if (item.Name.ToLower() == SymbolEnums.LinkType.ToString().ToLower())
                        {
                            // LinkType, Start and End below follow the same single-item,
                            // last-value-wins rule as WiType.
                            if (intermediateLangs.Exists(il => il is LinkTypeIntermediateLang))
                            {
                                int index = intermediateLangs.FindIndex(il => il is LinkTypeIntermediateLang);
                                intermediateLangs[index] = new LinkTypeIntermediateLang(item.Value);
                            }
                            else
                            {
                                intermediateLangs.Add(new LinkTypeIntermediateLang(item.Value));
                            }
                        }
                        else if (item.Name.ToLower() == SymbolEnums.Start.ToString().ToLower())
                        {
                            if (intermediateLangs.Exists(il => il is StartIntermediateLang))
                            {
                                int index = intermediateLangs.FindIndex(il => il is StartIntermediateLang);
                                intermediateLangs[index] = new StartIntermediateLang(item.Value);
                            }
                            else
                            {
                                intermediateLangs.Add(new StartIntermediateLang(item.Value));
                            }
                        }
                        else if (item.Name.ToLower() == SymbolEnums.End.ToString().ToLower())
                        {
                            if (intermediateLangs.Exists(il => il is EndIntermediateLang))
                            {
                                int index = intermediateLangs.FindIndex(il => il is EndIntermediateLang);
                                intermediateLangs[index] = new EndIntermediateLang(item.Value);
                            }
                            else
                            {
                                intermediateLangs.Add(new EndIntermediateLang(item.Value));
                            }
                        }
                    }
                }
                // Child elements are read inside the attributes check and after the attribute
                // pass. Every match here appends, so the replacements above only ever apply to
                // attribute-built items.
                XmlNodeList childNodes = node.ChildNodes;
                if (childNodes != null)
                {
                    foreach (XmlNode childNode in childNodes)
                    {
                        if (childNode != null)
                        {
                            if (childNode.Name.ToLower() == SymbolEnums.Property.ToString().ToLower())
                            {
                                // The element form receives the whole child node. No PropertyType
                                // value from node's own attributes is paired with it.
                                intermediateLangs.Add(new PropertyIntermediateLang(childNode));
                            }
                            else if (childNode.Name.ToLower() == SymbolEnums.UseContent.ToString().ToLower())
                            {
                                intermediateLangs.Add(new UseContentIntermediateLang(childNode));
                            }
                            else if (childNode.Name.ToLower() == SymbolEnums.SubParagraph.ToString().ToLower())
                            {
                                // SubParagraph can come only from a child element; the attribute
                                // loop has no SubParagraph branch.
                                intermediateLangs.Add(new SubParagraphIntermediateLang(childNode));
                            }
                        }
                    }
                }
            }
            // The sort key here is the lowercase orderIndex, unlike OrderIndex in the other two
            // lists. The sort is stable, so items with equal keys keep the
            // attributes-then-children order.
            intermediateLangs = intermediateLangs.OrderBy(il => il.orderIndex).ToList();
            return intermediateLangs;
        }

        /// <summary>
        /// Returns heading production rules for the levels from the first level whose name does not
        /// occur in parentXPath through Heading9. Example: /Headings/Heading1/Heading2 lowers to
        /// text that contains heading1 and heading2 but not heading3, so levels 3 to 9 are used.
        /// parentXPath must not be null, since ToLower is called on it.
        /// </summary>
        internal static List<ProductionRules> GetHeadingsProductionRuleList(XmlNode node, string parentXPath, bool isRecursive)
        {
            // The start and end markers bracket the build in the debug log. If an exception is
            // thrown in between, only the start marker is written.
            DebugLogger.LogDebug("WordImportFactory.GetHeadingsProductionRuleList:Start");
            List<ProductionRules> productionRules = new List<ProductionRules>();
            ProductionRules pRule = null;
            // Recursive mode puts all chosen levels into one rule and then expands that rule
            // through CommonUtility.GetAllCombinations.
            if (isRecursive)
            {
                // The test is a plain substring search on the lowercased path, so only the first
                // missing level matters. A path naming heading1 and heading3 but not heading2
                // still starts at level 2, and Heading3 is included again.
                if (!parentXPath.ToLower().Contains(SymbolEnums.Heading1.ToString().ToLower()))
                {
                    // Every symbol is built from the same node and parentXPath; only the heading
                    // level differs between them.
                    var h1psymbol = new Heading1ProductionSymbol(node, parentXPath);
                    var h2psymbol = new Heading2ProductionSymbol(node, parentXPath);
                    var h3psymbol = new Heading3ProductionSymbol(node, parentXPath);
                    var h4psymbol = new Heading4ProductionSymbol(node, parentXPath);
                    var h5psymbol = new Heading5ProductionSymbol(node, parentXPath);
                    var h6psymbol = new Heading6ProductionSymbol(node, parentXPath);
                    var h7psymbol = new Heading7ProductionSymbol(node, parentXPath);
                    var h8psymbol = new Heading8ProductionSymbol(node, parentXPath);
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);
                    // The collection initializer adds the symbols to the rule in ascending level
                    // order.
                    pRule = new ProductionRules()
                    {
                        h1psymbol,
                        h2psymbol,
                        h3psymbol,
                        h4psymbol,
                        h5psymbol,
                        h6psymbol,
                        h7psymbol,
                        h8psymbol,
                        h9psymbol
                    };
                }
                else if (!parentXPath.ToLower().Contains(SymbolEnums.Heading2.ToString().ToLower()))
                {
                    var h2psymbol = new Heading2ProductionSymbol(node, parentXPath);
                    var h3psymbol = new Heading3ProductionSymbol(node, parentXPath);
                    var h4psymbol = new Heading4ProductionSymbol(node, parentXPath);
                    var h5psymbol = new Heading5ProductionSymbol(node, parentXPath);
                    var h6psymbol = new Heading6ProductionSymbol(node, parentXPath);
                    var h7psymbol = new Heading7ProductionSymbol(node, parentXPath);
                    var h8psymbol = new Heading8ProductionSymbol(node, parentXPath);
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);

                    pRule = new ProductionRules()
                    {
                        h2psymbol,
                        h3psymbol,
                        h4psymbol,
                        h5psymbol,
                        h6psymbol,
                        h7psymbol,
                        h8psymbol,
                        h9psymbol
                    };
                }
                else if (!parentXPath.ToLower().Contains(SymbolEnums.Heading3.ToString().ToLower()))
                {
                    var h3psymbol = new Heading3ProductionSymbol(node, parentXPath);
                    var h4psymbol = new Heading4ProductionSymbol(node, parentXPath);
                    var h5psymbol = new Heading5ProductionSymbol(node, parentXPath);
                    var h6psymbol = new Heading6ProductionSymbol(node, parentXPath);
                    var h7psymbol = new Heading7ProductionSymbol(node, parentXPath);
                    var h8psymbol = new Heading8ProductionSymbol(node, parentXPath);
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);

                    pRule = new ProductionRules()
                    {
                        h3psymbol,
                        h4psymbol,
                        h5psymbol,
                        h6psymbol,
                        h7psymbol,
                        h8psymbol,
                        h9psymbol
                    };
                }
                else if (!parentXPath.ToLower().Contains(SymbolEnums.Heading4.ToString().ToLower()))
                {
                    var h4psymbol = new Heading4ProductionSymbol(node, parentXPath);
                    var h5psymbol = new Heading5ProductionSymbol(node, parentXPath);
                    var h6psymbol = new Heading6ProductionSymbol(node, parentXPath);
                    var h7psymbol = new Heading7ProductionSymbol(node, parentXPath);
                    var h8psymbol = new Heading8ProductionSymbol(node, parentXPath);
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);

                    pRule = new ProductionRules()
                    {
                        h4psymbol,
                        h5psymbol,
                        h6psymbol,
                        h7psymbol,
                        h8psymbol,
                        h9psymbol
                    };
                }
                else if (!parentXPath.ToLower().Contains(SymbolEnums.Heading5.ToString().ToLower()))
                {
                    var h5psymbol = new Heading5ProductionSymbol(node, parentXPath);
                    var h6psymbol = new Heading6ProductionSymbol(node, parentXPath);
                    var h7psymbol = new Heading7ProductionSymbol(node, parentXPath);
                    var h8psymbol = new Heading8ProductionSymbol(node, parentXPath);
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);

                    pRule = new ProductionRules()
                    {
                        h5psymbol,
                        h6psymbol,
                        h7psymbol,
                        h8psymbol,
                        h9psymbol
                    };
                }
                else if (!parentXPath.ToLower().Contains(SymbolEnums.Heading6.ToString().ToLower()))
                {
                    var h6psymbol = new Heading6ProductionSymbol(node, parentXPath);
                    var h7psymbol = new Heading7ProductionSymbol(node, parentXPath);
                    var h8psymbol = new Heading8ProductionSymbol(node, parentXPath);
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);

                    pRule = new ProductionRules()
                    {
                        h6psymbol,
                        h7psymbol,
                        h8psymbol,
                        h9psymbol
                    };
                }
                else if (!parentXPath.ToLower().Contains(SymbolEnums.Heading7.ToString().ToLower()))
                {
                    var h7psymbol = new Heading7ProductionSymbol(node, parentXPath);
                    var h8psymbol = new Heading8ProductionSymbol(node, parentXPath);
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);

                    pRule = new ProductionRules()
                    {
                        h7psymbol,
                        h8psymbol,
                        h9psymbol
                    };
                }
                else if (!parentXPath.ToLower().Contains(SymbolEnums.Heading8.ToString().ToLower()))
                {
                    var h8psymbol = new Heading8ProductionSymbol(node, parentXPath);
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);

                    pRule = new ProductionRules()
                    {
                        h8psymbol,
                        h9psymbol
                    };
                }
                else if (!parentXPath.ToLower().Contains(SymbolEnums.Heading9.ToString().ToLower()))
                {
                    // This branch is reached only when heading1 through heading8 all occur in the
                    // lowercased path.
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);

                    pRule = new ProductionRules()
                    {
                        h9psymbol
                    };
                }

                // pRule holds the chosen levels. Each item the combination helper returns becomes
                // the content of its own new ProductionRules in the result.
                var combinations = CommonUtility.GetAllCombinations(pRule);
                foreach (var combination in combinations)
                {
                    productionRules.Add(new ProductionRules(combination));
                }
            }
            else
            {
                // Non-recursive mode uses the same level selection but gives each level its own
                // one-symbol rule. Example: the path /Headings lowers to text that contains
                // headings but not heading1, so nine rules, Heading1 through Heading9, are
                // returned.
                if (!parentXPath.ToLower().Contains(SymbolEnums.Heading1.ToString().ToLower()))
                {
                    var h1psymbol = new Heading1ProductionSymbol(node, parentXPath);
                    var h2psymbol = new Heading2ProductionSymbol(node, parentXPath);
                    var h3psymbol = new Heading3ProductionSymbol(node, parentXPath);
                    var h4psymbol = new Heading4ProductionSymbol(node, parentXPath);
                    var h5psymbol = new Heading5ProductionSymbol(node, parentXPath);
                    var h6psymbol = new Heading6ProductionSymbol(node, parentXPath);
                    var h7psymbol = new Heading7ProductionSymbol(node, parentXPath);
                    var h8psymbol = new Heading8ProductionSymbol(node, parentXPath);
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);
                    // The rules are added in ascending level order, and the returned list keeps
                    // that order.
                    productionRules.Add(new ProductionRules() { h1psymbol });
                    productionRules.Add(new ProductionRules() { h2psymbol });
                    productionRules.Add(new ProductionRules() { h3psymbol });
                    productionRules.Add(new ProductionRules() { h4psymbol });
                    productionRules.Add(new ProductionRules() { h5psymbol });
                    productionRules.Add(new ProductionRules() { h6psymbol });
                    productionRules.Add(new ProductionRules() { h7psymbol });
                    productionRules.Add(new ProductionRules() { h8psymbol });
                    productionRules.Add(new ProductionRules() { h9psymbol });
                }
                else if (!parentXPath.ToLower().Contains(SymbolEnums.Heading2.ToString().ToLower()))
                {
                    var h2psymbol = new Heading2ProductionSymbol(node, parentXPath);
                    var h3psymbol = new Heading3ProductionSymbol(node, parentXPath);
                    var h4psymbol = new Heading4ProductionSymbol(node, parentXPath);
                    var h5psymbol = new Heading5ProductionSymbol(node, parentXPath);
                    var h6psymbol = new Heading6ProductionSymbol(node, parentXPath);
                    var h7psymbol = new Heading7ProductionSymbol(node, parentXPath);
                    var h8psymbol = new Heading8ProductionSymbol(node, parentXPath);
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);
                    productionRules.Add(new ProductionRules() { h2psymbol });
                    productionRules.Add(new ProductionRules() { h3psymbol });
                    productionRules.Add(new ProductionRules() { h4psymbol });
                    productionRules.Add(new ProductionRules() { h5psymbol });
                    productionRules.Add(new ProductionRules() { h6psymbol });
                    productionRules.Add(new ProductionRules() { h7psymbol });
                    productionRules.Add(new ProductionRules() { h8psymbol });
                    productionRules.Add(new ProductionRules() { h9psymbol });
                }
                else if (!parentXPath.ToLower().Contains(SymbolEnums.Heading3.ToString().ToLower()))
                {
                    var h3psymbol = new Heading3ProductionSymbol(node, parentXPath);
                    var h4psymbol = new Heading4ProductionSymbol(node, parentXPath);
                    var h5psymbol = new Heading5ProductionSymbol(node, parentXPath);
                    var h6psymbol = new Heading6ProductionSymbol(node, parentXPath);
                    var h7psymbol = new Heading7ProductionSymbol(node, parentXPath);
                    var h8psymbol = new Heading8ProductionSymbol(node, parentXPath);
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);
                    productionRules.Add(new ProductionRules() { h3psymbol });
                    productionRules.Add(new ProductionRules() { h4psymbol });
                    productionRules.Add(new ProductionRules() { h5psymbol });
                    productionRules.Add(new ProductionRules() { h6psymbol });
                    productionRules.Add(new ProductionRules() { h7psymbol });
                    productionRules.Add(new ProductionRules() { h8psymbol });
                    productionRules.Add(new ProductionRules() { h9psymbol });
                }
                else if (!parentXPath.ToLower().Contains(SymbolEnums.Heading4.ToString().ToLower()))
                {
                    var h4psymbol = new Heading4ProductionSymbol(node, parentXPath);
                    var h5psymbol = new Heading5ProductionSymbol(node, parentXPath);
                    var h6psymbol = new Heading6ProductionSymbol(node, parentXPath);
                    var h7psymbol = new Heading7ProductionSymbol(node, parentXPath);
                    var h8psymbol = new Heading8ProductionSymbol(node, parentXPath);
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);
                    productionRules.Add(new ProductionRules() { h4psymbol });
                    productionRules.Add(new ProductionRules() { h5psymbol });
                    productionRules.Add(new ProductionRules() { h6psymbol });
                    productionRules.Add(new ProductionRules() { h7psymbol });
                    productionRules.Add(new ProductionRules() { h8psymbol });
                    productionRules.Add(new ProductionRules() { h9psymbol });
                }
                else if (!parentXPath.ToLower().Contains(SymbolEnums.Heading5.ToString().ToLower()))
                {
                    var h5psymbol = new Heading5ProductionSymbol(node, parentXPath);
                    var h6psymbol = new Heading6ProductionSymbol(node, parentXPath);
                    var h7psymbol = new Heading7ProductionSymbol(node, parentXPath);
                    var h8psymbol = new Heading8ProductionSymbol(node, parentXPath);
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);
                    productionRules.Add(new ProductionRules() { h5psymbol });
                    productionRules.Add(new ProductionRules() { h6psymbol });
                    productionRules.Add(new ProductionRules() { h7psymbol });
                    productionRules.Add(new ProductionRules() { h8psymbol });
                    productionRules.Add(new ProductionRules() { h9psymbol });
                }
                else if (!parentXPath.ToLower().Contains(SymbolEnums.Heading6.ToString().ToLower()))
                {
                    var h6psymbol = new Heading6ProductionSymbol(node, parentXPath);
                    var h7psymbol = new Heading7ProductionSymbol(node, parentXPath);
                    var h8psymbol = new Heading8ProductionSymbol(node, parentXPath);
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);
                    productionRules.Add(new ProductionRules() { h6psymbol });
                    productionRules.Add(new ProductionRules() { h7psymbol });
                    productionRules.Add(new ProductionRules() { h8psymbol });
                    productionRules.Add(new ProductionRules() { h9psymbol });
                }
                else if (!parentXPath.ToLower().Contains(SymbolEnums.Heading7.ToString().ToLower()))
                {
                    var h7psymbol = new Heading7ProductionSymbol(node, parentXPath);
                    var h8psymbol = new Heading8ProductionSymbol(node, parentXPath);
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);
                    productionRules.Add(new ProductionRules() { h7psymbol });
                    productionRules.Add(new ProductionRules() { h8psymbol });
                    productionRules.Add(new ProductionRules() { h9psymbol });
                }
                else if (!parentXPath.ToLower().Contains(SymbolEnums.Heading8.ToString().ToLower()))
                {
                    var h8psymbol = new Heading8ProductionSymbol(node, parentXPath);
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);
                    productionRules.Add(new ProductionRules() { h8psymbol });
                    productionRules.Add(new ProductionRules() { h9psymbol });
                }
                else if (!parentXPath.ToLower().Contains(SymbolEnums.Heading9.ToString().ToLower()))
                {
                    // This branch is reached only when heading1 through heading8 all occur in the
                    // path, and it yields a single Heading9 rule.
                    var h9psymbol = new Heading9ProductionSymbol(node, parentXPath);
                    productionRules.Add(new ProductionRules() { h9psymbol });
                }
            }
            // In non-recursive mode, a path naming all nine levels matches no branch and leaves
            // the returned list empty.
            DebugLogger.LogDebug("WordImportFactory.GetHeadingsProductionRuleList:End");
            return productionRules;
        }
        #endregion
    }
}
