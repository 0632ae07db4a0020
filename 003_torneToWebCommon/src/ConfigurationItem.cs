namespace torneTo.Web.Common
{
    public enum ConfigurationItem
    {

        /// <summary>
        /// Xml is 0, so it is the value when unset.
        /// </summary>
        Xml = 0,

        Schema = 1,

        Css = 2

    }
}
