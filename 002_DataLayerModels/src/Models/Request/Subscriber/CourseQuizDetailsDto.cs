/*
 * CourseId may be null while AdminId is a plain int, so an entry can carry a provider without a
 * course.
 */
namespace DataLayer.Models.Request.Subscriber
{
    // A course behind a subscription.
    public class CourseQuizDetailsDto
    {
        public int? CourseId { get; set; }
        public int AdminId { get; set; }
        public string CourseRefId { get; set; }
        public string CourseTitle { get; set; }
    }
}
