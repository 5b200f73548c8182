/*
 * Carries the new name, email, phone and profile image upload for the account given by id.
 */
using Microsoft.AspNetCore.Http;

namespace DataLayer.Models.Request.User
{
    public class SuperadminUpdateRequest
    {
        public int id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public IFormFile profile_image { get; set; }
    }
}
