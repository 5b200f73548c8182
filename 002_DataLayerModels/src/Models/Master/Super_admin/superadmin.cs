using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Super_admin
{
    // A super-admin of the platform (master database).
    public class superadmin
    {
        [Key]
        public int id { get; set; }
        public string name { get; set; }
        public string profile_url { get; set; }
    }
}
