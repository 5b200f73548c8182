/*
 * Maps a company's plan registration with the payer, domain, fee and chosen plan.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Subscription_table
{
    // A company's paid registration to a pricing plan.
    public class CompanyRegistration_Subscription
    {
        [Key]
        public int id { get; set; }
        public string ref_id { get; set; }
        public string user_email { get; set; }
        public string user_firstname { get; set; }
        public string company_name { get; set; }
        public string domain_name { get; set; }
        public decimal fees { get; set; }
        /// <summary>
        /// The plan id is a plain int and the plan type is text, with no navigation to the plan.
        /// </summary>
        public int price_planid { get; set; }
        public string price_plantype { get; set; }
        /// <summary>
        /// Non-nullable, so it reads false unless set.
        /// </summary>
        public bool company_subscribed { get; set; }
        public DateTime? created_at { get; set; }
    }
}
