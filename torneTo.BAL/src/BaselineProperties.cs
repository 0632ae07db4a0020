/*
 * Stores a baseline's description and state, plus who created and last updated it and when. Dates
 * are kept as plain strings and never parsed. The class is marked for three serializers: binary
 * serialization, which writes the fields; data contracts, which write only the DataMember
 * properties under their given names; and MessagePack, which keys members by name.
 */
using System;
using System.Runtime.Serialization;
using MessagePack;

namespace torneTo.BAL
{
    [Serializable]
    [DataContract(Name = "BaselineProperties", Namespace = "")]
    [MessagePackObject(true)]
    public class BaselineProperties
    {
        /// <summary>
        /// Each string starts empty, so a fresh instance reads empty strings rather than null until
        /// a setter assigns null.
        /// </summary>
        string mDescription = string.Empty;
        string mCreatedBy = string.Empty;
        string mCreatedDate = string.Empty;
        string mUpdatedBy = string.Empty;
        string mUpdatedDate = string.Empty;

        [DataMember(Name = "Description")]
        public string Description
        {
            get { return mDescription; }
            set { mDescription = value; }
        }

        [DataMember(Name = "BaselineState")]
        public BaselineStates State { get; set; }

        [DataMember(Name = "CreatedBy")]
        public string CreatedBy
        {
            get { return mCreatedBy; }
            set { mCreatedBy = value; }
        }

        [DataMember(Name = "CreatedDate")]
        public string CreatedDate
        {
            get { return mCreatedDate; }
            set { mCreatedDate = value; }
        }

        [DataMember(Name = "UpdatedBy")]
        public string UpdatedBy
        {
            get { return mUpdatedBy; }
            set { mUpdatedBy = value; }
        }

        [DataMember(Name = "UpdatedDate")]
        public string UpdatedDate
        {
            get { return mUpdatedDate; }
            set { mUpdatedDate = value; }
        }
    }
}
