/*
 * Wraps a FileContentMetadata behind the metadata interface, with each property forwarding to the
 * same field of the wrapped object. Nothing is copied at construction, so values are read from the
 * wrapped object at the time each property is called.
 */
using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.SourceControl.WebApi;

namespace Integration.TFS.TFS2017.Implementation.RapidSc
{
    public class RapidScFileContentMetaData : IRapidScFileContentMetaData
    {

        /// <summary>
        /// Set once in the constructor and never replaced; a null value here makes every property
        /// throw on access.
        /// </summary>
        FileContentMetadata mFileContentMetaData;

        /// <summary>
        /// Internal, so code outside this assembly cannot create one directly and must get it
        /// through a method such as GitRapidScFile.ContentMetaData.
        /// </summary>
        internal RapidScFileContentMetaData(FileContentMetadata fileContentMetaData)
        {
            mFileContentMetaData = fileContentMetaData;
        }

        public string ContentType
        {
            get
            {
                return mFileContentMetaData.ContentType;
            }
        }

        public string Extension
        {
            get
            {
                return mFileContentMetaData.Extension;
            }
        }
        public bool IsBinary
        {
            get
            {
                return mFileContentMetaData.IsBinary;
            }
        }

        public string FileName
        {
            get
            {
                return mFileContentMetaData.FileName;
            }
        }

        public bool IsImage
        {
            get
            {
                return mFileContentMetaData.IsImage;
            }
        }
    }
}
