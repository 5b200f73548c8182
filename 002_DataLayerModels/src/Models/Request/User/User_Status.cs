/*
 * Holds two ids and two int status values, isActive and UserStatus.
 */
namespace DataLayer.Models.Request.User
{
    public class User_Status
    {
        public int Id { get; set; }
        public int isActive { get; set; }
        public int user_ID { get; set; }
        public int UserStatus { get; set; }
    }
}
