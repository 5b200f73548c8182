/*
 * Adds the user, role and driver sets; Users is one more set of User_Creation besides
 * user_creations.
 */
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.User;
using Microsoft.EntityFrameworkCore;

namespace DataLayer.Data
{
    public partial class Child_dbcontext
    {
        /// <summary>
        /// Same entity class as user_creations in the base part of this context.
        /// </summary>
        public DbSet<User_Creation> Users { get; set; }
        public DbSet<roles_by_user> Roles_By_Users { get; set; }
        public DbSet<Driver> drivers { get; set; }
        public DbSet<Servicemanager> servicemangers { get; set; }
        public DbSet<driverroles> driverroles { get; set; }
        public DbSet<direct_asign_driver> direct_asign_driver { get; set; }
        public DbSet<trip_status> trip_status { get; set; }
        public DbSet<mobilerepairs> mobilerepairs { get; set; }
    }
}
