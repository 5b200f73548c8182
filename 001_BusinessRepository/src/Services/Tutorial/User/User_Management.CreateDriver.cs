/*
 * Creates a driver account with role 2 in a company's database. The profile image and signature,
 * when sent, are each written to wwwroot/Images under a GUID file name, with up to three attempts.
 * The company's connection string is then looked up from the domain name and a child context is
 * opened. Phone and email must be unused, and a reference id is built from the current driver
 * count. A random password is hashed with BCrypt, and the user and its roles_by_user row are saved
 * in two steps. The plain password goes only to confirm_Mail_driver, and the caller gets a copy of
 * the user without the hash.
 */
using BCrypt.Net;
using BusinessRepository.IServices.ILocalizationService;
using BusinessRepository.IServices.IUserManagement;
using BusinessRepository.ISelroliaServices.ItflexLogService;
using DataLayer.Data;
using DataLayer.Models.Child.User;
using DataLayer.Models.Common;
using DataLayer.Models.Master.Admin;
using DataLayer.Models.Master.Authentification;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Request.Admin;
using DataLayer.Models.Request.User;
using DataLayer.Models.Response.User;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.IdentityModel.Tokens;
using MySqlConnector;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Tutorial.User
{
    public partial class User_Management : IUser_Management
    {
        public async Task<User_Creation> CreatedriverAsync(User_Response userResponse, string domainname)
        {
            string path = null;
            // A null or zero-length upload leaves path null, so the driver is stored without an
            // image.
            if (userResponse.profile_Image != null && userResponse.profile_Image.Length > 0)
            {
                path = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                // GetImageExtension throws ArgumentException for non-image or SVG files before any
                // folder or file is created.
                var fileName = Guid.NewGuid().ToString() + GetImageExtension(userResponse.profile_Image);
                var filePath = Path.Combine(path, fileName);

                // CreateDirectory does nothing when the folder already exists, so no separate
                // existence check is needed.
                Directory.CreateDirectory(path);
                // Three attempts are made. After an IOException on attempts one and two the loop
                // waits 100 ms and tries again; on the third it throws a new IOException that
                // keeps only the original message.
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        // FileMode.Create overwrites a same-named file, and FileShare.None keeps
                        // other writers out while the copy runs.
                        await using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                        await userResponse.profile_Image.CopyToAsync(stream);
                        break;
                    }
                    catch (IOException ex)
                    {
                        if (i == 2)
                        {
                            throw new IOException("Error saving image: " + ex.Message);
                        }
                        await Task.Delay(100);
                    }
                }
                // From here path holds the web-relative path that is stored and returned, no
                // longer the folder.
                path = "/Images/" + fileName;
            }

            string signaturepath = null;
            // The signature follows the same rules and folder as the profile image but gets its
            // own GUID name.
            if (userResponse.profile_signature != null && userResponse.profile_signature.Length > 0)
            {
                signaturepath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                var fileName = Guid.NewGuid().ToString() + GetImageExtension(userResponse.profile_signature);
                var filePath = Path.Combine(signaturepath, fileName);

                // Ensure the directory exists
                Directory.CreateDirectory(signaturepath);

                // Save the signature image to the specified path with retry logic
                for (int i = 0; i < 3; i++) // Retry up to 3 times
                {
                    try
                    {
                        await using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                        await userResponse.profile_signature.CopyToAsync(stream);
                        break; // Exit loop if save was successful
                    }
                    catch (IOException ex)
                    {
                        if (i == 2)
                        {
                            throw new IOException("Error saving image: " + ex.Message);
                        }
                        // Retry after a short delay (e.g., file in use)
                        await Task.Delay(100); // Wait before retrying
                    }
                }

                // Save the relative path of the image for DB storage
                signaturepath = "/Images/" + fileName;
            }

            var companyName = domainname + ".mom";

            var company = await _truckContext.company.Where(c => c.domain_name == companyName)
            .Select(c => new
            {
                connection_string = c.connection_string
            }).FirstOrDefaultAsync();

            if (company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            using var _childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string);
            // Duplicates are checked only among this company's users, phone before email, so a
            // request repeating both reports the phone. After the checks, the current count of
            // role-2 users gives the reference id: four existing drivers produce DR0-5.
            if (await _childDbContext.user_creations.AnyAsync(c => c.phone == userResponse.phone)) throw new Exception("Phone  number already exists");
            if (await _childDbContext.user_creations.AnyAsync(c => c.email == userResponse.email)) throw new Exception("Email address already exists");

            // Get the count of users with role '2'
            var roleCount = await _childDbContext.user_creations.CountAsync(u => u.roles == 2);

            // Generate refId with incrementing count
            var refId = $"DR0-{roleCount + 1}";

            // Only the BCrypt hash is stored on the user; the plain password is kept just long
            // enough to be mailed.
            var plainTextPassword = GenerateRandomPassword(); // Generate a random password
            var hashedPassword = BCrypt.Net.BCrypt.HashPassword(plainTextPassword); // Hash the password

            // Now proceed with creating the user
            var user = new User_Creation
            {
                firstname = userResponse.firstname,
                email = userResponse.email,
                phone = userResponse.phone,
                address = userResponse.address,
                dateofbirth = userResponse.dateofbirth,
                password_hash = hashedPassword,  // Store the hashed password
                driving_licenceno = userResponse.driving_licenceno,
                profile_Image = path,
                profile_signature = signaturepath,
                roles = 2,
                status = userResponse.status,
                created_at = DateTime.UtcNow,
                user_refid = refId,
                assigned_status = false,
                created_by = userResponse.created_by
            };

            // Add user to the context and save
            _childDbContext.user_creations.Add(user);
            // This first save makes the database assign user.user_id, which the roles_by_user row
            // built next reads.
            await _childDbContext.SaveChangesAsync();

            // The link row repeats the user's role (2) so the user also appears in Roles_By_Users.
            var rolesByUser = new roles_by_user
            {
                user_id = user.user_id,
                role_id = user.roles
            };

            // Add roles to the Roles_By_Users table
            _childDbContext.Roles_By_Users.Add(rolesByUser);
            await _childDbContext.SaveChangesAsync();

            // This call is the only place the plain password leaves the method; it is neither
            // stored nor returned.
            confirm_Mail_driver(userResponse.firstname, userResponse.email, plainTextPassword);

            // A new object is returned instead of the tracked entity, leaving out password_hash,
            // address and dateofbirth.
            var userCreation = new User_Creation
            {
                user_id = user.user_id,
                user_refid = user.user_refid,
                firstname = user.firstname,
                email = user.email,
                phone = user.phone,
                driving_licenceno = user.driving_licenceno,
                profile_Image = path,
                profile_signature = signaturepath,
                roles = user.roles,
                status = user.status,
                created_by = user.created_by,
                created_at = user.created_at
            };

            return userCreation;
        }
    }
}
