/*
 * Holds the enumerations shared by the word-import symbols: condition operators, syntax and
 * semantic outcomes, value kinds, symbol names and information markers.
 */
using System;

namespace torneTo.BAL
{
    /// <summary>
    /// Equal is 1 and NotEqual is 2, so the two bits can be combined.
    /// </summary>
    [Flags]
    internal enum OperatorEnum
    {
        None = 0,
        Equal = 1,
        NotEqual = 2
    }

    /// <summary>
    /// FollowParentRule is 1 and FollowSiblingRule is 2, so a value of 3 carries both.
    /// </summary>
    [Flags]
    internal enum SyntaxInfo
    {
        None = 0,
        FollowParentRule = 1,
        FollowSiblingRule = 2,
    }

    /// <summary>
    /// These values run in sequence rather than as single bits, so 3 equals Removed | Ignore.
    /// </summary>
    [Flags]
    internal enum SymanticInfo
    {
        Allowed = 0,
        Removed = 1,
        Ignore = 2,
        SelectRule = 3,
        NotSelectRule = 4,
        NotSet = 5,
        OverWriteSyntaxInfo = 6,
    }

    /// <summary>
    /// Object is Condition * 2, which is 8, keeping the non-zero members on separate bits.
    /// </summary>
    [Flags]
    internal enum SymbolValueType
    {
        Boolean = 0,
        String = 1,
        Integer = 2,
        Condition = 4,
        Object = Condition * 2
    }

    /// <summary>
    /// Declaration order fixes the numeric values, starting at Heading1 = 0.
    /// </summary>
    internal enum SymbolEnums
    {
        Heading1,
        Heading2,
        Heading3,
        Heading4,
        Heading5,
        Heading6,
        Heading7,
        Heading8,
        Heading9,
        Headings, // To capture using regular expression, property conditions etc.
        Paragraph,
        Table, // Table, List, Image, Database image
        Row,
        Cell,
        Recursive,
        UntillNext,
        Contains,
        Ignore,
        Condition,
        WiType,
        Property,
        UseContent,
        LinkType,
        Start,
        End,
        SubParagraph,
        PropertyType,
        Value,
        Name,
        Index,
        Unhandled,
        Removed,
        Information
    }

    internal enum InformationEnum
    {
        MultilineStart,
        MultilineEnd,
        RowStart,
        RowEnd
    }
}
