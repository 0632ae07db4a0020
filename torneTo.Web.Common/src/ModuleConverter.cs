/*
 * Json.NET converter for any Module-typed value. It picks the concrete settings class from the end
 * of the reader's path, then fills a fresh instance from the buffered JSON object. Unknown paths
 * give null, and so does any exception, after it is logged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace torneTo.Web.Common
{
    public class ModuleConverter : JsonConverter
    {
        /// <summary>
        /// True for Module and every subclass. This lets the converter stand in for abstract Module
        /// properties such as those of SystemSettings.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(Module).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                // Buffers the whole object so it can be replayed into the chosen instance through
                // item.CreateReader.
                JObject item = JObject.Load(reader);

                // Matching is by suffix, checked in this order. A path such as
                // SystemSettings.GeneralSettings fails the first three checks and matches the
                // fourth, and any prefix is accepted.
                if (reader.Path.EndsWith("BaselineSettings"))
                {
                    Module target = Create("BaselineSettings");
                    if (target != null)
                    {
                        // Populate runs through the serializer, so the JsonProperty names and the
                        // serializer's settings apply to the new instance.
                        serializer.Populate(item.CreateReader(), target);
                        return target;
                    }
                }
                if (reader.Path.EndsWith("ReviewManagementSettings"))
                {
                    Module target = Create("ReviewManagementSettings");
                    if (target != null)
                    {
                        serializer.Populate(item.CreateReader(), target);
                        return target;
                    }
                }
                if (reader.Path.EndsWith("SmartDocsSettings"))
                {
                    Module target = Create("SmartDocsSettings");
                    if (target != null)
                    {
                        serializer.Populate(item.CreateReader(), target);
                        return target;
                    }
                }
                if (reader.Path.EndsWith("GeneralSettings"))
                {
                    Module target = Create("GeneralSettings");
                    if (target != null)
                    {
                        serializer.Populate(item.CreateReader(), target);
                        return target;
                    }
                }
                if (reader.Path.EndsWith("VersionPackageSettings"))
                {
                    Module target = Create("VersionPackageSettings");
                    if (target != null)
                    {
                        serializer.Populate(item.CreateReader(), target);
                        return target;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, not rethrown, so a malformed module leaves its property
                // null instead of ending the whole read.
                DebugLogger.LogError(ex);
            }
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
        }

        /// <summary>
        /// Maps a class name to a new empty instance. An unlisted name gives null, and the caller
        /// then moves on to its next check.
        /// </summary>
        private Module Create(string className)
        {
            if (className == "BaselineSettings")
            {
                return new BaselineSettings();
            }
            if (className == "ReviewManagementSettings")
            {
                return new ReviewManagementSettings();
            }
            if (className == "GeneralSettings")
            {
                return new GeneralSettings();
            }
            if (className == "SmartDocsSettings")
            {
                return new SmartDocsSettings();
            }
            if (className == "VersionPackageSettings")
            {
                return new VersionPackageSettings();
            }
            return null;
        }
    }
}
