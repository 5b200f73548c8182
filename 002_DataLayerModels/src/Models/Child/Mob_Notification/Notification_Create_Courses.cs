using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Mob_Notification
{
    // A notification in a course admin's inbox (master database), sent by a super-admin.
    public class Notification_Create_Courses
    {
        [Key]
        public int notification_id { get; set; }
        public int from_user { get; set; }
        public int to_user { get; set; }
        public string notif_message { get; set; }
        public bool is_read { get; set; }
        public DateTime notif_date { get; set; }
    }
}
