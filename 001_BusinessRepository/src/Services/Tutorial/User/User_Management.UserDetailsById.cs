/*
 * Builds one combined profile for the mobile app. The caller's domain selects which company
 * database the user row is read from, while the company details and the market subscription come
 * from the master database. Each part is read with a narrow projection, and missing rows do not
 * throw: they turn into zero, empty-string or null defaults, so the response always has User,
 * Company and Subscription filled in. Only an unknown caller domain raises an error.
 */
using DataLayer.Data;
using DataLayer.Models.Child.User;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Master.FleetmanCompany;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Trucker;
using DataLayer.Models.Request.User;
using DataLayer.Models.Response.Admin;
using DataLayer.Models.Response.Company;
using DataLayer.Models.Response.Driver;
using DataLayer.Models.Response.Trucker;
using DataLayer.Models.Response.User;
using DataLayer.Models.Response.Users;
using DataLayer.Models.Response.Vechile;
using DataLayer.Easy.Post;
using DataLayer.Easy.Track;
using DataLayer.Easy.Client;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Tutorial.User
{
    public partial class User_Management : BusinessRepository.IServices.IUserManagement.IUser_Management
    {
        /// <summary>
        /// Two domains are involved and are looked up independently: domainname picks the database,
        /// and user_Request.domain_name picks the company whose details are returned.
        /// </summary>
        public async Task<DataLayer.Models.Response.Company.UserWithCompanyDetails> GetUserDetailsById(DataLayer.Models.Request.User.Get_MobileUser user_Request, string domainname)
        {
            // For example "acme" becomes "acme.mom", the form stored in domain_name.
            var companyName = domainname + ".mom";
            var company = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            // Thrown before any company context is created, so nothing needs disposing here.
            if (company == null)
                throw new KeyNotFoundException("Company not found");

            // Create DbContext using the connection string
            using var _childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string);

            // Get Company (only fields needed)
            var domainsearch = user_Request.domain_name + ".mom";
            // Unlike the first lookup, this one may find nothing; com is then null and every
            // company field below falls back to 0 or an empty string.
            var com = await _truckContext.company
                .Where(c => c.domain_name == domainsearch)
                .Select(c => new
                {
                    c.company_name,
                    c.id,
                    c.domain_name,
                    c.company_email,
                    c.company_phone,
                    c.company_refid,
                    c.company_image_Path,
                    c.contact_person_email,
                    c.contact_person_name,
                    c.contact_person_phone,
                    c.address
                })
                .FirstOrDefaultAsync();

            // Get User
            var user = await _childDbContext.user_creations
                .Where(u => u.user_id == user_Request.UserId)
                .Select(u => new
                {
                    u.user_id,
                    u.firstname,
                    u.email,
                    u.phone,
                    u.address,
                    u.dateofbirth,
                    u.driving_licenceno,
                    u.profile_Image,
                    u.profile_signature,
                    u.roles,
                    u.status,
                    u.created_at
                })
                .FirstOrDefaultAsync();


            // Get Subscription
            var subscription = await _truckContext.Fleetdriver_Marketsubscriptions
     .Where(s => s.user_id == user_Request.UserId)
     .Select(s => new DataLayer.Models.Master.Plans.Fleetdriver_Marketsubscription
     {
         ref_id = s.ref_id,
         plan_type = s.plan_type,
         plan_name = s.plan_name,
         fees = s.fees,
         status = s.status,
         subscribed_date = s.subscribed_date,
         expired_date = s.expired_date,
         market_subscribed = s.market_subscribed ?? false, // 👈 handle null
     })
     .FirstOrDefaultAsync()
 ?? new DataLayer.Models.Master.Plans.Fleetdriver_Marketsubscription
 {
     ref_id = "",
     plan_type = 0,
     plan_name = "",
     fees = 0,
     status = "",
     subscribed_date = null,
     expired_date = null,
     market_subscribed = false, // 👈 final default
 };

            // Map to response classes
            var companyDetail = new CompanyDetail
            {
                CompanyId = com?.id ?? 0,
                CompanyName = com?.company_name ?? "",
                company_email = com?.company_email ?? "",
                company_phone = com?.company_phone ?? "",
                company_image_Path = com?.company_image_Path ?? "",
                company_refid = com?.company_refid ?? "",
                contact_person_email = com?.contact_person_email ?? "",
                contact_person_phone = com?.contact_person_phone ?? "",
                contact_person_name = com?.contact_person_name ?? "",
                address = com?.address ?? ""
            };

            // A missing user gives UserId 0, roles 0, status 0 and empty strings, while
            // dateofbirth and created_at stay null. The subscription works the same way: with no
            // row for this user id it becomes an object with empty strings, plan_type and fees 0,
            // null dates and market_subscribed false, and a stored null market_subscribed also
            // reads as false.
            var userDetail = new UserDetails
            {
                UserId = user?.user_id ?? 0,
                FirstName = user?.firstname ?? "",
                Email = user?.email ?? "",
                phone = user?.phone ?? "",
                address = user?.address ?? "",
                dateofbirth = user?.dateofbirth,
                driving_licenceno = user?.driving_licenceno ?? "",
                profile_Image = user?.profile_Image ?? "",
                profile_signature = user?.profile_signature ?? "",
                roles = user?.roles ?? 0,
                status = user?.status ?? 0,
                created_at = user?.created_at
            };
            // Final structured result
            var result = new UserWithCompanyDetails
            {
                User = userDetail,
                Company = companyDetail,
                Subscription = subscription // 👈 include here
            };

            // The child context declared with using var is disposed when the method returns, after
            // every query has completed.
            return result;
        }
    }
}
