/*
 * Holds a fleet manager for listing, combining profile fields, a Status enum, truck and goal
 * counts, dates, address, per-role user id strings and image URLs.
 */
using DataLayer.Models.Enums;

namespace DataLayer.Models.Response.Get_Fleet
{
    // A fleet manager in a list.
    public class Get_AllFleet
    {
        public int user_id { get; set; }
        public string user_refid { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string profile_Image { get; set; }
        public string profile_Signature { get; set; }
        /// <summary>
        /// status is the Status enum, while role is a string and roles an int; each is set on its
        /// own.
        /// </summary>
        public Status status { get; set; }
        /// <summary>
        /// no_of_truck is a plain int, so it reads 0 when not filled in.
        /// </summary>
        public int no_of_truck { get; set; }
        public int roles { get; set; }
        public DateTime? created_at { get; set; }
        public int id { get; set; }
        public string name { get; set; }
        public DateTime? joining_date { get; set; }
        public string unit_number { get; set; }
        public string city { get; set; }
        public int service_goals { get; set; }
        public int repair_goals { get; set; }
        public string productive_hours { get; set; }
        public string street_address { get; set; }
        public string country { get; set; }
        /// <summary>
        /// zipcode is a non-nullable int here, so a missing code reads 0 and a code such as 01234
        /// is held as 1234.
        /// </summary>
        public int zipcode { get; set; }
        public string days_off { get; set; }
        public string department { get; set; }
        public string role { get; set; }
        public DateTime? created_date { get; set; }
        public DateTime? updated_date { get; set; }
        public string super_admin_user_id { get; set; }
        public string staff_user_id { get; set; }
        public string service_person_user_Id { get; set; }
        public string admin_user_id { get; set; }
        public string driver_user_id { get; set; }
        public string sales_user_Id { get; set; }
        public string w2_forms1099 { get; set; }
        public string pay_stab { get; set; }
        /// <summary>
        /// in_active defaults to false when not set.
        /// </summary>
        public bool in_active { get; set; }
        /// <summary>
        /// ExtendedProps is typed object, so any value may be stored and readers must cast it
        /// before use.
        /// </summary>
        public object ExtendedProps { get; set; }
        public string profile_image_url { get; set; }
        public string profile_image_thumbnail_url { get; set; }
        /// <summary>
        /// assignstatus is an int, not a bool, so its values are whatever the code that fills it
        /// writes.
        /// </summary>
        public int assignstatus { get; set; }
    }
}
