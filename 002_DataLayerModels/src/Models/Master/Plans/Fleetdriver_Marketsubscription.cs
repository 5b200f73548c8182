/*
 * Maps a fleet driver's marketplace subscription, with its fee, plan kind and a
 * subscribed-to-expired window.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Plans
{
    // A fleet driver's paid marketplace plan: plan_type 1 is a month, 2 a year.
    public class Fleetdriver_Marketsubscription
    {
        [Key]
        public int id { get; set; }
        public string ref_id { get; set; }
        public int user_id { get; set; }
        public string company_name { get; set; }
        public string domain_name { get; set; }
        public decimal fees { get; set; }
        public int plan_type { get; set; }
        public string plan_name { get; set; }
        /// <summary>
        /// status is free text, not an enum, so any string can be stored.
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// Nullable, so market_subscribed has three states: true, false and unset.
        /// </summary>
        public bool? market_subscribed { get; set; }
        public DateTime? subscribed_date { get; set; }
        public DateTime? expired_date { get; set; }
        public DateTime? created_at { get; set; }
    }
}
