namespace DataLayer.Models.Request.Subscriber
{
    // Subscribe a fleet driver to the marketplace: plan_type 1 a month, 2 a year.
    public class Subscription_Requestmarketfleet
    {
        public int user_id { get; set; }
        public string user_email { get; set; }
        public string token { get; set; }
        public decimal fees { get; set; }
        public int plan_type { get; set; }
    }
}
