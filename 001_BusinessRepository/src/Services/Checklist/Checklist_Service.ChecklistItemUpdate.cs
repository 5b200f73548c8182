/*
 * Applies one sub-item update from a client to every inspection of a tenant that has the given
 * reference id. The update can include an answer, comments, an uploaded image and a video, and the
 * files are stored under wwwroot before any JSON is changed. For the checklist entry whose ck_id
 * matches, the method rewrites the sub-item in the stored ck_json document. It then works out item
 * and checklist completion and the answer counts again and writes them back into the JSON. The
 * updated JSON is saved along with an on-road status taken from CalculateCountsFromJson. After
 * that, EnsureInspectionStartedLogAsync is called with the running totals. The return value says
 * whether any sub-item matched.
 */
using BusinessRepository.IServices.IChecklist;
using BusinessRepository.IServices.IMaster;
using BusinessRepository.IServices.Inspection;
using DataLayer.DBContext;
using DataLayer.Models.Child.Company;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Masters;
using DataLayer.Models.Child.TyreSpecification;
using DataLayer.Models.Child.Vehicles;
using DataLayer.Models.CheckList;
using DataLayer.Models.Enum;
using DataLayer.Models.ExternalAPIs;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Querys;
using DataLayer.Models.TyreSpecificationTemplate;
using DataLayer.Models.VehicleInspection;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Checklist
{
    public partial class Checklist_Service : IChecklist_Service
    {
        public async Task<bool> UpdateChecklistItem(SubItemUpdateDto updateDto, string domainname)
        {
            // The tenant is resolved the same way as in the listing, by adding ".mom" to the
            // domain name and reading that company's connection string.
            var companyName = domainname + ".mom";
            var connectStr = await _truckDbContext.company.Where(c => c.domain_name == companyName)
                                   .Select(c => new { c.connection_string })
                                   .FirstOrDefaultAsync();

            if (connectStr == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            using var _context = _childDbContextFactory.CreateDbContext(connectStr.connection_string);
            // The query is a projection into an anonymous type, so these rows are not tracked by
            // the context. The update below loads the entity again with FindAsync. More than one
            // inspection can share a reference id, and each one is processed.
            var matchingInspections = await _context.Inspection_Creations
                .Where(i => i.inspection_refid == updateDto.inspRefId)
                .Select(i => new
                {
                    i.Inspec_Id,
                    i.ck_json,
                    i.vehicleonroad_status,
                    i.inspection_status,
                    i.inspection_date,
                    i.trip_id
                })
                .ToListAsync();

            // The method returns false before any uploaded file is written when no inspection has
            // this reference id.
            if (matchingInspections == null || !matchingInspections.Any())
            {
                Console.WriteLine("No data found for the provided inspection_refid.");
                return false;
            }

            // Save image
            string serverStoragePath = null;
            // The extension decides whether an image is allowed. A file name with no extension
            // gives an empty string and is rejected.
            if (updateDto.images != null && updateDto.images.Length > 0)
            {
                // Check image file extension
                var allowedImageExtensions = new HashSet<string> { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".heic", ".heif" };
                var imageExtension = (Path.GetExtension(updateDto.images.FileName) ?? string.Empty).ToLowerInvariant();
                if (!allowedImageExtensions.Contains(imageExtension))
                {
                    throw new InvalidOperationException("Invalid image type. Only JPG, JPEG, PNG, GIF, BMP, WEBP, HEIC and HEIF files are allowed.");
                }

                // This variable first holds the physical folder. After a successful write it is
                // replaced by the relative URL "/Images/{name}", which is what gets stored in the
                // JSON.
                serverStoragePath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images"); // Folder path (without file name)
                // A new GUID is used as the stored name, so the client's file name is never used
                // on disk and two uploads cannot overwrite each other.
                var fileName = Guid.NewGuid().ToString() + imageExtension;
                var filePath = Path.Combine(serverStoragePath, fileName);

                Directory.CreateDirectory(serverStoragePath); // Ensure directory exists

                // The write is tried up to three times with 100 ms between tries. FileMode.Create
                // truncates any partial file from an earlier try, and a third failure is thrown as
                // a new IOException carrying the original message.
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    try
                    {
                        await using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await updateDto.images.CopyToAsync(stream);
                        }

                        serverStoragePath = $"/Images/{fileName}";
                        break; // Exit loop on success
                    }
                    catch (IOException ex)
                    {
                        if (attempt == 2)
                        {
                            throw new IOException($"Error saving image: {ex.Message}");
                        }

                        await Task.Delay(100); // Wait 100ms before retrying
                    }
                }
            }
            // Allowed file extensions and size limit
            var allowedExtensions = new HashSet<string> { ".mp4", ".avi", ".wmv", ".webm" };
            // The limit is 100 × 1024 × 1024 = 104,857,600 bytes. A video is checked against it
            // before its extension is checked.
            const long maxFileSize = 100 * 1024 * 1024; // 100 MB in bytes

            // Save video
            string serverStorageVideoPath = null;
            if (updateDto.video != null && updateDto.video.Length > 0)
            {
                // Check file size
                if (updateDto.video.Length > maxFileSize)
                {
                    throw new InvalidOperationException("File size exceeds the 100 MB limit.");
                }

                // Check file extension
                var fileExtension = Path.GetExtension(updateDto.video.FileName).ToLowerInvariant();
                if (!allowedExtensions.Contains(fileExtension))
                {
                    throw new InvalidOperationException("Invalid file type. Only MP4, AVI, WMV, and WEBM files are allowed.");
                }

                // Save the file
                var fileName = Guid.NewGuid().ToString() + fileExtension;
                // The full physical path is used for writing. On success it is replaced by the
                // relative URL "/Tutorial_Videos/{name}" that goes into the JSON.
                serverStorageVideoPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Tutorial_Videos", fileName);

                Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Tutorial_Videos")); // Ensure directory exists

                // The video write is tried up to three times with one second between tries, and
                // the third IOException is rethrown unchanged.
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    try
                    {
                        using (var stream = new FileStream(serverStorageVideoPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await updateDto.video.CopyToAsync(stream);
                        }

                        serverStorageVideoPath = $"/Tutorial_Videos/{fileName}";
                        break; // Exit loop on success
                    }
                    catch (IOException)
                    {
                        if (attempt == 2)
                        {
                            throw;
                        }

                        await Task.Delay(1000); // Wait 1 second before retrying
                    }
                }
            }


            // recordUpdated never goes back to false once it is set. The three totals add up
            // across every matching checklist entry of every inspection and feed the started-log
            // call.
            var recordUpdated = false;
            int noIssuesCount = 0, majorCount = 0, minorCount = 0;
            foreach (var matchingInspection in matchingInspections)
            {
                var ckJson = matchingInspection.ck_json;
                // An inspection with no checklist JSON is skipped without changing the result.
                if (string.IsNullOrEmpty(ckJson))
                {
                    Console.WriteLine("Empty or null JSON data found.");
                    continue;
                }

                try
                {
                    // The parsed JObject is changed in place, and the same tree is written back to
                    // the database later.
                    var json = JObject.Parse(ckJson);
                    var inspectionArray = json["inspection"] as JArray;

                    if (inspectionArray == null)
                    {
                        Console.WriteLine("No 'inspection' array found in the JSON data.");
                        continue;
                    }

                    foreach (var inspection in inspectionArray)
                    {
                        // Only the checklist entry whose ck_id matches is processed. An entry
                        // without ck_id gives null, which never equals the requested id.
                        var ckId = inspection["ck_id"]?.ToObject<int>();
                        if (ckId != updateDto.CkId)
                        {
                            Console.WriteLine($"ck_id {ckId} does not match the provided ck_id {updateDto.CkId}.");
                            continue;
                        }

                        var itemsArray = inspection["items"] as JArray;
                        if (itemsArray == null)
                        {
                            Console.WriteLine("No 'items' array found in the inspection.");
                            continue;
                        }

                        // These counters start again for each matching checklist entry, so the
                        // stored counts describe only that checklist.
                        int noIssuesItemsCount = 0, majorItemsCount = 0, minorItemsCount = 0, nonEmptyAnswerCount = 0;
                        bool allItemsCompleted = true;

                        foreach (var item in itemsArray)
                        {
                            // An item with no sub-item array is skipped. Its item_completed is
                            // left as it is, and it does not affect the checklist's completion.
                            var subItemsArray = item["subitem"] as JArray;
                            if (subItemsArray == null)
                            {
                                Console.WriteLine($"No 'subitem' array found for item with item_id {updateDto.itemId}.");
                                continue;
                            }

                            bool allSubItemsCompleted = true;

                            foreach (var subItem in subItemsArray)
                            {
                                var subItemId = subItem["sub_item_id"]?.ToObject<int>();
                                // The match uses sub_item_id alone. updateDto.itemId only appears
                                // in the log message above.
                                if (subItemId == updateDto.subItemId)
                                {
                                    recordUpdated = true;
                                    // An empty answer leaves the stored answer and completion as
                                    // they are, while comments and media are still applied. A "-1"
                                    // answer is stored and marks the sub-item incomplete, and any
                                    // other answer marks it complete.
                                    if (!string.IsNullOrEmpty(updateDto.answer))
                                    {
                                        // If the answer is "-1", update the subItem and mark as incomplete
                                        var answer = updateDto.answer;
                                        if (answer == "-1") // -1 means Na
                                        {
                                            subItem["answer"] = answer;
                                            subItem["subitem_complete"] = false;
                                            allSubItemsCompleted = false;
                                        }
                                        else // Otherwise, update the subItem and mark as complete
                                        {
                                            subItem["answer"] = answer;
                                            subItem["subitem_complete"] = true;
                                        }
                                    }
                                    // A null comment keeps the existing text, but an empty string
                                    // replaces it.
                                    if (updateDto.comments != null)
                                    {
                                        subItem["comments"] = updateDto.comments;
                                    }
                                    if (!string.IsNullOrEmpty(serverStoragePath))
                                    {
                                        // The images array is replaced by a one-element array
                                        // holding the new path, so earlier images are no longer
                                        // referenced.
                                        subItem["images"] = new JArray(serverStoragePath);
                                    }
                                    if (!string.IsNullOrEmpty(serverStorageVideoPath))
                                    {
                                        subItem["video"] = serverStorageVideoPath;
                                    }
                                }

                                // Completion is read after the update above, so the sub-item just
                                // edited counts with its new state. A missing flag counts as
                                // incomplete.
                                if (subItem["subitem_complete"]?.ToObject<bool>() != true)
                                {
                                    allSubItemsCompleted = false;
                                }

                                // Every sub-item in the checklist is counted, not just the updated
                                // one. For example, the answers "0", "0", "2" and "-1" give
                                // no-issues 2, major 1, minor 0 and nonEmptyAnswerCount 1.
                                var answerStr = subItem["answer"]?.ToString();
                                if (!string.IsNullOrEmpty(answerStr))
                                {
                                    switch (answerStr)
                                    {
                                        case "-1":
                                            nonEmptyAnswerCount++;
                                            break;

                                        case "0":
                                            noIssuesItemsCount++;
                                            break;
                                        case "1":
                                            minorItemsCount++;
                                            break;
                                        case "2":
                                            majorItemsCount++;
                                            break;
                                    }
                                }
                            }

                            // item_completed is worked out again for every item that has a
                            // sub-item array, and it is true only when all of its sub-items are
                            // flagged complete.
                            item["item_completed"] = allSubItemsCompleted;
                            if (!allSubItemsCompleted)
                            {
                                allItemsCompleted = false;
                            }
                        }

                        // The recomputed completion flag and counts are written into the checklist
                        // entry itself, next to its items.
                        inspection["checklist_completed"] = allItemsCompleted;
                        inspection["NoIssuesCount"] = noIssuesItemsCount;
                        inspection["MajorCount"] = majorItemsCount;
                        inspection["MinorCount"] = minorItemsCount;
                        inspection["NonEmptyAnswerCount"] = nonEmptyAnswerCount;
                        // Only these three counts go into the running totals. nonEmptyAnswerCount
                        // stays in the JSON.
                        noIssuesCount += noIssuesItemsCount;
                        majorCount += majorItemsCount;
                        minorCount += minorItemsCount;

                        // Update the database record
                        if (recordUpdated)
                        {
                            // The whole document is written back after each matching checklist
                            // entry once any sub-item has matched.
                            var updatedJson = json.ToString();
                            // FindAsync returns a tracked entity, so the changes set on it below
                            // are saved by SaveChangesAsync.
                            var inspectionRecord = await _context.Inspection_Creations.FindAsync(matchingInspection.Inspec_Id);
                            if (inspectionRecord != null)
                            {
                                inspectionRecord.ck_json = updatedJson;

                                // Calculate and update the VehicleOnRoadStatus
                                var (goodCount, severeCount, warningCount, criticalCount) = CalculateCountsFromJson(updatedJson);
                                // Severe counts take priority over warnings, and warnings take
                                // priority over good counts. For example, counts of good 3, severe
                                // 0 and warning 1 give PerformanceOffRoad. When all three are
                                // zero, the previous status is kept.
                                if (severeCount > 0)
                                {
                                    inspectionRecord.vehicleonroad_status = VehicleOnroadStatus.CriticalOffRoad;
                                }
                                else if (warningCount > 0)
                                {
                                    inspectionRecord.vehicleonroad_status = VehicleOnroadStatus.PerformanceOffRoad;
                                }
                                else if (goodCount > 0)
                                {
                                    inspectionRecord.vehicleonroad_status = VehicleOnroadStatus.Onroad;
                                }

                                // Save the changes
                                await _context.SaveChangesAsync();
                                // The log helper gets the ck_json loaded at the start, not
                                // updatedJson, together with the totals added up so far.
                                await EnsureInspectionStartedLogAsync(matchingInspection.trip_id, noIssuesCount, minorCount, majorCount, matchingInspection.ck_json, domainname);
                            }
                        }
                    }
                }
                catch (Newtonsoft.Json.JsonReaderException ex)
                {
                    // Malformed JSON is logged, and processing moves on to the next inspection
                    // without changing the result.
                    Console.WriteLine($"JSON parsing error: {ex.Message}");
                    Console.WriteLine($"Faulty JSON Data: {ckJson}");
                }
                catch (Exception ex)
                {
                    // Any other error ends the method with false. Changes already saved for
                    // earlier inspections and files already written stay in place.
                    Console.WriteLine($"Unexpected error: {ex.Message}");
                    return false;
                }
            }

            // The result is true when at least one sub-item with the requested id was found, even
            // if its answer was empty and nothing else changed.
            return recordUpdated;
        }
    }
}
