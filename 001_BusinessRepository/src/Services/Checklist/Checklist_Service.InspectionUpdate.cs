/*
 * Records one answer in an inspection's stored checklist JSON and recomputes the completion flags
 * and issue counts kept inside that JSON. UpdateInspectionAsync resolves the company database from
 * the domain name and loads each inspection row with the given reference. It walks inspection →
 * items → subitem in ck_json, edits the sub-item whose sub_item_id matches, and rewrites
 * item_completed, checklist_completed and the four counters for the matching checklist. Once a
 * sub-item has matched, the new JSON is saved and the vehicle road status is derived from
 * CalculateCountsFromJson. EnsureInspectionStartedLogAsync is then called with the running totals.
 */
using DataLayer.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using DataLayer.Models.Master.Company;
using BusinessRepository.IServices.IChecklist;
using BusinessRepository.IServices.IMaster;
using DataLayer.Models;
using Newtonsoft.Json.Linq;
using DataLayer.Models.CheckList;
using Newtonsoft.Json;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Trip;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using WebApplication3.Hubs;
using DataLayer.Models.Enum;
using DataLayer.Services;
using DataLayer.Models.Child.Master;
using System.Linq.Dynamic.Core;
using DataLayer.Models.NotificationAudit;
using Microsoft.AspNetCore.Identity;
using DataLayer.Models.Child.Master.LogBook;
using BusinessRepository.IServices;
using DataLayer.Models.Child.CustomizedChecklist;
using DataLayer.Models.UserManagement;
using DataLayer.Models.Child.Inspection.Repair;
using DataLayer.Models.Child.Tickets;
using Stripe;
namespace BusinessRepository.Services.Checklist
{
    public partial class Checklist_Service: IChecklist_Service
    {
        /// <summary>
        /// Returns true when the target sub-item was found in at least one record. Returns false
        /// when no row matches inspRefId or when an unexpected exception stops the loop. Malformed
        /// JSON in one row is logged and the next row is processed.
        /// </summary>
        public async Task<bool> UpdateInspectionAsync(SubItemUpdateDtos updateDto, string domainname)
        {
            var companyName = $"{domainname}.mom";
            var company = await _truckDbContext.company
               .Where(c => c.domain_name == companyName)
               .Select(c => new { c.connection_string })
               .FirstOrDefaultAsync();

            if (company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            using var _context = _childDbContextFactory.CreateDbContext(company.connection_string);
            // Query the records based on inspRefId
            var data = await _context.Inspection_Creations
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

            // ToListAsync gives an empty list rather than null, so the Any check is what catches
            // an unknown reference.
            if (data == null || !data.Any())
            {
                Console.WriteLine("No data found for the provided inspection_refid.");
                return false;
            }

            // Once set, recordUpdated stays true for every later checklist entry and row in this
            // call, so each later matching checklist is saved too.
            var recordUpdated = false;

            // Declare counters outside the loop
            var noIssuesCount = 0;
            // These totals accumulate across all matching checklists of all rows, so the log call
            // receives running sums, not only the current checklist's counts.
            var majorIssuesCount = 0;
            var minorIssuesCount = 0;

            foreach (var record in data)
            {
                var ckJson = record.ck_json;
                if (string.IsNullOrEmpty(ckJson))
                {
                    Console.WriteLine("Empty or null JSON data found.");
                    continue;
                }

                try
                {
                    var jsonObj = JObject.Parse(ckJson);
                    var inspectionArray = jsonObj["inspection"] as JArray;

                    if (inspectionArray == null)
                    {
                        Console.WriteLine("No 'inspection' array found in the JSON data.");
                        continue;
                    }

                    foreach (var inspection in inspectionArray)
                    {
                        var inspectionCkId = inspection["ck_id"]?.ToObject<int>();
                        // Only the checklist entry whose ck_id equals CkId is edited and
                        // recounted; an entry without ck_id yields null and is skipped.
                        if (inspectionCkId != updateDto.CkId)
                        {
                            Console.WriteLine($"ck_id {inspectionCkId} does not match the provided ck_id {updateDto.CkId}.");
                            continue;
                        }

                        var items = inspection["items"] as JArray;
                        if (items == null)
                        {
                            Console.WriteLine("No 'items' array found in the inspection.");
                            continue;
                        }

                        var localNoIssuesCount = 0;
                        var localMajorIssuesCount = 0;
                        var localMinorIssuesCount = 0;
                        var localNonEmptyAnswerCount = 0;
                        var isCheckListCompleted = true;
                        foreach (var item in items)
                        {
                            var subItems = item["subitem"] as JArray;
                            if (subItems == null)
                            {
                                Console.WriteLine($"No 'subitem' array found for item with item_id {updateDto.itemId}.");
                                continue;
                            }

                            // An item is complete only when every sub-item has subitem_complete
                            // true, checked after the edit below so the new answer is included. An
                            // item with an empty subitem array stays complete, while a missing
                            // array leaves item_completed unwritten.
                            var isItemCompleted = true; // Flag to track if all subitems are completed
                            foreach (var subItem in subItems)
                            {
                                var subItemId = subItem["sub_item_id"]?.ToObject<int>();
                                if (subItemId == updateDto.subItemId)
                                {
                                    // A match is recorded even when answer is empty; then only
                                    // comments, if given, are changed.
                                    recordUpdated = true;
                                    if (!string.IsNullOrEmpty(updateDto.answer))
                                    {
                                        var answerValue = updateDto.answer;
                                        // The answer "-1" is stored but marks the sub-item
                                        // incomplete, and any other non-empty answer marks it
                                        // complete. For example, answer "1" sets subitem_complete
                                        // true and is counted as minor below.
                                        if (answerValue == "-1")
                                        {
                                            subItem["answer"] = answerValue;
                                            subItem["subitem_complete"] = false;
                                            isItemCompleted = false;
                                        }
                                        else
                                        {
                                            subItem["answer"] = answerValue;
                                            subItem["subitem_complete"] = true;
                                        }
                                    }

                                    // Null keeps the existing comments; an empty string replaces
                                    // them.
                                    if (updateDto.comments != null)
                                    {
                                        subItem["comments"] = updateDto.comments;
                                    }
                                }

                                // A missing subitem_complete reads as null here, so the item is
                                // treated as incomplete.
                                if (subItem["subitem_complete"]?.ToObject<bool>() != true)
                                {
                                    isItemCompleted = false;
                                }

                                var currentAnswerValue = subItem["answer"]?.ToString();
                                if (!string.IsNullOrEmpty(currentAnswerValue))
                                {
                                    // Answer "-1" adds to NonEmptyAnswerCount, "0" to
                                    // NoIssuesCount, "1" to MinorCount and "2" to MajorCount; any
                                    // other value is not counted. Example: answers 0, 0, 2, -1
                                    // give NoIssues 2, Major 1, Minor 0 and NonEmptyAnswer 1.
                                    switch (currentAnswerValue)
                                    {
                                        case "-1":
                                            localNonEmptyAnswerCount++;
                                            break;
                                        case "0":
                                            localNoIssuesCount++;
                                            break;
                                        case "1":
                                            localMinorIssuesCount++;
                                            break;
                                        case "2":
                                            localMajorIssuesCount++;
                                            break;
                                    }
                                }

                            }

                            item["item_completed"] = isItemCompleted;

                            if (!isItemCompleted)
                            {
                                isCheckListCompleted = false;
                            }
                        }

                        // The results are written into the checklist entry itself, so later
                        // readers of ck_json get them without recounting.
                        inspection["checklist_completed"] = isCheckListCompleted;
                        inspection["NoIssuesCount"] = localNoIssuesCount;
                        inspection["MajorCount"] = localMajorIssuesCount;
                        inspection["MinorCount"] = localMinorIssuesCount;
                        inspection["NonEmptyAnswerCount"] = localNonEmptyAnswerCount;

                        // Aggregate local counts to the outer loop counters

                        noIssuesCount += localNoIssuesCount;
                        majorIssuesCount += localMajorIssuesCount;
                        minorIssuesCount += localMinorIssuesCount;

                        // Counts are rewritten in memory for every matching checklist, but nothing
                        // is saved until some sub-item has matched.
                        if (!recordUpdated)
                        {
                            continue;
                        }


                        // Convert JSON object to string
                        var jsonString = jsonObj.ToString();

                        // Fetch the record by primary key
                        var inspectionRecord = await _context.Inspection_Creations.FindAsync(record.Inspec_Id);

                        // The projection above is not tracked, so FindAsync loads the tracked
                        // entity by Inspec_Id; ck_json and the status are set on it so that
                        // SaveChangesAsync writes them.
                        if (inspectionRecord != null)
                        {

                            // Update the properties
                            inspectionRecord.ck_json = jsonString;


                            // Calculate vehicle status
                            var counts = CalculateCountsFromJson(jsonString);
                            // Major issues outrank minor, and minor outrank none. Counts of
                            // MajorCount 0, MinorCount 2 and NoIssuesCount 5 give
                            // Ready_with_Minor_and_No_Issues. When all three are zero, the
                            // existing status is kept.
                            if (counts.MajorCount > 0)
                            {
                                inspectionRecord.vehicleonroad_status = VehicleOnroadStatus.Not_Ready;
                            }
                            else if (counts.MinorCount > 0)
                            {
                                inspectionRecord.vehicleonroad_status = VehicleOnroadStatus.Ready_with_Minor_and_No_Issues;
                            }
                            else if (counts.NoIssuesCount > 0)
                            {
                                inspectionRecord.vehicleonroad_status = VehicleOnroadStatus.Ready;
                            }

                            // Update the timestamp and save the changes
                            inspectionRecord.updated_at = DateTime.UtcNow;

                            // The save happens before the log call, so the new JSON stays
                            // committed even if logging throws; that exception is caught below and
                            // makes the method return false.
                            await _context.SaveChangesAsync();

                            // Ensure log entry
                            await EnsureInspectionStartedLogAsync(record.trip_id, noIssuesCount, minorIssuesCount, majorIssuesCount, record.ck_json, domainname);
                        }
                    }
                }
                catch (JsonReaderException ex)
                {
                    // Unparseable JSON only skips this row; the loop continues with the next
                    // record.
                    Console.WriteLine("JSON parsing error: " + ex.Message);
                    Console.WriteLine("Faulty JSON Data: " + ckJson);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unexpected error: " + ex.Message);
                    // Any other error ends the whole call with false; saves already made for
                    // earlier checklists stay committed.
                    return false;
                }
            }

            return recordUpdated;
        }
    }
}
