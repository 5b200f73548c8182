/*
 * Updates one user in a company's own database. The domain name is turned into a master-database
 * lookup for that company's connection string, a short-lived company context is opened on it, and
 * the user matched by id and role is edited. Any uploaded profile image or signature is first
 * written under wwwroot/Images with a GUID file name, and its web path replaces the stored one;
 * without an upload the stored path stays. An unknown company or user raises KeyNotFoundException
 * before any file is written.
 */
using BusinessRepository.IServices.IUserManagement;
using DataLayer.Data;
using DataLayer.Models.Child.User;
using DataLayer.Models.Request.Notification;
using DataLayer.Models.Request.User;
using DataLayer.Models.Response.User;
using FirebaseAdmin.Auth;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.IdentityModel.Tokens;
using MimeKit;
using Newtonsoft.Json;
using Stripe.Terminal;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Tutorial.User
{
    public partial class User_Management : IUser_Management
    {
        /// <summary>
        /// Returns the entity itself after SaveChangesAsync, so the caller sees every stored
        /// column, not only the ones updated here.
        /// </summary>
        public async Task<User_Creation> UpdateServiceUser(Update_ServiceFleet user, string domainname)
        {
            // Company records store the full domain, so "acme" is searched as "acme.mom".
            var companyName = $"{domainname}.mom";

            // Only the connection string is projected, so the master query reads a single column.
            var company =
                 await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            // The child context is disposed when this block ends, so the returned entity is no
            // longer attached to a live context.
            using (var _context = _childDbContextFactory.CreateDbContext(company.connection_string))
            {
                // Both id and role must match; a user whose id exists under another role is
                // reported as not found.
                var existinguser = await _context.user_creations.FirstOrDefaultAsync(uc => uc.user_id == user.user_id && uc.roles == user.roles);
                if (existinguser == null)
                    throw new KeyNotFoundException("User not found");

                // Holds the disk folder first and then the web path; null means no new image,
                // which keeps the stored value below.
                string urlPath = null;

                if (user.profile_Image != null && user.profile_Image.Length > 0)
                {
                    urlPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                    // Each upload gets a fresh GUID name, so FileMode.Create does not replace
                    // another user's file.
                    var uniqueFileName = Guid.NewGuid().ToString() + GetImageExtension(user.profile_Image);
                    var filePath = Path.Combine(urlPath, uniqueFileName);

                    Directory.CreateDirectory(urlPath); // Ensure directory exists

                    // Add retry and locking logic
                    const int maxRetries = 3;
                    // Up to three attempts, and only IOException is retried. After a 100 ms pause
                    // on each of the first two failures, the third failure is rethrown with the
                    // original message.
                    for (int attempt = 0; attempt < maxRetries; attempt++)
                    {
                        try
                        {
                            // FileShare.None keeps other readers and writers out while the copy
                            // runs.
                            await using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                await user.profile_Image.CopyToAsync(fileStream);
                            }
                            break; // Exit loop on success
                        }
                        catch (IOException ex)
                        {
                            if (attempt == maxRetries - 1)
                                throw new IOException("Error saving image: " + ex.Message);
                            await Task.Delay(100); // Wait before retry
                        }
                    }
                    // Stored as a site-relative path such as /Images/<guid><extension>, not as the
                    // disk path.
                    urlPath = "/Images/" + uniqueFileName;
                }

                string signpath = null;
                // Uses the same save-and-retry steps as the profile image, with its own GUID file,
                // so the two uploads get separate files.
                if (user.profile_signature != null && user.profile_signature.Length > 0)
                {
                    signpath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                    var uniqueFileName = Guid.NewGuid().ToString() + GetImageExtension(user.profile_signature);
                    var filePath = Path.Combine(signpath, uniqueFileName);

                    Directory.CreateDirectory(signpath); // Ensure directory exists

                    // Add retry and locking logic
                    const int maxRetries = 3;
                    for (int attempt = 0; attempt < maxRetries; attempt++)
                    {
                        try
                        {
                            await using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                await user.profile_signature.CopyToAsync(fileStream);
                            }
                            break; // Exit loop on success
                        }
                        catch (IOException ex)
                        {
                            if (attempt == maxRetries - 1)
                                throw new IOException("Error saving image: " + ex.Message);
                            await Task.Delay(100); // Wait before retry
                        }
                    }
                    signpath = "/Images/" + uniqueFileName;
                }

                // These fields are assigned as sent, with no null checks, so the request must
                // carry every value the caller wants kept.
                existinguser.firstname = user.firstname;
                existinguser.email = user.email;
                existinguser.phone = user.phone;
                existinguser.address = user.address;
                existinguser.address2 = user.address2;
                existinguser.city = user.city;
                existinguser.state = user.state;
                existinguser.zipcode = user.zipcode;
                existinguser.profile_Image = urlPath ?? existinguser.profile_Image;
                existinguser.profile_signature = signpath ?? existinguser.profile_signature;
                existinguser.status = user.status;
                existinguser.updated_by = user.updated_by;
                existinguser.updated_at = DateTime.UtcNow;

                // The files are already on disk at this point; the database row changes only here.
                await _context.SaveChangesAsync();
                return existinguser;
            }
        }
    }
}
