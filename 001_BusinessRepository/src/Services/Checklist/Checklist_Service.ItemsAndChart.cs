/*
 * Reads inspection checklist JSON for progress views and builds a weekly status chart, each
 * against the company database chosen by the domain name. The two readers load ck_json for every
 * row with the given inspection reference, pass it through CleanJson and parse it. They then walk
 * the inspection → items → subitem structure. Get_Item_And_SubItem_Count summarises the items of
 * one checklist, and Get_Subitems_List_BasedOn_Item lists the sub-items of one item. Neither
 * writes anything; both rely on the item_completed and subitem_complete flags already stored in
 * the JSON. GetInspection_Creation_Chart loads all inspections and groups their statuses by week.
 */
using System;
using Microsoft.Extensions.Configuration;
using DataLayer.Models.Request.Checklist;
using BusinessRepository.IServices.IChecklist;
using Newtonsoft.Json;
using MySqlConnector;
using System.Data;
using Microsoft.EntityFrameworkCore;
using DataLayer.Data;
using DataLayer.Models.Master.Company;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Enum;
using System.Dynamic;

namespace BusinessRepository.Services.Checklist
{
    public partial class Checklist_Service : IChecklist_Service
    {
        /// <summary>
        /// Returns one ItemCount per item in each checklist entry whose ck_id equals ckId, across
        /// every row with this reference, plus the number of those items flagged item_completed.
        /// Despite its name, subitemCompletionCount counts completed items, not sub-items. When
        /// nothing matches, the result is an empty list and zero.
        /// </summary>
        public async Task<(List<ItemCount> itemCount_list, int subitemCompletionCount)> Get_Item_And_SubItem_Count(string inspRefId, int ckId, string domainname)
        {
            // "fleet" becomes "fleet.mom"; an unknown company raises KeyNotFoundException.
            var companyName = $"{domainname}.mom";

            var company = await _truckDbContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (company == null)
                throw new KeyNotFoundException("Company not found");

            using var childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string);

            // Only the JSON column is loaded; several rows may share one reference, and each is
            // processed in turn.
            var jsonDataList = await childDbContext.Inspection_Creations
                .Where(i => i.inspection_refid == inspRefId)
                .Select(i => i.ck_json)
                .ToListAsync();

            var itemCount_list = new List<ItemCount>();
            int subitemCompletionCount = 0;

