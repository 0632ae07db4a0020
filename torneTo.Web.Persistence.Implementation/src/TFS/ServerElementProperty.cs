using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    /// <summary>
    /// Wraps one work item field. Every member reads straight from the field, and only the Value
    /// setter adds behaviour of its own.
    /// </summary>
    internal class ServerElementProperty : IServerElementProperty
    {
        private IField mField = null;
        /// <summary>
        /// Internal, so only code in this assembly can create these wrappers.
        /// </summary>
        internal ServerElementProperty(IField field)
        {
            mField = field;
        }

        /// <summary>
        /// The friendly name of the field, e.g. Work Item Type
        /// </summary>
        public string Name
        {
            get { return mField.Name; }
        }

        /// <summary>
        /// Gets or sets the value of the field
        /// </summary>
        public object Value
        {
            get
            {
                return mField.Value;
            }
            // Any exception from assigning the field is swallowed so one bad value cannot stop an
            // import. The caller gets no failure signal, so IsValid or Status are the only way to
            // check the outcome afterwards.
            set
            {
                try
                {
                    mField.Value = value;
                }
                catch (Exception err)
                {
                    //Suppress failure here, because we don't want this to stop the import from completing.
                    Task.Run(() =>
                    {
                        // Logged on a thread-pool task that is never awaited. The setter returns
                        // without waiting, an error thrown while logging is not observed here, and
                        // entries from several failures may be written in any order.
                        PersistenceUtility.Log(LogLevel.Error, err);
                    });
                }
            }
        }

        /// <summary>
        /// The fields data type - String, Integer or DateTime
        /// </summary>
        public string FieldType
        {
            get { return mField.FieldDataType; }
        }

        /// <summary>
        /// The allowed values for the field
        /// </summary>
        public ICollection<string> AllowedValues
        {
            get { return mField.AllowedValues; }
        }

        /// <summary>
        /// True if the field has a list of allowed values
        /// </summary>
        public bool HasAllowedValuesList
        {
            get { return mField.HasAllowedValuesList; }
        }

        /// <summary>
        /// Check if the Field is having pattern matching for input
        /// </summary>
        public bool HasPatternMatch
        {
            get { return mField.HasPatternMatch; }
        }

        /// <summary>
        /// The ID of the field
        /// </summary>
        public int Id
        {
            get { return mField.Id; }
        }

        /// <summary>
        /// True of the field contains a computed value
        /// </summary>
        public bool IsComputed
        {
            get { return mField.IsComputed; }
        }

        /// <summary>
        /// True if the field's new value does not match the old one. You cannot set this value, it is set internally.
        /// </summary>
        public bool IsDirty
        {
            get { return mField.IsDirty; }
        }

        /// <summary>
        /// True if the field can be edited
        /// </summary>
        public bool IsEditable
        {
            get { return mField.IsEditable; }
        }

        /// <summary>
        /// Is the field restricted to the allowed values, if there are any. Omits free of entry values.
        /// </summary>
        public bool IsLimitedToAllowedValues
        {
            get { return mField.IsLimitedToAllowedValues; }
        }

        /// <summary>
        /// True if the field is required
        /// </summary>
        public bool IsRequired
        {
            get { return mField.IsRequired; }
        }

        /// <summary>
        /// True if the field's value is valid
        /// </summary>
        public bool IsValid
        {
            get { return mField.IsValid; }
        }

        /// <summary>
        /// Gets the original value of the field
        /// </summary>
        public object OriginalValue
        {
            get { return mField.OriginalValue; }
        }

        /// <summary>
        /// The system identifier of the field e.g. System.AssignedTo
        /// </summary>
        public string ReferenceName
        {
            get { return mField.ReferenceName; }
        }

        /// <summary>
        /// Status of the field. This is usually based on the Validation that occurs when setting a Field value
        /// </summary>
        public string Status
        {
            get { return mField.Status; }
        }

        ///<summary>
        /// flag is needed to determine is Field contains HTML content.
        /// We can not rely on UI Control name in server code to parse HTML text
        /// </summary>
        public bool IsHtml
        {
            get { return mField.IsHtml; }
        }
    }
}
