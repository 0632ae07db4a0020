namespace torneTo.Web.Common
{
    using System.Runtime.Serialization.Json;
    using System.ServiceModel.Channels;
    using System.Xml;

    /// <summary>Writes the ExceptionDetails of a fault as the JSON body of the HTTP response.</summary>
    public class ErrorBodyWriter : BodyWriter
    {
        public ErrorBodyWriter()
            : base(true)
        {
        }

        public ExceptionDetails ExceptionDetails { get; set; }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            new DataContractJsonSerializer(typeof(ExceptionDetails)).WriteObject(writer, ExceptionDetails);
        }
    }
}
