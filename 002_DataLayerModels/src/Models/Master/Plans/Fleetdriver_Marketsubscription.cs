using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Plans
{
    // A company user's marketplace subscription.
    public class Fleetdriver_Marketsubscription
    {
        [Key]
        public int id { get; set; }
        public int user_id { get; set; }
        public string ref_id { get; set; }
        public int plan_type { get; set; }
        public string plan_name { get; set; }
        public decimal fees { get; set; }
        public string status { get; set; }
        public DateTime? subscribed_date { get; set; }
        public DateTime? expired_date { get; set; }
        public bool? market_subscribed { get; set; }
    }
}
