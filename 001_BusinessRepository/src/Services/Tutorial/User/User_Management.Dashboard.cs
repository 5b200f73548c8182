/*
 * Runs two tenant-scoped operations for the mobile app. Each one builds a tenant domain from the
 * given name and looks up that company's connection string in the shared context. It then opens a
 * child context on that tenant's database. GetMobileDashboardCounts returns counts of repairs by
 * status, and UpdateUserforMobile overwrites a user's profile and stores any uploaded images in a
 * local Uploads folder. After a successful save it deletes the files that were replaced, and if an
 * exception occurs inside its try block it deletes the files it had just written.
 */
using BusinessRepository.IServices.IUserManagement;
using DataLayer.Data;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.User;
using DataLayer.Models.Enum;
using DataLayer.Models.Request.User;
using DataLayer.Models.Response.General;
using DataLayer.Models.Response.Repair;
using DataLayer.Models.Response.User;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Stripe;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Claim = System.Security.Claims.Claim;

namespace BusinessRepository.Services.Tutorial.User
{
    public partial class User_Management: IUser_Management
    {
        /// <summary>
        /// Total counts REPAIR_INITIATED, New counts PARTS_TO_BE_ORDERED and Apps counts
        /// REPAIR_ONGOING, each with its own query, while StatusCounts is built from one grouped
        /// query.
        /// </summary>
        public async Task<(int Total, int New, int Apps, RepairStatusCounts StatusCounts)> GetMobileDashboardCounts(string domainname)
        {
            // For example, "acme" becomes "acme.mom", which must equal domain_name exactly.
            var companyName = $"{domainname}.mom";
            // Only the connection string is projected, so no full company entity is loaded or
            // tracked.
            var company = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            // An unknown tenant fails here, before any tenant database is opened.
            if (company == null)
                throw new KeyNotFoundException("Company not found");

            // The child context is disposed when the method returns, and every query below runs
            // against that tenant's database.
            using var childContext = _childDbContextFactory.CreateDbContext(company.connection_string);

            // These three counts have no date filter, so they cover every repair ever recorded,
            // unlike the 30-day breakdown below.
            var total = await childContext.Set<Repair_System>()
                .CountAsync(u => u.repair_status == RepairStatus.REPAIR_INITIATED);

            var New = await childContext.Set<Repair_System>()
                .CountAsync(u => u.repair_status == RepairStatus.PARTS_TO_BE_ORDERED);

            var Apps = await childContext.Set<Repair_System>()
                .CountAsync(u => u.repair_status == RepairStatus.REPAIR_ONGOING);
            // Define date range for last 30 days
            var thirtyDaysAgo = DateTime.UtcNow.AddDays(-30);

            // Group repairs by status for the last 30 days
            var statusCountsDict = await childContext.Set<Repair_System>()
                .Where(r => r.created_at >= thirtyDaysAgo)
                .GroupBy(r => r.repair_status)
                .Select(g => new { RepairStatus = g.Key, Count = g.Count() })
                .ToDictionaryAsync(
                    g => g.RepairStatus,
                    g => g.Count
                );

            // Map to RepairStatusCounts using all enum values
            var StatusCounts = new RepairStatusCounts
            {
                ServiceInitiated = statusCountsDict.GetValueOrDefault(RepairStatus.REPAIR_INITIATED, 0),
                PartsOrdered = statusCountsDict.GetValueOrDefault(RepairStatus.PARTS_TO_BE_ORDERED, 0),
                SpareReceived = statusCountsDict.GetValueOrDefault(RepairStatus.SPARE_RECEIVED, 0),
                RepairInProgress = statusCountsDict.GetValueOrDefault(RepairStatus.REPAIR_ONGOING, 0),
                RepairCompleted = statusCountsDict.GetValueOrDefault(RepairStatus.REPAIR_COMPLETED, 0)
            };

            // The tuple's order must match the declared element names, because callers read Total,
            // New, Apps and StatusCounts by position.
            return (total, New,Apps, StatusCounts);
        }

