/*
 * Creates a user with role value 4 in the company database chosen by the domain name. Optional
 * profile image and signature uploads are saved first under wwwroot/Images, before the company
 * lookup and duplicate checks run. The method then rejects a duplicate phone or email, builds a
 * reference id, and hashes a random password with BCrypt. It saves the user, mails the plain
 * password through confirm_Mail, and then saves a roles_by_user link row. The returned object is a
 * fresh copy without the password hash.
 */
using BusinessRepository.IServices.IUserManagement;
using DataLayer.Models.Request.User;
using DataLayer.Models.Response.User;
using DataLayer.Models.Child.User;
using DataLayer.Models.Master.Admin;
using DataLayer.Models.Request.Api_Request;
using DataLayer.Models.Child.Notification;
using DataLayer.Data;
using Microsoft.AspNetCore.Identity;
using System.Linq.Dynamic.Core;
using DataLayer.Models.Common;
using Microsoft.AspNetCore.Http;
using MimeKit;
using MailKit.Net.Smtp;
using BCrypt.Net;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Net.Mail;
using System.Data;
using Microsoft.Extensions.Configuration;
using Stripe;
using Company = DataLayer.Models.Master.Company;
using System.Net.WebSockets;
using System;
using Microsoft.EntityFrameworkCore;
using System.Net.Http;
using System.Numerics;
using System.Collections.Concurrent;
using DataLayer.Models.Child.Message;
using DataLayer.Models.Response.Message;
using DataLayer.Models.Request.Message;
using DataLayer.Models.Child.Chat;
using System.Linq.Expressions;
using Stripe.BillingPortal;



namespace BusinessRepository.Services.Tutorial.User
{
    public partial class User_Management : IUser_Management
    {
        /// <summary>
        /// The result is a new User_Creation rather than the tracked entity, so password_hash and
        /// assigned_status are left unset on what callers receive.
        /// </summary>
        public async Task<User_Creation> Insert_User_Creation(Service_Request userResponse, string domainname)
        {
            string? imagePath = null;
            // A missing or zero-length upload skips this block and leaves imagePath null, so the
            // profile_Image column is stored as null.
            if (userResponse.profile_Image != null && userResponse.profile_Image.Length > 0)
            {
                // Define the path to save the file
                var directoryPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                // A new GUID per upload gives every file a distinct name; GetImageExtension
                // supplies the extension.
                var fileName = Guid.NewGuid().ToString() + GetImageExtension(userResponse.profile_Image);
                var filePath = Path.Combine(directoryPath, fileName);

                // Ensure the directory exists
                Directory.CreateDirectory(directoryPath);

                // Save the file with a retry mechanism
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    // Each attempt reopens the file with FileMode.Create, which truncates anything
                    // a failed earlier attempt wrote.
                    try
                    {
                        // FileShare.None makes the open fail with IOException if another handle
                        // holds the file, and that is the case the retry handles.
                        await using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await userResponse.profile_Image.CopyToAsync(stream);
                        }
                        break; // Exit loop if successful
                    }
                    catch (IOException ex)
                    {
                        // There are three attempts in all (0, 1, 2), 100 ms apart. The third
                        // failure throws a new IOException carrying only the original message.
                        if (attempt == 2)
                        {
                            throw new IOException("Error saving image: " + ex.Message);
                        }
                        await Task.Delay(100); // Wait and retry
                    }
                }

                // Set the path to return
                imagePath = "/Images/" + fileName;
            }

            // The signature upload goes through the same steps under its own GUID file name in the
            // same folder.
            string? signaturePath = null;
            if (userResponse.profile_signature != null && userResponse.profile_signature.Length > 0)
            {
                // Define the path to save the file
                var directoryPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                var fileName = Guid.NewGuid().ToString() + GetImageExtension(userResponse.profile_signature);
                var filePath = Path.Combine(directoryPath, fileName);

                // Ensure the directory exists
                Directory.CreateDirectory(directoryPath);

                // Save the file with a retry mechanism
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    try
                    {
                        await using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await userResponse.profile_signature.CopyToAsync(stream);
                        }
                        break; // Exit loop if successful
                    }
                    catch (IOException ex)
                    {
                        if (attempt == 2)
                        {
                            throw new IOException("Error saving image: " + ex.Message);
                        }
                        await Task.Delay(100); // Wait and retry
                    }
                }

                // Set the path to return
                signaturePath = "/Images/" + fileName;
            }

            // The ".mom" suffix is appended to match the stored domain_name.
            var companyName = domainname + ".mom";

            var company = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            using var _childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string);
            {
                // Both checks span users of every role. Phone is checked first, so when both
                // values collide the caller sees the phone message.
                if (await _childDbContext.user_creations.AnyAsync(c => c.phone == userResponse.phone)) throw new Exception("Phone  number already exists");
                if (await _childDbContext.user_creations.AnyAsync(c => c.email == userResponse.email)) throw new Exception("Email address already exists");
                // The count includes users of role 4 in any status. With 7 such users, refId
                // becomes "SM0-8".
                int roleCount = await _childDbContext.user_creations
                       .Where(u => u.roles == 4)
                       .CountAsync();

                string refId = $"SM0-{roleCount + 1}";
                // The plain password is kept only in memory for the mail; the database receives
                // just the BCrypt hash.
                string randomPassword = GenerateRandomPassword();
                string hashedPassword = BCrypt.Net.BCrypt.HashPassword(randomPassword);

                var user = new User_Creation
                {
                    firstname = userResponse.firstname,
                    email = userResponse.email,
                    phone = userResponse.phone,
                    address = userResponse.address,
                    address2 = userResponse.address2,
                    city = userResponse.city,
                    state = userResponse.state,
                    zipcode = userResponse.zipcode,
                    password_hash = hashedPassword,
                    profile_Image = imagePath,
                    profile_signature = signaturePath,
                    roles = 4,
                    status = userResponse.status,
                    created_by = userResponse.created_by,
                    created_at = DateTime.UtcNow,
                    user_refid = refId,
                    assigned_status = false
                };


                // Add the user to the context and save changes
                _childDbContext.user_creations.Add(user);
                // This first save is what assigns user.user_id, which the roles_by_user row below
                // depends on.
                await _childDbContext.SaveChangesAsync();
                // The mail is sent only after the user row is saved, and it receives the plain
                // password generated above.
                confirm_Mail(userResponse.firstname, userResponse.email, randomPassword, domainname);

                // Links the new user's generated id to role 4, the same value stored in
                // user.roles.
                var roles = new roles_by_user
                {
                    user_id = user.user_id,
                    role_id = user.roles
                };
                _childDbContext.Roles_By_Users.Add(roles);
                // A second, separate save; the user row from the first save has already been
                // written by this point.
                await _childDbContext.SaveChangesAsync();
                // created_at.Value cannot fail here because created_at was set to DateTime.UtcNow
                // just before the save.
                var userResult = new User_Creation
                {
                    user_id = user.user_id,
                    user_refid = user.user_refid,
                    firstname = user.firstname,
                    email = user.email,
                    phone = user.phone,
                    address = user.address,
                    address2 = user.address2,
                    city = user.city,
                    state = user.state,
                    zipcode = user.zipcode,
                    profile_Image = imagePath,
                    profile_signature = signaturePath,
                    roles = user.roles,
                    status = user.status,
                    created_by = user.created_by,
                    created_at = user.created_at.Value,
                };
                return userResult;
            }

        }
    }

}
