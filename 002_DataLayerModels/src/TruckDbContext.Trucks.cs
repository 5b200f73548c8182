/*
 * Adds vehicle-type, trip, inspection, checklist, service-manager, user and vehicle sets to the
 * partial TruckDbContext. vehicle_types shares its entity type with vehicle_Type in the repair
 * part, and CaraiUser_Creations with LannobexUser_Creations in the payments part, so each pair
 * reaches the same rows.
 */
using DataLayer.Models.Master.Checklist;
using DataLayer.Models.Master.Inspection_Driver;
using DataLayer.Models.Master.Trip_Driver;
using DataLayer.Models.Master.User_Master;
using DataLayer.Models.Master.Vehicle;
using DataLayer.Models.Master.Vehicle_Master;
using Microsoft.EntityFrameworkCore;

namespace DataLayer
{
    // Vehicles and own-driver trips: vehicle types and the own drivers' sets.
    public partial class TruckDbContext
    {
        public DbSet<vehicle_types> vehicle_types { get; set; }
        public DbSet<Trip_Master> Trip_Masters { get; set; }
        public DbSet<Inspection_Master> Inspection_Masters { get; set; }
        public DbSet<ck_master> ck_masters { get; set; }
        public DbSet<Service_OpManager> Service_OpManagers { get; set; }
        public DbSet<CaraiUser_Creation> CaraiUser_Creations { get; set; }
        public DbSet<Vehicle_CreationCarai> Vehicle_CreationCarais { get; set; }
    }
}
