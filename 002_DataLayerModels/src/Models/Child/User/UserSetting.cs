/*
 * Holds a nullable last-login time, which User_Creation carries as an unmapped property.
 */
namespace DataLayer.Models.Child.User
{
    public class UserSetting
    {
        public DateTime? lastlogin { get; set; }
    }
}
