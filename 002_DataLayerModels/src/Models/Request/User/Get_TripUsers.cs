/*
 * Holds two id and name pairs, user_id with first_name and id with name, plus a role string.
 */
namespace DataLayer.Models.Request.User
{
    // A pick-list entry for trips.
    public class Get_TripUsers
    {
        public int user_id { get; set; }
        public string first_name { get; set; }
        public int id { get; set; }
        public string name { get; set; }
        public string role { get; set; }
    }
}
