/*
 * Defines production symbols that carry an Id, string attributes and allowed tags. Each groups its
 * semantic, intermediate-language and syntax symbols and yields production rules.
 */
using System.Collections.Generic;

namespace torneTo.BAL
{
    /// <summary>
    /// Extends ISymbolBase, so every production symbol also exposes Name, Value and AllowedChilds.
    /// </summary>
    internal interface IProductionSymbol : ISymbolBase
    {
        string Id { get; }

        bool IsTag { get; }

        bool IsAttribute { get; }

        Dictionary<string, string> Attributes { get; }

        List<SymbolEnums> AllowedTags { get; }

        List<ISymantic> SymanticSymbols { get; }

        List<IIntermediateLang> IntermediateLangsSymbols { get; }

        List<ISyntax> SyntaxSymbols { get; }

        List<ProductionRules> GeProductionSymbols();
    }
}
