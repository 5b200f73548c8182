/*
 * Maps an owner-driver plan with month and year prices, an optional discount and a marketplace
 * flag.
 */
using DataLayer.Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.subplans
{
    // A subscription plan offered to owner-drivers (master database).
    public class Subscriptionsubplan_OwnDriver
    {
        [Key]
        public int sub_id { get; set; }
        public string subplan_name { get; set; }
        public string subplan_description { get; set; }
        public string subplan_availablefeature { get; set; }
        public string subplan_notavailablefeature { get; set; }
        public decimal amount_month { get; set; }
        public decimal amount_year { get; set; }
        public string currency { get; set; }
        public bool is_recurring { get; set; }
        public Status status { get; set; }
        /// <summary>
        /// discount_type, discount_amount and discount_for are all nullable; each of the two enums
        /// accepts two spellings for one value, so Percentage and percentage both equal 2.
        /// </summary>
        public discount_type? discount_type { get; set; }
        public decimal? discount_amount { get; set; }
        public discount_for? discount_for { get; set; }
        /// <summary>
        /// Is_Marketplace and Is_deleted are plain bools, false on a new object.
        /// </summary>
        public bool Is_Marketplace { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
        public int? updated_by { get; set; }
        public DateTime? updated_at { get; set; }
        public bool Is_deleted { get; set; }
    }
}
