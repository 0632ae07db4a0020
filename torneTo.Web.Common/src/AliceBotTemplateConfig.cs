using System;

namespace torneTo.Web.Common
{
    /// <summary>
    /// A setting entry of a chatbot template's configuration. The code reads none of its fields;
    /// it is carried along when the template is read.
    /// </summary>
    public class AliceBotTemplateConfig
    {
    }

    /// <summary>A chatbot template file as read from JSON.</summary>
    public class AliceBotTemplate
    {
        public AliceBotTemplateConfiguration? Configuration { get; set; }
    }
}
