/*
 * Recursion depth choices: none, one level down, or the full tree.
 */
namespace Torrarix.TfsClients.Api
{
	public enum SCRecursionType
	{
		None,
		OneLevel,
		Full,
	}
}
