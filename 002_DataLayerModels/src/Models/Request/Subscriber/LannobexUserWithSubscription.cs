/*
 * Flattens a subscription and its user into one shape: subscription id, two independent reference
 * strings (sub_refid and SubscriptionRefId), the user's name, contact and image, a decimal fee, an
 * optional creation date and a Status enum.
 */
using DataLayer.Models.Enums;

namespace DataLayer.Models.Request.Subscriber
{
    // An owner-driver with one of their subscriptions to a provider.
    public class LannobexUserWithSubscription
    {
        public int sub_Id { get; set; }
        public string sub_refid { get; set; }
        public string SubscriptionRefId { get; set; }
        public int UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Profile_image { get; set; }
        public decimal Fees { get; set; }
        public DateTime? Createddate { get; set; }
        public Status status { get; set; }
    }
}
