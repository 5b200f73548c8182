/*
 * Runs the driver-side trip, inspection, vehicle, service-manager and user-profile operations
 * against one EF Core context. CreateTripDriver saves a trip and then an inspection tied to it,
 * and that inspection's ck_json comes from InspectionJsonFromTemplates. The read methods later
 * turn that JSON back into per-answer counts, through InspectionCountsFromJson (typed, per
 * checklist) or CalculateCountsFromJson (untyped, totals). Update methods follow one pattern: load
 * the row by key, overwrite its fields on the tracked entity, then call SaveChangesAsync. Image
 * uploads are stored as relative paths under /Images/, and the read methods prefix those paths
 * with baseUrl.
 */
using BusinessRepository.Services.Data;
using DataLayer.Data;
using DataLayer.Interface;
using DataLayer.Models;
using DataLayer.Models.Enum;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Checklist;
using DataLayer.Models.Master.Inspection_Driver;
using DataLayer.Models.Master.Trip_Driver;
using DataLayer.Models.Master.User_Master;
using DataLayer.Models.Master.Vehicle;
using DataLayer.Models.Master.Vehicle_Master;
using DataLayer.Models.Request.Carai_UserReq;
using DataLayer.Models.Request.Carai_vehicleReq;
using DataLayer.Models.Request.Checklist;
using DataLayer.Models.Request.Inspection;
using DataLayer.Models.Request.Trip;
using DataLayer.Models.Response.Inspection;
using DataLayer.Models.Response.OwnDriver_res;
using DataLayer.Models.Response.Trip;
using DataLayer.Models.Response.vehicle;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel.Design;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;


namespace BusinessRepository.Services.Trip_Driver
{
    /// <summary>
    /// Every query and save in this class goes through _truckContext, and changes stay pending on
    /// the tracked entities until SaveChangesAsync is called.
    /// </summary>
    public class Trip_OwnDriver : BusinessRepository.IServices.ITrip_Driver.ITrip_OwnDriver
    {
        private readonly TruckDbContext _truckContext;
        private readonly Child_dbcontext _child_Dbcontext;
        /// <summary>
        /// Joined directly to stored relative paths with no separator added. A stored
        /// "/Images/x.png" becomes baseUrl + "/Images/x.png", so stored paths must begin with a
        /// slash, as the upload code writes them.
        /// </summary>
        private const string baseUrl = "https://development-truckingapp-backend.example";
        public Trip_OwnDriver(TruckDbContext truckDbContext, Child_dbcontext child_Dbcontext)
        {
            _truckContext = truckDbContext;
            _child_Dbcontext = child_Dbcontext;
        }

        /// <summary>
        /// Saves twice, first the trip and then its inspection, because the inspection needs the
        /// trip's stored trip_id. If the second save fails, the trip from the first save is already
        /// stored.
        /// </summary>
        public async Task<Trip_Master> CreateTripDriver(Trip_CreatedOwn trip_CreatedOwn)
        {
            // The reference number comes from the highest trip_id currently stored, not from the
            // id the new row will get.
            var lasttrip = await _truckContext.Trip_Masters
        .OrderByDescending(t => t.trip_id)
        .FirstOrDefaultAsync();

            // Worked example: if the highest stored trip_id is 41, the new reference is "TR0-42".
            // With an empty table it is "TR0-1".
            string newtripRefId = lasttrip == null ? "TR0-1" : $"TR0-{lasttrip.trip_id + 1}";
            var createtrip = new Trip_Master
            {
                trip_name = trip_CreatedOwn.trip_name,
                trip_refid = newtripRefId,
                trip_description = trip_CreatedOwn.trip_description,
                trip_start = trip_CreatedOwn.trip_start,
                trip_end = trip_CreatedOwn.trip_end,
                vc_id = trip_CreatedOwn.vc_id,
                user_id = trip_CreatedOwn.user_id,
                status = Status.Active,
                created_by = trip_CreatedOwn.created_by,
                created_at = DateTime.UtcNow,
                inspection_status = InspectionStatus.ToDo,
                trip_status = OrderStatus.Initiated,
                breakdown_status = false,

            };

            _truckContext.Trip_Masters.Add(createtrip);

            await _truckContext.SaveChangesAsync();


            // Read only after the save above, so it holds the value stored with the row, which
            // becomes the inspection's foreign key.
            var tripId = createtrip.trip_id;

            var lastinspection = await _truckContext.Inspection_Masters
        .OrderByDescending(t => t.Inspec_Id)
        .FirstOrDefaultAsync();

            // Same scheme as the trip reference: a highest Inspec_Id of 9 gives "INS-10", and an
            // empty table gives "INS-1".
            string newinspecRefId = lastinspection == null ? "INS-1" : $"INS-{lastinspection.Inspec_Id + 1}";

            // Builds the checklist JSON afresh from every checklist template in the database each
            // time a trip is created.
            var serializedData = await InspectionJsonFromTemplates(_truckContext);
            // The inspection copies the trip's vehicle and user, so the user filters in
            // Getdriverdashboard and GetByVehicleNormal find it.
            var inspection = new Inspection_Master
            {
                inspection_refid = newinspecRefId,
                inspection_date = DateTime.UtcNow,
                vc_id = trip_CreatedOwn.vc_id,
                user_id = trip_CreatedOwn.user_id,
                inspection_status = InspectionStatus.ToDo,
                vehicleonroad_status=VehicleOnroadStatus.NoIssues,
                trip_id=tripId,
                ck_json =serializedData
            };

            _truckContext.Inspection_Masters.Add(inspection);
            await _truckContext.SaveChangesAsync();

            // Returns the trip entity only; the caller gets no handle to the inspection that was
            // created.
            return createtrip;

        }

       

