/*
 * Holds a driver for listing, with two field sets: a string id with name, email, phone, role and
 * status, and an int Id with Driver_name, Phone_number and licence data.
 */
namespace DataLayer.Models.Response.Driver
{
    // A driver in a list.
    public class Get_Driver
    {
        /// <summary>
        /// id is a string while Id is an int; C# treats them as separate properties.
        /// </summary>
        public string id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string D_ID { get; set; }
        public DateTime? joining_date { get; set; }
        public string role { get; set; }
        public string status { get; set; }
        public int Id { get; set; }
        public string Driver_name { get; set; }
        public string Phone_number { get; set; }
        public string Email_address { get; set; }
        public string Emirates_Id_Number { get; set; }
        public string Driver_licence_number { get; set; }
        public string Emirates { get; set; }
        public DateTime? Expire_Date { get; set; }
        public string Aadhar_number { get; set; }
        public string File_number { get; set; }
        public string Pin_code { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// assigned_status defaults to false when not set.
        /// </summary>
        public bool assigned_status { get; set; }
        /// <summary>
        /// Lastlogin and created_date_time are nullable, so an unset time stays null.
        /// </summary>
        public DateTime? Lastlogin { get; set; }
        public DateTime? created_date_time { get; set; }
    }
}
