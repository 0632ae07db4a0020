// Stands in for the licence-key decryption of the licensing library Torrarix.LM. Like the rest of this
// stand-in it ALWAYS refuses: no licence key is ever decrypted, so no licence file is ever accepted.
namespace Torrarix.LM
{
    using System.Security.Cryptography;

    public static class Encryption
    {
        public static string DecryptIt(string encryptedKey, int productId, short masterKey)
        {
            throw new CryptographicException("The licence stand-in decrypts no licence key.");
        }
    }
}
