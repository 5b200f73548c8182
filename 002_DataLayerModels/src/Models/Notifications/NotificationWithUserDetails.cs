namespace DataLayer.Models.Notifications
{
    // A notification as listed in an inbox, with its sender's name and picture.
    public class NotificationWithUserDetails
    {
        public int notification_id { get; set; }
        public int to_user { get; set; }
        public string notif_message { get; set; }
        public DateTime notif_date { get; set; }
        public bool is_read { get; set; }
        public string firstName { get; set; }
        public string profileimage { get; set; }
    }
}
