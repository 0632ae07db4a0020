/*
 * Serializable data contract for a notification in which every string member starts as empty
 * rather than null. Flags start as unread and active, ActiveDays and Priority start at 1, and
 * CreatedDateDT is stamped with the UTC time of construction. The CreatedDate string is kept
 * separately from it.
 */
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models.TokenService
{
    [Serializable]
    [DataContract(Name = "NotificationData", Namespace = "")]
    public class NotificationData
    {
        [DataMember(Name = "Id")]
        public string Id { get; set; } = string.Empty;

        [DataMember(Name = "ProductCode")]
        public string ProductCode { get; set; } = string.Empty;

        [DataMember(Name = "ProductName")]
        public string ProductName { get; set; } = string.Empty;

        [DataMember(Name = "CategoryName")]
        public string CategoryName { get; set; } = string.Empty;

        [DataMember(Name = "ButtonLabel")]
        public string ButtonLabel { get; set; } = string.Empty;

        [DataMember(Name = "Title")]
        public string Title { get; set; } = string.Empty;

        [DataMember(Name = "Description")]
        public string Description { get; set; } = string.Empty;

        [DataMember(Name = "CreatedDate")]
        public string CreatedDate { get; set; } = string.Empty;

        [DataMember(Name = "IsRead")]
        public bool IsRead { get; set; } = false;

        [DataMember(Name = "IsActive")]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Starts at 1 rather than 0, so a notification built without setting it counts one active
        /// day.
        /// </summary>
        [DataMember(Name = "ActiveDays")]
        public int ActiveDays { get; set; } = 1;

        [DataMember(Name = "NavigationUrl")]
        public string NavigationUrl { get; set; } = string.Empty;

        [DataMember(Name = "Priority")]
        public int Priority { get; set; } = 1;

        [DataMember(Name = "Status")]
        public string Status { get; set; } = string.Empty;

        [DataMember(Name = "CreatedDateDT")]
        public DateTime CreatedDateDT { get; set; } = DateTime.UtcNow;
    }
}
