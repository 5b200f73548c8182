using DataLayer.Models.Master.Vehicle;
using Microsoft.EntityFrameworkCore;

namespace DataLayer
{
    // Checklists and inspections: the master tables their services read.
    public partial class TruckDbContext
    {
        public DbSet<vehicle_types> vehicle_types { get; set; }
    }
}
