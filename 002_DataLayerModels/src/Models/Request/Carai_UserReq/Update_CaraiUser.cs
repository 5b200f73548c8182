/*
 * Request body for editing an own driver; id names the row, name is one field against the entity's
 * firstname and lastname, and the picture comes as an ASP.NET Core IFormFile upload.
 */
using Microsoft.AspNetCore.Http;

namespace DataLayer.Models.Request.Carai_UserReq
{
    public class Update_CaraiUser
    {
        public int id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public int? zipcode { get; set; }
        public string driving_licenceno { get; set; }
        public string company_name { get; set; }
        public string company_address { get; set; }
        public IFormFile profile_Image { get; set; }
    }
}
