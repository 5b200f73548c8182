/*
 * Holds a company's id, name, contact details, image path, refid, contact person and address for
 * display.
 */
namespace DataLayer.Models.Response.Company
{
    public class CompanyDetail
    {
        public int CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string company_email { get; set; }
        public string company_phone { get; set; }
        /// <summary>
        /// company_image_Path is a string path, not uploaded file content.
        /// </summary>
        public string company_image_Path { get; set; }
        public string company_refid { get; set; }
        public string contact_person_email { get; set; }
        public string contact_person_phone { get; set; }
        public string contact_person_name { get; set; }
        public string address { get; set; }
    }
}
