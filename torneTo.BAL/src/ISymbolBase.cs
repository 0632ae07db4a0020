/*
 * Defines the name, value and allowed children shared by every symbol kind.
 */
using System.Collections.Generic;

namespace torneTo.BAL
{
    internal interface ISymbolBase
    {
        SymbolEnums Name { get; }

        string Value { get; }

        List<SymbolEnums> AllowedChilds { get; }
    }
}
