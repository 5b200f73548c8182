/*
 * Updates users in a company's own database: Addstatus changes a user's status, and
 * Add_ServiceFleet edits the user's name, email and phone and can replace the profile image. Both
 * methods first append ".mom" to the domain name to get a company key. They read that company's
 * connection string from the master context and open a child context for it through
 * _childDbContextFactory; the context is disposed when the method ends. A missing company throws
 * KeyNotFoundException, while a missing user gives false or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BCrypt.Net;
using BusinessRepository.IServices.IUserManagement;
using DataLayer.Data;
using DataLayer.Migrations;
using DataLayer.Models.Child;
using DataLayer.Models.Child.Login;
using DataLayer.Models.Child.User;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Request.User;
using DataLayer.Models.Response;
using DataLayer.Models.Response.Dashboard;
using DataLayer.Models.Response.User;
using Google;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using MimeKit;
using MySqlConnector;


namespace BusinessRepository.Services.Tutorial.User
{
    public partial class User_Management : IUser_Management
    {
   

        public async Task<bool> Addstatus(User_Status user_Status, string domainname)
        {
            // For a domain "x" the key is "x.mom", and it must equal company.domain_name exactly
            // for the lookup to succeed.
            var companyName = domainname + ".mom";


            var connectionString = await _truckContext.company
    .Where(c => c.domain_name == companyName)
    .Select(c => new { c.connection_string })
    .FirstOrDefaultAsync();

            if (connectionString == null)
                throw new KeyNotFoundException("Company not found");

            using var _childContext = _childDbContextFactory.CreateDbContext(connectionString.connection_string);

            var user = await _childContext.user_creations
                .FirstOrDefaultAsync(u => u.user_id == user_Status.Id);

            // An unknown user id returns false without touching the database.
            if (user == null)
                return false;

            // Only a value that names a defined Status member is applied; any other value returns
            // false and nothing is saved.
            if (Enum.IsDefined(typeof(Status), user_Status.isActive))
            {
                user.status = (Status)user_Status.isActive;

                // The entity is tracked by this context, so this save writes only the changed
                // status column.
                await _childContext.SaveChangesAsync();
                return true;
            }
            return false;
        }


        public async Task<User_Creation> Add_ServiceFleet(SuperadminUpdateRequest request, string domainname, string baseUrl)
        {
            var companyName = domainname + ".mom";


            var connectionString = await _truckContext.company
    .Where(c => c.domain_name == companyName)
    .Select(c => new { c.connection_string })
    .FirstOrDefaultAsync();

            if (connectionString == null)
                throw new KeyNotFoundException("Company not found");

            using var _childContext = _childDbContextFactory.CreateDbContext(connectionString.connection_string);

            var user = await _childContext.user_creations
.FirstOrDefaultAsync(x => x.user_id == request.id);



            string uniqueFileName = null;
            // The image is stored only when the user exists and a non-empty file was sent;
            // otherwise the stored profile_Image stays as it was. GetImageExtension throws
            // ArgumentException for non-image or SVG files before any folder or file is created.
            if (user != null && request.profile_image != null && request.profile_image.Length > 0)
            {
                var uploadsFolder = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                uniqueFileName = Guid.NewGuid().ToString() + GetImageExtension(request.profile_image);
                var filePath = Path.Combine(uploadsFolder, uniqueFileName);

                if (!Directory.Exists(uploadsFolder))
                    Directory.CreateDirectory(uploadsFolder);

                // FileMode.Create overwrites an existing file of the same name, though the GUID
                // name makes a clash unlikely.
                using (var fileStream = new FileStream(filePath, FileMode.Create))
                {
                    await request.profile_image.CopyToAsync(fileStream);
                }

                // Only the web-relative path is kept on the entity, so the server's absolute
                // folder is not stored.
                user.profile_Image = "/Images/" + uniqueFileName;
            }




            if (user != null)
            {
                user.firstname = request.name;
                user.email = request.email;
                user.phone = request.phone;
                user.updated_at = DateTime.UtcNow;
                // updated_by is set to the edited user's own id from the request.
                user.updated_by = request.id;
                await _childContext.SaveChangesAsync();


                // The returned copy carries only the edited fields. profile_Image is prefixed with
                // baseUrl, so baseUrl B and a stored /Images/a.png give B/Images/a.png; an empty
                // stored path stays null.
                var userDto = new User_Creation
                {
                    user_id = user.user_id,
                    firstname = user.firstname,
                    email = user.email,
                    phone = user.phone,
                    profile_Image = string.IsNullOrEmpty(user.profile_Image) ? null : $"{baseUrl}{user.profile_Image}",
                    updated_at = user.updated_at,
                    updated_by = user.updated_by
                };

                return userDto; // Return DTO instead of raw entity
            }

            return null; // Not found
        }
    }
}
