/*
 * Whether combinatoric generation allows repeats; WithoutRepetition is the default 0.
 */
namespace Facet.Combinatorics
{
    public enum GenerateOption
    {
        WithoutRepetition,
        WithRepetition,
    }
}
