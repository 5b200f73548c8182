using BusinessRepository.IServices.ICompany;
using BusinessRepository.IServices.IEmailNotification;
using BusinessRepository.IServices.ISubscribers;
using BusinessRepository.Services.IPayment;
using BusinessRepository.Services.Payment;
using BusinessRepository.Services.Subscribers;
using BusinessRepository.IServices.IData;
using BusinessRepository.IServices.INotification;
using BusinessRepository.IServices.IUserManagement;
using BusinessRepository.IServices.Otp;
using BusinessRepository.IServices.ITrip_Driver;
using BusinessRepository.IServices.ITruck_Details;
using BusinessRepository.Services.Company;
using BusinessRepository.Services.Data;
using BusinessRepository.Services.Notification;
using BusinessRepository.Services.EmailNotification;
using BusinessRepository.Services.Tutorial.User;
using BusinessRepository.Services.OTP;
using BusinessRepository.Services.Trip_Driver;
using BusinessRepository.Services.Truck_Detail;
using DataLayer.Data;
using DataLayer.Models.Authentication.User;
using FirebaseAdmin;
using Google.Apis.Auth.OAuth2;
using DataLayer.Models.Email;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace BusinessRepository
{
    // The start: creates the real classes of the back end from configuration.
    public static class BackEndRegistration
    {
        private static readonly object FirebaseLock = new();

        public static IServiceCollection AddBackEnd(this IServiceCollection services, IConfiguration configuration)
        {
            var master = configuration.GetConnectionString("Master");
            var child = configuration.GetConnectionString("Child") ?? master;
            services.TryAddSingleton<IConfiguration>(configuration);
            services.AddDbContext<TruckDbContext>(o => o.UseMySql(master, ServerVersion.AutoDetect(master)));
            services.AddDbContext<Child_dbcontext>(o => o.UseMySql(child, ServerVersion.AutoDetect(child)));
            services.AddIdentity<ApplicationUser, IdentityRole<int>>()
                .AddEntityFrameworkStores<TruckDbContext>()
                .AddDefaultTokenProviders();

            services.AddScoped<IDatabaseConnectionService, DatabaseConnectionService>();
            services.AddSingleton<IChildDbContextFactory, ChildDbContextFactory>();
            services.AddScoped<ICompany_Service, Company_Service>();
            services.AddSingleton<IOTPService, OTPService>();
            services.AddSignalR();
            services.AddHttpContextAccessor();

            // users and e-mail
            services.AddSingleton(configuration.GetSection("EmailConfiguration").Get<Email_Configuration>() ?? new Email_Configuration());
            services.AddScoped<IEmail_Notification, Email_Notification_Service>();
            services.AddScoped<IUser_Management, User_Management>();

            // vehicles and own-driver trips
            services.AddScoped<ITruck_Service, Truck_Service>();
            services.AddScoped<ITrip_OwnDriver, Trip_OwnDriver>();

            // checklists and inspections
            services.AddScoped<IServices.IChecklist.IChecklist_Service, Services.Checklist.Checklist_Service>();
            services.AddScoped<IServices.IInspection_Components.IInspection_Component_Service, Services.Inspection_Component_Service.Inspection_Component_Service>();

            // repairs and invoices
            services.AddScoped<BusinessRepository.IServices.IAuditLog_Service, BusinessRepository.Services.AuditLog.AuditLog_Service>();
            services.AddScoped<BusinessRepository.IServices.IRepair.IRepairComponent_Service, BusinessRepository.Services.Repair.RepairComponent_Service>();
            services.AddScoped<BusinessRepository.IServices.IRepair.IRepair_service, BusinessRepository.Services.Repair.Repair_Service>();
            services.AddScoped<BusinessRepository.IServices.IInvoice.IInvoice_Service, BusinessRepository.Services.Invoice.Invoice_Service>();

            // notifications
            services.AddHttpClient<INotificationService, NotificationService>();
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
            if (!string.IsNullOrEmpty(configuration["Stripe:SecretKey"])) Stripe.StripeConfiguration.ApiKey = configuration["Stripe:SecretKey"];

            // plans, marketplace, products, quizzes, tutorials
            services.AddScoped<BusinessRepository.IServices.IPricingPlan_Service.IPricePlan, BusinessRepository.Services.PricingPlan_Service.PricePlan>();
            services.AddScoped<BusinessRepository.IServices.ISubscription_Plan.ISubscriptionplan_Service, BusinessRepository.Services.Subscription_Plan.Subscriptionplan_Service>();
            services.AddScoped<BusinessRepository.IServices.IMarketplace.IMarketplace_Service, BusinessRepository.Services.Marketplace.Marketplace_Service>();
            services.AddScoped<BusinessRepository.IServices.IProduct.IProduct_Service, BusinessRepository.Services.Product.Product_Service>();
            services.AddScoped<BusinessRepository.IServices.IQuiz.IQuiz_Service, BusinessRepository.Services.Quiz.Quiz_Service>();
            services.AddScoped<BusinessRepository.IServices.ITutorial.ITutorial_Service, BusinessRepository.Services.Tutorial.Tutorial_Service>();

            return services;
        }
    }
}
