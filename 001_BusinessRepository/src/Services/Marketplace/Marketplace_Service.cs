/*
 * Reads training providers from the course-admin table and turns them into marketplace list and
 * detail responses. It never writes to the database. The list methods build one EF Core query that
 * projects each provider with subquery counts of its courses or products. They then narrow that
 * query by search text, country and city, sort it and, in one method, page it before running it.
 * The detail methods load one provider and look up a subscription row to set the subscribed flag.
 * They then load its active, non-deleted courses or products, parse their JSON image lists, and
 * fill in fees, currency and absolute image URLs.
 */
using BusinessRepository.IServices.IEmailNotification;
using BusinessRepository.IServices.IMarketplace;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Course_Admin;
using DataLayer.Models.Master.Employee_.Employees__;
using DataLayer.Models.Master.Product_;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Subscriber;
using DataLayer.Models.Response.Course;
using DataLayer.Models.Response.Course_Admin;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Linq.Dynamic.Core;
using static DataLayer.Repository.IMarketplace.IMarketplace_Repository;
namespace BusinessRepository.Services.Marketplace
{
    public class Marketplace_Service : IMarketplace_Service
    {
        /// <summary>
        /// Every method uses this one context, and EF Core contexts are not thread-safe, so each
        /// query on an instance must be awaited before the next one starts.
        /// </summary>
        private readonly TruckDbContext _truckDbContext;
        private readonly IEmail_Notification _emailNotification;
        /// <summary>
        /// Prefixed to stored relative paths of logos and profile images, and used inside the
        /// online form link, to turn them into absolute URLs.
        /// </summary>
        private const string baseUrl = "https://development-truckingapp-backend.example";
        /// <summary>
        /// Both dependencies are supplied by the caller, normally the dependency-injection
        /// container, and are kept for the instance's lifetime.
        /// </summary>
        public Marketplace_Service(TruckDbContext truckDbContext, IEmail_Notification emailNotification
            )
        {
            _truckDbContext = truckDbContext;
            _emailNotification = emailNotification;
        }
        /// <summary>
        /// Returns one page of all providers, with no filter on status or type. It also returns the
        /// number of matches before paging, so a client can work out the page count.
        /// </summary>
        public async Task<(List<MarketPlaceCourseAdmin> Data, int TotalCount)> GetCourseAdminAsync(CompanyRequest queryParameters)
        {

            // The projection stays an IQueryable, so the course count becomes a correlated
            // subquery in the same SQL statement. It counts every course row for the provider,
            // including deleted and inactive ones.
            var query = _truckDbContext.courseadmin.Select(ca => new MarketPlaceCourseAdmin
            {
                courseadmin_id = ca.courseadmin_id,
                courseadmin_refid = ca.courseadmin_refid,
                cour_type = ca.cour_type,
                cour_companyname = ca.cour_companyname,
                contact_personname = ca.contact_personname,
                contact_personemail = ca.contact_personemail,
                contact_personphone = ca.contact_personphone,
                profile_Image = ca.profile_Image,
                profile_signature = ca.profile_signature,
                subscription_fee = ca.subscription_fee,
                stripe_ConnectedAccountId = ca.stripe_ConnectedAccountId,
                status = ca.status,
                CoursesCount = _truckDbContext.Course_Creations.Count(course => course.courseadmin_id == ca.courseadmin_id)
            }).AsQueryable();

            if (!string.IsNullOrWhiteSpace(queryParameters.SearchTerm))
            {
                // A search of "49.99" parses, so it matches providers whose subscription fee
                // equals 49.99 or whose reference id or contact name contains that text. A search
                // of "Smith" fails to parse, so only the text comparisons apply. The captured flag
                // is sent as a query parameter, not evaluated per row.
                var isDecimalSearch = decimal.TryParse(queryParameters.SearchTerm, out var searchFee);
                query = query.Where(ca => (isDecimalSearch && ca.subscription_fee == searchFee) || ca.courseadmin_refid.Contains(queryParameters.SearchTerm) || ca.contact_personname.Contains(queryParameters.SearchTerm));
            }

            // Only these property names can reach the dynamic OrderBy string, so a client cannot
            // sort on arbitrary members.
            var validSortProperties = new List<string>
            {
                nameof(MarketPlaceCourseAdmin.courseadmin_id),
                nameof(MarketPlaceCourseAdmin.subscription_fee),
                nameof(MarketPlaceCourseAdmin.contact_personname),
                nameof(MarketPlaceCourseAdmin.courseadmin_refid)
            };
            // The check lowercases the input, and all four names are already lowercase, so
            // "Subscription_Fee" passes. The original spelling is what goes on to Dynamic LINQ.
            if (!string.IsNullOrWhiteSpace(queryParameters.SortBy) && validSortProperties.Contains(queryParameters.SortBy.ToLower()))
            {
                var sortOrder = queryParameters.SortDescending ? "descending" : "ascending";
                try
                {
                    // Builds a Dynamic LINQ expression such as "subscription_fee descending". Any
                    // parse failure is rethrown as InvalidOperationException, with the original
                    // exception kept as the inner one.
                    query = query.OrderBy(queryParameters.SortBy + " " + sortOrder);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Invalid sorting property.", ex);
                }
            }
            else
            {
                // Without a valid sort key the newest ids come first, which also gives Skip and
                // Take a fixed order to page through.
                query = query.OrderByDescending(c => c.courseadmin_id);
            }

            // Counted after filtering but before paging, so the total covers every match, not just
            // the returned page.
            var totalCount = await query.CountAsync();

            List<MarketPlaceCourseAdmin> data;
            if (queryParameters.PageSize == -1)  // Check for -1 to fetch all records
            {
                data = await query.ToListAsync();
            }
            else
            {
                // PageNumber is 1-based: page 3 with a page size of 10 skips 20 rows and takes the
                // next 10.
                data = await query
                    .Skip((queryParameters.PageNumber - 1) * queryParameters.PageSize)
                    .Take(queryParameters.PageSize)
                    .ToListAsync();
            }


            return (data, totalCount);
        }


