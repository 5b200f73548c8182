/*
 * Adds the super-admin and driver-role sets to the partial TruckDbContext.
 */
using DataLayer.Models.Child.User;
using DataLayer.Models.Master.Plans;
using DataLayer.Models.Master.Super_admin;
using Microsoft.EntityFrameworkCore;

namespace DataLayer
{
    public partial class TruckDbContext
    {
        public DbSet<superadmins> superadmin { get; set; }
        public DbSet<driverroles> driverroles { get; set; }
    }
}
