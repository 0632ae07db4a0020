using Torrarix.TfsClients.Api;
namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Rapid SC File
    /// </summary>
    public interface IRapidScFile : IRapidScItem
    {
        /// <summary>
        /// ContentMetaData of the rapid file.
        /// </summary>
        IRapidScFileContentMetaData ContentMetaData { get; }

        /// <summary>
        /// File Content.
        /// </summary>
        string Content { get; }
    }
}
