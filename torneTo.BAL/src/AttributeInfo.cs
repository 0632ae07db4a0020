/*
 * Pairs an attribute's symbol name with the value rules that parse and check its text.
 */
namespace torneTo.BAL
{
    internal class AttributeInfo
    {
        internal AttributeValueInfo ValueInfo
        {
            get;
            set;
        }

        internal SymbolEnums Name
        {
            get;
            set;
        }
    }
}
