namespace torneTo.Web.Common
{
    using System;

    /// <summary>A notification pushed to a user's session through NotifyHelper (kept in Redis).</summary>
    [Serializable]
    public class Notification
    {
        public string Id { get; set; }
        public string ProjectId { get; set; }
        public string UserId { get; set; }
        public NotificationType Type { get; set; }
        public NotificationDisplayScope NotificationDisplayScope { get; set; }
        public OperationStatus OperationStatus { get; set; }
        public string Message { get; set; }
        /// <summary>Lifetime in minutes from PushTime; zero or less means one day.</summary>
        public int ExpireTime { get; set; }
        public string PushTime { get; set; }
        public bool UserConfirmationRequired { get; set; }
        public int UserConfirmationCacheTimeOutDays { get; set; }
    }
}
