/*
 * Maps an owner-driver's registration payment with contact, company, fee and plan details.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Subscription_table
{
    // An owner-driver's paid registration to a subscription plan.
    public class OwnRegistration_Subscription
    {
        [Key]
        public int id { get; set; }
        public string ref_id { get; set; }
        public string user_email { get; set; }
        public string user_firstname { get; set; }
        public string user_phone { get; set; }
        public string company_name { get; set; }
        public string domain_name { get; set; }
        public decimal fees { get; set; }
        /// <summary>
        /// sub_planid is a plain int and sub_plantype is free text; nothing ties them to a plan
        /// row.
        /// </summary>
        public int sub_planid { get; set; }
        public string sub_plantype { get; set; }
        /// <summary>
        /// Two separate flags record the course and marketplace subscriptions; both default to
        /// false.
        /// </summary>
        public bool course_subscribed { get; set; }
        public bool marketplace_subscribed { get; set; }
        public DateTime? created_at { get; set; }
    }
}
