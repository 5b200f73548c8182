/*
 * Returns one page of users from a company's own database, together with the total number of
 * matching users. The company is looked up in the shared context by its domain name with ".mom"
 * appended. Its connection string then opens a separate child context for that company. The user
 * query is narrowed to role 4, optionally filtered by a search term, ordered, counted, then paged.
 * Each row is projected into a Get_ServiceManager whose image paths are prefixed with baseUrl.
 */
using BusinessRepository.IServices.IUserManagement;
using DataLayer.Data;
using DataLayer.Models;
using DataLayer.Models.Child.User;
using DataLayer.Models.Request.User;
using DataLayer.Models.Response.Service_Manager;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Tutorial.User
{
    public partial class User_Management : IUser_Management
    {
        public async Task<(List<Get_ServiceManager>, int)> GetAll(User_GetallId user_GetallId, string domainname)
        {
            // Only the connection string is selected, so the lookup reads a single column; for
            // domainname "acme" the stored value must be "acme.mom".
            var company = await _truckContext.company.Where(c => c.domain_name == domainname + ".mom")
                                                     .Select(c => new { c.connection_string })
                                                     .FirstOrDefaultAsync();

            // When no company matches, the call stops with an exception before any child database
            // is opened.
            if (company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            // The using declaration disposes the child context when the method returns, after both
            // the count and the page query have run.
            using var childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string);

            // Filter users by roleId
            var roleId = 4;
            var childDbData = childDbContext.user_creations.AsQueryable();

            // Every later filter, sort and page step builds on this role-restricted queryable, so
            // nothing runs against the database until CountAsync.
            childDbData = childDbData.Where(user => user.roles == roleId);

            // Apply search term filter if provided
            if (!string.IsNullOrEmpty(user_GetallId.SearchTerm))
            {
                // Both the term and each compared column are lowered, so a search for "Smith" also
                // matches "smith" in first name, last name or email.
                var searchTerm = user_GetallId.SearchTerm.ToLower();
                childDbData = childDbData.Where(user =>
                    user.firstname.ToLower().Contains(searchTerm) ||
                    user.lastname.ToLower().Contains(searchTerm) ||
                    user.email.ToLower().Contains(searchTerm));
            }

            // Apply sorting
            if (!string.IsNullOrEmpty(user_GetallId.SortColumn))
            {
                var sortColumn = user_GetallId.SortColumn.ToLower();
                // Column names are compared after lowering, so "Email" selects the email case; a
                // name outside these five cases leaves the query without an ordering.
                switch (sortColumn)
                {
                    case "user_id":
                        childDbData = user_GetallId.SortDescending ? childDbData.OrderByDescending(user => user.user_id) : childDbData.OrderBy(user => user.user_id);
                        break;
                    case "firstname":
                        childDbData = user_GetallId.SortDescending ? childDbData.OrderByDescending(user => user.firstname) : childDbData.OrderBy(user => user.firstname);
                        break;
                    case "email":
                        childDbData = user_GetallId.SortDescending ? childDbData.OrderByDescending(user => user.email) : childDbData.OrderBy(user => user.email);
                        break;
                    case "phone":
                        childDbData = user_GetallId.SortDescending ? childDbData.OrderByDescending(user => user.phone) : childDbData.OrderBy(user => user.phone);
                        break;
                    case "status":
                        childDbData = user_GetallId.SortDescending ? childDbData.OrderByDescending(user => user.status) : childDbData.OrderBy(user => user.status);
                        break;
                }
            }
            else
            {
                // Without a sort column, rows come back with the highest user_id first.
                childDbData = childDbData.OrderByDescending(user => user.user_id);
            }

            // Count total records
            var TotalRecord = await childDbData.CountAsync();

            // Paginate and project to Get_ServiceManager
            var childData = await childDbData
                .Skip((user_GetallId.PageNumber - 1) * user_GetallId.PageSize)
                .Take(user_GetallId.PageSize)
                .Select(v => new Get_ServiceManager
                {
                    user_id = v.user_id,
                    user_refid = v.user_refid,
                    firstname = v.firstname,
                    email = v.email,
                    phone = v.phone,
                    profile_Image = string.IsNullOrEmpty(v.profile_Image)
                        ? null
                        : string.Format("{0}{1}", baseUrl, v.profile_Image),
                    profile_Signature = string.IsNullOrEmpty(v.profile_signature)
                        ? null
                        : string.Format("{0}{1}", baseUrl, v.profile_signature),
                    status = v.status,
                })
                .ToListAsync();

            // TotalRecord is counted before Skip and Take, so it covers every filtered user rather
            // than just this page; with PageNumber 3 and PageSize 10, the page skips 20 rows and
            // holds at most 10.
            return (childData, TotalRecord);
        }
    }
}
