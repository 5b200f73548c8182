/*
 * Persists a company user as an EF Core entity keyed by user_id, while its unmapped members only
 * ever live in memory. The trip_Creations collection is linked through Trip_Creation.driver_id, so
 * the trips it loads are those where this user is the driver.
 */
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Enum;
using DataLayer.Models.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Child.User
{
    // A company user (driver 2, fleet manager 3, service manager 4) in the company's database (sets "user_creations",
    // "User_Creations", "Users"). The [NotMapped] members are the shapes the older versions return it as: a response
    // envelope with flat profile fields.
    public class User_Creation
    {
        [Key]
        public int user_id { get; set; }
        public string user_refid { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string address { get; set; }
        public string address2 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public int? zipcode { get; set; }
        public DateTime? dateofbirth { get; set; }
        public string password_hash { get; set; }
        public string driving_licenceno { get; set; }
        public string profile_Image { get; set; }
        public string profile_signature { get; set; }
        public UserType? user_logintype { get; set; }
        /// <summary>
        /// An int column, separate from the unmapped role_id and user_role, so only roles is saved.
        /// </summary>
        public int roles { get; set; }
        /// <summary>
        /// Non-nullable, so a user whose status is never set holds (Status)0.
        /// </summary>
        public Status status { get; set; }
        public bool assigned_status { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
        public int? updated_by { get; set; }
        public DateTime? updated_at { get; set; }
        public DateOnly? assigned_date { get; set; }
        /// <summary>
        /// Separate mapped columns beside firstname and lastname; setting one pair leaves the other
        /// untouched.
        /// </summary>
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string reset_Email { get; set; }
        public string phone_Number { get; set; }
        /// <summary>
        /// Non-nullable, so it holds DateTime.MinValue unless assigned.
        /// </summary>
        public DateTime register_Time { get; set; }
        /// <summary>
        /// nameof yields "driver_id", which names the key on Trip_Creation; renaming that property
        /// changes this attribute at compile time.
        /// </summary>
        [ForeignKey(nameof(Trip_Creation.driver_id))]
        public ICollection<Trip_Creation> trip_Creations { get; set; }
        public bool Isdeleted { get; set; }
        public string fcmtoken { get; set; }

        /// <summary>
        /// These members are neither written to nor read from the table, so values set here are
        /// gone after a save and reload.
        /// </summary>
        [NotMapped] public bool IsSuccess { get; set; }
        [NotMapped] public int StatusCode { get; set; }
        [NotMapped] public string Message { get; set; }
        [NotMapped] public object Response { get; set; }
        /// <summary>
        /// id (int) and ID (string) are distinct properties whose names differ only by case.
        /// </summary>
        [NotMapped] public int id { get; set; }
        [NotMapped] public string ID { get; set; }
        [NotMapped] public string name { get; set; }
        [NotMapped] public string emergency_contact_name { get; set; }
        [NotMapped] public DateTime? date_joining { get; set; }
        /// <summary>
        /// user_status and the string user_role are unmapped counterparts of the mapped status and
        /// roles; only the mapped ones persist.
        /// </summary>
        [NotMapped] public int user_status { get; set; }
        [NotMapped] public string user_role { get; set; }
        [NotMapped] public int role_id { get; set; }
        [NotMapped] public string cdl_class { get; set; }
        [NotMapped] public string license_number { get; set; }
        /// <summary>
        /// An int here, while Driver and Servicemanager use decimal?, so a fractional amount must
        /// be converted to fit.
        /// </summary>
        [NotMapped] public int salary { get; set; }
        [NotMapped] public DateTime? expiry_date { get; set; }
        [NotMapped] public string days_off { get; set; }
        [NotMapped] public string profile_image_url { get; set; }
        [NotMapped] public string driver_license_image_url { get; set; }
        [NotMapped] public string profile_url { get; set; }
        [NotMapped] public string country { get; set; }
        [NotMapped] public string street_address { get; set; }
        [NotMapped] public string unit_number { get; set; }
        [NotMapped] public decimal? safety_bonus { get; set; }
        /// <summary>
        /// is_active is a string while in_active below is a bool; they are independent values.
        /// </summary>
        [NotMapped] public string is_active { get; set; }
        [NotMapped] public string productive_hours { get; set; }
        [NotMapped] public DateTime? created_date { get; set; }
        [NotMapped] public DateTime? updated_date { get; set; }
        [NotMapped] public string super_admin_user_id { get; set; }
        [NotMapped] public string staff_user_id { get; set; }
        [NotMapped] public string service_person_user_Id { get; set; }
        [NotMapped] public string driver_user_id { get; set; }
        [NotMapped] public string admin_user_id { get; set; }
        [NotMapped] public string sales_user_Id { get; set; }
        [NotMapped] public string w2_forms1099 { get; set; }
        [NotMapped] public string pay_stab { get; set; }
        [NotMapped] public bool in_active { get; set; }
        [NotMapped] public string driver_ID { get; set; }
        [NotMapped] public string phon_country { get; set; }
        [NotMapped] public string image_url { get; set; }
        [NotMapped] public string proof_image { get; set; }
        [NotMapped] public string proof_image2 { get; set; }
        [NotMapped] public string drivingLicense { get; set; }
        /// <summary>
        /// Unmapped, unlike updated_by and updated_at, which are the fields that persist.
        /// </summary>
        [NotMapped] public int? lastUpdatedById { get; set; }
        [NotMapped] public DateTime? lastUpdatedAt { get; set; }
        [NotMapped] public string fullname { get; set; }
        [NotMapped] public string mobile_number { get; set; }
        [NotMapped] public string email_address { get; set; }
        [NotMapped] public string emirates_id_number { get; set; }
        [NotMapped] public string driver_licence_number { get; set; }
        [NotMapped] public string emirates { get; set; }
        [NotMapped] public DateTime? expire_date { get; set; }
        [NotMapped] public string aadhar_number { get; set; }
        [NotMapped] public string file_number { get; set; }
        [NotMapped] public string pin_code { get; set; }
        [NotMapped] public string remarks { get; set; }
        [NotMapped] public DateTime? created_date_time { get; set; }
        [NotMapped] public int? serviceprovider_id { get; set; }
        /// <summary>
        /// Without [NotMapped], EF Core would try to map UserSetting as an entity, and that needs a
        /// key UserSetting lacks.
        /// </summary>
        [NotMapped] public UserSetting UserSetting { get; set; }
    }
}
