namespace DataLayer.Models.Request.Subscriber
{
    // Subscribe a user to a course provider, paid with a card token.
    public class PaymentCompleteRequest
    {
        public int userId { get; set; }
        public string email { get; set; }
        public string token { get; set; }
        public decimal fees { get; set; }
        public int course_admin_id { get; set; }
    }
}
