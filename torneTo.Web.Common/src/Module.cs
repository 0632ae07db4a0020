/*
 * Base for module settings. Each subclass supplies its Feature list, and the indexer returns the
 * first ConfigField with the given name across that list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace torneTo.Web.Common
{
    [Serializable()]
    public abstract class Module
    {
        public abstract List<Feature> GetFeatureList();

        /// <summary>
        /// Walks the features in list order, skipping null features and those with no fields.
        /// Yields null when nothing matches or the list is null or empty.
        /// </summary>
        public ConfigField this[string name]
        {
            get
            {
                ConfigField field = null;
                List<Feature> features = GetFeatureList();
                if (features != null && features.Count > 0)
                {
                    foreach (Feature feature in features)
                    {
                        if (feature != null && (feature.ConfigField != null))
                        {
                            field = feature.ConfigField.Find(cf => cf.Name == name);
                            if (field != null)
                                break;
                        }
                    }
                }
                return field;
            }
        }
    }
}
