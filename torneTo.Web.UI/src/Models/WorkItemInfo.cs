/*
 * Serializable data contract for one revision of a work item as shown in the UI: ids for the item,
 * revision and update, title, type, state, revision metadata, assignment and account details.
 * Child work items nest through Children. Property, direct-link, attachment, layout and
 * context-section objects ride along with it. The revision time is held three ways: as a string,
 * as a DateTime and as an unsigned integer.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using System;

namespace torneTo.Web.UI.Models
{
    [Serializable]
    [DataContract(Name = "WorkItemInfo", Namespace = "")]
    public class WorkItemInfo
    {        
        [DataMember(Name = "Selected")] 
        public bool Selected { get; set; }       
        /// <summary>
        /// Backing field for IsVisible that starts true, so an instance built with new stays
        /// visible until IsVisible is set otherwise.
        /// </summary>
        private bool _isVisible = true; 
        [DataMember(Name = "WorkItemId")] 
        public int WorkItemId { get; set; }
        [DataMember(Name = "RevisionNumber")] 
        public int RevisionNumber { get; set; }
        [DataMember(Name = "WorkItemTitle")] 
        public string WorkItemTitle { get; set; }
        [DataMember(Name = "WorkItemType")] 
        public string WorkItemType { get; set; }
        [DataMember(Name = "WorkItemUpdateId")]
        public int WorkItemUpdateId { get; set; }
        [DataMember(Name = "State")] 
        public string State { get; set; }
        
        [DataMember(Name = "RevisedDate")]
        public string RevisedDate { get; set; }
        [DataMember(Name = "RevisedBy")] 
        public string RevisedBy { get; set; }
        [DataMember(Name = "Reason")] 
        public string Reason { get; set; }
        [DataMember(Name = "RevisedDateTimeInt")]
        public ulong RevisedDateTimeInt { get; set; }
        [DataMember(Name = "RevisedDateTime")]
        public DateTime RevisedDateTime { get; set; }
        /// <summary>
        /// A public field rather than a property. DataMember also works on fields, so it is
        /// serialized like the properties around it.
        /// </summary>
        [DataMember(Name = "WorkItemColorCode")] 
        public string WorkItemColorCode;
        [DataMember(Name = "StatusCode")] 
        public WAStatusCode StatusCode { get; set; }
        [DataMember(Name = "AreaPath")] 
        public string AreaPath { get; set; }
        [DataMember(Name = "Iteration")] 
        public string Iteration { get; set; }        

        [DataMember(Name = "IsVisible")]
        public bool IsVisible 
        {
            get 
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
            }
        }
        /// <summary>
        /// Serialized under the lower-case names "estimation" here and "children" below, unlike the
        /// capitalized names of the other members, so payload readers must use those spellings.
        /// </summary>
        [DataMember(Name = "estimation")] 
        public string Estimation { get; set; }
        [DataMember(Name = "children")] 
        public WorkItemInfoCollection Children { get; set; }
        [DataMember(Name = "ComparedRevisionNumber")] 
        public int ComparedRevisionNumber { get; set; }     
        
        [DataMember(Name = "RefName")]
        public string RefName { get; set; } 
        [DataMember(Name = "AssignedTo")]
        public string AssignedTo { get; set; }     
                
        [DataMember(Name = "AccountName")] 
        public string AccountName { get; set; }     
        
        [DataMember(Name = "AccountEmailAddress")] 
        public string AccountEmailAddress { get; set; }          
        [DataMember(Name = "WorkItemPropertiesCollection")]
        public WorkItemPropertiesCollection WorkItemPropertiesCollection { get; set; }

        [DataMember(Name = "WorkItemsDirectLinkInfo")] 
        public WorkItemDirectLinksInfo WorkItemsDirectLinkInfo { get; set; }

        [DataMember(Name = "Attachments")] 
        public List<AttachmentInfo> Attachments { get; set; }
        [DataMember(Name = "WorkItemLayoutInfo")]
        public WorkItemLayoutInfo WorkItemLayoutInfo { get; set; }
        [DataMember(Name = "ContextSection")]
        public SmartDocsSection ContextSection { get; set; }
        [DataMember(Name = "Comment")]
        public string Comment { get; set; }
        [DataMember(Name = "IsWorkItemUpdateIdExists")]
        public bool IsWorkItemUpdateIdExists{ get; set; }
    }
}
