/*
 * Marks an inspection as started and tallies the a/b/c answers recorded against one checklist of
 * an inspection, both against the tenant database picked by domain name. Each method first
 * resolves the company's connection string from the shared `_truckDbContext` and then opens a
 * per-call child context from `_childDbContextFactory`, which the `using` declaration disposes
 * when the method returns. Starting an inspection writes the inspection, the trip and the trip log
 * in separate saves, then pushes a SignalR message and stores a notification row. The counting
 * method only reads, folding the JSON answers of every matching mobile checklist row into one
 * list.
 */
using BusinessRepository.IServices.IChecklist;
using DataLayer.Data;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Logs;
using DataLayer.Models.Child.Mob_Notification;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Child.User;
using DataLayer.Models.Enum;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Request.Checklist;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;


namespace BusinessRepository.Services.Checklist
{
    public partial class Checklist_Service : IChecklist_Service
    {
        /// <summary>
        /// Each step saves on its own, so a failure after the first save leaves the inspection
        /// marked in progress even if the trip or log update never happens.
        /// </summary>
        public async Task<Inspection_Creation> Update_Inspection_With_StatusInProgress(Inspection_Start inspection_Start, string domainname)
        {
            // The tenant's `domain_name` is stored with a ".mom" suffix, so a domain name of
            // "acme" matches the row whose `domain_name` is "acme.mom".
            var companyName =domainname+".mom";
            var company = await _truckDbContext.company
             .Where(c => c.domain_name == companyName)
             .Select(c => new { c.connection_string })
             .FirstOrDefaultAsync();

            if (company == null)
            {
                throw new KeyNotFoundException("Company not found");

            }
            // The child context must come from this connection string, because each company's
            // inspections, trips and users live in its own database.
            using var _childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string);

            var existinginspection = await _childDbContext.Inspection_Creations
            .FirstOrDefaultAsync(uc => uc.inspection_refid == inspection_Start.inspection_refid);

            // The inspection date is overwritten with the current UTC time on every start, not
            // only the first.
            existinginspection.inspection_date = DateTime.UtcNow;
            existinginspection.inspection_status = InspectionStatus.InProgress;

            await _childDbContext.SaveChangesAsync();

            // The trip is looked up by the caller's `tripid`, not by the inspection's own trip, so
            // the two are only linked if the request is consistent.
            var trip = await _childDbContext.Trip_Creations
                .FirstOrDefaultAsync(uc => uc.trip_id == inspection_Start.tripid);
            trip.inspection_status = InspectionStatus.InProgress;
            await _childDbContext.SaveChangesAsync();

            // Only the newest "Inspection started" log, by highest id, is updated; if none exists,
            // no log is created here.
            var existingtriplogs = await _childDbContext.Trip_Logs
                .Where(log => log.trip_id == inspection_Start.tripid && log.label == "Inspection started")
                .OrderByDescending(log => log.triplogs_Id)
                .FirstOrDefaultAsync();

            if (existingtriplogs != null)
            {
                // The timestamp uses a 12-hour clock with an AM/PM marker, in UTC.
                existingtriplogs.description = $"Inspection started at {DateTime.UtcNow:MM-dd-yyyy hh:mm tt}";
                existingtriplogs.icons = Icons.Completed;
                existingtriplogs.is_Completed = true;
                existingtriplogs.updated_at = DateTime.UtcNow;
                await _childDbContext.SaveChangesAsync();
            }

            // The user is the inspection's owner; if no user row matches, `userId` stays null and
            // no notification is sent.
            var existingUser = await _childDbContext.user_creations
                .FirstOrDefaultAsync(uc => uc.user_id == existinginspection.user_id);

            string userId = existingUser?.user_id.ToString();
            var message = "Inspection has successfully started.";
            try
            {
                if (userId != null)
                {
                    // The hub method name is built per user as "{userId}_ReceiveNotification", so
                    // clients must listen on that exact name.
                    await _hubContext.Clients.User(userId)
                            .SendAsync($"{userId}_ReceiveNotification", message);
                    Console.WriteLine($"Notification sent to user {userId} successfully! 🎉");


                    // Sender and recipient are both the inspection's user, and the row is saved
                    // only after the push succeeds.
                    var notification = new Notification_Creation
                    {
                        from_user = existinginspection.user_id,
                        to_user = int.Parse(userId),
                        notif_message = message,
                        is_read = false,
                        status = 1,
                        notif_date = DateTime.UtcNow
                    };
                    _childDbContext.Notification_Creations.Add(notification);
                    await _childDbContext.SaveChangesAsync();
                }

            }
            catch (Exception ex)
            {
                // Push or save failures are logged and swallowed, so the caller still gets the
                // already-updated inspection.
                Console.WriteLine($"Notification failed to send to user {userId}. Error: {ex.Message} 😞");
            }
            return existinginspection;
        }

