/*
 * Holds three int ids: usertid, roleid and user_Id.
 */
namespace DataLayer.Models.Request.User
{
    public class User_Request
    {
        public int usertid { get; set; }
        public int roleid { get; set; }
        public int user_Id { get; set; }
    }
}
