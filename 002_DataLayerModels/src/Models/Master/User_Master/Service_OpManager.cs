/*
 * Maps one service manager linked to an own driver, with contact details, company address details
 * and audit stamps.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.User_Master
{
    // The service manager an own driver works with.
    public class Service_OpManager
    {
        [Key]
        public int service_id { get; set; }
        public string service_refid { get; set; }
        /// <summary>
        /// Plain int for the own driver's id; no navigation is declared.
        /// </summary>
        public int carai_userid { get; set; }
        public string Servicemanager_name { get; set; }
        public string Servicemanager_email { get; set; }
        public string Servicemanager_phone { get; set; }
        public string company_name { get; set; }
        public string company_address1 { get; set; }
        public string company_address2 { get; set; }
        public string company_city { get; set; }
        public string company_state { get; set; }
        public int? company_zipcode { get; set; }
        /// <summary>
        /// The request classes carry created_by and updated_by; the times are nullable and stay
        /// null until set.
        /// </summary>
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
        public int? updated_by { get; set; }
        public DateTime? updated_at { get; set; }
    }
}
