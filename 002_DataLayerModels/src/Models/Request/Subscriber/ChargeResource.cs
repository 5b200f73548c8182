namespace DataLayer.Models.Request.Subscriber
{
    // A Stripe charge as the payment returns it.
    public class ChargeResource
    {
        public string ChargeId { get; set; }
        public string Currency { get; set; }
        public long Amount { get; set; }
        public string CustomerId { get; set; }
        public string ReceiptEmail { get; set; }
        public string Description { get; set; }
    }
}
