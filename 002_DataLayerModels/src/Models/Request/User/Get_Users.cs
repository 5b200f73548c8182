/*
 * Holds two id and name pairs: user_id with first_name, and id with name.
 */
namespace DataLayer.Models.Request.User
{
    // A pick-list entry.
    public class Get_Users
    {
        public int user_id { get; set; }
        public string first_name { get; set; }
        public int id { get; set; }
        public string name { get; set; }
    }
}
