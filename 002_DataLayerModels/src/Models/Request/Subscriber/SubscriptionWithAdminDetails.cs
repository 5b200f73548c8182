using DataLayer.Models.Master.Subscription_table;
using DataLayer.Models.Response.Course_Admin;

namespace DataLayer.Models.Request.Subscriber
{
    // A subscription with its provider's details and the user's quiz badge counts.
    public class SubscriptionWithAdminDetails
    {
        public Subscription_System Subscription { get; set; }
        public CourseAdminDetailsDto CourseAdminDetails { get; set; }
        public int ExpertBadgeCount { get; set; }
        public int IntermediateBadgeCount { get; set; }
        public int BeginnerBadgeCount { get; set; }
        public int FailBadgeCount { get; set; }
    }
}
