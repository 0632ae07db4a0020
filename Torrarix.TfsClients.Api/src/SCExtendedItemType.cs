/*
 * Item kinds in source control: a file, a folder, or any kind.
 */
namespace Torrarix.TfsClients.Api
{
	public enum SCExtendedItemType
	{
		Any,
		File,
		Folder,
	}
}
