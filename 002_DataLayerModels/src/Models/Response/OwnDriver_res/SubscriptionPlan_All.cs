/*
 * Holds a subscription plan for listing: names, feature text, monthly and yearly prices, currency,
 * recurrence, status, discount settings and flat and discounted prices.
 */
using DataLayer.Models.Enums;

namespace DataLayer.Models.Response.OwnDriver_res
{
    // An owner-driver subscription plan as listed publicly, with its discounted prices.
    public class SubscriptionPlan_All
    {
        public int sub_id { get; set; }
        public string subplan_name { get; set; }
        public string subplan_description { get; set; }
        public string subplan_availablefeature { get; set; }
        public string subplan_notavailablefeature { get; set; }
        /// <summary>
        /// amount_month and amount_year are decimal, while the flat and discounted amounts below
        /// are int? and hold whole units only, so 9.99 cannot be stored there.
        /// </summary>
        public decimal amount_month { get; set; }
        public decimal amount_year { get; set; }
        public string currency { get; set; }
        public bool is_recurring { get; set; }
        public Status status { get; set; }
        /// <summary>
        /// discount_type and discount_for are nullable enums, so either may be null.
        /// </summary>
        public discount_type? discount_type { get; set; }
        public decimal? discount_amount { get; set; }
        public discount_for? discount_for { get; set; }
        public bool Is_Marketplace { get; set; }
        public int? flat_amount_month { get; set; }
        public int? flat_amount_year { get; set; }
        public int? discounted_amountmonth { get; set; }
        public int? discounted_amountyear { get; set; }
    }
}
