/*
 * Groups six plain data classes for the marketplace inside the IMarketplace_Repository interface.
 * That makes them nested types, named through the interface, as in
 * IMarketplace_Repository.MarketPlaceCourse. MarketPlaceCourseAdmin and MarketPlaceproductAdmin
 * describe a provider in a list. MarketPlaceCourseDetail and MarketPlaceProductDetail describe one
 * provider and carry its MarketPlaceCourse or MarketPlaceProduct items. The classes hold data
 * only: counts, fees and flags are whatever the filling code sets, and unset lists and strings are
 * null.
 */
using DataLayer.Models.Enums;

namespace DataLayer.Repository.IMarketplace
{
    // The marketplace's views of course and product providers.
    public interface IMarketplace_Repository
    {
        // A provider in the paged list and in the directory.
        public class MarketPlaceCourseAdmin
        {
            /// <summary>
            /// courseadmin_id is the provider's key. MarketPlaceCourse and MarketPlaceProduct
            /// repeat the same field, which ties each item to its provider.
            /// </summary>
            public int courseadmin_id { get; set; }
            public string courseadmin_refid { get; set; }
            public int cour_type { get; set; }
            public string cour_companyname { get; set; }
            public string contact_personname { get; set; }
            public string contact_personemail { get; set; }
            public string contact_personphone { get; set; }
            public string course_desc { get; set; }
            public string profile_Image { get; set; }
            public string profile_signature { get; set; }
            /// <summary>
            /// The three fees are nullable, so each reads null rather than 0 when no amount is set.
            /// total_fee is a stored value of its own, not computed here from the other two.
            /// </summary>
            public decimal? subscription_fee { get; set; }
            public decimal? course_fee { get; set; }
            public decimal? total_fee { get; set; }
            public string stripe_ConnectedAccountId { get; set; }
            /// <summary>
            /// An unset status reads as the Status enum's zero value; course_subscribed reads false
            /// when unset.
            /// </summary>
            public Status status { get; set; }
            public bool course_subscribed { get; set; }
            public string onlineFormUrl { get; set; }
            public string CompanyAddress { get; set; }
            public string CompanyCountry { get; set; }
            public string CompanyCity { get; set; }
            /// <summary>
            /// Both counts are plain ints set by the filling code; this class holds no list they
            /// could be checked against.
            /// </summary>
            public int CoursesCount { get; set; }
            public int ProductsCount { get; set; }
            public string logo { get; set; }
            public string trainer_website_url { get; set; }
            public string slug { get; set; }
            public string website_url { get; set; }
        }

        // A provider with its courses.
        public class MarketPlaceCourseDetail
        {
            public int courseadmin_id { get; set; }
            public string courseadmin_refid { get; set; }
            public string cour_companyname { get; set; }
            public string contact_personname { get; set; }
            public string contact_personphone { get; set; }
            public string contact_personemail { get; set; }
            public string course_desc { get; set; }
            public Status status { get; set; }
            public bool course_subscribed { get; set; }
            public decimal? subscription_fee { get; set; }
            public decimal? course_fee { get; set; }
            public decimal? total_fee { get; set; }
            public string logo { get; set; }
            public string profile_Image { get; set; }
            /// <summary>
            /// Set on its own, not derived from courses, so it can differ from courses.Count.
            /// courses itself is null until assigned.
            /// </summary>
            public int TotalCoursesCount { get; set; }
            public string course_currency { get; set; }
            public List<MarketPlaceCourse> courses { get; set; }
            public string onlineFormUrl { get; set; }
            public string slug { get; set; }
            public string website_url { get; set; }
            public string trainer_website_url { get; set; }
        }

        // A course of a provider; question is 1 when the course has a quiz.
        public class MarketPlaceCourse
        {
            public int courseadmin_id { get; set; }
            public int course_id { get; set; }
            public string course_refid { get; set; }
            public int course_categoryid { get; set; }
            public string category_name { get; set; }
            public string course_image { get; set; }
            /// <summary>
            /// A list of images kept beside the single course_image string. It is null, not empty,
            /// when unset.
            /// </summary>
            public List<string> course_images { get; set; }
            public string course_title { get; set; }
            public string course_desc { get; set; }
            public int coursesCount { get; set; }
            public string contact_email { get; set; }
            public string contact_number { get; set; }
            public string contact_address { get; set; }
            public int question { get; set; }
        }

        // A product provider in the list.
        public class MarketPlaceproductAdmin
        {
            public int courseadmin_id { get; set; }
            public string courseadmin_refid { get; set; }
            public int cour_type { get; set; }
            public string cour_companyname { get; set; }
            public string contact_personname { get; set; }
            public string contact_personemail { get; set; }
            public string contact_personphone { get; set; }
            public string profile_Image { get; set; }
            public string profile_signature { get; set; }
            public decimal? subscription_fee { get; set; }
            public decimal? course_fee { get; set; }
            public decimal? total_fee { get; set; }
            public string stripe_ConnectedAccountId { get; set; }
            public Status status { get; set; }
            public bool course_subscribed { get; set; }
            /// <summary>
            /// Spelled productsCount here but ProductsCount in MarketPlaceCourseAdmin, so code
            /// handling both classes must use each spelling.
            /// </summary>
            public int productsCount { get; set; }
            public string logo { get; set; }
        }

        // A provider with its products.
        public class MarketPlaceProductDetail
        {
            public int courseadmin_id { get; set; }
            public string courseadmin_refid { get; set; }
            public string cour_companyname { get; set; }
            public string contact_personname { get; set; }
            public string contact_personphone { get; set; }
            public string contact_personemail { get; set; }
            public string course_desc { get; set; }
            public Status status { get; set; }
            public bool course_subscribed { get; set; }
            public decimal? subscription_fee { get; set; }
            public decimal? course_fee { get; set; }
            public decimal? total_fee { get; set; }
            public string logo { get; set; }
            public string profile_Image { get; set; }
            /// <summary>
            /// Set on its own, not derived from products, which stays null until assigned. The
            /// currency here is named currency, while the course detail names it course_currency.
            /// </summary>
            public int TotalProductCount { get; set; }
            public string currency { get; set; }
            public List<MarketPlaceProduct> products { get; set; }
        }

        // A product of a provider.
        public class MarketPlaceProduct
        {
            public int courseadmin_id { get; set; }
            public int prod_id { get; set; }
            public string prod_refid { get; set; }
            public string prod_title { get; set; }
            public string prod_category { get; set; }
            public string product_desc { get; set; }
            public string product_image { get; set; }
            /// <summary>
            /// A list of images beside the single product_image string, null when unset.
            /// </summary>
            public List<string> product_images { get; set; }
            public int productsCount { get; set; }
            public string contact_email { get; set; }
            public string contact_number { get; set; }
            public string contact_address { get; set; }
            /// <summary>
            /// An unset status reads as the Status enum's zero value.
            /// </summary>
            public Status status { get; set; }
        }
    }
}
