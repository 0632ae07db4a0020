/*
 * A list of name and value pairs for one work item's fields, with a lookup by name and a deep
 * copy.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    /// <summary>
    /// collection of workitem properties
    /// </summary>
    /// 
    #region Data Contracts

    [System.Serializable]
    [DataContract(Namespace = "", Name = "revWorkItemFieldValues")]
    public class RevWorkItemFieldValues : System.ICloneable
    {
        #region attributes

        [DataMember(Name = "fields")]
        public List<RevDisplayProp> Fields { get; set; } = new List<RevDisplayProp>();

        #endregion

        #region methods

        /// <summary>
        /// Retrieve workitem field value by property name
        /// </summary>
        /// <param name="fieldName">internal property name</param>
        /// <returns>property value</returns>
        public string GetFieldValue(string fieldName)
        {
            string val = null;
            // Names are compared with ordinal string equality, so the match is case sensitive.
            // With duplicate names the first match wins. With no match the method returns null.
            // Fields must not be null.
            var prop = Fields.Find(delegate (RevDisplayProp f) { return f.Name == fieldName; });

            if (prop != null)
            {
                val = prop.Value;
            }
            return val;
        }

        public object Clone()
        {
            RevWorkItemFieldValues newFields = new RevWorkItemFieldValues();

            if (newFields.Fields != null)
            {
                // Each property is cloned on its own, so changing the copy does not touch the
                // source. Fields on the source must not be null.
                Fields.ForEach(delegate (RevDisplayProp prop)
                {
                    newFields.Fields.Add((RevDisplayProp)prop.Clone());
                }
                );
            }
            return newFields;
        }
        #endregion
    }
    #endregion
}
