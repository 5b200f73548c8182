/*
 * Adds to the partial TruckDbContext the sets for pricing plans, own-driver sub-plans, drivers,
 * KYC records, providers, courses, products, quizzes with their submissions, tutorials and the
 * subscription system. By EF Core convention each set's property name, as spelled, is also its
 * table name unless model configuration maps it otherwise. Renaming a property can therefore
 * rename a table.
 */
using DataLayer.Models.Master.Course_Admin;
using DataLayer.Models.Master.OwnDriver;
using DataLayer.Models.Master.Plans;
using DataLayer.Models.Master.Product_;
using DataLayer.Models.Master.Quiz_;
using DataLayer.Models.Master.Subscription_table;
using DataLayer.Models.Master.subplans;
using DataLayer.Models.Master.Tutorial;
using Microsoft.EntityFrameworkCore;

namespace DataLayer
{
    // Plans, the marketplace (providers, courses, products, quizzes) and tutorials.
    public partial class TruckDbContext
    {
        public DbSet<pricing_plans> pricing_plans { get; set; }
        public DbSet<Subscriptionsubplan_OwnDriver> Subscriptionsubplan_OwnDrivers { get; set; }
        public DbSet<Driver> Driver { get; set; }
        public DbSet<Kyc> Kycs { get; set; }
        public DbSet<courseadmin> courseadmin { get; set; }
        public DbSet<Course_Creation> Course_Creations { get; set; }
        public DbSet<Course_Category> Course_Categories { get; set; }
        public DbSet<Course_Type> Course_Types { get; set; }
        public DbSet<Product_Creation> Product_Creations { get; set; }
        public DbSet<Product_Catagory> Product_Catagories { get; set; }
        public DbSet<Quiz_Creation> Quiz_Creations { get; set; }
        public DbSet<Quiz_Category> Quiz_Categories { get; set; }
        public DbSet<QuizSubmission> Quiz_Submissions { get; set; }
        public DbSet<tutorial> tutorials { get; set; }
        public DbSet<Subscription_System> Subscription_Systems { get; set; }
    }
}
