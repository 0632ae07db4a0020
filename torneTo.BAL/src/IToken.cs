namespace torneTo.BAL
{
    /// <summary>
    /// This interface defines data structure for a token.
    /// </summary>
    internal interface IToken : ISymbolBase
    {
        string Id { get; }

        string HtmlValue { get; }

        int Index { get; set; }

        bool IsCollection { get; }

        bool IsSameType(IToken token);

    }
}
