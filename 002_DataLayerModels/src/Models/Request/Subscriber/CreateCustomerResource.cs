namespace DataLayer.Models.Request.Subscriber
{
    // The Stripe customer to create for a payment.
    public class CreateCustomerResource
    {
        public string Email { get; set; }
        public string Name { get; set; }
    }
}
