namespace DataLayer.Models.Request.Subscriber
{
    // A Stripe customer as the payment reads it back.
    public class CustomerResource
    {
        public string CustomerId { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
    }
}
