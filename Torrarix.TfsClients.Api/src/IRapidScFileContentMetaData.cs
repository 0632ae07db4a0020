namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// RapidScFileContentMetaData
    /// </summary>
    public interface IRapidScFileContentMetaData
    {
        /// <summary>
        /// ContentType
        /// </summary>
        string ContentType { get; }

        /// <summary>
        /// Extension
        /// </summary>
        string Extension { get; }

        /// <summary>
        /// IsBinary
        /// </summary>
        bool IsBinary { get; }

        /// <summary>
        /// FileName
        /// </summary>
        string FileName { get; }    

        /// <summary>
        /// IsImage
        /// </summary>
        bool IsImage { get; }
    }
}
