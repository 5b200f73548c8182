namespace DataLayer.Models.Request.Subscriber
{
    // Register a company to a pricing plan, paid with a card token.
    public class Subscription_Requestcompany
    {
        public string user_email { get; set; }
        public string user_firstname { get; set; }
        public string company_name { get; set; }
        public string domain_name { get; set; }
        public string token { get; set; }
        public decimal fees { get; set; }
        public int price_planid { get; set; }
        public string price_plantype { get; set; }
    }
}
