/*
 * DownloadedFile pairs file contents with a name. MemoryStreamJsonConverter lets Json.NET carry
 * those contents as a byte array, which it writes as a base64 string.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{

    [Serializable]
    [DataContract(Name = "DownloadedFile", Namespace = "")]
    public class DownloadedFile
    {
        [DataMember(Name = "FileData")]

        [Newtonsoft.Json.JsonConverter(typeof(MemoryStreamJsonConverter))]
        public Stream FileData { get; set; }

        [DataMember(Name = "FileName")]
        public string FileName { get; set; }
    }

    public class MemoryStreamJsonConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(MemoryStream).IsAssignableFrom(objectType);
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            // A JSON null still yields an empty stream rather than null.
            var byteArray = serializer.Deserialize<byte[]>(reader);
            if (byteArray == null)
                return new MemoryStream();
            return new MemoryStream(byteArray);
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            // The cast means the value must be a MemoryStream. ToArray copies every byte whatever
            // the Position, so a 5-byte stream that has been read to its end still writes all 5
            // bytes.
            var byteArray = ((MemoryStream)value).ToArray();
            serializer.Serialize(writer, byteArray);
        }
    }
}
