namespace torneTo.Web.Common
{
    /// <summary>The state of a test configuration (no value is named by the code).</summary>
    public enum TestConfigState
    {
    }
}
