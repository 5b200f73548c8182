/*
 * Adds the two notification sets, master and course notifications, to the partial TruckDbContext.
 */
using DataLayer.Models.Child.Mob_Notification;
using Microsoft.EntityFrameworkCore;

namespace DataLayer
{
    public partial class TruckDbContext
    {
        public DbSet<Notification_Creations_Master> Notification_Creations_Master { get; set; }
        public DbSet<Notification_Create_Courses> Notification_Create_Courses { get; set; }
    }
}
