using DataLayer.Models.Master.Vehicle;
using Microsoft.EntityFrameworkCore;

namespace DataLayer
{
    // Repairs and invoices: the master sets they read.
    public partial class TruckDbContext
    {
        public DbSet<vehicle_types> vehicle_Type { get; set; }
    }
}
