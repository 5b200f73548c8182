/*
 * Wires the back end into an IServiceCollection from an IConfiguration: two MySQL EF Core
 * contexts, ASP.NET Identity stored in the first of them, SignalR, HTTP context access, and the
 * domain services that callers resolve by interface. Most services are scoped, so within one
 * request they share one TruckDbContext; the child context factory, OTPService, the configuration
 * and the e-mail settings are singletons. Besides registering, AddBackEnd sets two process-wide
 * globals while it runs, the default FirebaseApp and Stripe's static API key, so it is meant to
 * run once at startup; it returns the same collection for chaining.
 */
using BusinessRepository.IServices.IChecklist;
using BusinessRepository.IServices.ICompany;
using BusinessRepository.IServices.IData;
using BusinessRepository.IServices.IEmailNotification;
using BusinessRepository.IServices.IInspection_Components;
using BusinessRepository.IServices.IInvoice;
using BusinessRepository.IServices.IMarketplace;
using BusinessRepository.IServices.INotification;
using BusinessRepository.IServices.IPricingPlan_Service;
using BusinessRepository.IServices.IProduct;
using BusinessRepository.IServices.IQuiz;
using BusinessRepository.IServices.IRepair;
using BusinessRepository.IServices.ISubscribers;
using BusinessRepository.IServices.ISubscription_Plan;
using BusinessRepository.IServices.ITrip_Details;
using BusinessRepository.IServices.ITrip_Driver;
using BusinessRepository.IServices.ITruck_Details;
using BusinessRepository.IServices.ITutorial;
using BusinessRepository.IServices.IUserManagement;
using BusinessRepository.IServices.Otp;
using BusinessRepository.IServices;
using BusinessRepository.Services.AuditLog;
using BusinessRepository.Services.Checklist;
using BusinessRepository.Services.Company;
using BusinessRepository.Services.Data;
using BusinessRepository.Services.EmailNotification;
using BusinessRepository.Services.IPayment;
using BusinessRepository.Services.Inspection_Component_Service;
using BusinessRepository.Services.Invoice;
using BusinessRepository.Services.Marketplace;
using BusinessRepository.Services.Notification;
using BusinessRepository.Services.OTP;
using BusinessRepository.Services.Payment;
using BusinessRepository.Services.PricingPlan_Service;
using BusinessRepository.Services.Product;
using BusinessRepository.Services.Quiz;
using BusinessRepository.Services.Repair;
using BusinessRepository.Services.Subscribers;
using BusinessRepository.Services.Subscription_Plan;
using BusinessRepository.Services.Trip;
using BusinessRepository.Services.Trip_Driver;
using BusinessRepository.Services.Truck_Detail;
using BusinessRepository.Services.Tutorial.User;
using BusinessRepository.Services.Tutorial;
using DataLayer.Data;
using DataLayer.Models.Authentication.User;
using DataLayer.Models.Email;
using FirebaseAdmin;
using Google.Apis.Auth.OAuth2;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace BusinessRepository
{
    // The start: creates the real classes of the back end from configuration.
    public static class BackEndRegistration
    {
        /// <summary>
        /// Guards the check-and-create of FirebaseApp.DefaultInstance so concurrent AddBackEnd
        /// calls in one process create at most one default app, since the Firebase Admin SDK
        /// refuses a second default app.
        /// </summary>
        private static readonly object FirebaseLock = new();

        public static IServiceCollection AddBackEnd(this IServiceCollection services, IConfiguration configuration)
        {
            // When "Child" is absent the child context reuses the master string, so with only
            // "Master" configured both contexts point at the same database.
            var master = configuration.GetConnectionString("Master");
            var child = configuration.GetConnectionString("Child") ?? master;
            // TryAdd keeps an IConfiguration the host has already registered instead of replacing
            // it.
            services.TryAddSingleton<IConfiguration>(configuration);
            // The server's version is asked once, on the first context, not on every scope.
            var masterVersion = new Lazy<ServerVersion>(() => ServerVersion.AutoDetect(master));
            var childVersion = new Lazy<ServerVersion>(() => ServerVersion.AutoDetect(child));
            // The options lambda runs when a context is first built, so the first .Value connects
            // to the server to detect its version; registration itself never touches the database,
            // and an unreachable server shows up on the first request instead. The default Lazy
            // mode lets only one thread run each detection.
            services.AddDbContext<TruckDbContext>(o => o.UseMySql(master, masterVersion.Value));
            services.AddDbContext<Child_dbcontext>(o => o.UseMySql(child, childVersion.Value));
            // Identity uses int keys for users and roles and keeps its stores in TruckDbContext,
            // on the master connection.
            services.AddIdentity<ApplicationUser, IdentityRole<int>>()
                .AddEntityFrameworkStores<TruckDbContext>()
                .AddDefaultTokenProviders();

            services.AddScoped<IDatabaseConnectionService, DatabaseConnectionService>();
            // The factory is one instance shared by every request, so each context it hands out
            // belongs to the caller; AuditLog_Service and Checklist_Service dispose theirs with
            // using.
            services.AddSingleton<IChildDbContextFactory, ChildDbContextFactory>();
            services.AddScoped<ICompany_Service, Company_Service>();
            services.AddSingleton<IOTPService, OTPService>();
            services.AddSignalR();
            services.AddHttpContextAccessor();

            // users and e-mail
            services.AddSingleton(configuration.GetSection("EmailConfiguration").Get<Email_Configuration>() ?? new Email_Configuration());
            // The e-mail settings registered just above are bound once at startup from the
            // EmailConfiguration section, or default-constructed when the section is missing, so
            // later configuration changes are not picked up.
            services.AddScoped<IEmail_Notification, Email_Notification_Service>();
            services.AddScoped<IUser_Management, User_Management>();

            // vehicles and own-driver trips
            services.AddScoped<ITruck_Service, Truck_Service>();
            services.AddScoped<ITrip_OwnDriver, Trip_OwnDriver>();
            services.AddScoped<ITrip_Service, Trip_Service>();

            // checklists and inspections
            services.AddScoped<IChecklist_Service, Checklist_Service>();
            services.AddScoped<IInspection_Component_Service, Inspection_Component_Service>();

            // repairs and invoices
            services.AddScoped<IAuditLog_Service, AuditLog_Service>();
            services.AddScoped<IRepairComponent_Service, RepairComponent_Service>();
            services.AddScoped<IRepair_service, Repair_Service>();
            services.AddScoped<IInvoice_Service, Invoice_Service>();

            // notifications
            services.AddHttpClient<INotificationService, NotificationService>();
            // Firebase is initialized here at registration time rather than on first use, and only
            // when Firebase:ProjectId is set; the file named by Firebase:CredentialFile is read
            // relative to the application's base directory.
            var firebase = configuration.GetSection("Firebase");
            lock (FirebaseLock)
                if (firebase["ProjectId"] != null && FirebaseApp.DefaultInstance == null)
                    FirebaseApp.Create(new AppOptions
                    {
                        ProjectId = firebase["ProjectId"],
                        Credential = GoogleCredential.FromFile(Path.Combine(AppContext.BaseDirectory, firebase["CredentialFile"])),
                    });

            // subscriptions and payments
            services.AddScoped<ISubscribers_Service, Subscriber_Service>();
            services.AddScoped<IStripePayment_Service, StripePayment_Service>();
            services.AddScoped<StripeService>();
            services.AddScoped<Stripe.TokenService>();
            services.AddScoped<Stripe.CustomerService>();
            services.AddScoped<Stripe.ChargeService>();
            // StripeConfiguration.ApiKey is static and process-wide; an empty or missing
            // Stripe:SecretKey leaves whatever value it already had.
            if (!string.IsNullOrEmpty(configuration["Stripe:SecretKey"])) Stripe.StripeConfiguration.ApiKey = configuration["Stripe:SecretKey"];

            // plans, marketplace, products, quizzes, tutorials
            services.AddScoped<IPricePlan, PricePlan>();
            services.AddScoped<ISubscriptionplan_Service, Subscriptionplan_Service>();
            services.AddScoped<IMarketplace_Service, Marketplace_Service>();
            services.AddScoped<IProduct_Service, Product_Service>();
            services.AddScoped<IQuiz_Service, Quiz_Service>();
            services.AddScoped<ITutorial_Service, Tutorial_Service>();

            return services;
        }
    }
}
