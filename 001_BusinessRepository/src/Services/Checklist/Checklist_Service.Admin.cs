/*
 * Admin-side checklist work on one company's child database. Every method first looks up the
 * company row in the master TruckDbContext whose domain_name is the given domain plus ".mom",
 * throws KeyNotFoundException when none matches, and opens a Child_dbcontext on that row's
 * connection string, disposed when the method ends. CkGraphUsingAdmin counts this week's
 * inspections by day and status; GetMasterDetailsUsingAdmin and OverAllCommentFormAdmin both walk
 * the inspection's ck_json tree, inspection array to items to subitem, the first to tally answers
 * per checklist and the second to decide whether saving an overall comment also adds a
 * notification row.
 */
using BusinessRepository.IServices.IChecklist;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataLayer.Data;
using Microsoft.EntityFrameworkCore;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Enum;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Mob_Notification;
using DataLayer.Models.Request.Checklist;

namespace BusinessRepository.Services.Checklist
{
    public partial class Checklist_Service:IChecklist_Service
    {
        /// <summary>
        /// Counts this week's inspections per day and status, Monday through Sunday by UTC date.
        /// </summary>
        public async Task<object> CkGraphUsingAdmin(string domainName)
        {
            var today = DateTime.UtcNow.Date;
            // Steps back to Monday: (DayOfWeek + 6) % 7 is 0 on Monday, so on a Wednesday (3) it
            // subtracts 2 days and on a Sunday (0) it subtracts 6.
            var startOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            // This is Sunday; the query compares with the day after it so inspections at any time
            // on Sunday are included.
            var endOfWeek = startOfWeek.AddDays(6);
            string companyName = $"{domainName}.mom";

            var com = await _truckDbContext.company.Where(c => c.domain_name == companyName)
           .Select(c => new { c.connection_string })
           .FirstOrDefaultAsync();
            if (com == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

         
            // Create DbContext manually
        
            using var _childDbContext = _childDbContextFactory.CreateDbContext(com.connection_string);
            // Fetch and group inspection data
            var inspections = await _childDbContext.Inspection_Creations
                .Where(ic => ic.inspection_date.HasValue &&
                             ic.inspection_date.Value >= startOfWeek &&
                             ic.inspection_date.Value < endOfWeek.AddDays(1))
                .ToListAsync();

            // Seeds all seven days with zero counts so days without inspections still appear in
            // the graph; keys are midnight dates, so each inspection's .Date matches one of them.
            var groupedData = Enumerable.Range(0, 7)
        .Select(x => startOfWeek.AddDays(x))
        .ToDictionary(date => date.Date, date => new
        {
            Date = date,
            Todo = 0,
            InProgress = 0,
            Completed = 0
        });

            // Anonymous types are read-only, so each count is raised by replacing the day's entry
            // with a new object that copies the other fields.
            foreach (var inspection in inspections)
            {
                // .Value cannot fail because the query kept only rows that have an
                // inspection_date.
                var inspectionDate = inspection.inspection_date.Value.Date;
                if (groupedData.ContainsKey(inspectionDate))
                {
                    if (inspection.inspection_status == InspectionStatus.Todo)
                        groupedData[inspectionDate] = new { groupedData[inspectionDate].Date, Todo = groupedData[inspectionDate].Todo + 1, groupedData[inspectionDate].InProgress, groupedData[inspectionDate].Completed };
                    else if (inspection.inspection_status == InspectionStatus.InProgress)
                        groupedData[inspectionDate] = new { groupedData[inspectionDate].Date, groupedData[inspectionDate].Todo, InProgress = groupedData[inspectionDate].InProgress + 1, groupedData[inspectionDate].Completed };
                    else if (inspection.inspection_status == InspectionStatus.Completed)
                        groupedData[inspectionDate] = new { groupedData[inspectionDate].Date, groupedData[inspectionDate].Todo, groupedData[inspectionDate].InProgress, Completed = groupedData[inspectionDate].Completed + 1 };
                }
            }

            // Return result with the 7-day range
            var result = new
            {
                inspectionGraph = groupedData.Values.Select(g => new
                {
                    date = g.Date.ToString("MM-dd-yyyy"), // Format the date
                    todoCount = g.Todo,
                    inProgressCount = g.InProgress,
                    completedCount = g.Completed
                })
            };
            return result;
        }

        /// <summary>
        /// Summarizes every checklist in the ck_json of all inspection rows with the given
        /// reference id into one Chk_Master each, plus the first non-empty overall comment found.
        /// </summary>
        public async Task<object> GetMasterDetailsUsingAdmin(string inspRefId, string domainname)
        {

              string companyName = $"{domainname}.mom";

                var com = await _truckDbContext.company.Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();
                if (com == null)
                {
                    throw new KeyNotFoundException("Company not found");
                }

                using var _childDbContext = _childDbContextFactory.CreateDbContext(com.connection_string);
            
                // Fetch JSON data from the table
                var ckJsonList = await _childDbContext.Inspection_Creations
                    .Where(i => i.inspection_refid == inspRefId)
                    .Select(i => i.ck_json)
                    .ToListAsync();

                // Rows from every matching inspection are appended in order, so duplicate
                // reference ids yield duplicate checklist rows.
                var resultList = new List<Chk_Master>(); // Collect result rows
                // Stays null unless some ck_json carries a non-empty over_all_comment; the first
                // one found wins.
                string overAllComment = null;
            
                foreach (var ckJson in ckJsonList)
                {
                    // Null or empty ck_json rows contribute nothing.
                    if (string.IsNullOrEmpty(ckJson))
                        continue;

                    string cleanedJson = SanitizeJson(ckJson);

                    // A parse or cast failure in one row is written to the console and the rest of
                    // that row is skipped, but checklists from it already added to resultList
                    // stay; the remaining rows are still processed.
                    try
                    {
                        // JObject.Parse throws when the text is not a JSON object, which lands in
                        // the catch below.
                        var root = Newtonsoft.Json.Linq.JObject.Parse(cleanedJson);

                        // Parse the inspection array
                        var inspection = root["inspection"]?.Children<Newtonsoft.Json.Linq.JObject>();
                        // Without an inspection array the row adds no checklists, but its
                        // over_all_comment is still read.
                        if (inspection != null)
                        {
                            foreach (var checklist in inspection)
                            {
                                // The int cast throws when ck_id is missing or not numeric; the
                                // string casts give null for missing fields.
                                int ck_id = (int)checklist["ck_id"];
                                string ck_title = (string)checklist["ck_title"];
                                string ck_description = (string)checklist["ck_description"];
                                string ck_icon = (string)checklist["ck_icon"];

                                // Initialize count variables for each inspection
                                int noIssuesCount = 0;
                                int majorCount = 0;
                                int minorCount = 0;
                                int nonEmptyAnswerCount = 0;
                                bool checklistCompleted = true; // Assume true, set to false if any item is incomplete

                                // Parse items inside each inspection
                                var items = checklist["items"]?.Children<Newtonsoft.Json.Linq.JObject>();
                                // A checklist with no items array keeps checklist_completed true,
                                // because nothing sets it false.
                                if (items != null)
                                {
                                    foreach (var item in items)
                                    {
                                        // Check if item_completed is true, else set checklist_completed to false
                                        bool itemCompleted = item["item_completed"]?.ToObject<bool>() ?? false;
                                        // A missing item_completed counts as false, as does a
                                        // missing subitem_complete below.
                                        if (!itemCompleted)
                                        {
                                            checklistCompleted = false;
                                        }

                                        // Parse subitems inside each item
                                        var subItems = item["subitem"]?.Children<Newtonsoft.Json.Linq.JObject>();
                                        if (subItems != null)
                                        {
                                            foreach (var sub in subItems)
                                            {
                                                // Answers are compared as text: "-1" goes to
                                                // NonEmptyAnswerCount, "0" to NoIssuesCount, "1" to
                                                // MinorCount, "2" to MajorCount, and anything else,
                                                // including a missing answer, to none. Example:
                                                // answers "0", "2", "0" and "" give NoIssuesCount 2,
                                                // MajorCount 1 and the others 0.
                                                string answer = (string)sub["answer"] ?? string.Empty;
                                                bool rawSubitemComplete = sub["subitem_complete"]?.ToObject<bool>() ?? false;

                                                // Count answers based on values
                                                if (answer.Equals("-1", StringComparison.OrdinalIgnoreCase))
                                                    nonEmptyAnswerCount++;
                                                else if (answer.Equals("0", StringComparison.OrdinalIgnoreCase))
                                                    noIssuesCount++;
                                                else if (answer.Equals("1", StringComparison.OrdinalIgnoreCase))
                                                    minorCount++;
                                                else if (answer.Equals("2", StringComparison.OrdinalIgnoreCase))
                                                    majorCount++;

                                                // Check if each subitem is completed, if not set checklist_completed to false
                                                if (!rawSubitemComplete)
                                                {
                                                    checklistCompleted = false;
                                                }
                                            }
                                        }
                                    }
                                }

                                // Add the result row for each inspection
                                var completionMaster = new Chk_Master
                                {
                                    ck_id = ck_id,
                                    ck_title = ck_title,
                                    ck_description = ck_description,
                                    ck_icon = ck_icon,
                                    NoIssuesCount = noIssuesCount,
                                    MajorCount = majorCount,
                                    MinorCount = minorCount,
                                    NonEmptyAnswerCount = nonEmptyAnswerCount,
                                    checklist_completed = checklistCompleted
                                };

                                resultList.Add(completionMaster);
                            }
                        }

                        // Capture over_all_comment if available and not already set
                        var overallCommentToken = root["over_all_comment"];
                        // Read after the checklists, so even a row without an inspection array can
                        // supply the comment; later rows cannot replace an earlier one.
                        var overallCommentString = overallCommentToken?.ToString();
                        if (!string.IsNullOrEmpty(overallCommentString) && overAllComment == null)
                        {
                            overAllComment = overallCommentString;
                        }
                    }
                    catch (Exception jsonParseEx)
                    {
                        // The error goes only to the console; the response below still reports
                        // status "200".
                        Console.WriteLine($"JSON parsing error: {jsonParseEx.Message}\nData: {cleanedJson}");
                    }
                }

                // Wrapping resultList and overAllComment in an anonymous object
                var finalResult = new
                {
                    response_of_user = new
                    {
                        status = "200",
                        message = "Master Details"
                    },
                    resultList = new
                    {
                        data = resultList,
                        overall_comment = overAllComment
                    }
                };

                // The result nests resultList and overall_comment under resultList, next to a
                // fixed response_of_user of status "200" and message "Master Details".
                return finalResult;
            
    
        }


        /// <summary>
        /// Stores an admin's overall comment on an inspection and, unless the inspection is fully
        /// complete with no collected answers and the comment is blank, records a "Form Completed"
        /// notification. Returns false only when no inspection row has the reference id.
        /// </summary>
        public async Task<bool> OverAllCommentFormAdmin(string inspectionRefId, string newComment, string domainname)
        {
              string companyName = $"{domainname}.mom";

                var com = await _truckDbContext.company.Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();
                if (com == null)
                {
                    throw new KeyNotFoundException("Company not found");
                }

                using var _childDbContext = _childDbContextFactory.CreateDbContext(com.connection_string);

                // Fetch JSON data for the specified inspectionRefId
                var ckJsonList = await _childDbContext.Inspection_Creations
                    .Where(i => i.inspection_refid == inspectionRefId)
                    .Select(i => i.ck_json)
                    .ToListAsync();

                // Track issues and whether all items are complete
                var issuesList = new List<(int CkId, string Answer, int? SubmittedId)>();
                // Uses the same rule as GetMasterDetailsUsingAdmin: any item or subitem whose
                // completion flag is false or missing clears it.
                bool allItemsComplete = true;

            // Process each JSON entry
            foreach (var ckJson in ckJsonList)
                    {
                        if (string.IsNullOrEmpty(ckJson))
                            continue;
                        // Unlike GetMasterDetailsUsingAdmin, this parse has no SanitizeJson step
                        // and no try block, so an exception here leaves the method before anything
                        // is saved.
                        var json = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(ckJson);
                var checklists = json["inspection"]?.Children();
                if (checklists != null)
                {
                    foreach (var inspectionItem in checklists)
                    {
                        // The int cast throws when ck_id is missing; the value is only carried
                        // into issuesList.
                        int ckId = (int)inspectionItem["ck_id"];
                        var items = inspectionItem["items"]?.Children<Newtonsoft.Json.Linq.JObject>();

                        if (items != null)
                        {
                            foreach (var item in items)
                            {
                                bool itemCompleted = item["item_completed"]?.ToObject<bool>() ?? false;
                                if (!itemCompleted)
                                {
                                    allItemsComplete = false;
                                }

                                var subItemsList = item["subitem"]?.Children<Newtonsoft.Json.Linq.JObject>();
                                if (subItemsList != null)
                                {
                                    foreach (var subitem in subItemsList)
                                    {
                                        var answer = subitem["answer"]?.ToString() ?? string.Empty;
                                        // The int? cast yields null for a missing or null
                                        // submitted_id.
                                        int? submittedId = (int?)subitem["submitted_id"];
                                        bool rawSubitemComplete = subitem["subitem_complete"]?.ToObject<bool>() ?? false;

                                        // Collect issues if conditions are met
                                        if ((answer == "0" || answer == "1" || answer == "-1") &&
                                            (!submittedId.HasValue || (submittedId.HasValue && submittedId.Value > 253)))
                                        {
                                            // An answer of "0", "1" or "-1" is collected when
                                            // submitted_id is missing or above 253; "2" never is.
                                            // Example: answer "1" with submitted_id 300 or none is
                                            // collected, with 10 it is not.
                                            issuesList.Add((ckId, answer, submittedId));
                                        }

                                        if (!rawSubitemComplete)
                                        {
                                            allItemsComplete = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Update the inspection entity
            var inspection = await _childDbContext.Inspection_Creations
                .Where(t => t.inspection_refid == inspectionRefId)
                .SingleOrDefaultAsync();

            // SingleOrDefaultAsync above yields null here when no row matches and throws when more
            // than one row shares the reference id.
            if (inspection == null)
                return false;

           
            // Fetch user information

            var user = await _childDbContext.User_Creations
                .Where(u => u.user_id == 2)
                .FirstOrDefaultAsync();

            


            // If there are no issues and all items are complete, update and return
            if (issuesList.Count == 0 && allItemsComplete && string.IsNullOrWhiteSpace(newComment))
                {
                // Reached only with no collected answers, every item and subitem complete and a
                // blank comment, which still overwrites the stored comment; no notification is
                // added. Any collected answer, incomplete flag or non-blank comment takes the path
                // below.
                inspection.overall_comment = newComment;
                    await _childDbContext.SaveChangesAsync();
                    return true;
                }

                // Update inspection comment if issues exist
                inspection.overall_comment = newComment;

                // Save the inspection with its comment
                _childDbContext.Inspection_Creations.Update(inspection);
                // The comment is committed before the notification is added, so if the second save
                // fails the comment is already stored.
                await _childDbContext.SaveChangesAsync();

                // The notification is stamped with UTC time, created_by 0, unread and
                // trip_send_status false; its action text is fixed.
                var notification = new Notification_Creation
                {
                    notify_action = "Form Completed",
                    noty_action_desc = "Admin submitted the completed form. Please Review and provide feedback",
                    created_dt = DateTime.UtcNow,
                    created_by = 0,
                    noty_read = false,
                    trip_send_status = false
                };

                _childDbContext.Notification_Creations.Add(notification);
                await _childDbContext.SaveChangesAsync();

                var admin = await _childDbContext.User_Creations
                .Where(u => u.user_logintype == UserType.Admin)
                .FirstOrDefaultAsync();


                // Reached after both saves; errors from either surface as exceptions rather than
                // false.
                return true;

        }
    }
}