            foreach (var jsonData in jsonDataList)
            {
                if (string.IsNullOrEmpty(jsonData))
                {
                    Console.WriteLine("Empty or null JSON data found.");
                    continue; // Skip to the next item if JSON data is null or empty
                }

                // Emptiness is checked both before and after CleanJson, because the cleaned text
                // is what gets parsed.
                var cleanedJsonData = CleanJson(jsonData);

                if (string.IsNullOrEmpty(cleanedJsonData))
                {
                    Console.WriteLine("Cleaned JSON data is empty or null.");
                    continue; // Skip to the next item if cleaned JSON data is null or empty
                }

                try
                {
                    var jsonObject = JObject.Parse(cleanedJsonData);

                    var inspection = jsonObject["inspection"] as JArray;
                    if (inspection == null)
                    {
                        Console.WriteLine("No 'inspection' array found in the JSON data.");
                        continue; // Skip to the next item if 'inspection' array is not found
                    }

                    foreach (var checklist in inspection)
                    {
                        // An entry without ck_id yields null, which never equals ckId, so it is
                        // skipped.
                        var checklistId = checklist["ck_id"]?.ToObject<int>();
                        if (checklistId != ckId)
                            continue;  // Skip if not the matching checklist

                        var items = checklist["items"] as JArray;
                        if (items == null)
                        {
                            Console.WriteLine($"No 'items' array found for inspection with ck_id {ckId}.");
                            continue; // Skip if no items are found in this inspection
                        }

                        foreach (var item in items)
                        {
                            // Counters are reset per item, so each ItemCount reflects only its own
                            // sub-items' answers.
                            int nonEmptyAnswerCount = 0;
                            int noIssuesCount = 0;
                            int minorCount = 0;
                            int majorCount = 0;

                            var subItems = item["subitem"] as JArray;
                            // An item without a subitem array is still listed, with all counters
                            // at zero.
                            if (subItems != null)
                            {
                                foreach (var subItem in subItems)
                                {
                                    var answer = subItem["answer"]?.ToString();

                                    // The codes match the update path: "-1" goes to
                                    // NonEmptyAnswerCount, "0" to NoIssuesCount, "1" to MinorCount
                                    // and "2" to MajorCount. A missing answer gives null and, like
                                    // any other value, is not counted.
                                    switch (answer)
                                    {
                                        case "-1":
                                            nonEmptyAnswerCount++;
                                            break;
                                        case "0":
                                            noIssuesCount++;
                                            break;
                                        case "1":
                                            minorCount++;
                                            break;
                                        case "2":
                                            majorCount++;
                                            break;
                                    }
                                }
                            }

                            // Missing fields fall back to 0, empty strings or false, so a partial
                            // item still yields an entry.
                            var itemCount = new ItemCount
                            {
                                item_id = item["item_id"]?.ToObject<int>() ?? 0,
                                ck_id = checklistId ?? 0,
                                ck_item_name = (string)item["ck_item_name"] ?? string.Empty,
                                ck_item_icon = (string)item["ck_item_icon"] ?? string.Empty,
                                item_completed = item["item_completed"]?.ToObject<bool>() ?? false, // Default to false if missing
                                NonEmptyAnswerCount = nonEmptyAnswerCount,
                                NoIssuesCount = noIssuesCount,
                                MinorCount = minorCount,
                                MajorCount = majorCount
                            };

                            itemCount_list.Add(itemCount);

                            // item_completed is read as stored, as UpdateInspectionAsync last
                            // wrote it, not recomputed from the sub-items here.
                            var itemCompleted = item["item_completed"]?.ToObject<bool>() ?? false;
                            if (itemCompleted)
                            {
                                subitemCompletionCount++;
                            }
                        }
                    }
                }
                catch (JsonReaderException ex)
                {
                    // A parse failure, or any other exception below, abandons only the rest of
                    // this row; items already added from it stay in the list and later rows are
                    // still read.
                    Console.WriteLine($"JSON parsing error: {ex.Message}");
                    Console.WriteLine("Faulty JSON Data: " + cleanedJsonData); // Print faulty JSON data
                }
                catch (Exception ex)
                {
                    // Log and handle unexpected errors
                    Console.WriteLine($"Unexpected error: {ex.Message}");
                }
            }
            Console.WriteLine($"Total items found: {itemCount_list.Count}");
            Console.WriteLine($"Total completed items: {subitemCompletionCount}");

            return (itemCount_list, subitemCompletionCount);
        }




        /// <summary>
        /// Returns a SubItemDto for every sub-item of each item whose item_id equals itemId, plus
        /// how many of them have subitem_complete true. Unlike the count method it does not filter
        /// by ck_id. An item_id that appears in several checklist entries or rows therefore
        /// contributes the sub-items of each.
        /// </summary>
        public async Task<(List<SubItemDto> subItemList, int subitemCompleted)> Get_Subitems_List_BasedOn_Item(string inspRefId, int itemId, string domainname)
        {
            var companyName = $"{domainname}.mom";

            var company = await _truckDbContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (company == null)
                throw new KeyNotFoundException("Company not found");

            using var childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string);

            var jsonDataList = await childDbContext.Inspection_Creations
                .Where(i => i.inspection_refid == inspRefId)
                .Select(i => i.ck_json)
                .ToListAsync();

            var subItemList = new List<SubItemDto>();
            int subitemCount = 0;

