using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.User_Master
{
    // An owner-driver user (master database).
    public class CaraiUser_Creation
    {
        [Key]
        public int user_id { get; set; }
        public string user_refid { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string profile_Image { get; set; }
        public string company_name { get; set; }
    }
}
