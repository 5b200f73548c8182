/*
 * Reads per-company figures for dashboards and lists. Each method looks up the company's
 * connection string from the domain name with ".mom" appended and throws KeyNotFoundException when
 * no company matches. It then works against a child context built from that string.
 * Get_All_Count_In_consolidated_DashBoard runs separate count queries on role-2 users, role-4
 * users and vehicles, and returns them as one tuple. Get_Driver and Get_ServiceManager filter
 * users by role 2 or role 4, count all matches, and return one page ordered newest first together
 * with that total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;
using BusinessRepository.IServices;
using BusinessRepository.IServices.IUserManagement;
using Core_Service.Util;
using DataLayer.Data;
using DataLayer.Models;
using DataLayer.Models.Child;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Common;
using DataLayer.Models.Enums;
using DataLayer.Models.Master;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Master.SuperAdmin;

using DataLayer.Models.Request.Activity_Log;
using DataLayer.Models.Request.Otp;
using DataLayer.Models.Request.User;
using DataLayer.Models.Response.Activity_Log;
using DataLayer.Models.Response.Admin;
using DataLayer.Models.Response.Admin.Admin_panel;
using DataLayer.Models.Response.Driver;
using DataLayer.Models.Response.HR;
using DataLayer.Models.Response.Manager;
using DataLayer.Models.Response.Operation_Manager;
using DataLayer.Models.Response.Service_Manager;
using Microsoft.EntityFrameworkCore;
using static System.Net.Mime.MediaTypeNames;
using IUser_Management = BusinessRepository.IServices.IUserManagement.IUser_Management;

namespace BusinessRepository.Services.Tutorial.User
{
    public partial class User_Management : IUser_Management
    {
        public async Task<(int total_driver_count, int active_driver_count, int inActive_driver_count, int total_service_manager_count, int active_service_manager_count, int inActive_service_manager_count, int active_vehicle_count, (int inActive_vehicle_count, int outofservice_vehicle_count))> Get_All_Count_In_consolidated_DashBoard(string domainname)
        {

            // The key must equal company.domain_name exactly; domain "x" looks for "x.mom".
            var companyName = domainname + ".mom";
            var company = await _truckContext.company
          .Where(c => c.domain_name == companyName)
          .Select(c => new
          {
              connection_string = c.connection_string
          })
          .FirstOrDefaultAsync();

            // Throw exception if company is not found
            if (company == null)
                throw new KeyNotFoundException("Company not found");
            // Create DbContext using the connection string
            using var context = _childDbContextFactory.CreateDbContext(company.connection_string);


            // total_driver_count counts role-2 users with Active status, while the next two split
            // all role-2 users by assigned_status whatever their status, so active plus inactive
            // need not equal the total. With 10 drivers, 8 of them Active and 3 assigned, the
            // counts are 8, 3 and 7, assuming every row has assigned_status set.
            int total_driver_count = await context.Set<User_Creation>().CountAsync(u => u.status == Status.Active && u.roles == 2);
           int active_driver_count = await context.Set<User_Creation>().CountAsync(u => u.assigned_status == true && u.roles == 2);
            int inActive_driver_count = await context.Set<User_Creation>().CountAsync(u => u.assigned_status == false && u.roles == 2);

            // Role-4 users are counted by the same three rules as drivers.
            int total_service_manager_count = await context.Set<User_Creation>().CountAsync(u => u.status == Status.Active && u.roles == 4);
            int active_service_manager_count = await context.Set<User_Creation>().CountAsync(u => u.assigned_status == true && u.roles == 4);
            int inActive_service_manager_count = await context.Set<User_Creation>().CountAsync(u => u.assigned_status == false && u.roles == 4);

            // All three vehicle counts require Active status. The out-of-service count filters
            // only on outofservice, so those vehicles can also appear in the assigned or
            // unassigned counts.
            int active_vehicle_count = await context.Set<Vehicle_Creation>().CountAsync(u => u.status == Status.Active && u.assigned_status == true);
            int inActive_vehicle_count = await context.Set<Vehicle_Creation>().CountAsync(u => u.status == Status.Active && u.assigned_status == false);
            int outofservice_vehicle_count = await context.Set<Vehicle_Creation>().CountAsync(u => u.status == Status.Active && u.outofservice == true);

            // The last two vehicle counts are grouped as an inner pair in the eighth position of
            // the returned tuple.
            return (
      total_driver_count,
      active_driver_count,
      inActive_driver_count,
      total_service_manager_count,
      active_service_manager_count,
      inActive_service_manager_count,
      active_vehicle_count,
      (inActive_vehicle_count, outofservice_vehicle_count)
  );
        }


        /// <summary>
        /// Page is 1-based: Page 2 with PageSize 10 skips 10 rows and takes the next 10.
        /// total_users counts every role-2 user, so callers can work out the number of pages.
        /// Ordering by created_date_time descending puts the newest drivers first, and ordering
        /// must come before Skip/Take for the pages to be stable.
        /// </summary>
        public async Task<(List<Get_Driver> users, int total_users)> Get_Driver( User_GetallId user_GetallId, string domainname)
        {
            var companyName = domainname + ".mom";
            var company = await _truckContext.company
         .Where(c => c.domain_name == companyName)
         .Select(c => new
         {
             connection_string = c.connection_string
         })
         .FirstOrDefaultAsync();

            // Throw exception if company is not found
            if (company == null)
                throw new KeyNotFoundException("Company not found");

            // Create DbContext using the connection string
            var context = _childDbContextFactory.CreateDbContext(company.connection_string);



            // Fields with no source column in this query are filled with typed nulls, so the
            // projection has fixed property types and the mapping below can copy them as-is.
            var query = context.Set<User_Creation>()
                .Where(user => user.roles == 2) // Filter for roles equal to 2
                .Select(user => new
                {
                    id = user.user_id,
                    fullname = user.firstname,
                    mobile_number = user.phone,
                    email_address = user.email,
                    emirates_id_number = (string)null,
                    driver_licence_number = user.driving_licenceno,
                    emirates = (string)null,
                    expire_date = (DateTime?)null,
                    aadhar_number = (string)null,
                    file_number = (string)null,
                    pin_code = (string)null,
                    remarks = (string)null,
                    user.status,
                    user.assigned_status,
                    lastlogin = (DateTime?)null,
                    created_date_time = user.created_at
                });

            // Calculate total count
            var total_users = await query.CountAsync();

            // Apply pagination and ordering
            var users = await query
                .OrderByDescending(user => user.created_date_time)
                .Skip((user_GetallId.Page - 1) * user_GetallId.PageSize)
                .Take(user_GetallId.PageSize)
                .ToListAsync();

            // Transform the data into Get_Driver
            var get_driver = users.Select(user => new Get_Driver
            {
                Id = user.id,
                Driver_name = user.fullname,
                Phone_number = user.mobile_number,
                Email_address = user.email_address,
                Emirates_Id_Number = user.emirates_id_number,
                Driver_licence_number = user.driver_licence_number,
                Emirates = user.emirates,
                Expire_Date = user.expire_date,
                Aadhar_number = user.aadhar_number,
                File_number = user.file_number,
                Pin_code = user.pin_code,
                Remarks = user.remarks,
                status = user.status.ToString(),
                assigned_status = user.assigned_status,
                Lastlogin = user.lastlogin,
                created_date_time = user.created_date_time,
            }).ToList();

            // Return the transformed data and total count
            return (users: get_driver, total_users);


        }


        /// <summary>
        /// Uses the same lookup, count and paging as Get_Driver, for role-4 users. lastlogin is
        /// read through the UserSetting navigation, and serviceprovider_id is added. status is
        /// copied as the enum value, whereas Get_Driver converts it to its name with ToString.
        /// </summary>
        public async Task<(List<Get_ServiceManager> users, int total_users)> Get_ServiceManager(User_GetallId user_GetallId, string domainname)
        {
            var companyName = domainname + ".mom";
            var company = await _truckContext.company
         .Where(c => c.domain_name == companyName)
         .Select(c => new
         {
             connection_string = c.connection_string
         })
         .FirstOrDefaultAsync();

            // Throw exception if company is not found
            if (company == null)
                throw new KeyNotFoundException("Company not found");
            // Create DbContext using the connection string
            var context = _childDbContextFactory.CreateDbContext(company.connection_string);



            // Fetch filtered data from the database           
            var query = context.Set<User_Creation>()
         .Include(user => user.UserSetting) // Include the related UserSetting
         .Where(user => user.roles == 4) // Filter for roles equal to 4
         .Select(user => new
         {
             user.id,
             user.fullname,
             user.mobile_number,
             user.email_address,
             user.emirates_id_number,
             user.driver_licence_number,
             user.emirates,
             user.expire_date,
             user.pin_code,
             user.remarks,
             user.status,
             user.assigned_status,
             user.UserSetting.lastlogin, // Access lastlogin from UserSetting
             user.created_date_time,
             user.serviceprovider_id
         });

            // Calculate total count
            var total_users = await query.CountAsync();

            // Apply pagination and ordering
            var users = await query
                .OrderByDescending(user => user.created_date_time)
                .Skip((user_GetallId.Page - 1) * user_GetallId.PageSize)
                .Take(user_GetallId.PageSize)
                .ToListAsync();

            // Transform the data into Get_ServiceManager
            var transformedUsers = users.Select(user => new Get_ServiceManager
            {
                Id = user.id,
                Service_Manager_name = user.fullname,
                Phone_number = user.mobile_number,
                Email_address = user.email_address,
                Emirates_Id_Number = user.emirates_id_number,
                Driver_licence_number = user.driver_licence_number,
                Emirates = user.emirates,
                Expire_Date = user.expire_date,
                Pin_code = user.pin_code,
                Remarks = user.remarks,
                status = user.status,
                assigned_status = user.assigned_status,
                Lastlogin = user.lastlogin,
                created_date_time = user.created_date_time,
                serviceprovider_id = user.serviceprovider_id

            }).ToList();


            // Return the transformed data and total count
            return (users: transformedUsers, total_users);

        }


    }
}
