/*
 * Maps a platform driver with verification flags and a plan window.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.OwnDriver
{
    // A driver registered on the platform (master database); owner-drivers have user_role OwnerDriver.
    public class Driver
    {
        [Key]
        public int User_id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// A long, not the Role enum, so a comparison with Role.OwnerDriver needs a cast.
        /// </summary>
        public long user_role { get; set; }
        public bool Phone_Verify { get; set; }
        public bool Email_verify { get; set; }
        public int? NumberofServicesUsed { get; set; }
        public bool sub_status { get; set; }
        /// <summary>
        /// Plan start and end are both nullable, so a driver may have no plan dates.
        /// </summary>
        public DateTime? start_plan_at { get; set; }
        public DateTime? end_plan_at { get; set; }
        public DateTime? created_at { get; set; }
        public bool Is_delete { get; set; }
    }
}
