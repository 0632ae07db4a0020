/*
 * Deserializes JSON into a WorkItemTypeFieldInstance by creating the object first and then letting
 * the serializer fill its properties. The generic base loads the whole JSON object, asks the
 * subclass for an empty target through Create, and then populates that target from the loaded
 * object.
 */
using System;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Integration.TFS.TFSVSO.Implementation
{
    internal class WorkItemTypeFieldInstanceConverter : JsonCreationConverter<WorkItemTypeFieldInstance>
    {
        protected override WorkItemTypeFieldInstance Create(Type objectType, JObject jObject)
        {
            return new WorkItemTypeFieldInstance();
        }
    }

    internal abstract class JsonCreationConverter<T> : JsonConverter
    {
        /// <summary>
        /// The loaded JObject is passed in so a subclass could pick the concrete type from its
        /// contents; the field-instance converter ignores it and always returns a new empty
        /// instance.
        /// </summary>
        protected abstract T Create(Type objectType, JObject jObject);

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Load JObject from stream
            JObject jObject = JObject.Load(reader);

            // Create target object based on JObject
            T target = Create(objectType, jObject);

            // Populate the object properties
            serializer.Populate(jObject.CreateReader(), target);

            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
