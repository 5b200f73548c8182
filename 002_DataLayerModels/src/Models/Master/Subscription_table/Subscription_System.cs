using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Subscription_table
{
    // A user's subscription to a course provider.
    public class Subscription_System
    {
        [Key]
        public int id { get; set; }
        public int course_admin_id { get; set; }
        public int user_id { get; set; }
        public int user_registerType { get; set; }
        public bool course_subscribed { get; set; }
    }
}
