/*
 * Declares the Stripe payment contract: finding or creating customers and accounts by email,
 * creating checkout sessions and setup intents, saving payments for each subscription request type
 * in a domain, and fetching live or test API keys.
 */
using DataLayer.Models.Request.Subscriber;
using Stripe;
using Stripe.Checkout;
using System.Threading.Tasks;

namespace BusinessRepository.Services.IPayment
{
    public interface IStripePayment_Service
    {
        Task<Customer> FindOrCreateCustomerAsync(string email);
        Task<Stripe.Account> FindOrCreateAdminAccountAsync(string email);
        /// <summary>
        /// amount is a long because Stripe amounts are integers in the currency's smallest unit,
        /// for example 1999 for 19.99 USD.
        /// </summary>
        Task<Session> CreateCheckoutSession(long amount, string currency, string productName);
        Task<SetupIntent> CreateSetupIntent();
        /// <summary>
        /// This is the only synchronous member here, and it returns a string for the given intent
        /// id.
        /// </summary>
        string CompletePaymentWithIntentId(string intentId);
        Task<string> SaveCustomerPayments(PaymentCompleteRequest paymentCompleteRequest, string domainName);
        Task<string> SaveCustomerPaymentsowner(Subscription_Request paymentCompleteRequest, string domainName);
        Task<string> SaveCustomerPaymentsmarket(Subscription_Requestmarket paymentCompleteRequest, string domainName);
        Task<string> SaveCustomerPaymentscompany(Subscription_Requestcompany paymentCompleteRequest, string domainName);
        Task<string> SaveCustomerPaymentsmarketfleet(Subscription_Requestmarketfleet paymentCompleteRequest, string domainName);
        Task<(string PublishableKey, string SecretKey)> GetStripeKeysAsync(bool isLive);
    }
}
