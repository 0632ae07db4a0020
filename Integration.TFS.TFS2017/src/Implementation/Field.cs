/*
 * Wraps one work item field behind IField, taking its data either from a TFS client Field or from
 * a VirtualProperty. Exactly one of the two sources is set, chosen by the constructor, and
 * null-checks on localField pick the branch. Name, Value, IsHtml and FieldDataType handle both
 * sources; every other member reads the client field directly. For the client source, Value is
 * served from a copy held in the wrapper and updated only by its own setter, and each write also
 * goes to the underlying field.
 */
using System;
using System.Collections.Generic;
using Torrarix.TfsClients.Api;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using torneTo.Web.Common;

namespace Integration.TFS.TFS2017.Implementation
{
    internal class Field : IField
    {
        /// <summary>
        /// Client-side field; null when the wrapper was built from a VirtualProperty.
        /// </summary>
        private Microsoft.TeamFoundation.WorkItemTracking.Client.Field localField;
        /// <summary>
        /// Value captured at construction and replaced by each set through this wrapper; the getter
        /// returns it for the client source instead of re-reading localField.Value.
        /// </summary>
        private object mLocalValue;
        /// <summary>
        /// Virtual source; set only by the VirtualProperty constructor, otherwise null.
        /// </summary>
        private VirtualProperty property;

        internal Field(Microsoft.TeamFoundation.WorkItemTracking.Client.Field field)
        {
            localField = field;
            // Snapshot taken once here, so a later change made directly on the client field is not
            // seen by the Value getter.
            mLocalValue = localField.Value;
        }
        internal Field(VirtualProperty field)
        {
            property = field;
            mLocalValue = property.Value;
        }

        /// <summary>
        /// Exposes the wrapped client field so collection methods such as Contains and IndexOf can
        /// hand it back to the client collection.
        /// </summary>
        internal Microsoft.TeamFoundation.WorkItemTracking.Client.Field LocalField { get { return localField; } }

        public bool HasAllowedValuesList => localField.HasAllowedValuesList;

        public ICollection<string> AllowedValues
        {
            get
            {

                // Stays null when the client reports no allowed values, so callers receive null
                // rather than an empty list.
                IList<string> AllowedValues = null;
                if (localField.AllowedValues != null)
                {
                    // Copies into a new list sized to the source count, so changes to the returned
                    // list do not reach the client field.
                    AllowedValues = new List<string>(localField.AllowedValues.Count);
                    for (int i = 0; i < localField.AllowedValues.Count; i++)
                    {
                        AllowedValues.Add(localField.AllowedValues[i]);
                    }
                }
                return AllowedValues;
            }
        }
        public bool HasPatternMatch => localField.HasPatternMatch;

        public int Id => localField.Id;

        public bool IsComputed => localField.IsComputed;

        public bool IsDirty => localField.IsDirty;

        public bool IsEditable => localField.IsEditable;

        public bool IsLimitedToAllowedValues => localField.IsLimitedToAllowedValues;

        public bool IsRequired => localField.IsRequired;

        public bool IsValid => localField.IsValid;

        public string Name
        {
            get
            {
                if (localField == null)
                    return property.Name;
                else
                    return localField.Name;
            }
        }
        

        public object OriginalValue => localField.OriginalValue;

        public string ReferenceName => localField.ReferenceName;

        public object Value
        {
            get
            {
                // Virtual fields are read live from the property on each get; only the client
                // branch uses the cached copy.
                if (localField == null)
                    return property.Value;
                else
                    return mLocalValue;
            }
            set
            {
                if (localField == null)
                {
                    // The property receives the text form of the value, so a non-null value is
                    // required here; for example an int 5 is stored as "5", while mLocalValue
                    // keeps the boxed int.
                    property.Value = value.ToString();
                    mLocalValue = value;
                }
                else
                {
                    // Writes through to the client field first, then refreshes the cache so the
                    // getter returns what was just set.
                    localField.Value = value;
                    mLocalValue = value;
                }
            }
        }

        public string Status => localField.Status.ToString();

        public bool IsHtml
        {
            get
            {
                // Virtual fields carry their own HTML flag; client fields count as HTML only when
                // their definition's FieldType is Html.
                if (localField == null)
                    return property.IsHtml;
                else
                    return localField.FieldDefinition.FieldType == Microsoft.TeamFoundation.WorkItemTracking.Client.FieldType.Html;
            }
        }

        public string FieldDataType
        {
            get
            {
                if (localField == null)
                    return property.FieldType;
                else
                    return localField.FieldDefinition.FieldType.ToString();
            }
        }
    }
}
