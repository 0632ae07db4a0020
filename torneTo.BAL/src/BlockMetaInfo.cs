/*
 * Holds one block's id, text value and symbol type, all freely settable.
 */
namespace torneTo.BAL
{
    internal class BlockMetaInfo
    {
        public string Id
        {
            set;
            get;
        }

        public string Value
        {
            set;
            get;
        }

        public SymbolEnums Type
        {
            set;
            get;
        }
    }
}
