/*
 * Holds the lookup values for a mobile user: two user ids, a domain_name and a RoleId.
 */
namespace DataLayer.Models.Request.User
{
    public class Get_MobileUser
    {
        public int UserId { get; set; }
        public string domain_name { get; set; }
        public int userId { get; set; }
        public int RoleId { get; set; }
    }
}
