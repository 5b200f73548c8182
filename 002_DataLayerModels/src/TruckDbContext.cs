/*
 * Sets up the EF Core context that combines ASP.NET Core Identity, with int keys for users and
 * roles, with the checklist, truck and company tables. The constructor takes injected options.
 * OnModelCreating first lets the Identity base configure its tables, then adds the
 * checklist-to-user relationship and seeds four roles.
 */
using DataLayer.Models.Authentication.User;
using DataLayer.Models.CheckList;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Truck;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
namespace DataLayer
{
    public partial class TruckDbContext : IdentityDbContext<ApplicationUser,Microsoft.AspNetCore.Identity.IdentityRole<int>,int>
    {
        public TruckDbContext(DbContextOptions<TruckDbContext>options):base(options)
        {
            
        }
        public DbSet<Checklist_Master> Checklist_Master { get; set; }
        public DbSet<Checklist_Items> Checklist_Items { get; set; }
        public DbSet<Checklist_Sub_Items> Checklist_Subitems { get; set; }
        /// <summary>
        /// By convention the table name comes from this property name, checklist_mas_transaction,
        /// rather than from the entity class name.
        /// </summary>
        public DbSet<Checklist_Transaction> checklist_mas_transaction { get; set; }
        public DbSet<Truck_Details>Truck_Details{ get; set; }
        public DbSet<company> company { get; set; }
        public DbSet<company_plans> company_plans { get; set; }
        public DbSet<plans> plans { get; set; }

       protected  override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // This must run first. Without it, the Identity entities have no keys configured and
            // model building fails.
            base.OnModelCreating(modelBuilder);
            // WithMany() with no argument creates a one-to-many link with no collection on
            // ApplicationUser. The foreign key repeats what the ForeignKey attribute on UserId
            // already states.
            modelBuilder.Entity<Checklist_Transaction>()
            .HasOne<ApplicationUser>(ct => ct.ApplicationUser) 
            .WithMany()                                      
            .HasForeignKey(ct => ct.UserId);                

            SeedRoles(modelBuilder);
        }
        /// <summary>
        /// HasData rows are written by migrations, so the fixed Ids 1 to 4 identify the roles.
        /// Changing an Id later makes the next migration remove that row and insert a new one.
        /// NormalizedName is the upper-case Name, because Identity looks roles up by the normalized
        /// form.
        /// </summary>
        private static void SeedRoles(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<IdentityRole<int>>().HasData(
                new IdentityRole<int> { Id = 1, Name = "Admin", NormalizedName = "ADMIN" },
                new IdentityRole<int> { Id = 2, Name = "User", NormalizedName = "USER" },
                new IdentityRole<int> { Id = 3, Name = "ServiceCenter", NormalizedName = "SERVICECENTER" },
                new IdentityRole<int> { Id = 4, Name = "FleetManager", NormalizedName = "FLEETMANAGER" }
            
            );
        }
    }
}
