/*
 * The options, including which database the context connects to, are supplied by whoever
 * constructs it.
 */
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Vehicle;
using Microsoft.EntityFrameworkCore;

namespace DataLayer.Data
{
    // The context of one company's own database.
    public partial class Child_dbcontext : DbContext
    {
        public Child_dbcontext(DbContextOptions<Child_dbcontext> options) : base(options)
        {
        }

        public DbSet<User_Creation> user_creations { get; set; }
        public DbSet<Vehicle_Creation> vehicle_creations { get; set; }
    }
}
