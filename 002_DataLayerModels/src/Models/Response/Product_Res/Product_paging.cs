using DataLayer.Models.Enums;

namespace DataLayer.Models.Response.Product_Res
{
    // A product as listed on a provider's page, with its category name.
    public class Product_paging
    {
        public int prod_id { get; set; }
        public string prod_refid { get; set; }
        public int courseadmin_id { get; set; }
        public string prod_title { get; set; }
        public string contact_email { get; set; }
        public string contact_number { get; set; }
        public Status status { get; set; }
        public string prod_typename { get; set; }
        public DateTime? created_at { get; set; }
    }
}
