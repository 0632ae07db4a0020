using System;
using System.Runtime.Serialization;
using MessagePack;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Represents the BaselineLabel REST API response.
    /// </summary>
    [DataContract(Name = "BaselineInfo", Namespace = "")]
    [Serializable]
    [MessagePackObject(true)]
    public class BaselineInfo
    {
        /// <summary>
        /// Kept out of the data contract, so it is never read from or written to the wire by the
        /// data contract serializer.
        /// </summary>
        [IgnoreDataMember]
        public int BaselineNumber { get; set; }

        /// <summary>
        /// Gets or sets the BaselineLabel.
        /// </summary>
        [DataMember(Name = "BaselineLabel")]
        public string? BaselineLabel { get; set; }

        /// <summary>
        /// Gets or sets the number of WorkItem of BaselineLabel.
        /// </summary>
        [DataMember(Name = "WorkItemInfos")]
        public int WorkItemCount { get; set; }

        /// <summary>
        /// Gets or sets the BaselineLabel's owner.
        /// </summary>
        [DataMember(Name = "CreatedBy")]
        public string? CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the created date of BaselineLabel.
        /// </summary>
        [DataMember(Name = "CreatedDate")]
        public string? CreatedDate { get; set; }

        /// <summary>
        /// Gets or sets the created date of BaselineLabel.
        /// </summary>
        [IgnoreDataMember]
        public DateTime CreatedDateTime { get; set; }

        /// <summary>
        /// Gets or sets the string representation of CreatedDate.
        /// </summary>
        [IgnoreDataMember]
        public string? CreatedDateString { get; set; }

        /// <summary>
        /// Gets or sets the hasChildren flag.
        /// The value is always false.
        /// </summary>
        [IgnoreDataMember]
        public bool hasChildren
        {
            // Always returns false, whatever was assigned.
            get
            {
                return false;
            }
            // Assignments are discarded so that a serializer or binder can set the value without
            // changing it.
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the BaselineLabel's id.
        /// </summary>
        [IgnoreDataMember]
        public string? id { get; set; }

        /// <summary>
        /// Gets or sets the Baseline's name.
        /// </summary>
        [DataMember]
        public string? Name { get; set; }

        /// <summary>
        /// Gets the text of the BaselineLabel.
        /// The value is same as the value of BaselineLabel.
        /// </summary>
        [IgnoreDataMember]
        public string? text
        {
            // Read-only alias of BaselineLabel; it has no setter, so it follows BaselineLabel and
            // can't be set on its own.
            get
            {
                return this.BaselineLabel;
            }
        }

        /// <summary>
        /// Gets or sets the baseline is server or local, it may be file or url.
        /// </summary>
        [DataMember(Name = "RelServerPath")]
        public string? RelServerPath { get; set; }

        /// <summary>
        /// Gets or sets the Server Url of the project's BaselineLabel.
        /// </summary>
        [DataMember(Name = "ServerUrl")]
        public string? ServerUrl { get; set; }

        /// <summary>
        /// Gets or sets the Project Uri property.
        /// </summary>
        [DataMember(Name = "ProjectUri")]
        public string? ProjectUri { get; set; }

        /// <summary>
        /// Gets or sets the Root Folder property.
        /// </summary>
        [DataMember(Name = "RootFolder")]
        public string? RootFolder { get; set; }

        /// <summary>
        /// Gets or sets the Team Name property.
        /// </summary>
        [DataMember(Name = "TeamName")]
        public string? TeamName { get; set; }

        /// <summary>
        /// Gets or sets the Team Guid property.
        /// </summary>
        [DataMember(Name = "TeamGuid")]
        public string? TeamGuid { get; set; }

        /// <summary>
        /// With explicit names, only DataMember properties join the data contract; MessagePack keys
        /// every public property by its name.
        /// </summary>
        [DataMember(Name = "ProjectName")]
        public string? ProjectName { get; set; }
        [DataMember(Name = "CollectionName")]
        public string? CollectionName { get; set; }
    }
}
