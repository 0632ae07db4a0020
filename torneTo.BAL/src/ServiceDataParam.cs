/*
 * Carries attachment and image data for a work item as a data-contract object with an empty
 * namespace and one settable member per field. Each member is serialized under the name given in
 * its DataMember attribute, so the wire names stay fixed even if a property is renamed. The
 * parameterless constructor leaves every string and array null and both flags false.
 */
using System;
using System.Runtime.Serialization;
using torneTo.Web.Common;

namespace torneTo.BAL
{
    /// <summary>
    /// Used to pass Parameter data for adding attachment community from ADO between Data access to Web service
    /// </summary>
    [DataContract(Name = "ServiceDataParam", Namespace = "")]
    public class ServiceDataParam
    {
        #region Ctor

        public ServiceDataParam()
        {
        }

        #endregion

        #region properties

        [DataMember(Name = "Type")]
        public string Type { get; set; }

        [DataMember(Name = "ServerPath")]
        public string ServerPath { get; set; }

        [DataMember(Name = "FileData")]
        public byte[] FileData { get; set; }

        [DataMember(Name = "WithWorkItem")]
        public bool WithWorkItem { get; set; }

        [DataMember(Name = "FileName")]
        public string FileName { get; set; }

        [DataMember(Name = "ImageData")]
        public byte[] ImageData { get; set; }

        /// <summary>
        /// The description is held as raw bytes, like the file and image payloads, not as a string.
        /// </summary>
        [DataMember(Name = "ImageDescription")]
        public byte[] ImageDescription { get; set; }

        [DataMember(Name = "ImagePath")]
        public string ImagePath { get; set; }

        [DataMember(Name = "StartTag")]
        public string StartTag { get; set; }

        [DataMember(Name = "EndTag")]
        public string EndTag { get; set; }

        [DataMember(Name = "WorkItemId")]
        public string WorkItemId { get; set; }

        [DataMember(Name = "MaintainOldDescription")]
        public bool MaintainOldDescription { get; set; }

        #endregion
    }
}
