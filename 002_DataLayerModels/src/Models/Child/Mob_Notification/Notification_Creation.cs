using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Mob_Notification
{
    // An in-app notification in the company's database; the services write it in the shapes below.
    public class Notification_Creation
    {
        [Key]
        public int notification_id { get; set; }

        // from one user to another (notifications, checklists, repairs)
        public int from_user { get; set; }
        public int to_user { get; set; }
        public string notif_message { get; set; }
        public bool is_read { get; set; }
        public int status { get; set; }
        public DateTime notif_date { get; set; }

        // an action for the company's admins (checklists)
        public string notify_action { get; set; }
        public string noty_action_desc { get; set; }
        public DateTime? created_dt { get; set; }
        public int? created_by { get; set; }
        public bool? noty_read { get; set; }
        public bool? trip_send_status { get; set; }

        // an invoice decision for a mechanic (invoices)
        public string type { get; set; }
        public int? mechanic_id { get; set; }
        public int? user_id { get; set; }
        public bool? issend { get; set; }
        public bool? is_userorvendor { get; set; }
        public int? reference_id { get; set; }
        public string title { get; set; }
        public string content { get; set; }

        // a push sent to a device (repairs)
        public uint? userId { get; set; }
        public int? tripId { get; set; }
        public string companyname { get; set; }
        public string text { get; set; }
        public string deviceType { get; set; }
        public string sentas { get; set; }
        public DateTime? date { get; set; }
        public bool? viewed { get; set; }
        public string usertype { get; set; }
    }
}
