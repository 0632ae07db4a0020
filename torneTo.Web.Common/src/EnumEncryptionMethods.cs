namespace torneTo.Web.Common
{
    // Other names callers use: AES_256 -> AES256.
    public enum EnumEncryptionMethods
    {
        /// <summary>
        /// SHA256 is a one-way hash. Only AES256 output can be decrypted.
        /// </summary>
        SHA256,
        AES256
    }
}
