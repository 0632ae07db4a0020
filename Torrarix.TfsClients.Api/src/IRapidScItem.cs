namespace Torrarix.TfsClients.Api
{
     /// <summary>
     /// Rapid SC Item
     /// </summary>
    public interface IRapidScItem
    {
        /// <summary>
        /// Path of the item
        /// </summary>
        string Path { get; }

        /// <summary>
        /// IRapidScItem
        /// </summary>
        bool IsFolder { get; }

        /// <summary>
        /// Url of the Item
        /// </summary>
        string Url { get; }
        
        
    }
}
