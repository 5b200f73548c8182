using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Trip;
using Microsoft.EntityFrameworkCore;

namespace DataLayer.Data
{
    // Checklists and inspections: the company tables their services read and write.
    public partial class Child_dbcontext
    {
        public DbSet<Checklist_mobs> Checklist_mobs { get; set; }
        public DbSet<Trip_Creation> trip_creation { get; set; }
    }
}
