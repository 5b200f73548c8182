namespace DataLayer.Models.Request.Subscriber
{
    // Subscribe an owner-driver to a marketplace plan, paid with a card token.
    public class Subscription_Requestmarket
    {
        public int user_id { get; set; }
        public string user_email { get; set; }
        public string token { get; set; }
        public decimal fees { get; set; }
        public int sub_planid { get; set; }
    }
}
