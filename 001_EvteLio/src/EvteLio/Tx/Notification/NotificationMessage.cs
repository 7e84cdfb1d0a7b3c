namespace EvteLio.Tx.Notification
{
    /// <summary>
    /// One on-screen notification: a title and a subtitle line.
    /// </summary>
    public class NotificationMessage
    {
        public NotificationMessage(string title, string subtitle)
        {
            Title = title;
            Subtitle = subtitle;
        }

        public string Title { get; set; }
        public string Subtitle { get; set; }
    }
}