        /// <summary>
        /// Lists every trip of one user with its vehicle, its newest inspection and the answer
        /// totals parsed from that inspection's JSON. The count returned is the number of distinct
        /// trips.
        /// </summary>
        public async Task<(IEnumerable<Getall_Mobile>, int Totalcount)> GetTripallmobile(int userid)
        {
           
            // The Join drops any trip whose vc_id matches no vehicle row. The GroupJoin keeps
            // trips with no inspection and leaves LatestInspection null for them. Newest means
            // highest Inspec_Id.
            var tripRows = await _truckContext.Trip_Masters
           .Where(trip => trip.user_id == userid)
            .Join(_truckContext.Vehicle_CreationCarais,
                  trip => trip.vc_id,
                  vehicle => vehicle.vc_id,
                 (trip, vehicle) => new { trip, vehicle })
            .GroupJoin(_truckContext.Inspection_Masters,
                       trip_vehicle => trip_vehicle.trip.trip_id,
                       inspection => inspection.trip_id,
                      (trip_vehicle, inspections) => new
                      {
                          trip_vehicle.trip,
                          trip_vehicle.vehicle,
                          LatestInspection = inspections.OrderByDescending(i => i.Inspec_Id).FirstOrDefault()
                      })
            .Where(x => x.trip.user_id == userid)
            .ToListAsync();

            // Grouping by trip_id yields exactly one entry per trip, even if the joins produced
            // several rows for the same trip.
            var result = tripRows.GroupBy(x => x.trip.trip_id).Select(g =>
            {
                // All rows in a group share the trip, so the first row's vehicle and inspection
                // are the ones shown.
                var x = g.First();

                // A trip with no inspection, or with null or empty ck_json, gets four zero counts.
                // Malformed JSON makes JObject.Parse throw, and nothing here catches it.
                var counts = CalculateCountsFromJson(x.LatestInspection?.ck_json);


                // A null trip_status maps to null, and an enum value outside the four named ones
                // falls back to its ToString name. The inspection fields and road status map to
                // null when there is no inspection or the value is unnamed. An empty vehicle_image
                // becomes null instead of a bare baseUrl.
                return new Getall_Mobile
                {
                    trip_id = x.trip.trip_id,
                    trip_refid = x.trip.trip_refid,
                    trip_name = x.trip.trip_name,
                    trip_start = x.trip.trip_start,
                    trip_end = x.trip.trip_end,
                    drivertrip_start = x.trip.drivertrip_start,
                    drivertrip_end = x.trip.drivertrip_end,
                    trip_status = x.trip.trip_status.HasValue ?
                    (x.trip.trip_status.Value == OrderStatus.Initiated ? "Initiated" :
                     x.trip.trip_status.Value == OrderStatus.InProgress ? "In Progress" :
                     x.trip.trip_status.Value == OrderStatus.Completed ? "Completed" :
                     x.trip.trip_status.Value == OrderStatus.Breakdown ? "Breakdown" :
                     x.trip.trip_status.Value.ToString()) : null,
                    breakdown_status = x.trip.breakdown_status ?? false,

                    Vehicle = new VehicleDetails
                    {
                        vc_id = x.vehicle.vc_id,
                        vehicle_name = x.vehicle.vehicle_name,
                        vehicle_image = string.IsNullOrEmpty(x.vehicle.vehicle_image) ? null : $"{baseUrl}{x.vehicle.vehicle_image}"
                    },
                    Insp_refid = x.LatestInspection?.inspection_refid,
                    inspection_status = x.LatestInspection?.inspection_status switch
                    {
                        InspectionStatus.ToDo => "To Do",
                        InspectionStatus.InProgress => "In Progress",
                        InspectionStatus.Completed => "Completed",
                        _ => null
                    },
                    status = x.LatestInspection?.vehicleonroad_status switch
                    {
                        VehicleOnroadStatus.NoIssues => "No Issues",
                        VehicleOnroadStatus.Major => "Major",
                        VehicleOnroadStatus.Minor => "Minor",

                        _ => null
                    },
                    NoIssuesCount = counts.NoIssuesCount, // Data from JSON
                    MajorCount = counts.MajorCount,
                    MinorCount = counts.MinorCount,
                    EmptyCount = counts.EmptyCount,

                };
            });
            // result is a deferred Select. Count enumerates it, so the projection and JSON parsing
            // run here and run again each time the caller enumerates the returned sequence.
            var totalcount=result.Count(); 
            return (result, totalcount);
        }


