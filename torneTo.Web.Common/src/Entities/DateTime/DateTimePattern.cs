/*
 * JSON shape for lists of date and time format choices. Json.NET maps each property by its
 * JsonProperty name, and each Pattern pairs a Value with a Text.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace torneTo.Web.Common.Entities.DateTime
{
    [Serializable]
    public class DateTimePattern
    {
        [JsonProperty("DatePatterns")]
        public List<Pattern> DatePatterns { get; set; }

        [JsonProperty("TimePatterns")]
        public List<Pattern> TimePatterns { get; set; }
    }

    [Serializable]
    public class Pattern
    {
        [JsonProperty("Value")]
        public string Value { get; set; }

        [JsonProperty("Text")]
        public string Text { get; set; }
    }
}
