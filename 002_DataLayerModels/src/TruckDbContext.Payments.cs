/*
 * Adds to the partial TruckDbContext the sets for payment keys, registration and marketplace
 * subscriptions, fleet-driver market subscriptions and owner-driver plans. LannobexUser_Creations
 * uses the same entity type as CaraiUser_Creations in the Trucks part. Both properties therefore
 * reach one entity type and the same rows.
 */
using DataLayer.Models.Master.Course_Admin;
using DataLayer.Models.Master.Plans;
using DataLayer.Models.Master.Product_;
using DataLayer.Models.Master.Quiz_;
using DataLayer.Models.Master.Subscription_table;
using DataLayer.Models.Master.User_Master;
using Microsoft.EntityFrameworkCore;

namespace DataLayer
{
    // Subscriptions and payments.
    public partial class TruckDbContext
    {
        public DbSet<Payment_Keylive> payment_Keylives { get; set; }
        public DbSet<OwnRegistration_Subscription> OwnRegistration_Subscriptions { get; set; }
        public DbSet<Marketplace_Subscription> Marketplace_Subscriptions { get; set; }
        public DbSet<CompanyRegistration_Subscription> CompanyRegistration_Subscription { get; set; }
        public DbSet<Fleetdriver_Marketsubscription> Fleetdriver_Marketsubscriptions { get; set; }
        public DbSet<OwnerDriver_SubscriptionPlan> OwnerDriver_SubscriptionPlans { get; set; }
        // The own-driver users (also CaraiUser_Creations).
        public DbSet<CaraiUser_Creation> LannobexUser_Creations { get; set; }
    }
}
