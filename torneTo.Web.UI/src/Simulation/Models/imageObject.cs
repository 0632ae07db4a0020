/*
 * Parses the JSON options for an image export into string properties used by SaveAs.SaveAsImage:
 * target and scroll bar sizes, lists of image data and URLs, an output file name and format, and
 * whether to save to disk.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace torneTo.Web.UI.Simulation.Models
{
    public class imageObject
    {
        public imageObject(string jsonStr)
        {
            JObject jobj = JObject.Parse(jsonStr);
            this.width = (string)jobj["width"];
            this.height = (string)jobj["height"];
            this.scrollBarwidth = (string)jobj["scrollBarwidth"];
            this.scrollBarheight = (string)jobj["scrollBarheight"];

            // imagedata and url must be JSON arrays; each element is turned into its text through
            // convertostring, so a null element becomes an empty string.
            object[] _imageData = (jobj["imagedata"]).ToArray();
            this.imagedata = Array.ConvertAll(_imageData, new Converter<object, string>(this.convertostring));
            
            object[] _url= (jobj["url"]).ToArray();
            this.url = Array.ConvertAll(_url, new Converter<object, string>(this.convertostring));

            this.filename = (string)jobj["filename"];
            this.format = (string)jobj["format"];
            // Casting to bool requires isSave to be present with a boolean value, or parsing
            // throws.
            this.isSave = (bool)jobj["isSave"];
        }

        public string width { get; set; }

        public string height { get; set; }

        public string scrollBarwidth { get; set; }

        public string scrollBarheight { get; set; }

        public String[] imagedata { get; set; }

        public String[] url { get; set; }

        public String filename { get; set; }

        public String format { get; set; }

        public bool isSave { get; set; }

        /// <summary>
        /// Maps null to an empty string and anything else to its ToString() text.
        /// </summary>
        public string convertostring(object obj)
        {
            if (obj != null)
            {
                return obj.ToString();
            }

            return string.Empty;
        }
    }
}
