/*
 * Encrypts and decrypts strings with Triple DES under one static key, producing and reading Base64
 * text. Encrypt and Decrypt build the key the same way: with useHashing true, the key text's UTF-8
 * bytes are hashed to a 16-byte MD5 digest, and otherwise the raw UTF-8 bytes are used. A value
 * can only be decrypted with the same useHashing setting it was encrypted with, because the two
 * paths give different keys.
 */
namespace torneTo.Web.Common
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    public class CryptorEngine
    {
        /// <summary>
        /// Key text shared by Encrypt and Decrypt; changing it leaves every earlier ciphertext
        /// unreadable by Decrypt.
        /// </summary>
        private static string mPrivateKey = "YOUR_PRIVATE_KEY";
        /// <summary>
        /// To use the data encryption engine in other applications
        /// </summary>
        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            byte[] keyArray;
            // A null toEncrypt makes GetBytes throw ArgumentNullException before any key work.
            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);

            // if hashing was selected returns an 128-bit MD5 hash of the key
            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(mPrivateKey));
                hashmd5.Clear();
            }
            else
            {
                // Without hashing, setting tdes.Key throws unless these bytes are a legal Triple
                // DES key length of 16 or 24 bytes.
                keyArray = UTF8Encoding.UTF8.GetBytes(mPrivateKey);
            }

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            // Decrypt must use the same mode and padding. With PKCS7 the output grows to the next
            // multiple of 8 bytes, so 5 input bytes give 8 and 8 give 16.
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateEncryptor();
            // One TransformFinalBlock call handles the whole input, padding included.
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();

            //return Base64 encoded value
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// To use the data decryption engine in other applications
        /// </summary>
        public static string Decrypt(string cipherString, bool useHashing)
        {
            byte[] keyArray;
            // Throws FormatException if cipherString is not valid Base64.
            byte[] toEncryptArray = Convert.FromBase64String(cipherString);

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(mPrivateKey));
                hashmd5.Clear();
            }
            else
            {
                keyArray = UTF8Encoding.UTF8.GetBytes(mPrivateKey);
            }

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();
            // If the key or useHashing setting differs from encryption, the padding check can fail
            // and throw CryptographicException.
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();

            return UTF8Encoding.UTF8.GetString(resultArray);
        }
    }
}
