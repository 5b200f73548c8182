/*
 * Carries most of Create_Priceplan's fields for reading, with the feature lists as single strings
 * rather than List<string>, a best_priceplan flag, and flat and discounted monthly and yearly
 * amounts. Those four are nullable ints while amount_month and amount_year are decimals, so they
 * hold whole numbers only; nothing in this class computes them from the discount.
 */
using DataLayer.Models.Enums;

namespace DataLayer.Models.Request.Price
{
    // A company pricing plan as listed, with its discounted prices.
    public class Priceplan_All
    {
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
        public discount_type? discount_type { get; set; }
        public decimal? discount_amount { get; set; }
        public discount_for? discount_for { get; set; }
        public bool best_priceplan { get; set; }
        public int? drivers { get; set; }
        public int? fleet_manager { get; set; }
        public int? service_manager { get; set; }
        public int? vehicle { get; set; }
        public int? flat_amount_month { get; set; }
        public int? flat_amount_year { get; set; }
        public int? discounted_amountmonth { get; set; }
        public int? discounted_amountyear { get; set; }
    }
}
