/*
 * Maps a user's subscription to a course provider, with fee, domain and shared Status.
 */
using DataLayer.Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Subscription_table
{
    // A user's subscription to a course provider (master database).
    public class Subscription_System
    {
        [Key]
        public int id { get; set; }
        public string ref_id { get; set; }
        /// <summary>
        /// user_id and user_refid both identify the user, one as an int and one as text.
        /// </summary>
        public int user_id { get; set; }
        public string user_refid { get; set; }
        public string user_email { get; set; }
        public string user_firstname { get; set; }
        public string user_lastname { get; set; }
        /// <summary>
        /// user_registerType is a plain int; no enum names its values.
        /// </summary>
        public int user_registerType { get; set; }
        public decimal fees { get; set; }
        public int course_admin_id { get; set; }
        /// <summary>
        /// Nullable, so a subscription can name a provider without a course.
        /// </summary>
        public int? course_id { get; set; }
        public string domain_name { get; set; }
        public bool course_subscribed { get; set; }
        public Status status { get; set; }
        public DateTime? created_at { get; set; }
    }
}
