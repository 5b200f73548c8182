/*
 * Looks up users in one company's own database. Each method adds the ".mom" suffix to the domain
 * name and finds the matching row in the shared company table. It then opens a child context from
 * that row's connection string and queries user_creations. GetUser_AllFleets filters Fleet-role
 * users, applies optional search and sorting, and returns one page together with the filtered
 * total. The two email/phone lookups find another user who shares either value, with one id
 * excluded and an optional role filter. Each method disposes its child context on exit, and any
 * exception is written to the console and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;
using System.Security.Claims;
using System.Threading.Tasks;
using BCrypt.Net;
using DataLayer.Data;
using DataLayer.Models.Child.Company;
using DataLayer.Models.Child.Country;
using DataLayer.Models.Child.DriverLicence;
using DataLayer.Models.Child.User;
using DataLayer.Models.Enums;
using DataLayer.Models.General;
using DataLayer.Models.Request.Authentication;
using DataLayer.Models.Request.Country;
using DataLayer.Models.Request.ELDProvider;
using DataLayer.Models.Request.User;
using DataLayer.Models.Response.Authentication;
using DataLayer.Models.Response.Branch;
using DataLayer.Models.Response.Defect;
using DataLayer.Models.Response.Defect_Repaired;
using DataLayer.Models.Response.Escalation;
using DataLayer.Models.Response.Escalation_Activity;
using DataLayer.Models.Response.Escalation_Type;
using DataLayer.Models.Response.Fleet;
using DataLayer.Models.Response.Fleet.ELDProviderdata;
using DataLayer.Models.Response.Get_Fleet;
using DataLayer.Models.Response.Get_Trailer;
using DataLayer.Models.Response.Inspection;
using DataLayer.Models.Response.Inspection_Report;
using DataLayer.Models.Response.Notification;
using DataLayer.Models.Response.Sync;
using DataLayer.Models.Response.Template;
using DataLayer.Models.Response.Trailer_template;
using DataLayer.Models.Response.Truck;
using DataLayer.Models.Response.Truck_services;
using DataLayer.Models.Response.Truck_Template;
using DataLayer.Models.Response.User;
using DataLayer.Models.Response.User_role;
using DataLayer.Models.Response.Vehicle;
using DataLayer.Models.Response.Vehicle_Template;
using DataLayer.Models.Response.VIN;
using DataLayer.Models.Response.Visitor;
using Microsoft.EntityFrameworkCore;
using BusinessRepository.IServices.IUserManagement;
using BusinessRepository.IServices.ICommon;
using Microsoft.IdentityModel.Tokens;
using DataLayer.Models.Response.Company;
using Stripe;
using DataLayer.Models.Child.Vehicle;
using MySqlConnector;
using MimeKit;
using MailKit.Security;
using DataLayer.Models.Request.Profile.Image;
using System.Runtime.Intrinsics.X86;
using DataLayer.Models.Child.Escalation;
using Newtonsoft.Json.Linq;
using DataLayer.Models.Child.Activity_log;
using BusinessRepository.IServices.ISignalRService;
using DataLayer.Models.Request.Maintenance;
using DataLayer.Models.Response.pdf;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Response.Defect_Type;
using DataLayer.Models.Response.Defect_List;
using DataLayer.Models.Child.Trip;
using System.Collections.Immutable;
using Microsoft.Extensions.Logging;
using DataLayer.Models.Request.S3_Bucket;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using Quartz.Util;
using DataLayer.Models.Request.FCM;
using FirebaseAdmin.Messaging;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Child.Defect;
using DataLayer.Models.Request.User_Status;
using Microsoft.Extensions.Primitives;
using System.Net.Http;
using DataLayer.Models.Master.Equipment;
using DataLayer.Models.Response.Modal;
using BusinessRepository.IServices.Common;
using DataLayer.Models;

namespace BusinessRepository.Services.Tutorial.User
{
    public partial class User_Management : IUser_Management
    {
        /// <summary>
        /// Returns one page of Fleet-role users plus the count of every user matching the filters.
        /// PageNumber is 1-based: with PageNumber 3 and PageSize 20 the query skips 40 rows and
        /// takes up to 20.
        /// </summary>
        public async Task<(List<Get_AllFleet> fleets, int totalRecords)> GetUser_AllFleets(User_GetallId user_GetallId, string domainname)
        {
            try
            {

                // Stored domain names carry the ".mom" suffix, so an input of "abc" is matched
                // against "abc.mom".
                string companyName = domainname + ".mom";

                // Get company's connection string
                var companyDb = await _truckContext.company
                    .Where(c => c.domain_name == companyName)
                    .Select(c => new { c.connection_string })
                    .FirstOrDefaultAsync();

                // An unknown domain throws KeyNotFoundException, which the catch block below logs
                // and rethrows unchanged.
                if (companyDb == null)
                    throw new KeyNotFoundException("Company not found");

                // The using declaration disposes the per-company context when the method returns,
                // after all awaited queries have finished.
                using var _childDbContext = _childDbContextFactory.CreateDbContext(companyDb.connection_string);

               
                // Nothing runs against the database yet; the filters, ordering and paging below
                // are added to this query and sent as SQL only at CountAsync and ToListAsync.
                var query = _childDbContext.user_creations.AsQueryable();


                // The role filter is applied first, so the search, count and page only ever see
                // Fleet users.
                query = query.Where(user => user.roles == (int)Roles.Fleet);
                // Searching
                if (!string.IsNullOrEmpty(user_GetallId.SearchTerm))
                {
                    // Both the term and each column are lower-cased, so "SMI" matches "Smith". A
                    // null or empty term skips this filter entirely.
                    var searchTerm = user_GetallId.SearchTerm.ToLower();
                    query = query.Where(user => user.firstname.ToLower().Contains(searchTerm) ||
                                                user.lastname.ToLower().Contains(searchTerm) ||
                                                user.email.ToLower().Contains(searchTerm));
                }

                // Sorting
                if (!string.IsNullOrEmpty(user_GetallId.SortColumn))
                {
                    // The column name is matched case-insensitively. An unrecognised name falls to
                    // the default arm and leaves the query without any OrderBy, so Skip and Take
                    // then page rows in whatever order the database returns.
                    query = user_GetallId.SortColumn.ToLower() switch
                    {
                        "user_id" => user_GetallId.SortDescending ? query.OrderByDescending(user => user.user_id) : query.OrderBy(user => user.user_id),
                        "firstname" => user_GetallId.SortDescending ? query.OrderByDescending(user => user.firstname) : query.OrderBy(user => user.firstname),
                        "lastname" => user_GetallId.SortDescending ? query.OrderByDescending(user => user.lastname) : query.OrderBy(user => user.lastname),
                        "email" => user_GetallId.SortDescending ? query.OrderByDescending(user => user.email) : query.OrderBy(user => user.email),
                        "phone" => user_GetallId.SortDescending ? query.OrderByDescending(user => user.phone) : query.OrderBy(user => user.phone),
                        "created_at" => user_GetallId.SortDescending ? query.OrderByDescending(user => user.created_at) : query.OrderBy(user => user.created_at),
                        "status" => user_GetallId.SortDescending ? query.OrderByDescending(user => user.status) : query.OrderBy(user => user.status),
                        _ => query
                    };

                }
                else
                {
                    // Default sorting by ID in descending order
                    query = query.OrderByDescending(user => user.user_id);
                }

                // Get total count after filtering but before paging
                int totalRecords = await query.CountAsync();

                // Pagination
                var fleets = await query
                    .Skip((user_GetallId.PageNumber - 1) * user_GetallId.PageSize)
                    .Take(user_GetallId.PageSize)
                    .Select(v => new Get_AllFleet
                    {
                        user_id = v.user_id,
                        user_refid = v.user_refid,
                        firstname = v.firstname,
                        lastname = v.lastname,
                        email = v.email,
                        phone = v.phone,
                        profile_Image = string.IsNullOrEmpty(v.profile_Image) ? null : $"{baseUrl}{v.profile_Image}",
                        profile_Signature = string.IsNullOrEmpty(v.profile_signature) ? null : $"{baseUrl}{v.profile_signature}",
                        status = v.status,
                        no_of_truck = 1,
                        roles = v.roles,
                        created_at = v.created_at
                    })
                    .ToListAsync();

                // The total is counted before Skip and Take, so the caller can work out the page
                // count: 45 matches at PageSize 20 gives 3 pages.
                return (fleets, totalRecords);
            }
            catch (Exception ex)
            {
                // throw without an operand rethrows the original exception with its stack trace
                // intact.
                Console.WriteLine(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns the first user whose email or phone equals the given value and whose id is not
        /// userId, or null if there is none. A match on either field alone is enough.
        /// </summary>
        public async Task<User_Creation> GetUserByEmailPhone(string email, string phone, int userId,string domainname)
        {
            try
            {
                string companyName = domainname + ".mom";

                // Get company's connection string
                var companyDb = await _truckContext.company
                    .Where(c => c.domain_name == companyName)
                    .Select(c => new { c.connection_string })
                    .FirstOrDefaultAsync();

                if (companyDb == null)
                    throw new KeyNotFoundException("Company not found");

                using var _childDbContext = _childDbContextFactory.CreateDbContext(companyDb.connection_string);

                // Excluding userId lets a user being edited keep their own email and phone without
                // being reported as a clash with themselves.
                var existingUser = await _childDbContext.user_creations
                  .FirstOrDefaultAsync(u => (u.email == email || u.phone == phone)
                  && u.user_id != userId);

                return existingUser;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Same check as GetUserByEmailPhone, but only users whose roles equals roleid are
        /// considered. The same email under a different role therefore returns null.
        /// </summary>
        public async Task<User_Creation> GetUserByEmailPhoneandRoleId(string email, string phone,int userid, int roleid, string domainname)
        {
            try
            {
                string companyName = domainname + ".mom";

                // Get company's connection string
                var companyDb = await _truckContext.company
                    .Where(c => c.domain_name == companyName)
                    .Select(c => new { c.connection_string })
                    .FirstOrDefaultAsync();

                if (companyDb == null)
                    throw new KeyNotFoundException("Company not found");

                using var _childDbContext = _childDbContextFactory.CreateDbContext(companyDb.connection_string);

                var existingUser = await _childDbContext.user_creations
                    .FirstOrDefaultAsync(u => (u.email == email || u.phone == phone) && u.user_id != userid && u.roles == roleid);

                return existingUser;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                throw;
            }
        }
    }
}
