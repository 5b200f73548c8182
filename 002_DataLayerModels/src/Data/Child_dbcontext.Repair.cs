/*
 * Exposes the repair, invoice and audit tables of a company database on the shared
 * Child_dbcontext, plus extra handles on tables from other areas. Many properties repeat an entity
 * class under different names, so each spelling the calling code uses refers to a set of the same
 * class in the same context.
 */
using DataLayer.Models.Child.Audit;
using DataLayer.Models.Child.Invoice;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Logs;
using DataLayer.Models.Child.Mob_Notification;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.Service;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Vehicle;
using Microsoft.EntityFrameworkCore;

namespace DataLayer.Data
{
    // Repairs and invoices: the sets under each name the files use.
    public partial class Child_dbcontext
    {
        /// <summary>
        /// repair_Systems, repair_System, Repair_System and Repair_Systems are all sets of
        /// Repair_System; C# names are case-sensitive, so each casing is a separate property.
        /// </summary>
        public DbSet<Repair_System> repair_Systems { get; set; }
        public DbSet<Repair_System> repair_System { get; set; }
        public DbSet<Repair_System> Repair_System { get; set; }
        public DbSet<Repair_System> Repair_Systems { get; set; }
        public DbSet<RepairComponents> repair_Components { get; set; }
        public DbSet<RepairComponents> Repair_Components { get; set; }
        public DbSet<Repair_Logs> Repair_Logs { get; set; }
        public DbSet<Repair_Logs> repair_Logs { get; set; }
        public DbSet<Repair_Logs> Repair_Logs_Lists { get; set; }
        public DbSet<Breakdown_Reason> Breakdown_Reasons { get; set; }
        public DbSet<Breakdown_Reason> breakdown_Reason { get; set; }
        public DbSet<Schedule_In_Progress> Schedule_In_Progress { get; set; }
        /// <summary>
        /// Three casings of Invoice_repaircomponents sets; the last property's name equals its type
        /// name.
        /// </summary>
        public DbSet<Invoice_repaircomponents> Invoice_Repaircomponents { get; set; }
        public DbSet<Invoice_repaircomponents> Invoice_RepairComponents { get; set; }
        public DbSet<Invoice_repaircomponents> Invoice_repaircomponents { get; set; }
        public DbSet<Audit_Log> Audit_Logs { get; set; }
        public DbSet<Invoice_Creation> Invoice_Creations { get; set; }
        public DbSet<Invoice_Log> Invoice_Logs { get; set; }
        /// <summary>
        /// User_Creations and User_Creation here, along with user_creations and Users in other
        /// parts, all expose User_Creation.
        /// </summary>
        public DbSet<User_Creation> User_Creations { get; set; }
        public DbSet<Service_Creation> service_Creation { get; set; }
        public DbSet<Status_formaintain> Status_formaintain { get; set; }
        public DbSet<DataLayer.Models.Child.Inspection.Inspection_Components> inspection_Components { get; set; }

        // Sets of other areas' tables under the names the repair files use.
        public DbSet<Vehicle_Creation> Vehicle_Creation { get; set; }
        public DbSet<User_Creation> User_Creation { get; set; }
        /// <summary>
        /// Trip_Creation also appears as trip_creation in the checklist part, giving four names for
        /// one entity class.
        /// </summary>
        public DbSet<Trip_Creation> Trip_Creations { get; set; }
        public DbSet<Trip_Creation> trip_creations { get; set; }
        public DbSet<Trip_Creation> trip_Creation { get; set; }
        public DbSet<Inspection_Creation> Inspection_Creations { get; set; }
        public DbSet<Inspection_Creation> Inspection_ { get; set; }
        public DbSet<Trip_Logs> Trip_Logs { get; set; }
        /// <summary>
        /// Same class as Notification_Creations in the notification part.
        /// </summary>
        public DbSet<Notification_Creation> notification_ { get; set; }
    }
}
