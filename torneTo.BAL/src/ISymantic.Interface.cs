/*
 * Defines semantic symbols that judge a parse tree item and return a SymanticInfo verdict, ordered
 * by OrderIndex.
 */
using System.Collections.Generic;

namespace torneTo.BAL
{
    internal interface ISymantic : ISymbolBase
    {
        bool IsTag { get; }

        bool IsAttribute { get; }

        List<SymbolEnums> AllowedTags { get; }

        AttributeValueInfo AttributeValueInfo { get; }

        SymanticInfo ApplySymantics(WordParseTreeItem parseTreeItem);

        int OrderIndex { get; }
    }
}