        /// <summary>
        /// Returns every course of the provider, with no status or deletion filter. A provider
        /// without courses yields an empty list.
        /// </summary>
        public async Task<List<Course_Creation>> GetCoursesByAdminIdAsync(int courseAdminId, int typeid)
        {
            var courses = await _truckDbContext.Course_Creations.Where(c => c.courseadmin_id == courseAdminId).ToListAsync();

            if (courses == null || !courses.Any())
            {
                return new List<Course_Creation>();
            }

            return courses;
        }

        /// <summary>
        /// Detail view for a known user. Returns null when the provider id is unknown; otherwise
        /// returns the provider's profile, fees and active courses, each with a quiz flag. It does
        /// not check whether the provider is verified.
        /// </summary>
        public async Task<MarketPlaceCourseDetail> GetCourseAdminCoursesById(int courseAdminId, int userId)
        {

            var courseAdmin = await _truckDbContext.courseadmin.Where(c => c.courseadmin_id == courseAdminId).FirstOrDefaultAsync();

            if (courseAdmin == null)
                return null;

            // The first subscription row for this provider and user decides the subscribed flag.
            // With no row the flag falls back to false.
            var subscribedUser = await _truckDbContext.Subscription_Systems.Where(u => u.course_admin_id == courseAdminId && u.user_id == userId).FirstOrDefaultAsync();
            var response = new MarketPlaceCourseDetail();

            // ToList runs synchronously here. Only courses with status 1 that are not deleted are
            // returned, and the category name comes through the Course_Category navigation.
            var courses = _truckDbContext.Course_Creations.Where(cc => cc.courseadmin_id == courseAdminId && cc.status == 1 && cc.Is_deleted == false).Select(cc => new MarketPlaceCourse
            {
                courseadmin_id = cc.courseadmin_id,
                course_refid = cc.course_refid,
                course_categoryid = cc.course_categoryid,
                course_image = cc.course_image,
                course_title = cc.course_title,
                course_desc = cc.course_desc,
                course_id = cc.course_id,
                category_name = cc.Course_Category.category_name,
                coursesCount = _truckDbContext.Course_Creations.Count(cc => cc.courseadmin_id == courseAdminId),
                contact_email = cc.contact_email,
                contact_number = cc.contact_number,
                contact_address = cc.contact_address,
            }).ToList();

            // One query fetches the ids of the listed courses that have any quiz, instead of one
            // query per course. Ids may repeat when a course has several quizzes, which Contains
            // tolerates.
            var courseIds = courses.Select(c => c.course_id).ToList();
            var courseIdsWithQuizzes = await _truckDbContext.Quiz_Creations
                .Where(q => courseIds.Contains(q.course_id))
                .Select(q => q.course_id)
                .ToListAsync();
            foreach (var course in courses)
            {
                // course_image holds a JSON array of image paths as text, which is parsed into the
                // list the client reads.
                course.course_images = JsonConvert.DeserializeObject<List<string>>(course.course_image);
                // Set to 1 when at least one quiz exists for the course, otherwise 0.
                course.question = courseIdsWithQuizzes.Contains(course.course_id) ? 1 : 0;

            }
            response.courseadmin_id = courseAdmin.courseadmin_id;
            response.courseadmin_refid = courseAdmin.courseadmin_refid;
            response.cour_companyname = courseAdmin.cour_companyname;
            response.contact_personname = courseAdmin.contact_personname;
            response.contact_personphone = courseAdmin.contact_personphone;
            response.contact_personemail = courseAdmin.contact_personemail;
            response.course_desc = courseAdmin.course_description;
            response.status = courseAdmin.status;
            response.course_subscribed = subscribedUser?.course_subscribed ?? false;
            response.subscription_fee = courseAdmin.subscription_fee;
            response.course_fee = courseAdmin.course_fee;
            // The total is the sum of both fees: a subscription of 50 plus a course fee of 200
            // gives 250.
            response.total_fee = courseAdmin.subscription_fee + courseAdmin.course_fee;
            // Null or empty stored paths stay null instead of becoming a bare base URL.
            response.logo = string.IsNullOrEmpty(courseAdmin.company_logo) ? null : baseUrl + courseAdmin.company_logo;
            response.profile_Image = string.IsNullOrEmpty(courseAdmin.profile_Image) ? null : baseUrl + courseAdmin.profile_Image;
            // Counts only active, non-deleted courses, while each course's coursesCount counts all
            // of the provider's rows. With 5 rows of which 2 are deleted, each course shows 5 and
            // this total is 3.
            response.TotalCoursesCount = _truckDbContext.Course_Creations.Count(course => course.courseadmin_id == courseAdminId && course.Is_deleted == false && course.status == 1);
            // Uses an exact, case-sensitive match on the stored country. "New Zealand" gives
            // "NZD$", "Australia" gives "AUD$", and anything else, including null, gives "$".
            response.course_currency = courseAdmin.cour_Country == "New Zealand" ? "NZD$" : courseAdmin.cour_Country == "Australia" ? "AUD$" : "$";
            response.courses = courses;
            return response;
        }
        /// <summary>
        /// Public variant without a user. Only verified providers are returned, null otherwise, and
        /// the courses carry no quiz flag and no per-course count.
        /// </summary>
        public async Task<MarketPlaceCourseDetail> GetCourseAdminCoursesById(int courseAdminId)
        {

            var courseAdmin = await _truckDbContext.courseadmin.Where(c => c.courseadmin_id == courseAdminId && c.Is_verified == true).FirstOrDefaultAsync();

            if (courseAdmin == null)
                return null;

            // With no user id, the flag comes from the first subscription row for this provider
            // whose register type is 2, whichever user it belongs to.
            var subscribedUser = await _truckDbContext.Subscription_Systems.Where(u => u.course_admin_id == courseAdminId && u.user_registerType == 2).FirstOrDefaultAsync();
            var response = new MarketPlaceCourseDetail();

            var courses = _truckDbContext.Course_Creations.Where(cc => cc.courseadmin_id == courseAdminId && cc.status == 1 && cc.Is_deleted == false).Select(cc => new MarketPlaceCourse
            {
                courseadmin_id = cc.courseadmin_id,
                course_refid = cc.course_refid,
                course_categoryid = cc.course_categoryid,
                course_image = cc.course_image,
                course_title = cc.course_title,
                course_desc = cc.course_desc,
                course_id = cc.course_id,
                category_name = cc.Course_Category.category_name,
                contact_email = cc.contact_email,
                contact_number = cc.contact_number,
                contact_address = cc.contact_address,
            }).ToList();
            foreach (var course in courses)
            {
                course.course_images = JsonConvert.DeserializeObject<List<string>>(course.course_image);

            }
            response.courseadmin_id = courseAdmin.courseadmin_id;
            // Type 1 providers show their reference id; every other type shows trainer_id in the
            // same field.
            response.courseadmin_refid = courseAdmin.cour_type == 1 ? courseAdmin.courseadmin_refid : courseAdmin.trainer_id;
            response.cour_companyname = courseAdmin.cour_companyname;
            response.contact_personname = courseAdmin.contact_personname;
            response.contact_personphone = courseAdmin.contact_personphone;
            response.contact_personemail = courseAdmin.contact_personemail;
            response.course_desc = courseAdmin.course_description;
            response.status = courseAdmin.status;
            response.course_subscribed = subscribedUser?.course_subscribed ?? false;
            response.subscription_fee = courseAdmin.subscription_fee;
            response.course_fee = courseAdmin.course_fee;
            response.total_fee = courseAdmin.subscription_fee + courseAdmin.course_fee;
            response.logo = string.IsNullOrEmpty(courseAdmin.company_logo) ? null : baseUrl + courseAdmin.company_logo;
            response.profile_Image = string.IsNullOrEmpty(courseAdmin.profile_Image) ? null : baseUrl + courseAdmin.profile_Image;
            response.TotalCoursesCount = _truckDbContext.Course_Creations.Count(course => course.courseadmin_id == courseAdminId && course.Is_deleted == false && course.status == 1);
            response.course_currency = courseAdmin.cour_Country == "New Zealand" ? "NZD$" : courseAdmin.cour_Country == "Australia" ? "AUD$" : "$";
            response.courses = courses;
            // The company name and the already prefixed logo URL are appended as plain query
            // values. When logo is null the logo value is left empty, since concatenating null
            // adds no text.
            response.onlineFormUrl = "https://staffuploads.example/training/truck-driving-program/?org=" + courseAdmin.cour_companyname + "&logo=" + response.logo;
            // The slug always uses courseadmin_refid, even when the reference id shown above comes
            // from trainer_id.
            response.slug = courseAdmin.courseadmin_refid;
            response.website_url = courseAdmin.trainer_website_url;
            response.trainer_website_url = courseAdmin.trainer_website_url;

            return response;
        }
        /// <summary>
        /// Builds the provider directory as one unpaged list. The online form URL is set only for
        /// type 2 providers, and logo is the raw stored path without the base URL, unlike in the
        /// detail methods.
        /// </summary>
        public async Task<List<MarketPlaceCourseAdmin>> GetCourseAdminListAsync(CompanyRequestmarket queryParameters)
        {
            // Fetch all course admins as an IQueryable first
            var query = _truckDbContext.courseadmin.Select(ca => new MarketPlaceCourseAdmin
            {
                courseadmin_id = ca.courseadmin_id,
                courseadmin_refid = ca.cour_type == 1 ? ca.courseadmin_refid : ca.trainer_id,
                cour_type = ca.cour_type,
                cour_companyname = ca.cour_companyname,
                contact_personname = ca.contact_personname,
                contact_personemail = ca.contact_personemail,
                contact_personphone = ca.contact_personphone,
                course_desc = ca.course_description,
                profile_Image = ca.profile_Image,
                profile_signature = ca.profile_signature,
                subscription_fee = ca.subscription_fee,
                stripe_ConnectedAccountId = ca.stripe_ConnectedAccountId,
                status = ca.status,
                course_fee = ca.course_fee,
                total_fee = ca.course_fee + ca.subscription_fee,
                onlineFormUrl = ca.cour_type == 2 ? "https://staffuploads.example/training/truck-driving-program/?org=" + ca.cour_companyname + "&logo=" + baseUrl + ca.company_logo : null,
                course_subscribed = false,
                CompanyAddress = ca.cour_address,
                CompanyCountry = ca.cour_Country,
                CompanyCity = ca.cour_city,
                CoursesCount = _truckDbContext.Course_Creations.Count(cc => cc.courseadmin_id == ca.courseadmin_id && cc.Is_deleted == false && cc.status == 1),
                ProductsCount = _truckDbContext.Product_Creations.Count(product => product.courseadmin_id == ca.courseadmin_id),
                logo = ca.company_logo,
                trainer_website_url = ca.trainer_website_url,
                slug = ca.cour_type == 1 ? ca.courseadmin_refid : ca.trainer_id,
                website_url = ca.trainer_website_url,
            }).AsQueryable().Where(x => x.courseadmin_id > 0);

            // Keeps providers with at least one active, non-deleted course or any product at all.
            // Both counts are subqueries, and ProductsCount counts every product row regardless of
            // status or deletion.
            query = query.Where(ca => ca.CoursesCount > 0 || ca.ProductsCount > 0);

            if (!string.IsNullOrWhiteSpace(queryParameters.SearchTerm))
            {
                var isDecimalSearch = decimal.TryParse(queryParameters.SearchTerm, out var searchFee);
                // Adds company name to the searchable fields. The reference id is checked for null
                // before Contains, since for non-type-1 providers it comes from trainer_id.
                query = query.Where(ca => (isDecimalSearch && ca.subscription_fee == searchFee) || (ca.courseadmin_refid != null && ca.courseadmin_refid.Contains(queryParameters.SearchTerm)) || ca.contact_personname.Contains(queryParameters.SearchTerm) || ca.cour_companyname.Contains(queryParameters.SearchTerm));
            }

            if (queryParameters.CountryFilter != null)
            {
                // A filter such as "Australia, New Zealand" becomes ["Australia", "New Zealand"]
                // and is matched exactly against the stored country. An empty string yields [""],
                // which then matches only providers whose country is empty.
                var filterCountries = queryParameters.CountryFilter.Split(',').Select(s => s.Trim()).ToList();
                query = query.Where(ca => ca.CompanyCountry != null && filterCountries.Contains(ca.CompanyCountry));

            }

            if (queryParameters.CityFilter != null)
            {
                // Follows the same comma-separated, trimmed, exact-match rule as the country
                // filter. When both filters are given, a provider must pass both.
                var filterCities = queryParameters.CityFilter.Split(',').Select(s => s.Trim()).ToList();
                query = query.Where(ca => ca.CompanyCity != null && filterCities.Contains(ca.CompanyCity));

            }

            var validSortProperties = new List<string>
            {
                nameof(MarketPlaceCourseAdmin.courseadmin_id),
                nameof(MarketPlaceCourseAdmin.subscription_fee),
                nameof(MarketPlaceCourseAdmin.contact_personname),
                nameof(MarketPlaceCourseAdmin.courseadmin_refid)
            };
            // Uses the same whitelist and casing behaviour as GetCourseAdminAsync, with newest ids
            // first as the fallback.
            if (!string.IsNullOrWhiteSpace(queryParameters.SortBy) && validSortProperties.Contains(queryParameters.SortBy.ToLower()))
            {
                var sortOrder = queryParameters.SortDescending ? "descending" : "ascending";
                try
                {
                    query = query.OrderBy(queryParameters.SortBy + " " + sortOrder);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Invalid sorting property.", ex);
                }
            }
            else
            {
                query = query.OrderByDescending(c => c.courseadmin_id);
            }

            // Use ToListAsync() to materialize the results
            var results = await query.ToListAsync();

            return results;
        }