            foreach (var jsonData in jsonDataList)
            {
                if (string.IsNullOrEmpty(jsonData))
                {
                    Console.WriteLine("Empty or null JSON data found.");
                    continue; // Skip to the next item if JSON data is null or empty
                }

                var cleanedJsonData = CleanJson(jsonData);

                if (string.IsNullOrEmpty(cleanedJsonData))
                {
                    Console.WriteLine("Cleaned JSON data is empty or null.");
                    continue; // Skip to the next item if cleaned JSON data is null or empty
                }

                try
                {
                    var jsonObject = JObject.Parse(cleanedJsonData);

                    var inspection = jsonObject["inspection"] as JArray;
                    if (inspection == null)
                    {
                        Console.WriteLine("No 'inspection' array found in the JSON data.");
                        continue; // Skip to the next item if 'inspection' array is not found
                    }

                    foreach (var checklist in inspection)
                    {
                        var items = checklist["items"] as JArray;
                        if (items == null)
                        {
                            Console.WriteLine("No 'items' array found in the inspection.");
                            continue; // Skip if no items array found in this checklist
                        }

                        // Filter items by itemId
                        foreach (var item in items)
                        {
                            var currentItemId = item["item_id"]?.ToObject<int>();
                            if (currentItemId != itemId)
                            {
                                continue; // Skip if the item_id doesn't match
                            }

                            // Now iterate through sub-items
                            var subItems = item["subitem"] as JArray;
                            if (subItems == null)
                            {
                                Console.WriteLine($"No 'subitem' array found for item with item_id {itemId}.");
                                continue; // Skip if no subitems array in this item
                            }

                            foreach (var subItem in subItems)
                            {
                                // A missing subitem_complete reads as false.
                                var subItemCompleted = subItem["subitem_complete"]?.ToObject<bool>() ?? false;

                                // Handle images (which could be a string or array)
                                var imagesToken = subItem["images"];
                                // images may be stored as an array or as one string. An array is
                                // taken as is and a non-empty string becomes a one-element array.
                                // Anything else, including a missing value or an empty string,
                                // leaves an empty array.
                                string[] images = Array.Empty<string>(); // Default to empty array

                                if (imagesToken != null)
                                {
                                    if (imagesToken.Type == JTokenType.Array)
                                    {
                                        images = imagesToken.ToObject<string[]>() ?? Array.Empty<string>();
                                    }
                                    else if (imagesToken.Type == JTokenType.String)
                                    {
                                        var singleImage = (string)imagesToken;
                                        if (!string.IsNullOrEmpty(singleImage))
                                        {
                                            images = new[] { singleImage };
                                        }
                                    }
                                }


                                // item_id comes from the requested itemId, and missing text keys
                                // become empty strings rather than null.
                                var subItemDto = new SubItemDto
                                {
                                    item_id = itemId,
                                    sub_item_id = subItem["sub_item_id"]?.ToObject<int>() ?? 0,
                                    ck_subitem_name = (string)subItem["ck_subitem_name"] ?? string.Empty,
                                    ck_subitem_description = (string)subItem["ck_subitem_description"] ?? string.Empty,
                                    answer = (string)subItem["answer"] ?? string.Empty,
                                    images = images,
                                    video = (string)subItem["video"] ?? string.Empty,
                                    comments = (string)subItem["comments"] ?? string.Empty,
                                    subitem_complete = subItemCompleted
                                };

                                subItemList.Add(subItemDto);

                                // Only sub-items flagged complete are counted; incomplete ones are
                                // still in the list.
                                if (subItemCompleted)
                                {
                                    subitemCount++;
                                }
                            }
                        }
                    }
                }
                catch (JsonReaderException ex)
                {
                    Console.WriteLine($"JSON parsing error: {ex.Message}");
                    Console.WriteLine("Faulty JSON Data: " + cleanedJsonData); // Print faulty JSON data
                }
                catch (Exception ex)
                {
                    // Log and handle unexpected errors
                    Console.WriteLine($"Unexpected error: {ex.Message}");
                }
            }
            Console.WriteLine($"Total sub-items found: {subItemList.Count}");
            Console.WriteLine($"Total completed sub-items: {subitemCount}");


