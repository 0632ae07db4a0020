/*
 * Defines syntax symbols that inspect a token block against a production rule and update the
 * caller's syntax state. They also expose any intermediate-language symbols they contain.
 */
using System.Collections.Generic;

namespace torneTo.BAL
{
    internal interface ISyntax : ISymbolBase
    {
        int OrderIndex { get; }

        SyntaxInfo SyntaxInfo { get; }

        AttributeValueInfo AttributeValueInfo { get; }

        List<AttributeInfo> AttributeInfos { get; }

        bool IsTag { get; }

        bool ContainsILSymbol { get; }

        /// <summary>
        /// Results come back through currentSyntaxInfo by reference, so callers must pass a
        /// variable holding the state built so far.
        /// </summary>
        void CheckSyntaxInfo(TokenBlock tokenBlock, ProductionRules productionRule, ref SyntaxInfo currentSyntaxInfo);

        List<IIntermediateLang> GetIntermediateLangs();
    }

}
