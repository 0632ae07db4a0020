namespace torneTo.Web.Common
{
    using System;

    /// <summary>Carries the notification NotifyHelper raises its NotificationEvent for.</summary>
    public class NotificationEventArgs : EventArgs
    {
        public Notification Notification { get; set; }
    }
}
