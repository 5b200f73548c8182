/*
 * Exposes one company database's notification rows to queries and inserts.
 */
using DataLayer.Models.Child.Mob_Notification;
using Microsoft.EntityFrameworkCore;

namespace DataLayer.Data
{
    public partial class Child_dbcontext
    {
        public DbSet<Notification_Creation> Notification_Creations { get; set; }
    }
}
