/*
 * Stores one uploaded image or video for an inspection and links its public path into the
 * inspection's checklist JSON. The `fileType` argument chooses the branch: "image" files go under
 * wwwroot/Images and "video" files under wwwroot/Tutorial_Videos, each after an extension check,
 * with a size cap on videos only. Each file gets a GUID name and is written with up to three
 * attempts. The method then opens the tenant database resolved from the domain name, walks every
 * inspection row with the given reference, and adds the saved path to each subitem with the given
 * id inside the matching checklist entry. The returned string is either an error message or the
 * saved paths, one per line.
 */
#region Namespace Imports

using BusinessRepository.IServices.IChecklist;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

#endregion

namespace BusinessRepository.Services.Checklist
{
    public partial class Checklist_Service : IChecklist_Service
    {
        #region Upload Image for Inspection
        /// <summary>
        /// Uploads an image or video file for the specified inspection and item.
        /// </summary>
        /// <param name="domainname">The domain name of the company.</param>
        /// <param name="inspRefId">The inspection reference ID.</param>
        /// <param name="CkId">The checklist ID.</param>
        /// <param name="itemId">The item ID.</param>
        /// <param name="subItemId">The sub-item ID.</param>
        /// <param name="uploadedFiles">The file to upload.</param>
        /// <param name="fileType">The kind of file, "image" or "video".</param>
        /// <returns>A string indicating the result of the upload operation.</returns>
        public async Task<string> Upload_Image_for_Inspection(string domainname, string inspRefId, int CkId, int itemId, int subItemId, IFormFile uploadedFiles, string fileType)
        {
            // Holds the full disk path of a saved video; image paths are built in their own
            // branch.
            string uploadedFilePath = string.Empty;
            // Receives at most one web path, because only a single file is handled per call.
            var filePaths = new List<string>();
            string videoPath = string.Empty;

            // The match on `fileType` is exact and case-sensitive; any other value skips both
            // branches, writes no file and still reaches the database step, ending with "No media
            // files were uploaded."
            if (fileType == "image")
            {
                // Define allowed image extensions
                var allowedImageExtensions = new HashSet<string> { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".heic", ".heif" };

                // Missing or zero-length files return a message instead of throwing.
                if (uploadedFiles != null && uploadedFiles.Length > 0)
                {
                    // Get the file extension
                    var imageExtension = Path.GetExtension(uploadedFiles.FileName).ToLowerInvariant();

                    // Validate file extension
                    if (!allowedImageExtensions.Contains(imageExtension))
                    {
                        // The extension is lowercased before the check, so "PHOTO.JPG" passes as
                        // ".jpg".
                        return "Invalid file type. Only JPG, JPEG, PNG, GIF, BMP, WEBP, HEIC and HEIF files are allowed.";
                    }

                    // Construct the path to the Images folder
                    var uploadsFolderPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");

                    // Generate a unique file name for image
                    var uniqueFileName = Guid.NewGuid().ToString() + imageExtension;

                    // Combine the path to the uploaded files with the unique file name
                    var filePath = Path.Combine(uploadsFolderPath, uniqueFileName);

                    // Creates the folder when it is missing; if it already exists, nothing
                    // changes.
                    Directory.CreateDirectory(uploadsFolderPath);

                    // Retry logic for handling file access issues
                    const int maxRetries = 3;
                    // Only `IOException` is retried; any other exception leaves the method.
                    for (int retry = 0; retry < maxRetries; retry++)
                    {
                        // With `FileMode.Create` a retry overwrites the partial file from the
                        // failed attempt at the same GUID path.
                        try
                        {
                            // Save the file to the server
                            await using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                await uploadedFiles.CopyToAsync(stream);
                            }

                            // The stored path is relative to wwwroot, so it can be served as
                            // "/Images/{guid}.ext".
                            filePaths.Add($"/Images/{uniqueFileName}");
                            break; // If successful
                        }
                        catch (IOException ex)
                        {
                            // On the third failure the method returns the error text and the
                            // database is not touched.
                            if (retry == maxRetries - 1)
                            {
                                return $"Error saving image after {maxRetries} attempts: {ex.Message}";
                            }
                            // A short 100 ms pause before the next attempt; the video branch waits
                            // 1000 ms instead.
                            await Task.Delay(100);
                        }
                    }
                }
                else
                {
                    return "No image file provided.";
                }
            }

