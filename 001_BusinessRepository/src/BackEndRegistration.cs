using BusinessRepository.IServices.ICompany;
using BusinessRepository.IServices.IData;
using BusinessRepository.IServices.Otp;
using BusinessRepository.Services.Company;
using BusinessRepository.Services.Data;
using BusinessRepository.Services.OTP;
using DataLayer.Data;
using DataLayer.Models.Authentication.User;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BusinessRepository
{
    // The start: creates the real classes of the back end from configuration.
    public static class BackEndRegistration
    {
        public static IServiceCollection AddBackEnd(this IServiceCollection services, IConfiguration configuration)
        {
            var master = configuration.GetConnectionString("Master");
            var child = configuration.GetConnectionString("Child") ?? master;
            services.AddSingleton<IConfiguration>(configuration);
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

            // vehicles and own-driver trips

            // checklists and inspections
            services.AddScoped<IServices.IChecklist.IChecklist_Service, Services.Checklist.Checklist_Service>();
            services.AddScoped<IServices.IInspection_Components.IInspection_Component_Service, Services.Inspection_Component_Service.Inspection_Component_Service>();

            // repairs and invoices

            // notifications

            // subscriptions and payments

            // plans, marketplace, products, quizzes, tutorials

            return services;
        }
    }
}
