/*
 * Declares production symbols that can be marked recursive.
 */
namespace torneTo.BAL
{
    internal interface IHeadingProductionSymbol : IProductionSymbol
    {
        bool IsRecursive { get; }
    }
}