        /// <summary>
        /// Returns per-item answer counts for checklist `ckId` across all mobile checklist rows of
        /// the inspection, plus the total of all counted answers.
        /// </summary>
        public async Task<(List<DataLayer.Models.Request.Checklist.ItemCount>, int)> Get_ItemCount(string inspRefId, int ckId, string domainname)
        {
            var companyName = domainname + ".mom";
            var company = await _truckDbContext.company
             .Where(c => c.domain_name == companyName)
             .Select(c => new { c.connection_string })
             .FirstOrDefaultAsync();

            if (company == null)
            {
                throw new KeyNotFoundException("Company not found");

            }
            using var _childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string);

            var itemCounts = new List<ItemCount>();
            var validCount = 0;

            var checklists = await _childDbContext.Checklist_mobs
                .Where(x => x.inspection_refid == inspRefId)
                .Select(x => x.checklist_jsonanswer)
                .ToListAsync();

            // With no rows the result is an empty list and a zero total.
            if (checklists == null || !checklists.Any())
            {
                return (itemCounts, validCount);
            }

            foreach (var checklistJson in checklists)
            {
                try
                {
                    // A row whose JSON fails to parse is skipped through the catch blocks below,
                    // and the other rows are still counted.
                    var jsonA = JObject.Parse(checklistJson);
                    var catAnswer = jsonA["categ_answered"] as JArray;

                    if (catAnswer == null) continue;

                    // Only the first category whose `ChecklistId` equals `ckId` is used; a missing
                    // id casts to null and never matches.
                    JToken categ_answered = catAnswer.FirstOrDefault(c => (int?)c["ChecklistId"] == ckId);

                    if (categ_answered == null) continue;

                    var items_ = categ_answered["items"] as JArray;
                    if (items_ == null) continue;

                    foreach (JToken item in items_)
                    {
                        int? itemId = (int?)item["ItemId"];

                        int countA = 0, countB = 0, countC = 0;

                        var subchecklist_answered = item["subchecklist_answered"] as JArray;
                        // An item without a `subchecklist_answered` array is skipped entirely and
                        // adds no entry to the list.
                        if (subchecklist_answered == null) continue;

                        foreach (JToken subchecklist in subchecklist_answered)
                        {
                            string sub_answer = (string)subchecklist["sub_answer"];
                            // Blank answers are ignored.
                            if (string.IsNullOrWhiteSpace(sub_answer)) continue;

                            // Answers are trimmed and compared case-insensitively; any value other
                            // than a, b or c is not counted. For example, "A", " b ", "x" and ""
                            // give countA 1, countB 1 and a total of 2.
                            switch (sub_answer.Trim().ToLower())
                            {
                                case "a": countA++; break;
                                case "b": countB++; break;
                                case "c": countC++; break;
                            }
                        }

                        int totalCount = countA + countB + countC;
                        // The overall total adds every counted answer, so it equals the sum of all
                        // counta, countb and countc values in the list.
                        validCount += totalCount;

                        // Items with the same id in several rows are merged into one entry, and
                        // items with a null id merge with each other.
                        var existingItem = itemCounts.FirstOrDefault(i => i.itemId == itemId);
                        if (existingItem != null)
                        {
                            existingItem.counta += countA;
                            existingItem.countb += countB;
                            existingItem.countc += countC;
                        }
                        else
                        {
                            itemCounts.Add(new ItemCount
                            {
                                itemId = itemId,
                                counta = countA,
                                countb = countB,
                                countc = countC
                            });
                        }
                    }
                }
                catch (JsonReaderException ex)
                {
                    // Items already added from this row before the error stay in the totals.
                    Console.WriteLine("JSON Parsing Error: " + ex.Message);
                    continue;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unexpected Error: " + ex.Message);
                    continue;
                }
            }

            return (itemCounts, validCount);
        }
    }
}
