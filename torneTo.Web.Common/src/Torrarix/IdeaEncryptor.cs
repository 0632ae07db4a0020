namespace Torrarix.Idea.Encryptor
{
    using System;

    /// <summary>
    /// Stand-in for the maker's IDEA file encryptor, which BaseXmlReader uses only to read and write
    /// the program's own encrypted XML resources (the product features mapping). By the owner's rule
    /// no decoder of the program's hidden resources is written: every call refuses, so an encrypted
    /// file fails to load ("Decryption failed.") while plain XML files load as before.
    /// </summary>
    public class IdeaEncryptor
    {
        private const string CONST_NOT_AVAILABLE = "IDEA encryption is not available in this build.";

        public string DecryptStringFromFile(string encryptedFilePath, string encryptionKey, string mode)
        {
            throw new NotSupportedException(CONST_NOT_AVAILABLE);
        }

        public string DecryptString(string encryptedContent, bool isBase64, string mode, string encryptionKey, bool isUnicode)
        {
            throw new NotSupportedException(CONST_NOT_AVAILABLE);
        }

        public bool EncryptStringToFile(string text, string encryptionKey, string outputFilePath, string mode, bool isBase64, bool isUnicode)
        {
            throw new NotSupportedException(CONST_NOT_AVAILABLE);
        }
    }
}