            return (subItemList, subitemCount);
        }


        public async Task<object> GetInspection_Creation_Chart(string domainName)
        {
            try
            {
                if (domainName == null)
                    throw new Exception("Domain name cannot be empty");

                // The key is read from the current request, so the lookup depends on HttpContext
                // being present.
                var company = await _truckDbContext.company
                    .Where(c => c.domain_name == string.Concat(_httpContextAccessor.HttpContext.Request.Headers["domainname"], ".mom"))
                    .Select(c => new { c.connection_string })
                    .FirstOrDefaultAsync();

                if (company == null)
                    throw new KeyNotFoundException("Company not found");

                using var ChildDbContext = _childDbContextFactory.CreateDbContext(company.connection_string);
                // Every inspection row is loaded into memory and counted there.
                var inspection_Data = await ChildDbContext.Inspection_Creations.ToListAsync();

                var overallStatusCounts = new Dictionary<DateTime, (int Completed, int Processed, int Scheduled)>();

                foreach (var inspection in inspection_Data)
                {
                    // Rows without inspection_date are left out of the weekly data but still
                    // counted in the totals below, so the totals can exceed the weekly sums.
                    if (inspection.inspection_date != null)
                    {
                        // Calculate start of the week (Monday)
                        int diff = ((int)inspection.inspection_date.Value.DayOfWeek - (int)DayOfWeek.Monday + 7) % 7; // Adjust to Monday as start of the week
                        // diff is the number of days back to Monday. A Wednesday gives (3 - 1 + 7)
                        // % 7 = 2, so the week starts two days earlier; a Sunday gives (0 - 1 + 7)
                        // % 7 = 6, the Monday before. Date drops the time so a week's rows share
                        // one key.
                        DateTime startOfWeek = inspection.inspection_date.Value.Date.AddDays(-diff); // Start of the week

                        // Initialize or update weekly status counts based on `inspection_status`
                        if (!overallStatusCounts.TryGetValue(startOfWeek, out var statusData))
                        {
                            statusData = (0, 0, 0); // Default initialization
                        }

                        // An inspection with any other status still creates its week's entry, with
                        // zeros.
                        if (inspection.inspection_status == InspectionStatus.Completed)
                        {
                            statusData.Completed++;
                        }
                        if (inspection.inspection_status == InspectionStatus.InProgress)
                        {
                            statusData.Processed++;
                        }
                        if (inspection.inspection_status == InspectionStatus.ToDo)
                        {
                            statusData.Scheduled++;
                        }

                        // The tuple is a value copy, so the increments above take effect only once
                        // it is written back into the dictionary.
                        overallStatusCounts[startOfWeek] = statusData; // Update the weekly data
                    }
                }

                // Format response for frontend
                var totalCompleted = inspection_Data.Count(i => i.inspection_status == InspectionStatus.Completed);
                var totalProcessed = inspection_Data.Count(i => i.inspection_status == InspectionStatus.InProgress);
                var totalScheduled = inspection_Data.Count(i => i.inspection_status == InspectionStatus.ToDo);

                // Weeks come out in the dictionary's enumeration order, which the code does not
                // sort by date, and this Select runs only when the result is enumerated.
                var chartData = overallStatusCounts.Select(entry => new
                {
                    Week = entry.Key.ToString("yyyy-MM-dd"),
                    Completed = entry.Value.Completed,
                    Processed = entry.Value.Processed,
                    Scheduled = entry.Value.Scheduled
                });

                // An anonymous object is returned, so these property names are the shape the
                // caller receives.
                return new
                {
                    TotalCompleted = totalCompleted,
                    TotalProcessed = totalProcessed,
                    TotalScheduled = totalScheduled,
                    ChartData = chartData
                };
            }
            catch (Exception ex)
            {
                // Every failure, including a missing company, reaches the caller as a plain
                // Exception carrying the original message; the original exception is not attached
                // as an inner exception.
                throw new Exception("Error retrieving inspection creation status: " + ex.Message);
            }
        }
    }
}
