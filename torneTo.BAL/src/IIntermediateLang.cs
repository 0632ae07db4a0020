/*
 * Defines symbols that turn parse tree items into intermediate-language objects, using
 * caller-supplied variables. They also resolve clashes between an old and a new work item property
 * value for the same item.
 */
using torneTo.Web.Common;
using System.Collections.Generic;

namespace torneTo.BAL
{
    internal interface IIntermediateLang : ISymbolBase
    {
        bool IsTag { get; }

        bool IsAttribute { get; }

        List<SymbolEnums> AllowedTags { get; }

        AttributeValueInfo ValueInfo { get; }

        List<AttributeInfo> AttributeInfos { get; }

        int orderIndex { get; }

        /// <summary>
        /// The variables map passes string name/value pairs into the generation step; the result is
        /// reported as an OperationResult rather than thrown.
        /// </summary>
        OperationResult GenerateILObject(WordParseTreeItem paresTreeItem, Dictionary<string, string> variables);

        OperationResult ResolveConflict(WordParseTreeItem paresTreeItem, WorkItemPropertyMetaInfo oldProperty, WorkItemPropertyMetaInfo newProperty);
    }
}
