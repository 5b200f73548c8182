namespace DataLayer.Models.Request.Subscriber
{
    // Register an owner-driver to a subscription plan, paid with a card token.
    public class Subscription_Request
    {
        public string user_email { get; set; }
        public string user_firstname { get; set; }
        public string user_phone { get; set; }
        public string company_name { get; set; }
        public string token { get; set; }
        public decimal fees { get; set; }
        public int sub_planid { get; set; }
        public string sub_plantype { get; set; }
    }
}
