/*
 * Maps a pricing plan with month and year prices, an optional discount and optional counts for
 * drivers, fleet managers, service managers and vehicles.
 */
using DataLayer.Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Plans
{
    // A company pricing plan (master database).
    public class pricing_plans
    {
        [Key]
        public int plan_id { get; set; }
        public string plan_name { get; set; }
        public string plan_description { get; set; }
        public string plan_availablefeature { get; set; }
        public string plan_notavailablefeature { get; set; }
        public decimal amount_month { get; set; }
        public decimal amount_year { get; set; }
        public string currency { get; set; }
        public bool is_recurring { get; set; }
        public Status status { get; set; }
        /// <summary>
        /// The discount is an amount, its kind (flat or percentage) and the price it targets (month
        /// or year); all three are nullable, so a plan may have none.
        /// </summary>
        public decimal? discount_amount { get; set; }
        public discount_type? discount_type { get; set; }
        public discount_for? discount_for { get; set; }
        public bool best_priceplan { get; set; }
        /// <summary>
        /// Nullable ints, so null stays distinct from 0.
        /// </summary>
        public int? drivers { get; set; }
        public int? fleet_manager { get; set; }
        public int? service_manager { get; set; }
        public int? vehicle { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
        public int? updated_by { get; set; }
        public DateTime? updated_at { get; set; }
        /// <summary>
        /// Is_deleted is a flag separate from status.
        /// </summary>
        public bool Is_deleted { get; set; }
    }
}