        /// <summary>
        /// Builds the driver dashboard from the user's single newest inspection across all their
        /// trips, plus completed and incomplete counts over all their trips.
        /// </summary>
        public async Task<TripDriverResponseDto> Getdriverdashboard(int id)
        {
            // The inner join means only trips that have an inspection can be picked. Both the trip
            // and the inspection must belong to id. Descending Inspec_Id plus FirstOrDefault picks
            // the newest such inspection together with its trip.
            var onetrip = await (from trip in _truckContext.Trip_Masters
                                 join inspection in _truckContext.Inspection_Masters
                                 on trip.trip_id equals inspection.trip_id
                                 where trip.user_id == id && inspection.user_id == id
                                 orderby inspection.Inspec_Id descending
                                 select new
                                 {

                                     // Vehicle is read through the trip's navigation property
                                     // inside the projection and may be null, which the Vehicle
                                     // mapping below handles with ?.
                                     Trip = trip,
                                     Vehicle = trip.Vehicle_Creation,
                                     LatestInspection = inspection
                                 })
                          .FirstOrDefaultAsync();



            // A user with no matching inspection gets zero counts, an empty checklist list and an
            // empty ck_json. TripDetails and Vehicle are left unset.
            if (onetrip == null)
            {
                return new TripDriverResponseDto
                {
                    DailyTripCount = new DailyTripCountDto
                    {
                        CompletedCount = 0,
                        IncompleteCount = 0
                    },
                    InspectionCounts = new List<InspectionDto_Dash>(),
                    ck_json = string.Empty
                };
            }
            // A trip counts as completed only when both driver timestamps are set and its status
            // is Completed. UpdateVehicleEnd sets the status and end time, but the start time
            // comes from UpdateVehicleStart.
            var completedcount = await _truckContext.Trip_Masters.Where(t => t.user_id == id && t.drivertrip_start.HasValue && t.drivertrip_end.HasValue && t.trip_status == OrderStatus.Completed).CountAsync();

            // The opposite test: a missing driver timestamp or any other status makes the trip
            // incomplete. For example, a trip with both times set but status Breakdown is counted
            // here.
            var incompletecount = await _truckContext.Trip_Masters.Where(t => t.user_id == id &&
            (!t.drivertrip_start.HasValue || !t.drivertrip_end.HasValue ||
            t.trip_status != OrderStatus.Completed)).CountAsync();

            // Per-checklist counts come from the newest inspection only, not from all of the
            // user's inspections.
            var inspectionCounts = InspectionCountsFromJson(onetrip.LatestInspection.Inspec_Id, onetrip.LatestInspection.inspection_refid, onetrip.LatestInspection.ck_json);


            // trip_status uses the same text mapping as GetTripallmobile. If inspection_status is
            // null, the fallback arm calls ToString on an empty nullable and yields "" rather than
            // null.
            var result = new TripDriverResponseDto
            {
                TripDetails = new TripDetailsDto
                {
                    trip_id = onetrip.Trip.trip_id,
                    trip_name = onetrip.Trip.trip_name,
                    trip_description = onetrip.Trip.trip_description,
                    trip_start = onetrip.Trip.trip_start,
                    trip_end = onetrip.Trip.trip_end,
                    drivertrip_start = onetrip.Trip.drivertrip_start,
                    drivertrip_end = onetrip.Trip.drivertrip_end,
                    trip_status = onetrip.Trip.trip_status.HasValue ? onetrip.Trip.trip_status.Value switch
                    {
                        OrderStatus.Initiated => "Initiated",
                        OrderStatus.InProgress => "In Progress",
                        OrderStatus.Completed => "Completed",
                        OrderStatus.Breakdown => "Breakdown",
                        _ => onetrip.Trip.trip_status.Value.ToString()
                    } : null,
                    breakdown_status = onetrip.Trip.breakdown_status ?? false,
                    continue_trip = onetrip.Trip.continue_trip ?? false
                },

                Vehicle = new Get_VehicleDash
                {
                    vehicle_name = onetrip.Vehicle?.vehicle_name,
                    vehicle_image = string.IsNullOrEmpty(onetrip.Vehicle?.vehicle_image) ? null : $"{baseUrl}{onetrip.Vehicle.vehicle_image}",
                  
                },

                DailyTripCount = new DailyTripCountDto
                {
                    CompletedCount = completedcount,
                    IncompleteCount = incompletecount
                },
                inspection_status = onetrip.LatestInspection?.inspection_status switch
                {
                    InspectionStatus.ToDo => "To Do",
                    InspectionStatus.InProgress => "In Progress",
                    InspectionStatus.Completed => "Completed",
                    _ => onetrip.LatestInspection?.inspection_status.ToString()
                },

                InspectionCounts = inspectionCounts.Values.ToList()

            };


            return result;
        }

