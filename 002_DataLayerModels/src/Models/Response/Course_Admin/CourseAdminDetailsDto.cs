/*
 * Holds a provider's profile for display: reference id, company and contact details, image paths,
 * fees, course description, type name and two counts.
 */
namespace DataLayer.Models.Response.Course_Admin
{
    // A training provider's details, with its active course and product counts.
    public class CourseAdminDetailsDto
    {
        public int CourseadminId { get; set; }
        public string CourseadminRefId { get; set; }
        public string CourCompanyName { get; set; }
        public string ContactPersonName { get; set; }
        public string ContactPersonEmail { get; set; }
        public string ContactPersonPhone { get; set; }
        public string CompanyLogo { get; set; }
        public string Address { get; set; }
        public string ProfileImage { get; set; }
        public string ProfileSignature { get; set; }
        /// <summary>
        /// SubscriptionFee and CourseFee are decimal?, so an unset fee and a zero fee stay
        /// distinct.
        /// </summary>
        public decimal? SubscriptionFee { get; set; }
        public decimal? CourseFee { get; set; }
        public string CourseDescription { get; set; }
        public string CourTypename { get; set; }
        /// <summary>
        /// CourseCount and ProductCount are plain ints and read 0 when not filled in.
        /// </summary>
        public int CourseCount { get; set; }
        public int ProductCount { get; set; }
    }
}
