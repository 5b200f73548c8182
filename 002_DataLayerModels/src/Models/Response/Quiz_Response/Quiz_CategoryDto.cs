using DataLayer.Models.Enums;

namespace DataLayer.Models.Response.Quiz_Response
{
    // A quiz category (slot) of a course.
    public class Quiz_CategoryDto
    {
        public int quiz_typeid { get; set; }
        public int course_id { get; set; }
        public string course_name { get; set; }
        public Status status { get; set; }
    }
}
