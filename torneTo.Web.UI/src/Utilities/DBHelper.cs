namespace torneTo.Web.UI.Utilities
{
    /// <summary>
    /// The key material the UI encrypts server paths with before they go to the page (the same
    /// values CommonController uses for saved file paths), read back by the traceability jobs.
    /// </summary>
    public static class DBHelper
    {
        public static readonly EncryptionVector ConnectionVector = new EncryptionVector();

        public class EncryptionVector
        {
            public string Key { get; } = "PASSPHRASE_PLACEHOLDER";
            public string SaltValue { get; } = "SALT_PLACEHOLDER";
            public string Algorithm { get; } = "MD5";
            public int PasswordIterations { get; } = 3;
            public string InitVector { get; } = "IV_PLACEHOLDER16";
            public int KeySize { get; } = 256;
        }
    }
}
