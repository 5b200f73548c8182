/*
 * Wraps Stripe calls for customers, connected accounts, Checkout sessions, setup and payment
 * intents, and reads stored Stripe keys from the database. Most calls use the process-wide
 * StripeConfiguration.ApiKey, which only CreateCheckoutSession sets in this class, so a key must
 * already be in place, for example through StripeService.InitializeStripeApiKeyAsync. The
 * find-or-create helpers return null on failure, while the save methods, CreateSetupIntent and
 * CreateCheckoutSession let errors reach the caller.
 */
using BusinessRepository.Services.IPayment;
using DataLayer.Models.Master.Course;
using DataLayer.Models.Request.Subscriber;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Stripe;
using Stripe.Checkout;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Payment
{
    public class StripePayment_Service : IStripePayment_Service
    {
        private readonly IConfiguration _configuration;
        private readonly TruckDbContext _truckDbContext;

        public StripePayment_Service(IConfiguration configuration, TruckDbContext truckDbContext)
        {
            _configuration = configuration;
            _truckDbContext = truckDbContext;
        }

        /// <summary>
        /// Returns the first Stripe customer with this email or creates one; any exception is
        /// written to the console and becomes a null result, so callers must check for null.
        /// </summary>
        public async Task<Customer> FindOrCreateCustomerAsync(string email)
        {
            try
            {
                var customerService = new CustomerService();
                // Limit 1 because only the first match is used; if several customers share the
                // email, Stripe's list order decides which one comes back.
                var options = new CustomerListOptions { Email = email, Limit = 1 };
                var customers = await customerService.ListAsync(options);

                if (customers.Data.Any())
                {
                    Console.WriteLine("Customer already exists: " + customers.Data.First().Id);
                    return customers.Data.First();
                }

                var newCustomer = await customerService.CreateAsync(new CustomerCreateOptions
                {
                    Email = email
                });

                Console.WriteLine("New customer created: " + newCustomer.Id);
                return newCustomer;
            }
            catch (StripeException e)
            {
                Console.WriteLine("Stripe error: " + e.Message);
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return null;
            }
        }



        /// <summary>
        /// Finds a connected account whose metadata Email equals the given email, or creates an
        /// Express account tagged that way; errors are written to the console and return null.
        /// </summary>
        public async Task<Account> FindOrCreateAdminAccountAsync(string email)
        {
            try
            {
                var accountService = new AccountService();

                // Only one page of up to 100 accounts is fetched, so an account beyond that page
                // is not matched and a new one is created instead.
                var accountListOptions = new AccountListOptions { Limit = 100 };
                var accounts = await accountService.ListAsync(accountListOptions);

                // Matching uses the Email metadata key, not the account's own email field, and the
                // string comparison is exact, so emails differing only in letter case do not
                // match.
                var existingAccount = accounts.Data.FirstOrDefault(acc =>
                    acc.Metadata != null &&
                    acc.Metadata.ContainsKey("Email") &&
                    acc.Metadata["Email"] == email);

                if (existingAccount != null)
                {
                    Console.WriteLine("Account found: " + existingAccount.Id);
                    return existingAccount;
                }

                // The Email metadata set here is what the search above looks for, so later calls
                // with the same email find this account.
                var newAccountOptions = new AccountCreateOptions
                {
                    Type = "express",
                    Email = email,
                    BusinessType = "individual",
                    Capabilities = new AccountCapabilitiesOptions
                    {
                        CardPayments = new AccountCapabilitiesCardPaymentsOptions { Requested = true },
                        Transfers = new AccountCapabilitiesTransfersOptions { Requested = true },
                    },
                    Metadata = new Dictionary<string, string>
                    {
                        { "Source", "App" },
                        { "Email", email }
                    }
                };

                var newAccount = await accountService.CreateAsync(newAccountOptions);
                Console.WriteLine("New account created with ID: " + newAccount.Id);
                return newAccount;
            }
            catch (StripeException e)
            {
                Console.WriteLine("Stripe error: " + e.Message);
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Builds a hosted Checkout session in payment mode with a single line item priced at
        /// amount, and returns the created session.
        /// </summary>
        public async Task<Session> CreateCheckoutSession(long amount, string currency, string productName)
        {
            try
            {
                // Sets the process-wide key from Stripe:SecretKey, which
                // InitializeStripeApiKeyAsync may have overwritten with the database key; every
                // later Stripe call in the process uses it.
                StripeConfiguration.ApiKey = _configuration["Stripe:SecretKey"];

                var domain = "http://localhost:4200";
                // Stripe replaces {CHECKOUT_SESSION_ID} in the success URL with the session ID, so
                // the success page can look the session up.
                var options = new SessionCreateOptions
                {
                    AllowedPaymentMethodTypes = new List<string> { "card" },
                    LineItems = new List<SessionLineItemOptions>
            {
                new SessionLineItemOptions
                {
                    // UnitAmount is in the currency's smallest unit: amount 1999 with currency
                    // "usd" charges 19.99 dollars, and with Quantity 1 the total equals amount.
                    PriceData = new SessionLineItemPriceDataOptions
                    {
                        UnitAmount = amount,
                        Currency = currency,
                        ProductData = new SessionLineItemPriceDataProductDataOptions
                        {
                            Name = productName,
                        },
                    },
                    Quantity = 1,
                },
            },
                    Mode = "payment",
                    SuccessUrl = domain + "/payment-success?session_id={CHECKOUT_SESSION_ID}",
                    CancelUrl = domain + "/payment-cancelled",
                };

                var service = new SessionService();
                Session session = service.Create(options);
                return session;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Creates a SetupIntent limited to cards, with no customer attached, for saving card
        /// details without a charge.
        /// </summary>
        public async Task<SetupIntent> CreateSetupIntent()
        {
            var options = new SetupIntentCreateOptions
            {
                AllowedPaymentMethodTypes = new List<string> { "card" },
            };

            var service = new SetupIntentService();
            var setupIntent = await service.CreateAsync(options);
            return setupIntent;
        }

        /// <summary>
        /// Confirms an existing PaymentIntent by ID and returns its client secret; a
        /// StripeException yields an empty string, other exceptions propagate.
        /// </summary>
        public string CompletePaymentWithIntentId(string intentId)
        {
            var paymentIntentService = new PaymentIntentService();
            try
            {
                var paymentIntent = paymentIntentService.Confirm(intentId);
                return paymentIntent.ClientSecret;
            }
            catch (StripeException e)
            {
                // Handle Stripe-specific errors
                return String.Empty;
            }
        }

        /// <summary>
        /// Creates a new Stripe customer with the request's email and its token as payment source,
        /// attaching that card; no existing customer is looked up, so repeat calls create another
        /// customer, and the result is always an empty string.
        /// </summary>
        public async Task<string> SaveCustomerPayments(PaymentCompleteRequest paymentCompleteRequest, string domainName)
        {
            var customerOptions = new CustomerCreateOptions
            {
                Email = paymentCompleteRequest.email,
                Source = paymentCompleteRequest.token // Stripe payment token
            };

            var customerService = new CustomerService();
            var customer = await customerService.CreateAsync(customerOptions);

            return String.Empty;
        }


        /// <summary>
        /// Same steps as SaveCustomerPayments, with the email read from user_email of this request
        /// type.
        /// </summary>
        public async Task<string> SaveCustomerPaymentsowner(Subscription_Request paymentCompleteRequest, string domainName)
        {
            var customerOptions = new CustomerCreateOptions
            {
                Email = paymentCompleteRequest.user_email,
                Source = paymentCompleteRequest.token // Stripe payment token
            };

            var customerService = new CustomerService();
            var customer = await customerService.CreateAsync(customerOptions);

            return String.Empty;
        }


        /// <summary>
        /// Same customer creation as SaveCustomerPaymentsowner for this request type.
        /// </summary>
        public async Task<string> SaveCustomerPaymentsmarket(Subscription_Requestmarket paymentCompleteRequest, string domainName)
        {
            var customerOptions = new CustomerCreateOptions
            {
                Email = paymentCompleteRequest.user_email,
                Source = paymentCompleteRequest.token // Stripe payment token
            };

            var customerService = new CustomerService();
            var customer = await customerService.CreateAsync(customerOptions);

            return String.Empty;
        }


        /// <summary>
        /// Same customer creation as SaveCustomerPaymentsowner for this request type.
        /// </summary>
        public async Task<string> SaveCustomerPaymentscompany(Subscription_Requestcompany paymentCompleteRequest, string domainName)
        {
            var customerOptions = new CustomerCreateOptions
            {
                Email = paymentCompleteRequest.user_email,
                Source = paymentCompleteRequest.token // Stripe payment token
            };

            var customerService = new CustomerService();
            var customer = await customerService.CreateAsync(customerOptions);

            return String.Empty;
        }

        /// <summary>
        /// Same customer creation as SaveCustomerPaymentsowner for this request type.
        /// </summary>
        public async Task<string> SaveCustomerPaymentsmarketfleet(Subscription_Requestmarketfleet paymentCompleteRequest, string domainName)
        {
            var customerOptions = new CustomerCreateOptions
            {
                Email = paymentCompleteRequest.user_email,
                Source = paymentCompleteRequest.token // Stripe payment token
            };

            var customerService = new CustomerService();
            var customer = await customerService.CreateAsync(customerOptions);

            return String.Empty;
        }
        /// <summary>
        /// Reads the first payment_Keylives row and returns its live or test key pair by isLive; no
        /// row throws, and, unlike InitializeStripeApiKeyAsync, the global Stripe key is left
        /// unchanged.
        /// </summary>
        public async Task<(string PublishableKey, string SecretKey)> GetStripeKeysAsync(bool isLive)
        {
            var keys = await _truckDbContext.payment_Keylives.FirstOrDefaultAsync();
            if (keys == null)
                throw new Exception("Payment keys are not configured.");

            // Null columns become empty strings: with isLive false and client_keytest null, the
            // publishable key is empty while the secret still comes from stripe_keytest.
            var publishable = isLive ? keys.client_keylive ?? "" : keys.client_keytest ?? "";
            var secret = isLive ? keys.stripe_keylive ?? "" : keys.stripe_keytest ?? "";

            return (publishable, secret);
        }

    }
}
