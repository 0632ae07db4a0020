using System.IO;

namespace Torrarix.TfsClients.Api
{
    /// <summary>  
    ///   It Represents a file \ attachment downloaded from tfs 
    /// </summary>  


    public interface IDownloadedFile
    {
        /// <summary>
        /// FileName
        /// </summary>  
        string FileName
        { get;}

        /// <summary>  
        /// File data
        /// </summary>        
        Stream FileData { get;}

    }
}