        // A new inspection's ck_json: every checklist of the master's templates, nothing answered yet.
        public static async Task<string> InspectionJsonFromTemplates(TruckDbContext truckContext)
        {
            // Include and ThenInclude load items and subitems with the masters, so the in-memory
            // Select below sees the nested collections.
            var ckMasters = await truckContext.ck_masters
         .Include(cm => cm.items)
         .ThenInclude(ci => ci.subitem)
         .ToListAsync();

            // Every template checklist becomes one entry with item_completed false. Every subitem
            // starts with answer "-1", which both counting methods treat as empty, plus no images,
            // an empty video and empty comments.
            var inspections = ckMasters.Select(ckMaster => new Chk_Master
            {
                ck_id = ckMaster.ck_id,
                ck_title = ckMaster.ck_title,
                ck_description = ckMaster.ck_description,
                ck_icon = ckMaster.ck_master_icon,
                items = ckMaster.items.Select(ci => new ItemDto
                {
                    item_id = ci.item_id,
                    ck_item_name = ci.ck_item_name,
                    ck_item_icon = ci.ck_item_icon,
                    item_completed = false,
                    subitem = ci.subitem.Select(cs => new SubItemDto
                    {
                        sub_item_id = cs.sub_item_id,
                        ck_subitem_name = cs.ck_subitem_name,
                        ck_subitem_description = cs.ck_subitem_description,
                        answer = "-1",
                        images = Array.Empty<string>(),
                        video = "",
                        comments = "",
                        subitem_complete = false,
                    }).ToList()

                }).ToList()
            }).ToList();

            // Newtonsoft writes the property names as given, so the JSON keys are "inspection" and
            // "Inspec_id". CalculateCountsFromJson looks up "inspection" case-sensitively, so
            // renaming this property changes its result to zeros.
            var inspectionData = new
            {
                inspection = inspections,
                Inspec_id = "", // Default empty string for Inspec_id
         
            };

            // Serialized with default settings, so null-valued members are written as JSON nulls,
            // not left out.
            var serializedData = JsonConvert.SerializeObject(inspectionData);
            return serializedData;
        }

