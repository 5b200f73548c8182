/*
 * Maps a company, the plans table and the company_plans rows that join them many-to-many. Each
 * company_plans row points at one company and one plan through the foreign-key attributes on its
 * two navigations. company.CompanyPlans is the inverse collection of those rows.
 */
using DataLayer.Models.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Master.Company
{
    // A tenant: its own database is reached through connection_string.
    public class company
    {
        [Key]
        public int id { get; set; }
        public string company_refid { get; set; }
        public string company_name { get; set; }
        public string domain_name { get; set; }
        public string connection_string { get; set; }
        public string address { get; set; }
        public string contact_person_name { get; set; }
        public string contact_person_email { get; set; }
        public string contact_person_phone { get; set; }
        public string company_email { get; set; }
        public string company_phone { get; set; }
        public string company_image_Path { get; set; }
        /// <summary>
        /// Stored as the enum's int; a row left unset gets 0, which no Status member names.
        /// </summary>
        public Status status { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
        public int? updated_by { get; set; }
        public DateTime? updated_at { get; set; }
        public ICollection<company_plans> CompanyPlans { get; set; }
    }

    /// <summary>
    /// One row per company-plan link, with its own id as key.
    /// </summary>
    public class company_plans
    {
        [Key]
        public int id { get; set; }
        public int company_id { get; set; }
        [ForeignKey("company_id")]
        public company company { get; set; }
        public int plan_id { get; set; }
        [ForeignKey("plan_id")]
        public plans plans { get; set; }
    }

    /// <summary>
    /// A plan holding only an id and a name.
    /// </summary>
    public class plans
    {
        [Key]
        public int id { get; set; }
        public string plan_name { get; set; }
    }
}
