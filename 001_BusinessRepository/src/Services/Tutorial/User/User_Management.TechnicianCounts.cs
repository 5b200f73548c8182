/*
 * Counts role-2 users in one tenant's own database, split by assigned_status. The domain name is
 * turned into a company key, and the master context supplies that company's connection string. A
 * child context is built from that string for the two counts and is always disposed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Numerics;
using System.Linq.Dynamic.Core;
using System.Runtime;
using System.Security.Cryptography;
using System.Threading.Tasks;
using BusinessRepository.IServices.AuthServices;
using BusinessRepository.IServices.IUserManagement;
using BusinessRepository.Services.Tutorial.User_Managment;
using BusinessRepository.Services.Utility;
using BusinessRepository.Services.Utility.CommonFunction;
using DataLayer.Data;
using DataLayer.Models.Child.Customer;
using DataLayer.Models.Child.Driver;
using DataLayer.Models.Child.ELD;
using DataLayer.Models.Child.Notification;
using DataLayer.Models.Child.Routing;
using DataLayer.Models.Child.User;
using DataLayer.Models.Enum;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Master.Users;
using DataLayer.Models.Request.Currency;
using DataLayer.Models.Request.Driver;
using DataLayer.Models.Request.ELD;
using DataLayer.Models.Request.Email;
using DataLayer.Models.Request.User;
using DataLayer.Models.Response.Cdp;
using DataLayer.Models.Response.Trip;
using DataLayer.Models.Response.User;
using DataLayer.Models.Response.Wallet;
using MailKit.Net.Smtp;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using MimeKit;
using Newtonsoft.Json;


namespace BusinessRepository.Services.Tutorial.User
{
    public partial class User_Management : IServices.IUserManagement.IUser_Management
    {
        public async Task<(int unservicecount, int unassginecount)> CountUnAssignedandUnservicedTechnicans(string? domainname)
        {
            // A null domainname still yields ".mom", which matches only a company stored under
            // that exact key.
            var companyName = domainname + ".mom";
            Child_dbcontext _childcontext;

            // Only the connection string is projected, and FirstOrDefaultAsync gives null when no
            // company row has the composed domain name.
            var company = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (company == null)
                throw new KeyNotFoundException("Company not found");

            // The child context is created per call and owned by this method, so it must be
            // disposed below.
            _childcontext = _childDbContextFactory.CreateDbContext(company.connection_string);
            try
            {
                // Each count is a separate query on the same context, awaited one after the other.
                var unasignedtecnicans = await _childcontext.Set<DataLayer.Models.Child.User.User_Creation>()
                .CountAsync(u => u.assigned_status == true && u.roles == 2);
                var unServicedtecnicans = await _childcontext.Set<DataLayer.Models.Child.User.User_Creation>()
                .CountAsync(u => u.assigned_status == false && u.roles == 2);
                // Tuples bind by position, so the first element, named unservicecount, carries the
                // assigned_status true count and the second carries the false count.
                return (unasignedtecnicans, unServicedtecnicans);

            }
            finally
            {
                // Runs whether the counts succeed or throw, so the tenant context is released
                // either way.
                _childcontext?.Dispose();
            }
        }
    }
}
