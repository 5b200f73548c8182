/*
 * Holds one service manager as plain properties: login identity, images, profile, address, goals
 * and productive hours. A second group covers Id, name, phone, email, Emirates ID, licence, expiry
 * and PIN fields. No member is computed or checked, and nothing here keeps the two groups in step.
 */
using DataLayer.Models.Enums;

namespace DataLayer.Models.Response.Service_Manager
{
    // A service manager in a list.
    public class Get_ServiceManager
    {
        public int user_id { get; set; }
        public string user_refid { get; set; }
        public string firstname { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string profile_Image { get; set; }
        public string profile_Signature { get; set; }
        /// <summary>
        /// An unset status reads as the Status enum's zero value, not as null.
        /// </summary>
        public Status status { get; set; }
        /// <summary>
        /// id here and Id further down are separate properties that differ only by case, which C#
        /// keeps apart. Each must be set on its own.
        /// </summary>
        public int id { get; set; }
        public string name { get; set; }
        public DateTime? joining_date { get; set; }
        public string unit_number { get; set; }
        public int Service_goals { get; set; }
        public int repair_goals { get; set; }
        public string productive_hours { get; set; }
        public string street_address { get; set; }
        public string country { get; set; }
        public string state { get; set; }
        public string city { get; set; }
        public int zipcode { get; set; }
        public string department { get; set; }
        public string role { get; set; }
        public DateTime? created_date { get; set; }
        public DateTime? updated_date { get; set; }
        public int Id { get; set; }
        public string Service_Manager_name { get; set; }
        public string Phone_number { get; set; }
        public string Email_address { get; set; }
        public string Emirates_Id_Number { get; set; }
        public string Driver_licence_number { get; set; }
        public string Emirates { get; set; }
        public DateTime? Expire_Date { get; set; }
        public string Pin_code { get; set; }
        public string Remarks { get; set; }
        public bool assigned_status { get; set; }
        public DateTime? Lastlogin { get; set; }
        public DateTime? created_date_time { get; set; }
        /// <summary>
        /// Null when unset; the other nullable dates here behave the same way.
        /// </summary>
        public int? serviceprovider_id { get; set; }
    }
}
