/*
 * Stores a notification as an EF Core entity keyed by notification_id; its value-typed columns are
 * non-nullable, so each row needs both user ids, the read flag and a date.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Mob_Notification
{
    // A notification in a super-admin's inbox (master database).
    public class Notification_Creations_Master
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