        /// <summary>
        /// Lists only type 2 providers, with search on company name alone and no sorting or paging.
        /// Providers with zero products are included. productsCount counts every product row, and
        /// logo is the raw stored path.
        /// </summary>
        public async Task<List<MarketPlaceproductAdmin>> GetProductAdminListAsync(CompanyRequest queryParameters)
        {
            // Fetch all course admins as an IQueryable first
            var query = _truckDbContext.courseadmin.Select(ca => new MarketPlaceproductAdmin
            {
                courseadmin_id = ca.courseadmin_id,
                courseadmin_refid = ca.courseadmin_refid,
                cour_type = ca.cour_type,
                cour_companyname = ca.cour_companyname,
                contact_personname = ca.contact_personname,
                contact_personemail = ca.contact_personemail,
                contact_personphone = ca.contact_personphone,
                profile_Image = ca.profile_Image,
                profile_signature = ca.profile_signature,
                subscription_fee = ca.subscription_fee,
                stripe_ConnectedAccountId = ca.stripe_ConnectedAccountId,
                status = ca.status,
                course_fee = ca.course_fee,
                total_fee = ca.course_fee + ca.subscription_fee,
                course_subscribed = false,
                productsCount = _truckDbContext.Product_Creations.Count(product => product.courseadmin_id == ca.courseadmin_id),
                logo = ca.company_logo
            }).AsQueryable();
            // The type filter is applied to the projection, so it becomes part of the same SQL
            // WHERE clause as the search.
            query = query.Where(courseAdmin => courseAdmin.cour_type == 2);
            if (!string.IsNullOrWhiteSpace(queryParameters.SearchTerm))
            {
                query = query.Where(ca => ca.cour_companyname.Contains(queryParameters.SearchTerm));
            }
            // Use ToListAsync() to materialize the results
            var results = await query.ToListAsync();

            return results;
        }


