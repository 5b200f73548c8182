/*
 * Holds a pricing plan's replacement values with the same fields as Create_Priceplan, except that
 * Id takes plan_id's place and updated_by takes created_by's. Id is a plain int, so it defaults to
 * 0 when not sent; the enums again come from DataLayer.Models.Enums.
 */
using DataLayer.Models.Enums;

namespace DataLayer.Models.Request.Price
{
    public class Update_Priceplan
    {
        public int Id { get; set; }
        public string plan_name { get; set; }
        public string plan_description { get; set; }
        public List<string> plan_availablefeature { get; set; }
        public List<string> plan_notavailablefeature { get; set; }
        public decimal amount_month { get; set; }
        public decimal amount_year { get; set; }
        public string currency { get; set; }
        public bool is_recurring { get; set; }
        public Status status { get; set; }
        public decimal? discount_amount { get; set; }
        public discount_type? discount_type { get; set; }
        public discount_for? discount_for { get; set; }
        public int? drivers { get; set; }
        public int? fleet_manager { get; set; }
        public int? service_manager { get; set; }
        public int? vehicle { get; set; }
        public int? updated_by { get; set; }
    }
}
