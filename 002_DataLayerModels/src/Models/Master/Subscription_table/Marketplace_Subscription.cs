/*
 * Maps an owner-driver's marketplace payment with user, company, fee and plan.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Subscription_table
{
    // An owner-driver's paid marketplace plan.
    public class Marketplace_Subscription
    {
        [Key]
        public int id { get; set; }
        public string ref_id { get; set; }
        public int user_id { get; set; }
        public string user_email { get; set; }
        public string user_firstname { get; set; }
        public string company_name { get; set; }
        public string domain_name { get; set; }
        public decimal fees { get; set; }
        /// <summary>
        /// Plain int plan id; no navigation links it to a plan row.
        /// </summary>
        public int sub_planid { get; set; }
        /// <summary>
        /// A plain bool, false on a new object until set.
        /// </summary>
        public bool market_subscribed { get; set; }
        public DateTime? created_at { get; set; }
    }
}
