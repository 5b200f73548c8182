/*
 * Describes a new product for courseadmin_id: title, category id, description, image strings,
 * contact email, phone and address, a Status from DataLayer.Models.Enums and the creator.
 */
using DataLayer.Models.Enums;

namespace DataLayer.Models.Request.Product_Details
{
    public class Product_Create
    {
        public int courseadmin_id { get; set; }
        public string prod_title { get; set; }
        public int prod_categoryid { get; set; }
        public string ProductDesc { get; set; }
        public List<string> ProductImages { get; set; }
        public string contact_email { get; set; }
        public string contact_number { get; set; }
        public string contact_address { get; set; }
        public Status status { get; set; }
        public int? created_by { get; set; }
    }
}
