namespace torneTo.Web.Common
{
    // Other names callers use: XML, XmlTemplates, SmartReportXML -> Xml; CSS, SmartReportCSS -> Css.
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
