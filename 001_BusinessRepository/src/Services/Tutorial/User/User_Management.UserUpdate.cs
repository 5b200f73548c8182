/*
 * Holds two ways to edit a user in a company database, both reached through the same
 * domain-to-connection-string lookup in the master database. Update_UserforMobile finds a user by
 * id alone and saves an optional profile image in one attempt. It returns null for an unknown user
 * and otherwise hands back a trimmed copy with a full image URL. User_Update matches id and role
 * and throws for an unknown user. It saves the image and signature with up to three attempts each
 * and returns the entity itself.
 */
using BusinessRepository.IServices.IUserManagement;
using DataLayer.Data;
using DataLayer.Models.Child.User;
using DataLayer.Models.Request.User;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using BusinessRepository.Services.Common;
using Microsoft.Extensions.Logging;
using MySqlConnector;
using DataLayer.Models.Common_Api_Response;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using DataLayer.Models.Master.Register;
using BusinessRepository.IServices.IAuthService;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace BusinessRepository.Services.Tutorial.User
{
    public partial class User_Management : IUser_Management
    {
        /// <summary>
        /// The result is a new User_Creation that holds only selected fields, not the tracked
        /// entity, so any field it leaves out keeps its type default.
        /// </summary>
        public async Task<User_Creation> Update_UserforMobile(Update_UserforMobilecs request, string domainname)
        {
            // For example "acme" is searched as "acme.mom".
            var companyName = domainname + ".mom";

            var connectionString = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            // Only a missing company throws; a missing user is handled by returning null further
            // down.
            if (connectionString == null)
                throw new KeyNotFoundException("Company not found");

            using (var _context = _childDbContextFactory.CreateDbContext(connectionString.connection_string))
            {
                // Matched on user_id only, with no role check, unlike User_Update.
                var checkuser_id = await _context.user_creations.FirstOrDefaultAsync(x => x.user_id == request.id);

                // The image is written only when the user exists, so an unknown id leaves no file
                // behind.
                if (checkuser_id != null && request.profile_image != null && request.profile_image.Length > 0)
                {

                    string imageFolderPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                    string fileName = Guid.NewGuid().ToString() + GetImageExtension(request.profile_image);
                    string filePath = Path.Combine(imageFolderPath, fileName);

                    if (!Directory.Exists(imageFolderPath))
                    {
                        Directory.CreateDirectory(imageFolderPath);
                    }

                    // Single attempt with the default sharing mode. An IOException here propagates
                    // to the caller, and the row is not saved.
                    using (var stream = new FileStream(filePath, FileMode.Create))
                    {
                        await request.profile_image.CopyToAsync(stream);
                    }

                    // Stored without the host; the host is added only in the returned copy.
                    checkuser_id.profile_Image = "/Images/" + fileName;
                }


                if (checkuser_id != null)
                {
                    checkuser_id.firstname = request.name;
                    checkuser_id.email = request.email;
                    checkuser_id.phone = request.phone;
                    checkuser_id.address = request.address;
                    checkuser_id.driving_licenceno = request.driving_licenceno;
                    checkuser_id.updated_at = DateTime.UtcNow;
                    // The editor recorded is the user's own id from the request.
                    checkuser_id.updated_by = request.id;
                    await _context.SaveChangesAsync();

                    // baseUrl is put in front of profile_Image, giving baseUrl +
                    // "/Images/<guid><extension>"; a null or empty stored path stays null rather
                    // than becoming a bare host.
                    User_Creation user = new User_Creation()
                    {
                        user_id = checkuser_id.user_id,
                        firstname = checkuser_id.firstname,
                        email = checkuser_id.email,
                        phone = checkuser_id.phone,

                        profile_Image = string.IsNullOrEmpty(checkuser_id.profile_Image) ? null : baseUrl + checkuser_id.profile_Image,
                        address = checkuser_id.address,
                        driving_licenceno = checkuser_id.driving_licenceno,

                        updated_at = checkuser_id.updated_at,
                        updated_by = checkuser_id.updated_by
                    };

                    return user;
                }
                // Reached only when no user has this id, and nothing has been written.
                return null;
            }


        }
        /// <summary>
        /// Returns the entity itself after saving, with the stored paths still relative.
        /// </summary>
        public async Task<User_Creation> User_Update(User_Update user, string domainname)
        {

            var companyName = domainname + ".mom";

            var connectionString = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (connectionString == null)
                throw new KeyNotFoundException("Company not found");

            using (var _context = _childDbContextFactory.CreateDbContext(connectionString.connection_string))
            {
                // Both id and role must match, otherwise KeyNotFoundException is thrown.
                var checkuser_id = await _context.user_creations.FirstOrDefaultAsync(uc => uc.user_id == user.user_id && uc.roles == user.roles);
                if (checkuser_id == null)
                    throw new KeyNotFoundException("User not found");

                string profileImagePath = null;
                if (user.profile_Image != null && user.profile_Image.Length > 0)
                {

                    string imageFolderPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                    string fileName = Guid.NewGuid().ToString() + GetImageExtension(user.profile_Image);
                    string filePath = Path.Combine(imageFolderPath, fileName);

                    // CreateDirectory does nothing if the folder already exists, so no existence
                    // check is needed.
                    Directory.CreateDirectory(imageFolderPath);

                    const int maxRetries = 3;
                    // Three attempts in all. The first two IOExceptions each wait 100 ms; the
                    // third is rethrown as a new IOException carrying the original message. Other
                    // exception types are not caught.
                    for (int attempt = 0; attempt < maxRetries; attempt++)
                    {
                        try
                        {
                            // Use file handling with explicit access mode
                            await using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                await user.profile_Image.CopyToAsync(stream);
                            } // Stream automatically closed/disposed here

                            break; // Success

                        }
                        catch (IOException ex)
                        {
                            if (attempt == maxRetries - 1)
                                throw new IOException("Error saving image: " + ex.Message);

                            // Retry file saving if locked
                            await Task.Delay(100);
                        }
                    }

                    profileImagePath = "/Images/" + fileName;
                    // Written to the entity straight away; without an upload the stored path is
                    // left untouched.
                    checkuser_id.profile_Image = profileImagePath;
                }

                string profileSignaturePath = null;

                if (user.profile_signature != null && user.profile_signature.Length > 0)
                {

                    string imageFolderPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                    string fileName = Guid.NewGuid().ToString() + GetImageExtension(user.profile_signature);
                    string filePath = Path.Combine(imageFolderPath, fileName);

                    Directory.CreateDirectory(imageFolderPath);

                    const int maxRetries = 3;
                    // Same retry rules as the profile image, in a separate GUID-named file.
                    for (int attempt = 0; attempt < maxRetries; attempt++)
                    {
                        try
                        {
                            // Use file handling with explicit access mode
                            await using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                await user.profile_signature.CopyToAsync(stream);
                            } // Stream automatically closed/disposed here

                            break; // Success

                        }
                        catch (IOException ex)
                        {
                            if (attempt == maxRetries - 1)
                                throw new IOException("Error saving image: " + ex.Message);

                            // Retry file saving if locked
                            await System.Threading.Tasks.Task.Delay(100);
                        }
                    }

                    profileSignaturePath = "/Images/" + fileName;
                    checkuser_id.profile_signature = profileSignaturePath;
                }

                // Assigned as sent without null checks; unlike the mobile path, this also sets
                // dateofbirth and status.
                checkuser_id.firstname = user.firstname;
                checkuser_id.email = user.email;
                checkuser_id.phone = user.phone;
                checkuser_id.address = user.address;
                checkuser_id.dateofbirth = user.dateofbirth;
                checkuser_id.driving_licenceno = user.driving_licenceno;
                checkuser_id.status = user.status;
                checkuser_id.updated_by = user.updated_by;
                checkuser_id.updated_at = DateTime.UtcNow;

                // Saved only after both files are written, so a failed upload leaves the row
                // unchanged.
                await _context.SaveChangesAsync();
                return checkuser_id;
            }

        }
    }
}
