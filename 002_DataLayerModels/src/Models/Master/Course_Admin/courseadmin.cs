/*
 * Maps a training provider row; its status comes from the shared enum.
 */
using DataLayer.Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Course_Admin
{
    // A training provider of the marketplace: cour_type 1 offers courses, 2 products (master database).
    public class courseadmin
    {
        [Key]
        public int courseadmin_id { get; set; }
        public string courseadmin_refid { get; set; }
        /// <summary>
        /// trainer_id is a string, kept apart from the int key courseadmin_id.
        /// </summary>
        public string trainer_id { get; set; }
        public int cour_type { get; set; }
        public string cour_companyname { get; set; }
        public string contact_personname { get; set; }
        public string contact_personemail { get; set; }
        public string contact_personphone { get; set; }
        /// <summary>
        /// The two address columns, cour_address and address, are stored independently.
        /// </summary>
        public string cour_address { get; set; }
        public string address { get; set; }
        public string cour_Country { get; set; }
        public string cour_city { get; set; }
        public string company_logo { get; set; }
        public string profile_Image { get; set; }
        public string profile_signature { get; set; }
        public string course_description { get; set; }
        /// <summary>
        /// Both fees are nullable, so a provider may carry no fee at all; null differs from 0.
        /// </summary>
        public decimal? subscription_fee { get; set; }
        public decimal? course_fee { get; set; }
        /// <summary>
        /// The provider's Stripe connected account id, kept as text.
        /// </summary>
        public string stripe_ConnectedAccountId { get; set; }
        public string trainer_website_url { get; set; }
        public bool Is_verified { get; set; }
        /// <summary>
        /// Stored as int by default; a row with 0 fits no Status member.
        /// </summary>
        public Status status { get; set; }
    }
}
