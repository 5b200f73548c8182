using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Mob_Notification
{
    // An in-app notification kept in the company's database.
    public class Notification_Creation
    {
        [Key]
        public int notif_id { get; set; }
        public int? from_user { get; set; }
        public int? to_user { get; set; }
        public string notif_message { get; set; }
        public bool is_read { get; set; }
        public int? status { get; set; }
        public DateTime? notif_date { get; set; }
        public string notify_action { get; set; }
        public string noty_action_desc { get; set; }
        public DateTime? created_dt { get; set; }
        public int? created_by { get; set; }
        public bool noty_read { get; set; }
        public bool trip_send_status { get; set; }
    }
}