            if (fileType == "video")
            {
                // Define allowed video extensions
                var allowedExtensions = new HashSet<string> { ".mp4", ".avi", ".wmv", ".webm" };

                if (uploadedFiles != null && uploadedFiles.Length > 0)
                {
                    // 100 MB equals 104,857,600 bytes, and a file of exactly that size is still
                    // accepted.
                    var maxFileSize = 100L * 1024 * 1024; // Max file size is 100 MB
                    if (uploadedFiles.Length > maxFileSize)
                    {
                        // The size check runs before the extension check, so an oversized file of
                        // a wrong type gets the size message.
                        return "File size exceeds the 100 MB limit.";
                    }

                    // Get the file extension
                    var fileExtension = Path.GetExtension(uploadedFiles.FileName).ToLowerInvariant();

                    // Validate file extension
                    if (!allowedExtensions.Contains(fileExtension))
                    {
                        return "Invalid file type. Only MP4, AVI, WMV, and WEBM files are allowed.";
                    }

                    // Generate a unique file name for the video
                    var uniqueFileName = Guid.NewGuid().ToString() + fileExtension;

                    // Define path where the video will be saved
                    uploadedFilePath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Tutorial_Videos", uniqueFileName);

                    // Makes sure the Tutorial_Videos folder exists before the write.
                    Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Tutorial_Videos"));

                    // Retry logic for handling file access issues
                    const int maxRetries = 3;
                    for (int retry = 0; retry < maxRetries; retry++)
                    {
                        try
                        {
                            // `FileMode.Create` truncates any leftover from an earlier failed
                            // attempt.
                            using (var stream = new FileStream(uploadedFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                await uploadedFiles.CopyToAsync(stream);
                            }

                            // Assign the video path to the videoPath variable
                            videoPath = $"/Tutorial_Videos/{uniqueFileName}";
                            // `videoPath` is set only after the file has been fully copied.
                            break;
                        }
                        catch (IOException ex)
                        {
                            if (retry == maxRetries - 1)
                            {
                                // After three failed writes the database update is skipped and the
                                // error text is returned.
                                return $"Error saving video after {maxRetries} attempts: {ex.Message}";
                            }
                            await Task.Delay(1000);
                        }
                    }
                }
                else
                {
                    return "No video file provided.";
                }

            }

            // The tenant lookup happens only after the file is saved, so an unknown company throws
            // after the file is already on disk.
            var companyName = domainname + ".mom";
            var company = await _truckDbContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            // The `using` block disposes the child context when the method returns from inside it.
            using (var childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string))
            {
                // Several rows can share one reference, and each row's JSON is updated on its own.
                var fetchInspectionResult = await childDbContext.Inspection_Creations
                    .Where(i => i.inspection_refid == inspRefId)
                    .Select(i => new
                    {
                        i.Inspec_Id,
                        i.ck_json,
                        i.vehicleonroad_status,
                        i.inspection_status,
                        i.inspection_date,
                        i.trip_id
                    }).ToListAsync();

                // An empty result is only logged; the loop below then does nothing and the saved
                // paths are still returned.
                if (fetchInspectionResult == null || !fetchInspectionResult.Any())
                {
                    Console.WriteLine("No data found for the provided inspection_refid.");
                }


                // Declared once for all rows and never reset, so after one match later matching
                // checklist entries are saved too.
                bool updated = false;
                foreach (var result in fetchInspectionResult)
                {
                    var ckjson = result.ck_json;

                    // A row with blank JSON is skipped.
                    if (string.IsNullOrWhiteSpace(ckjson))
                    {
                        Console.WriteLine("Empty or null JSON data found.");
                        continue;
                    }

                    try
                    {
                        var fetchJson = JObject.Parse(ckjson);
                        // Expected shape: an "inspection" array whose entries have "ck_id" and
                        // "items", each item holding a "subitem" array of objects with
                        // "sub_item_id".
                        var inspectionArray = fetchJson["inspection"] as JArray;

                        if (inspectionArray == null)
                        {
                            Console.WriteLine("No 'inspection' array found in the JSON data.");
                            continue;
                        }

                        foreach (var inspection in inspectionArray)
                        {
                            // A missing `ck_id` gives null, which never equals `CkId`.
                            var fetchCkId = inspection["ck_id"]?.ToObject<int>();

                            if (fetchCkId != CkId)
                            {
                                Console.WriteLine($"ck_id {fetchCkId} does not match the provided ck_id {CkId}.");
                                continue;
                            }

                            var fetchItemsArray = inspection["items"] as JArray;
                            if (fetchItemsArray == null)
                            {
                                Console.WriteLine("No 'items' array found in the inspection.");
                                continue;
                            }

                            // Items are not filtered by `itemId`, which only appears in the log
                            // text, so every subitem with the requested `sub_item_id` under this
                            // checklist gets the media.
                            foreach (var fetchItem in fetchItemsArray)
                            {
                                var fetchSubItems = fetchItem["subitem"] as JArray;
                                if (fetchSubItems == null)
                                {
                                    Console.WriteLine($"No 'subitem' array found for item with item_id {itemId}.");
                                    continue;
                                }
                                foreach (var fetchSubItem in fetchSubItems)
                                {
                                    var subitemId = fetchSubItem["sub_item_id"]?.ToObject<int>();
                                    // A missing `sub_item_id` gives null and is skipped.
                                    if (subitemId == subItemId)
                                    {
                                        if (filePaths.Any())
                                        {
                                            updated = true;
                                            // A missing `images` key, or one that is not an array,
                                            // is replaced with an empty array before the insert.
                                            if (fetchSubItem["images"] == null || fetchSubItem["images"].Type != JTokenType.Array)
                                            {
                                                fetchSubItem["images"] = new JArray();
                                            }

                                            var imagesArray = (JArray)fetchSubItem["images"];
                                            foreach (var filePath in filePaths)
                                            {
                                                // Inserting at index 0 keeps the newest image first
                                                // in the list.
                                                imagesArray.Insert(0, filePath);
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(videoPath))
                                        {
                                            updated = true;
                                            // A video replaces any earlier value in `video`, so
                                            // each subitem keeps only one.
                                            fetchSubItem["video"] = videoPath;
                                        }
                                    }
                                }
                            }

                            // Checked after each matching checklist entry, so the JSON of one row
                            // can be saved several times.
                            if (updated)
                            {
                                var updatedckJson = fetchJson.ToString();
                                // Reloads the row by key to write the whole re-serialized JSON
                                // back.
                                var inspectionRecord = await childDbContext.Inspection_Creations.FindAsync(result.Inspec_Id);
                                if (inspectionRecord != null)
                                {
                                    inspectionRecord.ck_json = updatedckJson;
                                    await childDbContext.SaveChangesAsync();
                                }
                            }
                        }
                    }
                    catch (JsonReaderException ex)
                    {
                        // Bad JSON in one row is logged with its contents and the other rows are
                        // still processed.
                        Console.WriteLine($"JSON parsing error: {ex.Message}");
                        Console.WriteLine($"Faulty JSON Data: {ckjson}");
                    }
                }

                // The paths are returned whenever a file was saved, even if no subitem matched and
                // no JSON changed.
                if (filePaths.Any() || !string.IsNullOrEmpty(videoPath))
                {
                    var responseBuilder = new System.Text.StringBuilder();
                    if (filePaths.Any())
                    {
                        foreach (var filePath in filePaths)
                        {
                            responseBuilder.AppendLine(filePath);
                        }
                    }
                    if (!string.IsNullOrEmpty(videoPath))
                    {
                        responseBuilder.AppendLine(videoPath);
                    }

                    // Each path ends with a line break.
                    return responseBuilder.ToString();
                }
                else
                {
                    return "No media files were uploaded.";
                }
            }
        }



        #endregion
    }
}