        // The answers of an inspection's ck_json counted per checklist, as the driver's dashboard shows them.
        public static Dictionary<int, InspectionDto_Dash> InspectionCountsFromJson(int Inspec_Id, string inspection_refid, string ck_json)
        {
            // Keyed by ck_id, so each checklist appears once in the result however many times it
            // occurs in the JSON.
            var inspectionCounts = new Dictionary<int, InspectionDto_Dash>();

            // Any exception, including malformed JSON, is caught and logged. The method then
            // returns whatever entries were built before the failure, which may be a partial set.
            try
            {
                // Null or empty JSON only logs a warning and yields an empty dictionary.
                if (string.IsNullOrEmpty(ck_json))
                {
                    Console.WriteLine($"Warning: Inspection JSON is null or empty for Inspec_Id: {Inspec_Id}");
                }
                else
                {
                    // Newtonsoft matches JSON keys to properties case-insensitively, so the
                    // "inspection" key written by InspectionJsonFromTemplates fills
                    // InspectionJson.Inspection.
                    var deserialized = JsonConvert.DeserializeObject<InspectionJson>(ck_json);
                    if (deserialized != null && deserialized.Inspection != null)
                    {
                        foreach (var ckMaster in deserialized.Inspection)
                        {
                            // A ck_id that appears twice adds to the existing entry's counts
                            // instead of replacing them.
                            if (!inspectionCounts.ContainsKey(ckMaster.ck_id))
                            {
                                inspectionCounts[ckMaster.ck_id] = new InspectionDto_Dash
                                {
                                    Inspec_Id = Inspec_Id,
                                    inspection_refid = inspection_refid,
                                    ck_id = ckMaster.ck_id,
                                    NoIssuesCount = 0,
                                    MajorCount = 0,
                                    MinorCount = 0,
                                    EmptyAnswerCount = 0,
                                    checklist_completed = false // Initialize as false
                                };
                            }
                            var inspectionDash = inspectionCounts[ckMaster.ck_id];
                            // Reset for each checklist entry in the JSON, so one checklist's
                            // incomplete items do not affect another's flag.
                            bool allItemsComplete = true; // Assume complete, set to false if any is incomplete

                            foreach (var item in ckMaster.items)
                            {
                                foreach (var subItem in item.subitem)
                                {
                                    Console.WriteLine($"Processing subItem with answer: {subItem.answer}, complete: {subItem.subitem_complete}");
                                    // Answers are trimmed before matching, so " 1 " counts as
                                    // minor. A null answer or any other value is logged and
                                    // counted nowhere. Worked example: answers "0", "2", "-1",
                                    // "1", "0" give NoIssues 2, Major 1, Minor 1, Empty 1.
                                    switch (subItem.answer?.Trim())
                                    {
                                        case "-1":
                                            inspectionDash.EmptyAnswerCount++;
                                            break;
                                        case "0":
                                            inspectionDash.NoIssuesCount++;
                                            break;
                                        case "1":
                                            inspectionDash.MinorCount++;
                                            break;
                                        case "2":
                                            inspectionDash.MajorCount++;
                                            break;
                                        default:
                                            Console.WriteLine($"Unknown answer value: {subItem.answer}");
                                            break;
                                    }

                                    // Check if the subitem is incomplete
                                    if (!subItem.subitem_complete)
                                    {
                                        // One unfinished subitem is enough to keep the whole
                                        // checklist from being marked complete.
                                        allItemsComplete = false;
                                    }
                                }

                                // Check if the item is incomplete
                                if (!item.item_completed)
                                {
                                    // Item flags are checked on their own, so a checklist whose
                                    // subitems are all complete still stays incomplete if any item
                                    // has item_completed false.
                                    allItemsComplete = false;
                                }
                            }

                            // Update the checklist_completed flag
                            if (allItemsComplete)
                            {
                                // The flag is only ever set to true here. A checklist with no
                                // items therefore counts as completed. For a duplicated ck_id, an
                                // earlier complete occurrence keeps the flag true even if a later
                                // occurrence is incomplete.
                                inspectionDash.checklist_completed = true;
                            }

                            // Log after processing
                            Console.WriteLine($"For ck_id {ckMaster.ck_id}: NoIssuesCount={inspectionDash.NoIssuesCount}, MinorCount={inspectionDash.MinorCount}, MajorCount={inspectionDash.MajorCount}, EmptyAnswerCount={inspectionDash.EmptyAnswerCount}, checklist_completed={inspectionDash.checklist_completed}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the stack trace is discarded.
                Console.WriteLine($"Exception: {ex.Message}");
            }
            return inspectionCounts;
        }
        /// <summary>
        /// Totals answer codes across all checklists by walking raw JSON tokens instead of typed
        /// models. Unlike InspectionCountsFromJson it does not trim answers and catches no
        /// exceptions.
        /// </summary>
        public static (int NoIssuesCount, int MajorCount, int MinorCount, int EmptyCount) CalculateCountsFromJson(string jsonString)
        {
            // Null or empty input returns zeros before any parsing is attempted.
            if (string.IsNullOrEmpty(jsonString))
            {
                return (0, 0, 0, 0);
            }

            // Parse throws on malformed text, or when the top level is not a JSON object. The
            // exception reaches the caller.
            JObject jsonObject = JObject.Parse(jsonString);
            int noIssuesCount = 0, majorCount = 0, minorCount = 0, emptyCount = 0;

            // The "inspection" key must match exactly in case. A missing key, or a value with no
            // object children, leaves all counts at zero. Children<JObject> skips array elements
            // that are not objects.
            var inspection = jsonObject["inspection"]?.Children<JObject>().ToList();
            if (inspection != null)
            {
                foreach (var ckMaster in inspection)
                {
                    var items = ckMaster["items"]?.Children<JObject>().ToList();
                    if (items != null)
                    {
                        foreach (var item in items)
                        {
                            var subItems = item["subitem"]?.Children<JObject>().ToList();
                            if (subItems != null)
                            {
                                foreach (var subItem in subItems)
                                {
                                    bool subitem_complete = subItem["subitem_complete"]?.Value<bool>() ?? false;
                                    // ToString on a JValue gives its raw text, so both a numeric 1
                                    // and a string "1" count as minor. A missing answer gives null
                                    // and is counted nowhere.
                                    string answer = subItem["answer"]?.ToString();



                                    // Comparison is exact, so "-1 " with trailing space is not
                                    // counted as empty here, though the typed counter would count
                                    // it.
                                    if (answer == "-1")
                                    {
                                        emptyCount++;
                                    }

                                    if (answer == "0") { noIssuesCount++; }
                                    if (answer == "1") { minorCount++; }
                                    if (answer == "2") { majorCount++; }
                                }
                            }
                        }
                    }
                }
            }

            // Returned as a named tuple, and GetTripallmobile reads it by name, so reordering the
            // elements would not silently swap values there.
            return (noIssuesCount, majorCount, minorCount, emptyCount);
        }

        /// <summary>
        /// The trip must exist: the lookup result is used without a null check, so an unknown
        /// tripId ends in a NullReferenceException.
        /// </summary>
        public async Task<Trip_Master> UpdateVehicleStart(Trip_StartEnd trip_StartEnd)
        {

            var existingtrip = await _truckContext.Trip_Masters.FirstOrDefaultAsync(uc => uc.trip_id == trip_StartEnd.tripId);



            existingtrip.drivertrip_start = trip_StartEnd.drivertrip_start;
            // Status is set to InProgress whatever its previous value was.
            existingtrip.trip_status = OrderStatus.InProgress;

            await _truckContext.SaveChangesAsync();
            return existingtrip;
        }

        //get without response
        public async Task<Trip_Master> GetByTripIdNormal(int tripid)
        {
            
                // Returns the tracked entity, or null when no trip has that id.
                return await _truckContext.Trip_Masters
                   .FirstOrDefaultAsync(uc => uc.trip_id == tripid);
        }


        /// <summary>
        /// The trip must exist, for the same reason as in UpdateVehicleStart.
        /// </summary>
        public async Task<Trip_Master> UpdateVehicleEnd(Trip_Enddate trip_Enddate)

        {

            var existingtrip = await _truckContext.Trip_Masters.FirstOrDefaultAsync(uc => uc.trip_id == trip_Enddate.tripId);



            existingtrip.drivertrip_end = trip_Enddate.drivertrip_end;
            // After this call the dashboard counts the trip as completed only if drivertrip_start
            // was also set earlier.
            existingtrip.trip_status = OrderStatus.Completed;
            existingtrip.drivertripends_terms=true;
            await _truckContext.SaveChangesAsync();
            return existingtrip;
        }

        /// <summary>
        /// Uses the same highest-id reference scheme as trips: a highest service_id of 7 gives
        /// "SE0-8", and an empty table gives "SE0-1".
        /// </summary>
        public async Task<Service_OpManager> CreateServiceManager(ServiceManager_Creation serviceManager_Creation)
        {
            var lastService = await _truckContext.Service_OpManagers
         .OrderByDescending(t => t.service_id)
         .FirstOrDefaultAsync();

            string newserviceRefId = lastService == null ? "SE0-1" : $"SE0-{lastService.service_id + 1}";
            var createservice = new Service_OpManager
            {
                service_refid = newserviceRefId,
                carai_userid = serviceManager_Creation.carai_userid,
                Servicemanager_name = serviceManager_Creation.Servicemanager_name,
                Servicemanager_email = serviceManager_Creation.Servicemanager_email,
                Servicemanager_phone = serviceManager_Creation.Servicemanager_phone,
                company_name = serviceManager_Creation.company_name,
                company_address1 = serviceManager_Creation.company_address1,
                company_address2 = serviceManager_Creation.company_address2,
                company_city = serviceManager_Creation.company_city,
                company_state = serviceManager_Creation.company_state,
                company_zipcode = serviceManager_Creation.company_zipcode,
                created_by = serviceManager_Creation.created_by,
                created_at = DateTime.UtcNow

            };

            _truckContext.Service_OpManagers.Add(createservice);

            await _truckContext.SaveChangesAsync();
            return createservice;
        }

        /// <summary>
        /// The row must exist, since it is used without a null check. Every editable field is
        /// copied from the request, so a null in the request clears the stored value.
        /// service_refid, carai_userid and the created fields are left as they were.
        /// </summary>
        public async Task<Service_OpManager> UpdateserviceAsync(ServiceManager_Update manager_Update)
        {
            var existinguser = await _truckContext.Service_OpManagers.FirstOrDefaultAsync(uc => uc.service_id == manager_Update.service_id);

            existinguser.Servicemanager_name = manager_Update.Servicemanager_name;
            existinguser.Servicemanager_email = manager_Update.Servicemanager_email;
            existinguser.Servicemanager_phone = manager_Update.Servicemanager_phone;
            existinguser.company_name = manager_Update.company_name;
            existinguser.company_address1 = manager_Update.company_address1;
            existinguser.company_address2 = manager_Update.company_address2;
            existinguser.company_city = manager_Update.company_city;
            existinguser.company_state= manager_Update.company_state;
            existinguser.company_zipcode = manager_Update.company_zipcode;


            existinguser.updated_by = manager_Update.updated_by;
            existinguser.updated_at = DateTime.UtcNow;

            await _truckContext.SaveChangesAsync();
            return existinguser;
        }

        /// <summary>
        /// The user must exist. The image is optional, and when one is sent it is written to disk
        /// before any database change is saved.
        /// </summary>
        public async Task<CaraiUser_Creation> UpdateCaraiUser(Update_CaraiUser update_CaraiUser)
        {

            var existinguser = await _truckContext.CaraiUser_Creations.FirstOrDefaultAsync(uc => uc.user_id == update_CaraiUser.id);

            if (update_CaraiUser.profile_Image != null && update_CaraiUser.profile_Image.Length > 0)
            {
                // 104857600 bytes is 100 × 1024 × 1024, the 100 MB named in the error message.
                if (update_CaraiUser.profile_Image.Length > 104857600)
                {
                    throw new InvalidOperationException("File size exceeds the 100 MB limit.");
                }

                var imageExtension = UploadExtensions.Image(update_CaraiUser.profile_Image);

                string userImagePath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                // A new GUID name is used for each upload, and this method deletes no earlier
                // image file.
                string fileName = Guid.NewGuid().ToString() + imageExtension;
                string filePath = Path.Combine(userImagePath, fileName);

                // CreateDirectory does nothing if the folder already exists, so it is safe to call
                // on every upload.
                Directory.CreateDirectory(userImagePath);

                int attempt = 0;
                const int maxAttempts = 3;
                const int delayMilliseconds = 100;

                // Up to three attempts, with 100 ms between them, and only IOException is retried.
                // Worked trace: fail, wait, fail, wait, then a third failure throws. Any other
                // exception escapes at once. FileMode.Create overwrites a partial file left by an
                // earlier attempt.
                while (attempt < maxAttempts)
                {
                    try
                    {
                        await using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                        await update_CaraiUser.profile_Image.CopyToAsync(stream);
                        break;
                    }
                    catch (IOException ex)
                    {
                        if (attempt == maxAttempts - 1)
                        {
                            throw new IOException("Error saving image: " + ex.Message);
                        }
                        await Task.Delay(delayMilliseconds);
                    }
                    // Reached only after a caught failure, because a successful copy leaves the
                    // loop through break.
                    attempt++;
                }

                // Stores the relative path that GetByDriverrmal later prefixes with baseUrl.
                userImagePath = "/Images/" + fileName;
                existinguser.profile_Image = userImagePath;
            }

            // The profile fields are overwritten from the request whether or not an image was
            // sent.
            existinguser.firstname = update_CaraiUser.name;
            existinguser.email = update_CaraiUser.email;
            existinguser.address1 = update_CaraiUser.address1;

            existinguser.address2 = update_CaraiUser.address2;
            existinguser.city = update_CaraiUser.city;
            existinguser.state = update_CaraiUser.state;
            existinguser.zipcode = update_CaraiUser.zipcode;
            existinguser.phone = update_CaraiUser.phone;

            existinguser.driving_licenceno = update_CaraiUser.driving_licenceno;

            existinguser.updated_at = DateTime.UtcNow;


            existinguser.company_name = update_CaraiUser.company_name;
            existinguser.company_address = update_CaraiUser.company_address;


            await _truckContext.SaveChangesAsync();
            return existinguser;
        }

        //get without response
        public async Task<CaraiUser_Creation> GetByUserIdNormal(int userid)
        {
           
                // Returns the tracked entity, or null when no user has that id.
                return await _truckContext.CaraiUser_Creations
                   .FirstOrDefaultAsync(uc => uc.user_id == userid);
        }

        /// <summary>
        /// Finds a different user who shares the email or the phone. The user's own row is
        /// excluded, so keeping your current email does not match yourself.
        /// </summary>
        public async Task<CaraiUser_Creation> GetByEmailOrPhoneExcluding(string email, string phone, int userId)
        {
            return await _truckContext.CaraiUser_Creations
                .FirstOrDefaultAsync(u => (u.email == email || u.phone == phone) && u.user_id != userId);
        }

        /// <summary>
        /// The vehicle must exist. The image handling works like UpdateCaraiUser's: a 100 MB cap, a
        /// GUID file name, three attempts, and a stored relative path. vc_refid, carai_userid and
        /// the created fields are not touched.
        /// </summary>
        public async Task<Vehicle_CreationCarai> Updatevehicle(Vehicle_CreateCarai vehicle_CreateCarai)
        {

            var existingvehicle = await _truckContext.Vehicle_CreationCarais.FirstOrDefaultAsync(uc => uc.vc_id == vehicle_CreateCarai.vc_id);

            ///vehicle creation image addig
            if (vehicle_CreateCarai.vehicle_image != null && vehicle_CreateCarai.vehicle_image.Length > 0)
            {
                if (vehicle_CreateCarai.vehicle_image.Length > 104857600)
                {
                    throw new InvalidOperationException("File size exceeds the 100 MB limit.");
                }

                var imageExtension = UploadExtensions.Image(vehicle_CreateCarai.vehicle_image);

                string vehicleimagePath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                string fileName = Guid.NewGuid().ToString() + imageExtension;
                string filePath = Path.Combine(vehicleimagePath, fileName);

                Directory.CreateDirectory(vehicleimagePath);

                int attempt = 0;
                const int maxAttempts = 3;
                const int delayMilliseconds = 100;

                while (attempt < maxAttempts)
                {
                    try
                    {
                        await using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                        await vehicle_CreateCarai.vehicle_image.CopyToAsync(stream);
                        break;
                    }
                    catch (IOException ex)
                    {
                        if (attempt == maxAttempts - 1)
                        {
                            throw new IOException("Error saving image: " + ex.Message);
                        }
                        await Task.Delay(delayMilliseconds);
                    }
                    attempt++;
                }

                vehicleimagePath = "/Images/" + fileName;
                // Set only when a new image was written, so updates without an image keep the old
                // path.
                existingvehicle.vehicle_image = vehicleimagePath;
            }

            existingvehicle.vehicle_name = vehicle_CreateCarai.vehicle_name;
            existingvehicle.vehicle_typeid = vehicle_CreateCarai.vehicle_typeid;
            existingvehicle.vin_number = vehicle_CreateCarai.vin_number;
            existingvehicle.license_plate = vehicle_CreateCarai.license_plate;
            existingvehicle.vehicle_description = vehicle_CreateCarai.vehicle_description;
            existingvehicle.year = vehicle_CreateCarai.year;
            existingvehicle.make = vehicle_CreateCarai.make;
            existingvehicle.model = vehicle_CreateCarai.model;
            existingvehicle.trailer_number = vehicle_CreateCarai.trailer_number;

            existingvehicle.updated_at = DateTime.UtcNow;
            existingvehicle.updated_by = vehicle_CreateCarai.updated_by;





            await _truckContext.SaveChangesAsync();
            return existingvehicle;
        }
        /// <summary>
        /// Returns null unless the vehicle belongs to user_id and its vehicle_typeid matches a
        /// vehicle_types row, since the inner join needs both.
        /// </summary>
        public async Task<Vehicle_All> GetByVehicleNormal(int vc_id, int user_id)
        {
            var onevehicle = await (from vc in _truckContext.Vehicle_CreationCarais
                                    join vt in _truckContext.vehicle_types
                                        on vc.vehicle_typeid equals vt.id
                                    where vc.vc_id==vc_id && vc.carai_userid==user_id
                                    select new Vehicle_All
                                    {
                                        vc_id = vc.vc_id,
                                        vehicle_typeid = vc.vehicle_typeid,
                                        vehicle_name = vc.vehicle_name,
                                        TypeName = vt.type_name,
                                        carai_userid = vc.carai_userid,
                                        license_plate = vc.license_plate,
                                        year = vc.year,
                                        make = vc.make,
                                        model = vc.model,
                                        vc_refid = vc.vc_refid,
                                        vin_number = vc.vin_number,
                                        trailer_number = vc.trailer_number,
                                        vehicle_description = vc.vehicle_description,
                                        vehicle_image = string.IsNullOrEmpty(vc.vehicle_image) ? null : $"{baseUrl}{vc.vehicle_image}",
                                        created_at = vc.created_at,
                                        created_by = vc.created_by
                                    })
                .FirstOrDefaultAsync();

            if (onevehicle == null)
            {
                return null;
            }

            // Picks the newest inspection by this user on any trip of this vehicle. The trip's own
            // user_id is not part of the filter.
            var matchingInspection = await (from trip in _truckContext.Trip_Masters
                                            join inspection in _truckContext.Inspection_Masters
                                            on trip.trip_id equals inspection.trip_id
                                            where trip.vc_id == vc_id && inspection.user_id == user_id
                                            orderby inspection.Inspec_Id descending
                                            select new
                                            {
                                                Trip = trip,
                                                LatestInspection = inspection
                                            })
                                            .FirstOrDefaultAsync();

            // With no inspection, the vehicle comes back with an empty list and inspection_status
            // left unset.
            if (matchingInspection == null)
            {
                onevehicle.Inspections = new List<InspectionDto_Dash>();
                return onevehicle;
            }

            var inspectionCounts = InspectionCountsFromJson(matchingInspection.LatestInspection.Inspec_Id, matchingInspection.LatestInspection.inspection_refid, matchingInspection.LatestInspection.ck_json);

            onevehicle.Inspections = inspectionCounts.Values.ToList();
            // A null status maps to null here, unlike the dashboard, which turns it into an empty
            // string.
            onevehicle.inspection_status = matchingInspection.LatestInspection.inspection_status.HasValue
                ? matchingInspection.LatestInspection.inspection_status switch
                {
                    InspectionStatus.ToDo => "To Do",
                    InspectionStatus.InProgress => "In Progress",
                    InspectionStatus.Completed => "Completed",
                    _ => matchingInspection.LatestInspection.inspection_status.ToString()
                }
                : null;

            return onevehicle;
        }
        //get userid without md5 driver
        public async Task<CaraiUserServiceDetails> GetByDriverrmal(int userid)
        {
            // Returns null when no user has that id; the service manager is then never queried.
            var driverOwn = await _truckContext.CaraiUser_Creations
                .Where(uc => uc.user_id == userid)
                .FirstOrDefaultAsync();

            if (driverOwn == null)
                return null;

            // Takes the first service-manager row linked to the user by carai_userid. No ordering
            // is applied, so if several rows match, which one comes back is not fixed.
            var serviceDetails = driverOwn.user_id != null
                ? await _truckContext.Service_OpManagers
                    .Where(s => s.carai_userid == driverOwn.user_id)
                    .FirstOrDefaultAsync()
                : null;

            // user_id is echoed from the argument. white_list defaults to false when unset, and
            // Service stays null when no manager row exists.
            var result = new CaraiUserServiceDetails
            {
                user_id = userid,
                user_refid = driverOwn.user_refid,
                firstname = driverOwn.firstname,
                email = driverOwn.email,
                address1 = driverOwn.address1,
                address2 = driverOwn.address2,
                city = driverOwn.city,
                state = driverOwn.state,
                zipcode = driverOwn.zipcode,
                phone = driverOwn.phone,
                profile_Image = string.IsNullOrEmpty(driverOwn.profile_Image)
                    ? null
                    : $"{baseUrl}{driverOwn.profile_Image}",
                driving_licenceno = driverOwn.driving_licenceno,
                white_list = driverOwn.white_list ??false,
                Service = serviceDetails != null ? new ServiceManagerDetailsDTO
                {
                    service_id = serviceDetails.service_id,
                    carai_userid = serviceDetails.carai_userid,
                    Servicemanager_name = serviceDetails.Servicemanager_name,
                    Servicemanager_email = serviceDetails.Servicemanager_email,
                    Servicemanager_phone = serviceDetails.Servicemanager_phone,
                    company_name = serviceDetails.company_name,
                    company_address1 = serviceDetails.company_address1,
                    company_address2 = serviceDetails.company_address2,
                    company_city = serviceDetails.company_city,
                    company_state = serviceDetails.company_state,
                    company_zipcode = serviceDetails.company_zipcode
                } : null
            };

            return result;
        }

        /// <summary>
        /// Filters on carai_userid, the user's id, not on service_id.
        /// </summary>
        public async Task<Service_OpManager> GetByserviceid(int userid)
        {
            return await _truckContext.Service_OpManagers
               .FirstOrDefaultAsync(uc => uc.carai_userid == userid);
        }
        /// <summary>
        /// A soft delete: the row stays and only Is_deleted changes. Returns false when the id does
        /// not exist.
        /// </summary>
        public async Task<bool> DeleteUserAsync(int id)
        {

            // FindAsync checks entities already tracked by the context before querying the
            // database by primary key.
            var user = await _truckContext.CaraiUser_Creations.FindAsync(id);
            if (user == null)
            {
                return false;
            }


            user.Is_deleted = true;

            // Update marks the whole entity as modified, so every column is written back, not just
            // Is_deleted.
            _truckContext.CaraiUser_Creations.Update(user);
            await _truckContext.SaveChangesAsync();

            return true;
        }

    }
}
