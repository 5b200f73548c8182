/*
 * Carries a new tutorial's title, description, status and creator, with the video sent as an
 * uploaded IFormFile in form data.
 */
using DataLayer.Models.Enums;
using Microsoft.AspNetCore.Http;

namespace DataLayer.Models.Request.Tutorial
{
    public class Tutorial_Request
    {
        public string title { get; set; }
        public string description { get; set; }
        public IFormFile tutorial_video { get; set; }
        public Status status { get; set; }
        public int? created_by { get; set; }
    }
}
