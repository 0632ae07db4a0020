using System.Collections.Generic;

namespace torneTo.BAL
{
    /// <summary>
    /// Marks the token classes of headings (HeadingToken and the Heading1..9 tokens).
    /// </summary>
    internal interface IHeadingToken
    {
    }

    /// <summary>
    /// What the tokenizer returns: the marked document as HTML and the tokens read from it.
    /// </summary>
    internal class TokenMetaInfo
    {
        public string Html { get; set; }

        public List<IToken> TokenCollection { get; set; }
    }

    /// <summary>
    /// Order in which intermediate-language entries are applied (see IIntermediateLang.orderIndex):
    /// work item type first, then start value, properties (2), use-content, end (4), sub-paragraph
    /// and link type (6).
    /// </summary>
    internal enum IndexEnum
    {
        Type = 0,
        Value = 1,
        UseContentTag = 3,
        SubParagraphTag = 5
    }
}
