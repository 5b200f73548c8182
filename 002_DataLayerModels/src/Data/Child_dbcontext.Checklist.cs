using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Logs;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Child.User;
using Microsoft.EntityFrameworkCore;

namespace DataLayer.Data
{
    // Checklists and inspections: the company tables their services read and write.
    public partial class Child_dbcontext
    {
        public DbSet<Inspection_Creation> Inspection_Creations { get; set; }
        public DbSet<Checklist_mobs> Checklist_mobs { get; set; }
        public DbSet<Trip_Logs> Trip_Logs { get; set; }
        public DbSet<Trip_Creation> Trip_Creations { get; set; }
        public DbSet<Trip_Creation> trip_creation { get; set; }
        public DbSet<User_Creation> User_Creations { get; set; }
    }
}
