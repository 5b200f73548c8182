/*
 * Chooses the Stripe secret key for the whole process and writes the chosen key pair into
 * configuration. A key row in the database wins over configuration; only when no row exists does
 * isLive pick between the live and test configuration keys, and missing keys raise
 * InvalidOperationException.
 */
using DataLayer.Models.Master.Course_Admin;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Stripe;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Payment
{
    public class StripeService
    {
        private readonly TruckDbContext _context;
        private readonly IConfiguration _configuration;
        public StripeService(TruckDbContext context, IConfiguration configuration)
        {
            _context = context;
            _configuration = configuration;
        }

        public async Task InitializeStripeApiKeyAsync(bool isLive)
        {
            Payment_Keylive? paymentKey = await _context.payment_Keylives.FirstOrDefaultAsync();

            // Prefer keys from database if available
            if (paymentKey != null)
            {
                // With a database row, the live pair wins whenever both live values are set,
                // whatever isLive says; the test pair is used only when a live value is empty.
                if (!string.IsNullOrEmpty(paymentKey.stripe_keylive) && !string.IsNullOrEmpty(paymentKey.client_keylive))
                {
                    StripeConfiguration.ApiKey = paymentKey.stripe_keylive;
                    // Writing back into configuration lets CreateCheckoutSession, which rereads
                    // Stripe:SecretKey, use the same key.
                    _configuration["Stripe:SecretKey"] = paymentKey.stripe_keylive;
                    _configuration["Stripe:ApiKey"] = paymentKey.client_keylive;
                }
                else if (!string.IsNullOrEmpty(paymentKey.stripe_keytest) && !string.IsNullOrEmpty(paymentKey.client_keytest))
                {
                    StripeConfiguration.ApiKey = paymentKey.stripe_keytest;
                    _configuration["Stripe:SecretKey"] = paymentKey.stripe_keytest;
                    _configuration["Stripe:ApiKey"] = paymentKey.client_keytest;
                }
                else
                {
                    throw new InvalidOperationException("Stripe keys are missing or incomplete in the database.");
                }
            }
            else
            {
                // Fall back to keys in configuration based on the isLive flag
                StripeConfiguration.ApiKey = isLive
                    ? _configuration["Stripe:SecretKey"]
                    : _configuration["Stripe:TestSecretKey"];

                _configuration["Stripe:ApiKey"] = isLive
                    ? _configuration["Stripe:ClientKey"]
                    : _configuration["Stripe:TestClientKey"];

                // The check runs after the assignment, so on failure StripeConfiguration.ApiKey is
                // already left holding the empty or null value.
                if (string.IsNullOrEmpty(StripeConfiguration.ApiKey) || string.IsNullOrEmpty(_configuration["Stripe:ApiKey"]))
                {
                    throw new InvalidOperationException("Stripe keys are missing in both database and configuration.");
                }
            }
        }
    }


}