        /// <summary>
        /// Product counterpart of the user detail view. Returns null for an unknown provider;
        /// otherwise returns the provider with its active, non-deleted products and the user's
        /// subscribed flag.
        /// </summary>
        public async Task<MarketPlaceProductDetail> GetproductAdminProductsById(int productAdminId, int userId)
        {
            var response = new MarketPlaceProductDetail();
            var courseAdmin = await _truckDbContext.courseadmin.Where(c => c.courseadmin_id == productAdminId).FirstOrDefaultAsync();
            if (courseAdmin == null) return null;
            var subscribedUser = await _truckDbContext.Subscription_Systems.Where(u => u.course_admin_id == productAdminId && u.user_id == userId).FirstOrDefaultAsync();


            // status is compared with Status.Active. Each category name comes from a
            // subquery on Product_Catagories by prod_categoryid and is null when no category
            // matches. productsCount counts all product rows, unlike TotalProductCount.
            var products = _truckDbContext.Product_Creations.Where(cc => cc.courseadmin_id == productAdminId && cc.status == Status.Active && cc.Is_deleted == false).Select(cc => new MarketPlaceProduct
            {
                courseadmin_id = cc.courseadmin_id,
                prod_refid = cc.prod_refid,
                product_image = cc.product_image,
                prod_title = cc.prod_title,
                product_desc = cc.product_desc,
                prod_category = _truckDbContext.Product_Catagories.Where(category => category.prod_typeid == cc.prod_categoryid).Select(category => category.prod_type).FirstOrDefault(),
                prod_id = cc.prod_id,
                productsCount = _truckDbContext.Product_Creations.Count(product => product.courseadmin_id == productAdminId),
                contact_email = cc.contact_email,
                contact_number = cc.contact_number,
                contact_address = cc.contact_address,
                status = cc.status
            }).ToList();

            foreach (var product in products)
            {
                // product_image is parsed from its JSON array text in the same way as course
                // images.
                product.product_images = JsonConvert.DeserializeObject<List<string>>(product.product_image);
            }
            response.courseadmin_id = courseAdmin.courseadmin_id;
            response.courseadmin_refid = courseAdmin.courseadmin_refid;
            response.cour_companyname = courseAdmin.cour_companyname;
            response.contact_personname = courseAdmin.contact_personname;
            response.contact_personphone = courseAdmin.contact_personphone;
            response.contact_personemail = courseAdmin.contact_personemail;
            response.course_desc = courseAdmin.course_description;
            response.status = courseAdmin.status;
            response.course_subscribed = subscribedUser?.course_subscribed ?? false;
            // The total is the subscription fee plus the course fee, the same sum used for
            // courses.
            response.total_fee = courseAdmin.subscription_fee + courseAdmin.course_fee;
            response.subscription_fee = courseAdmin.subscription_fee;
            response.course_fee = courseAdmin.course_fee;
            response.logo = string.IsNullOrEmpty(courseAdmin.company_logo) ? null : baseUrl + courseAdmin.company_logo;
            response.profile_Image = string.IsNullOrEmpty(courseAdmin.profile_Image) ? null : baseUrl + courseAdmin.profile_Image;
            response.TotalProductCount = _truckDbContext.Product_Creations.Count(course => course.courseadmin_id == productAdminId && course.Is_deleted == false && course.status == Status.Active);
            // The currency is always "$" here, unlike the country-based choice made for course
            // providers.
            response.currency = "$";
            response.products = products;
            return response;
        }
    }
}