        /// <summary>
        /// Returns the same tracked user entity that was saved, with its image fields pointing at
        /// any newly written files.
        /// </summary>
        public async Task<User_Creation> UpdateUserforMobile(Update_UserforMobilecs request, string domainname)
        {
            // Validate the request
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // A zero or negative id is rejected before the company lookup or any file work.
            if (request.id <= 0)
                throw new ArgumentException("User ID must be valid", nameof(request.id));

            // Resolves the tenant the same way as the dashboard counts.
            var companyName = $"{domainname}.mom";
            var company = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (company == null)
                throw new KeyNotFoundException("Company not found");

            using var context = _childDbContextFactory.CreateDbContext(company.connection_string);

            // Find the user
            var user = await context.Users
                .FirstOrDefaultAsync(u => u.id == request.id);

            // A missing user throws before any field is changed or any file is written.
            if (user == null)
                throw new KeyNotFoundException($"User with ID {request.id} not found");

            // Store original values for images in case we hit an error
            string originalImageUrl = user.image_url;
            // These original paths are used only after a successful save, to delete the files that
            // were replaced.
            string originalProofUrl = user.proof_image;
            string originalProof2Url = user.proof_image2;

            // Track new image files for cleanup if transaction fails
            string newImagePath = null;
            // A null here means nothing was written for that slot, and both the post-save deletion
            // and the catch block rely on that.
            string newProofPath = null;
            string newProof2Path = null;

            // An exception from validation, file writing, saving or deleting old files reaches the
            // catch block below.
            try 
            {
                // Update user properties
                user.name = request.name;
                // Every text field is copied unconditionally, so a null in the request overwrites
                // the stored value.
                user.address = request.address;
                user.email = request.email;
                user.drivingLicense = request.drivingLicense;
                user.lastUpdatedById = request.lastUpdatedById;
                // The timestamp is taken in UTC.
                user.lastUpdatedAt = DateTime.UtcNow;

                // Handle image upload (only if provided)
                if (request.imagestring != null)
                {
                    // Validate image file
                    if (request.imagestring.Length == 0)
                        throw new ArgumentException("Image file is empty");

                    // The limit is 5,242,880 bytes, and a file of exactly that size is accepted.
                    if (request.imagestring.Length > 5 * 1024 * 1024) // 5MB limit
                        throw new ArgumentException("Image file too large (max 5MB)");

                    // Lowercasing lets ".JPG" match, and a file name with no extension fails the
                    // check below.
                    var ext = Path.GetExtension(request.imagestring.FileName).ToLower();
                    // The profile image accepts .gif but not .pdf, while both proof slots accept
                    // .pdf but not .gif.
                    var validExtensions = new[] { ".jpg", ".jpeg", ".png", ".gif" };
                    if (!validExtensions.Contains(ext))
                        throw new ArgumentException($"Unsupported file format: {ext}. Allowed formats: {string.Join(", ", validExtensions)}");

                    // Generate unique filename with timestamp
                    var newFileName = $"user{user.id}_{DateTime.UtcNow:yyyyMMddHHmmssfff}{ext}";
                    // For example, user 42 uploading a .png gets "user42_" plus a 17-digit UTC
                    // timestamp plus ".png". The stored path is relative to the process's working
                    // directory.
                    newImagePath = $"Uploads/{newFileName}";
                    var filePath = Path.Combine("Uploads", newFileName);

                    // Ensure the uploads directory exists
                    Directory.CreateDirectory("Uploads");

                    // FileMode.Create overwrites any file that already has this name.
                    using (var stream = new FileStream(filePath, FileMode.Create))
                    {
                        await request.imagestring.CopyToAsync(stream);
                    }

                    // The entity points at the new file only after the copy has finished.
                    user.image_url = newImagePath;
                }

                // Handle proof image upload (only if provided)
                if (request.proofimage != null)
                {
                    // Validate proof image file
                    if (request.proofimage.Length == 0)
                        throw new ArgumentException("Proof image file is empty");

                    // This is the same 5,242,880-byte limit as the profile image.
                    if (request.proofimage.Length > 5 * 1024 * 1024) // 5MB limit
                        throw new ArgumentException("Proof image file too large (max 5MB)");

                    // The proof extension is lowercased in the same way.
                    var proofExt = Path.GetExtension(request.proofimage.FileName).ToLower();
                    // PDFs are accepted here for proof documents.
                    var validExtensions = new[] { ".jpg", ".jpeg", ".png", ".pdf" };
                    if (!validExtensions.Contains(proofExt))
                        throw new ArgumentException($"Unsupported proof file format: {proofExt}. Allowed formats: {string.Join(", ", validExtensions)}");

                    // Generate unique filename with timestamp
                    var newProofFileName = $"proof{user.id}_{DateTime.UtcNow:yyyyMMddHHmmssfff}{proofExt}";
                    // For example, user 42 gives "proof42_" followed by the timestamp and
                    // extension.
                    newProofPath = $"Uploads/{newProofFileName}";
                    var proofPath = Path.Combine("Uploads", newProofFileName);

                    // This writes into Uploads relative to the working directory, like the profile
                    // image.
                    using (var proofstream = new FileStream(proofPath, FileMode.Create))
                    {
                        await request.proofimage.CopyToAsync(proofstream);
                    }

                    // The proof path is set only after the file is fully written.
                    user.proof_image = newProofPath;
                }

                // Handle proof image 2 upload (only if provided)
                if (request.proofimage2 != null)
                {
                    // Validate proof image 2 file
                    if (request.proofimage2.Length == 0)
                        throw new ArgumentException("Proof image 2 file is empty");

                    // Proof 2 has the same size limit.
                    if (request.proofimage2.Length > 5 * 1024 * 1024) // 5MB limit
                        throw new ArgumentException("Proof image 2 file too large (max 5MB)");

                    // The second proof is validated independently of the first.
                    var proofExt2 = Path.GetExtension(request.proofimage2.FileName).ToLower();
                    var validExtensions = new[] { ".jpg", ".jpeg", ".png", ".pdf" };
                    if (!validExtensions.Contains(proofExt2))
                        throw new ArgumentException($"Unsupported proof 2 file format: {proofExt2}. Allowed formats: {string.Join(", ", validExtensions)}");

                    // Generate unique filename with timestamp
                    var newProof2FileName = $"proof2_{user.id}_{DateTime.UtcNow:yyyyMMddHHmmssfff}{proofExt2}";
                    // The "proof2_" prefix with an underscore keeps these names apart from
                    // "proof{id}_" names.
                    newProof2Path = $"Uploads/{newProof2FileName}";
                    var proof2Path = Path.Combine("Uploads", newProof2FileName);

                    using (var proof2stream = new FileStream(proof2Path, FileMode.Create))
                    {
                        await request.proofimage2.CopyToAsync(proof2stream);
                    }

                    // Only the second proof field changes here.
                    user.proof_image2 = newProof2Path;
                }

                // Save changes
                await context.SaveChangesAsync();

                // Delete the old files only once the new ones are saved
                if (newImagePath != null && !string.IsNullOrEmpty(originalImageUrl) && System.IO.File.Exists(originalImageUrl))
                    System.IO.File.Delete(originalImageUrl);
                // An old proof file is deleted only when this slot was replaced and the stored
                // path still exists on disk.
                if (newProofPath != null && !string.IsNullOrEmpty(originalProofUrl) && System.IO.File.Exists(originalProofUrl))
                    System.IO.File.Delete(originalProofUrl);
                // If proof 2 was not uploaded, its original file is left untouched.
                if (newProof2Path != null && !string.IsNullOrEmpty(originalProof2Url) && System.IO.File.Exists(originalProof2Url))
                    System.IO.File.Delete(originalProof2Url);

                // Return the updated user
                return user;
            }
            catch (Exception)
            {
                // Clean up any new files that were created but won't be used
                // due to the exception (this prevents orphaned files)
                if (!string.IsNullOrEmpty(newImagePath) && System.IO.File.Exists(newImagePath))
                    System.IO.File.Delete(newImagePath);

                // The stored "Uploads/..." path resolves against the working directory, like the
                // path that was written, so this removes the new proof file.
                if (!string.IsNullOrEmpty(newProofPath) && System.IO.File.Exists(newProofPath))
                    System.IO.File.Delete(newProofPath);

                // The second proof file is cleaned up in the same way before the exception is
                // rethrown unchanged.
                if (!string.IsNullOrEmpty(newProof2Path) && System.IO.File.Exists(newProof2Path))
                    System.IO.File.Delete(newProof2Path);

                // Re-throw the exception to be handled by the caller
                throw;
            }
        }
    }
}
