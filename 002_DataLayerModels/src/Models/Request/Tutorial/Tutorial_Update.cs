/*
 * Carries changes to the tutorial given by Id, with a video upload, status, and nullable
 * updated_by and updated_at values.
 */
using DataLayer.Models.Enums;
using Microsoft.AspNetCore.Http;

namespace DataLayer.Models.Request.Tutorial
{
    public class Tutorial_Update
    {
        public int Id { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public IFormFile tutorial_video { get; set; }
        public Status status { get; set; }
        public int? updated_by { get; set; }
        public DateTime? updated_at { get; set; }
    }
}
