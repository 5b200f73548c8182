/*
 * Updates an existing user found by both id and role in the company database chosen by the domain
 * name. When a new profile image or signature is supplied, it is written under wwwroot/Images and
 * its relative path replaces the stored one. Contact, address and status fields are always
 * overwritten, updated_at is stamped in UTC, and one SaveChangesAsync writes everything. The
 * tracked entity is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using DataLayer.Models.Child.User;



namespace BusinessRepository.Services.Tutorial.User
{
    public partial class User_Management : BusinessRepository.IServices.IUserManagement.IUser_Management
    {
        /// <summary>
        /// Throws KeyNotFoundException when the domain is unknown or when no user matches both
        /// user_id and roles.
        /// </summary>
        public async Task<User_Creation> Update_ServiceFleet(DataLayer.Models.Request.User.Update_ServiceFleet user, string domainname)


        {
            /// Get the connection string for the company
            var company = await _truckContext.company
            .Where(c => c.domain_name == $"{domainname}.mom")
            .Select(c => new { c.connection_string })
            .FirstOrDefaultAsync();

            if (company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            // Create the child context using the connection string from the result
            using var childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string);

            // The entity is tracked by childDbContext, so the property changes below are picked up
            // by the single SaveChangesAsync at the end.
            var existingUser = await childDbContext.user_creations
                .FirstOrDefaultAsync(uc => uc.user_id == user.user_id
                                          && uc.roles == user.roles);
            if (existingUser == null)
                throw new KeyNotFoundException("User not found");

            string? profileImageUrl = null;

            // Without a new upload the stored profile_Image path is kept as it is.
            if (user.profile_Image != null && user.profile_Image.Length > 0)
            {
                var imagesFolder = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");

                var uniqueFileName = Guid.NewGuid().ToString() + GetImageExtension(user.profile_Image);
                var filePath = Path.Combine(imagesFolder, uniqueFileName);

                Directory.CreateDirectory(imagesFolder);

                const int maxRetries = 3;
                for (int attempt = 0; attempt < maxRetries; attempt++)
                {
                    try
                    {
                        // The using declaration is scoped to the try block, so the stream is
                        // closed before break leaves the loop and before the next retry reopens
                        // the file.
                        await using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                        await user.profile_Image.CopyToAsync(fileStream);
                        break;
                    }
                    catch (IOException ex)
                    {
                        // With maxRetries 3, attempts 0 and 1 wait 100 ms and retry, and attempt 2
                        // throws.
                        if (attempt == maxRetries - 1)
                        {
                            throw new IOException($"Error saving image: {ex.Message}");
                        }
                        await Task.Delay(100);
                    }
                }

                // The path is stored relative to the site root, in the same "/Images/" form used
                // at insert; GetUser_AllFleets prefixes baseUrl when it reads it back.
                profileImageUrl = $"/Images/{uniqueFileName}";
                existingUser.profile_Image = profileImageUrl;
            }


            if (user.profile_signature != null && user.profile_signature.Length > 0)
            {
                var imagesFolder = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");

                var uniqueFileName = Guid.NewGuid().ToString() + GetImageExtension(user.profile_signature);
                var filePath = Path.Combine(imagesFolder, uniqueFileName);

                Directory.CreateDirectory(imagesFolder);

                const int maxRetries = 3;
                for (int attempt = 0; attempt < maxRetries; attempt++)
                {
                    try
                    {
                        await using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                        await user.profile_signature.CopyToAsync(fileStream);
                        break;
                    }
                    catch (IOException ex)
                    {
                        if (attempt == maxRetries - 1)
                        {
                            throw new IOException($"Error saving image: {ex.Message}");
                        }
                        await Task.Delay(100);
                    }
                }

                // profileImageUrl is reused here for the signature path; only
                // existingUser.profile_signature receives it.
                profileImageUrl = $"/Images/{uniqueFileName}";
                existingUser.profile_signature = profileImageUrl;
            }
            // These assignments are unconditional, so a null in the request replaces the stored
            // value. No duplicate email or phone check runs in this method.
            existingUser.firstname = user.firstname;
            existingUser.email = user.email;
            existingUser.phone = user.phone;
            existingUser.address = user.address;
            existingUser.address2 = user.address2;
            existingUser.city = user.city;
            existingUser.state = user.state;
            existingUser.zipcode = user.zipcode;
            existingUser.status = user.status;
            existingUser.updated_by = user.updated_by;
            existingUser.updated_at = DateTime.UtcNow;
            // One save writes the new file paths, the field changes and updated_at together.
            await childDbContext.SaveChangesAsync();

            return existingUser;
        }

        
    }
}
