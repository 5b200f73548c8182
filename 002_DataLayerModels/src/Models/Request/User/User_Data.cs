/*
 * Holds the nested user block carried in the data property of Service_Request and User_Response:
 * token, login, joining date, address, salary and goal.
 */
namespace DataLayer.Models.Request.User
{
    // The user part of an older create request (token, name, login and address).
    public class User_Data
    {
        public string Token { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Password { get; set; }
        public DateTime? joiningdate { get; set; }
        public string street_address { get; set; }
        /// <summary>
        /// status is a plain int here, unlike the Status enum used by the outer request classes.
        /// </summary>
        public int status { get; set; }
        public string country { get; set; }
        public string state { get; set; }
        public string city { get; set; }
        /// <summary>
        /// zipcode, salary and goal are nullable, so missing values bind as null rather than zero.
        /// </summary>
        public int? zipcode { get; set; }
        public decimal? salary { get; set; }
        public string unit_number { get; set; }
        public int? goal { get; set; }
        public int? created_by { get; set; }
    }
}
