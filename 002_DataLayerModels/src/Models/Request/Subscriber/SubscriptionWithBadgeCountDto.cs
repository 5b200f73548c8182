using DataLayer.Models.Master.Subscription_table;

namespace DataLayer.Models.Request.Subscriber
{
    // A user's subscription to one course provider with the user's quiz badge counts on that provider's quizzes.
    public class SubscriptionWithBadgeCountDto
    {
        public Subscription_System Subscription { get; set; }
        public int ExpertBadgeCount { get; set; }
        public int IntermediateBadgeCount { get; set; }
        public int BeginnerBadgeCount { get; set; }
        public int FailBadgeCount { get; set; }
    }
}
