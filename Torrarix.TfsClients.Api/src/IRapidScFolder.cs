using Torrarix.TfsClients.Api;
namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Rapid SC Folder
    /// </summary>
    public interface IRapidScFolder : IRapidScItem
    {
        /// <summary>
        /// IRapidScFile files
        /// </summary>
        IRapidScFile[] Files { get; }

        /// <summary>
        /// IRapidScFolder folder
        /// </summary>
        IRapidScFolder[] Folders { get; }

    }


    
}
