/*
 * Marks up the word-level changes between two HTML fragments. The Tokens regex splits both texts
 * into tags, whitespace runs and word runs, and DiffPlex compares those token lists.
 * getCompareString walks the diff blocks, copying unchanged tokens from the old text and handing
 * each block's deleted and inserted tokens to Append. Append gathers consecutive non-tag tokens,
 * and Flush wraps each gathered run in one del or ins element, so a tag always ends a run and
 * never lands inside the wrapper.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DiffPlex;
using DiffPlex.Chunkers;

namespace SFUtility
{
    /// <summary>
    /// Word-level difference of two HTML fragments: the result is the new fragment with removed
    /// words in &lt;del&gt; and added words in &lt;ins&gt;. Tags are compared as single tokens; removed
    /// tags are dropped, added ones kept.
    /// </summary>
    public class HtmlDiff
    {
        /// <summary>
        /// Alternatives are tried in order: a whole tag, a whitespace run, then a run of other
        /// characters up to the next '&lt;' or whitespace; "&lt;b&gt;Hi there&lt;/b&gt;" becomes
        /// "&lt;b&gt;", "Hi", " ", "there", "&lt;/b&gt;".
        /// </summary>
        private static readonly Regex Tokens = new Regex(@"<[^>]*>|\s+|[^<\s]+", RegexOptions.Compiled);
        private readonly string mOld;
        private readonly string mNew;

        public HtmlDiff(string oldText, string newText)
        {
            mOld = oldText ?? string.Empty;
            mNew = newText ?? string.Empty;
        }

        public string getCompareString()
        {
            var chunker = new CustomFunctionChunker(s => Tokens.Matches(s).Cast<Match>().Select(m => m.Value).ToArray());
            // The two false flags keep whitespace and case significant, so a changed space or
            // capital letter counts as a change.
            var diff = Differ.Instance.CreateDiffs(mOld, mNew, false, false, chunker);
            var result = new StringBuilder();
            // Index of the next old token not yet written; unchanged tokens are equal in both
            // texts, so copying them from the old side is enough.
            int a = 0;
            foreach (var block in diff.DiffBlocks)
            {
                for (; a < block.DeleteStartA; a++) result.Append(diff.PiecesOld[a]);
                Append(result, diff.PiecesOld, block.DeleteStartA, block.DeleteCountA, "del", false);
                Append(result, diff.PiecesNew, block.InsertStartB, block.InsertCountB, "ins", true);
                // Skips over the deleted tokens, which were already written inside del above.
                a = block.DeleteStartA + block.DeleteCountA;
            }
            // Copies the unchanged tokens after the last block.
            for (; a < diff.PiecesOld.Count; a++) result.Append(diff.PiecesOld[a]);
            return result.ToString();
        }

        private static void Append(StringBuilder result, System.Collections.Generic.IReadOnlyList<string> pieces, int start, int count, string tag, bool keepTags)
        {
            var words = new StringBuilder();
            for (int i = start; i < start + count; i++)
            {
                string piece = pieces[i];
                if (piece.StartsWith("<"))
                {
                    Flush(result, words, tag);
                    if (keepTags) result.Append(piece);
                }
                else
                {
                    words.Append(piece);
                }
            }
            Flush(result, words, tag);
        }

        private static void Flush(StringBuilder result, StringBuilder words, string tag)
        {
            if (words.Length == 0) return;
            // A run of only whitespace is written bare, so a lone changed space produces no del or
            // ins element.
            if (words.ToString().Trim().Length == 0) result.Append(words);
            else result.Append('<').Append(tag).Append('>').Append(words).Append("</").Append(tag).Append('>');
            words.Clear();
        }
    }
}
