using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Mob_Notification
{
    // A notification to a company user (company database).
    public class Notification_Creation
    {
        [Key]
        public int id { get; set; }
        public int from_user { get; set; }
        public int to_user { get; set; }
        public string notif_message { get; set; }
        public bool is_read { get; set; }
        public int status { get; set; }
        public DateTime? notif_date { get; set; }
        public uint userId { get; set; }
        public int? tripId { get; set; }
        public string companyname { get; set; }
        public string title { get; set; }
        public string text { get; set; }
        public string type { get; set; }
        public string deviceType { get; set; }
        public string sentas { get; set; }
        public DateTime date { get; set; }
        public bool viewed { get; set; }
        public string usertype { get; set; }
    }
}
