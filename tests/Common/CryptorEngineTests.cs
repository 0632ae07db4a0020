/*
 * Checks, both with and without hashing, that Encrypt changes the text and that Decrypt with the
 * same flag returns the original.
 */
using torneTo.Web.Common;
using Xunit;

namespace torneTo.Tests.Common
{
    public class CryptorEngineTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DecryptReturnsWhatEncryptWasGiven(bool useHashing)
        {
            string cipher = CryptorEngine.Encrypt("p@ss word", useHashing);

            Assert.NotEqual("p@ss word", cipher);
            Assert.Equal("p@ss word", CryptorEngine.Decrypt(cipher, useHashing));
        }
    }
}
