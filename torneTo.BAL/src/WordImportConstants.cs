/*
 * Keeps the literal texts that word-import rules use for equality operators and attribute names.
 */
namespace torneTo.BAL
{
    internal static class WordImportConstants
    {
        internal const string WORDIMPORT_CONDITION_EQUAL_TEXT = "==";

        internal const string WORDIMPORT_CONDITION_NOT_EQUAL_TEXT = "!=";

        /// <summary>
        /// Holds the same text as the usecontent startswith constant. The two stay separate names
        /// for semantic and intermediate-language attributes.
        /// </summary>
        internal const string SYMANTIC_ATT_STARTSWITH_IDENTIFIER = "startswith";

        internal const string IL_ATT_USECONTENT_IDENTIFIER = "usecontent";

        internal const string IL_ATT_USECONTENT_STARTSWITH_IDENTIFIER = "startswith";

        internal const string IL_ATT_USECONTENT_VALUE_IDENTIFIER = "value";
    }
}
