using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Subscription_table
{
    // The subscription plan an owner-driver is on.
    public class OwnerDriver_SubscriptionPlan
    {
        [Key]
        public int id { get; set; }
        public int opdriver_id { get; set; }
        public int subplan_id { get; set; }
    }
}
