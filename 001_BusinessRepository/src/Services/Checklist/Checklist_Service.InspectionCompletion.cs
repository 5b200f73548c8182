/*
 * Completes an inspection: for every inspection row with the given reference it writes the overall
 * comment into the row's checklist JSON, marks the inspection and its trip completed, records an
 * "Inspection end" trip log, then notifies the inspection's user over SignalR and stores a
 * notification row. The tenant database is chosen by looking up the domain name in the shared
 * `_truckDbContext` and opening a child context, which the `finally` block disposes. Saves happen
 * step by step, so an error midway leaves the earlier records and steps already written. The
 * boolean result reports whether at least one inspection row was updated.
 */
using BusinessRepository.IServices.IChecklist;
using BusinessRepository.IServices.IMob_Notification;
using DataLayer;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Logs;
using DataLayer.Models.Child.Mob_Notification;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Enum;
using DataLayer.Models.Enums;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Checklist
{
    public partial class Checklist_Service : IChecklist_Service
    {
        /// <summary>
        /// Returns false when no row matches the reference or when any row's processing throws;
        /// earlier rows stay saved in that case.
        /// </summary>
        public async Task<bool> InspectionCompletionServiceAsync(string inspectionRefId, string companyName, string domainname, string newComment)
        {
            // Only `domainname` decides the tenant; the lookup key is `domainname` plus ".mom".
            var entity = new
            {
                inspectionRefId = inspectionRefId,
                companyName = domainname + ".mom" // Anonymous type property
            };

            var connectionString = await _truckDbContext.company
    .Where(c => c.domain_name == entity.companyName) // Accessing the companyName from the anonymous entity
    .Select(c => new { c.connection_string })
    .FirstOrDefaultAsync();

            if (connectionString == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            // Created without `using`, so the `finally` block below is what disposes it.
            var childDbContext = _childDbContextFactory.CreateDbContext(connectionString.connection_string);
            try
            {
                // Only the key, JSON and trip id are read here; each row is loaded again by key
                // before it is changed.
                var inspectionRecords  = await childDbContext.Inspection_Creations
    .Where(i => i.inspection_refid == entity.inspectionRefId)
    .Select(i => new
    {
        i.Inspec_Id,
        i.ck_json,
        i.trip_id
    })
    .ToListAsync();
                // Turns true once any row is found again by key and saved as completed.
                bool success = false;
                if (inspectionRecords != null && inspectionRecords.Any())
                {
                    foreach (var entityData in inspectionRecords )
                    {
                        var jsonData = entityData.ck_json;

                        // A row with empty JSON is skipped without failing the whole call.
                        if (string.IsNullOrEmpty(jsonData))
                        {
                            Console.WriteLine("Empty or null JSON data found.");
                            continue;
                        }

                        try
                        {
                            var jsonObject = JObject.Parse(jsonData);

                            // Sets or replaces `over_all_comment` at the top level of the JSON;
                            // the other keys are kept.
                            jsonObject["over_all_comment"] = newComment;

                            var updatedJsonData = jsonObject.ToString();

                            // `FindAsync` can return the entity already tracked by this context,
                            // so the change below is saved on that instance.
                            var inspection = await childDbContext.Inspection_Creations.FindAsync(entityData.Inspec_Id);
                            if (inspection != null)
                            {
                                inspection.ck_json = updatedJsonData;
                                inspection.inspection_status = InspectionStatus.Completed;

                                await childDbContext.SaveChangesAsync();
                                success = true;
                                // The newest "Inspection end" log for the trip is reused; a new
                                // one is added only when none exists.
                                var log = await childDbContext.Trip_Logs
    .Where(log => log.trip_id == entityData.trip_id && log.label == "Inspection end")
    .OrderByDescending(log => log.triplogs_Id) // Get the most recent log
    .FirstOrDefaultAsync();

                                // Unlike the start step, the log icon here is set to
                                // `Icons.start`.
                                if (log != null)
                                {
                                    // Update the existing log
                                    log.description = $"Inspection end at {DateTime.UtcNow:MM-dd-yyyy hh:mm tt}";
                                    log.icons = Icons.start;
                                    log.is_Completed = true;
                                    log.updated_at = DateTime.UtcNow;
                                    await childDbContext.SaveChangesAsync();
                                }
                                else
                                {
                                    // Create a new log if no matching log exists
                                    var newLog = new Trip_Logs
                                    {
                                        trip_id = entityData.trip_id ?? 0, // Ensure trip_id is not null
                                        label = "Inspection end",
                                        description = $"Inspection end at {DateTime.UtcNow:MM-dd-yyyy hh:mm tt}",
                                        icons = Icons.start,
                                        is_Completed = true,
                                        created_at = DateTime.UtcNow
                                    };

                                    // A null trip id on the inspection is stored as trip 0 in the
                                    // new log.
                                    childDbContext.Trip_Logs.Add(newLog);
                                    await childDbContext.SaveChangesAsync();
                                }
                            }

                            // The trip is updated even if the inspection row was not found again
                            // above.
                            var tripinspection = await childDbContext.Trip_Creations.FindAsync(entityData.trip_id);
                            if (tripinspection != null)
                            {
                                tripinspection.inspection_status = InspectionStatus.Completed;
                                await childDbContext.SaveChangesAsync();

                                // Loads the same trip by id again, then also sets
                                // `overcomments_terms` and saves a second time.
                                var triupdate = await childDbContext.Trip_Creations.Where(log => log.trip_id == entityData.trip_id).FirstOrDefaultAsync();
                                if (triupdate != null)
                                {
                                    triupdate.inspection_status = InspectionStatus.Completed;
                                    triupdate.overcomments_terms = true;
                                    await childDbContext.SaveChangesAsync();

                                }
                            }
                            jsonObject = null;
                            updatedJsonData = null;
                            inspection = null;
                            tripinspection = null;
                        }
                        catch (JsonReaderException jsonEx)
                        {
                            Console.WriteLine($"JSON parsing error: {jsonEx.Message}");
                            // A parse or save error on one row stops the loop and returns false,
                            // so later rows are not processed.
                            return false;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"Unexpected error: {ex.Message}");
                            return false;
                        }

                        jsonData = null;
                    }
                    // Flushes anything still pending, although each step above has already saved.
                    await childDbContext.SaveChangesAsync();
                }
                else
                {
                    // No matching inspection rows means nothing was completed.
                    return false;
                }

                // The notification goes to the owner of the first row with this reference.
                var inspectionRecord = await childDbContext.Inspection_Creations
    .Where(n => n.inspection_refid == entity.inspectionRefId)
    .FirstOrDefaultAsync();

var user = await childDbContext.user_creations
    .Where(uc => uc.user_id == inspectionRecord.user_id)
    .FirstOrDefaultAsync();
string userId = user?.user_id.ToString();
string notificationMessage = "Inspection completed successfully.";
                try
                {
                    if (userId != null)
                    {
                        // Clients must listen on the per-user method name
                        // "{userId}_ReceiveNotification".
                        await _hubContext.Clients.User(userId).SendAsync($"{userId}_ReceiveNotification", notificationMessage);

                        Console.WriteLine($"Notification sent to user {userId} successfully! 🎉");

                        // Sender and recipient are both the inspection's user; the row is stored
                        // only after the push succeeds.
                        var notificationEntry = new Notification_Creation
                        {
                            from_user = inspectionRecord.user_id,
                            to_user = int.Parse(userId),
                            notif_message = notificationMessage,
                            is_read = false,
                            status = 1,
                            notif_date = DateTime.UtcNow
                        };
                        childDbContext.Notification_Creations.Add(notificationEntry);
                        await childDbContext.SaveChangesAsync();
                    }
                }
                catch (Exception notificationEx)
                {
                    // Log the SignalR error but don't fail the main operation
                    Console.WriteLine($"Notification failed to send to user {userId}. Error: {notificationEx.Message} 😞");
                }
                // Notification failures do not change the result, which reflects only the
                // inspection updates.
                return success;
            }
            finally
            {
                // Runs on every exit path, including the early `return false` and thrown
                // exceptions.
                childDbContext.Dispose();
            }
        }
    }
}
