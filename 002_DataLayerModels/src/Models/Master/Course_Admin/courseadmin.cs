using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Course_Admin
{
    // A training provider (course admin) of the marketplace.
    public class courseadmin
    {
        [Key]
        public int courseadmin_id { get; set; }
        public string courseadmin_refid { get; set; }
        public string cour_companyname { get; set; }
        public string contact_personname { get; set; }
        public string contact_personemail { get; set; }
        public string contact_personphone { get; set; }
        public string company_logo { get; set; }
        public string address { get; set; }
        public string profile_Image { get; set; }
        public string profile_signature { get; set; }
        public decimal? subscription_fee { get; set; }
        public decimal? course_fee { get; set; }
        public string course_description { get; set; }
        public int cour_type { get; set; }
    }
}
