/*
 * Maps a platform tutorial with its video path, shared Status and audit stamps.
 */
using DataLayer.Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Tutorial
{
    // A tutorial video of the platform; tutorial_video is the path under wwwroot.
    public class tutorial
    {
        [Key]
        public int tutorial_id { get; set; }
        public string tutorial_refid { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Stores a path string, not the file itself.
        /// </summary>
        public string tutorial_video { get; set; }
        /// <summary>
        /// Stored as int; an unset row gets 0, which no member names.
        /// </summary>
        public Status status { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
        public int? updated_by { get; set; }
        public DateTime? updated_at { get; set; }
    }
}
