/*
 * An ordered chain of production symbols that answers questions about the chain as a whole. The
 * hierarchy and the id path walk every element in order. The syntax, semantic and
 * intermediate-language lists come from the last element only. Contains and IsSame compare two
 * chains position by position by Id.
 */
using System.Collections.Generic;
using System.Linq;

namespace torneTo.BAL
{
    internal class ProductionRules : List<IProductionSymbol>
    {
       
        #region Constructors

        public ProductionRules() { }
        public ProductionRules(IEnumerable<IProductionSymbol> collection) : base(collection) { }

        #endregion

        #region Properties

        /// <summary>
        /// Builds a new list of each symbol's Name in chain order on every read, so adding to the
        /// result does not change the chain.
        /// </summary>
        internal List<SymbolEnums> SymbolsHierarchy
        {
            get
            {
                var rules = new List<SymbolEnums>();
                foreach (var productionSymbol in this)
                {
                    rules.Add(productionSymbol.Name);
                }
                return rules;
            }
        }

        internal List<ISyntax> SyntaxSymbols
        {
            get
            {
                var syntaxes = new List<ISyntax>();
                // LastOrDefault gives null both for an empty chain and for a null last entry, and
                // either case returns the fresh empty list.
                var lastRule = this.LastOrDefault();
                if (lastRule != null)
                {
                    syntaxes = lastRule.SyntaxSymbols;
                }
                return syntaxes;
            }
        }

        internal List<ISymantic> SymanticSymbols
        {
            get
            {
                var syntaxes = new List<ISymantic>();
                // As with SyntaxSymbols, only the last rule is consulted, and an empty chain gives
                // an empty list.
                var lastRule = this.LastOrDefault();
                if (lastRule != null)
                {
                    syntaxes = lastRule.SymanticSymbols;
                }
                return syntaxes;
            }
        }

        internal List<IIntermediateLang> IntermediateLanguageSymbols
        {
            get
            {
                var syntaxes = new List<IIntermediateLang>();
                // As with SyntaxSymbols, only the last rule is consulted, and an empty chain gives
                // an empty list.
                var lastRule = this.LastOrDefault();
                if (lastRule != null)
                {
                    syntaxes = lastRule.IntermediateLangsSymbols;
                }
                return syntaxes;
            }
        }

        internal string ParentIdsXpath
        {
            get {
                // Null entries are skipped. Ids 3 then 7 give "//3/7", and an empty chain gives
                // "/".
                string parentXpath = "/";
                foreach (var productionSymbol in this)
                {
                    if (productionSymbol != null)
                    {
                        parentXpath += "/" + productionSymbol.Id;
                    }
                }
                return parentXpath;
            }
        }

        #endregion

        /// <summary>
        /// Checks that rules is a prefix of this chain. With this = [1,2,3], rules [1,2] gives true
        /// and [1,4] gives false. A null rules throws.
        /// </summary>
        internal bool Contains(ProductionRules rules)
        {
            // Stays false unless at least one non-null pair matches, so an empty rules, or pairs
            // that are all null, give false.
            var contain = false;
            if (rules.Count <= this.Count)
            {
                for (var i = 0; i < rules.Count; i++)
                {
                    var innerRule = rules[i];
                    var outerRule = this[i];
                    if (innerRule != null && outerRule != null)
                    {
                        if (innerRule.Id == outerRule.Id)
                        {
                            contain = true;
                        }
                        else
                        {
                            contain = false;
                            break;
                        }
                    }
                }
            }
            return contain;
        }

        /// <summary>
        /// Unlike Contains, a null rules returns false, and the counts must be equal. Two empty
        /// chains also give false.
        /// </summary>
        internal bool IsSame(ProductionRules rules)
        {
            var contain = false;
            if (rules != null && this.Count == rules.Count)
            {
                for (var i = 0; i < rules.Count; i++)
                {
                    var innerRule = rules[i];
                    var outerRule = this[i];
                    if (innerRule != null && outerRule != null)
                    {
                        if (innerRule.Id == outerRule.Id)
                        {
                            contain = true;
                        }
                        else
                        {
                            contain = false;
                            break;
                        }
                    }
                }
            }
            return contain;
        }
    }
}
