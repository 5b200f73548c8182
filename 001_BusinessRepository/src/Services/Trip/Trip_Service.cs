/*
 * Handles a company's trips in that company's own database: creating a trip with its first
 * inspection, listing and paging, editing, deleting, swapping the vehicle, recording the driver's
 * start and end, reading and adding trip logs, and building a driver dashboard. Every public
 * method opens the company context through CompanyAsync and disposes it when it returns.
 * AssignAsync keeps the vehicle and driver assigned flags in step with the trip: it sets them on
 * creation, clears them when the trip ends or an unfinished trip is deleted, and moves the vehicle
 * flag when a new vehicle is given. Checklist JSON for a new inspection, and the counts read back
 * from it, come from static helpers on Trip_OwnDriver.
 */
using BusinessRepository.IServices.IData;
using BusinessRepository.IServices.ITrip_Details;
using BusinessRepository.Services.Trip_Driver;
using DataLayer.Data;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Logs;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Enum;
using DataLayer.Models.Enums;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Trip;
using DataLayer.Models.Request.User;
using DataLayer.Models.Response.Inspection;
using DataLayer.Models.Response.Trip;
using Microsoft.EntityFrameworkCore;
using System.Linq.Dynamic.Core;
using System.Reflection;

namespace BusinessRepository.Services.Trip
{
    // A company's trips (its own database), as Trip_OwnDriver does them for own drivers on the master tables.
    public class Trip_Service : ITrip_Service
    {
        /// <summary>
        /// Master context, used only to find a company's connection string and as the source passed
        /// to the inspection JSON helper.
        /// </summary>
        private readonly TruckDbContext _truckContext;
        /// <summary>
        /// Builds a per-company context from a connection string.
        /// </summary>
        private readonly IChildDbContextFactory _childDbContextFactory;
        /// <summary>
        /// Prefix added in front of stored relative image paths to give the image URLs returned to
        /// clients.
        /// </summary>
        private const string baseUrl = "https://development-truckingapp-backend.example";

        public Trip_Service(TruckDbContext truckDbContext, IChildDbContextFactory childDbContextFactory)
        {
            _truckContext = truckDbContext;
            _childDbContextFactory = childDbContextFactory;
        }

        /// <summary>
        /// The caller owns the returned context and must dispose it; every public method here does
        /// so with using var.
        /// </summary>
        private async Task<Child_dbcontext> CompanyAsync(string domainname)
        {
            var companyName = domainname + ".mom";
            var company = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            // An unknown domain throws KeyNotFoundException, so no public method returns before
            // this check passes.
            if (company == null) throw new KeyNotFoundException("Company not found");
            return _childDbContextFactory.CreateDbContext(company.connection_string);
        }

        // A vehicle and a driver taken by a trip (assigned) or given back (free).
        private static async Task AssignAsync(Child_dbcontext context, int? vc_id, int? driver_id, bool assigned)
        {
            // Either id may be null or unknown, and the matching record is then skipped.
            // UpdateNewVehicleAsync passes a null driver id so that only the vehicle moves.
            // Nothing is saved here; the caller has to call SaveChangesAsync.
            var vehicle = await context.vehicle_creations.FirstOrDefaultAsync(v => v.vc_id == vc_id);
            if (vehicle != null) vehicle.assigned_status = assigned;
            var driver = await context.user_creations.FirstOrDefaultAsync(u => u.user_id == driver_id);
            if (driver != null)
            {
                driver.assigned_status = assigned;
                // Taking a driver stamps today's local date, and freeing the driver clears it.
                driver.assigned_date = assigned ? DateOnly.FromDateTime(DateTime.Now) : null;
            }
        }

        /// <summary>
        /// Statuses without a listed text fall back to the enum name, and null stays null.
        /// </summary>
        private static string TripStatusText(OrderStatus? status) => status switch
        {
            OrderStatus.Initiated => "Initiated",
            OrderStatus.InProgress => "In Progress",
            OrderStatus.Completed => "Completed",
            OrderStatus.Breakdown => "Breakdown",
            _ => status?.ToString()
        };

        /// <summary>
        /// Unlike TripStatusText, a status without a listed text gives null, and so does null.
        /// </summary>
        private static string InspectionStatusText(InspectionStatus? status) => status switch
        {
            InspectionStatus.ToDo => "To Do",
            InspectionStatus.InProgress => "In Progress",
            InspectionStatus.Completed => "Completed",
            _ => null
        };

        /// <summary>
        /// Three saves are needed, in this order. The trip is saved so its generated trip_id can go
        /// on the inspection. The inspection is saved so its Inspec_Id can be written back on the
        /// trip. The last save stores that link together with the assigned flags.
        /// </summary>
        public async Task<Trip_Creation> CreateTrip(TripCreate_Request tripCreate_Request, string domainname)
        {
            using var context = await CompanyAsync(domainname);
            var lasttrip = await context.Trip_Creations.OrderByDescending(t => t.trip_id).FirstOrDefaultAsync();

            // The reference number is one more than the highest existing trip_id. If the last trip
            // is 17, the new trip gets TR0-18. An empty table gives TR0-1.
            string newtripRefId = lasttrip == null ? "TR0-1" : $"TR0-{lasttrip.trip_id + 1}";
            var createtrip = new Trip_Creation
            {
                trip_name = tripCreate_Request.trip_name,
                trip_refid = newtripRefId,
                trip_description = tripCreate_Request.trip_description,
                trip_start = tripCreate_Request.trip_start,
                trip_end = tripCreate_Request.trip_end,
                vc_id = tripCreate_Request.vc_id,
                driver_id = tripCreate_Request.driver_id,
                created_by = tripCreate_Request.created_by,
                created_at = DateTime.UtcNow,
                inspection_status = InspectionStatus.ToDo,
                order_status = OrderStatus.Initiated,
                breakdown_status = false,
            };
            context.Trip_Creations.Add(createtrip);
            await context.SaveChangesAsync();

            var lastinspection = await context.Inspection_Creations.OrderByDescending(t => t.Inspec_Id).FirstOrDefaultAsync();

            // Inspection references follow the same rule: with a highest Inspec_Id of 9 the new
            // one is INS-10, and an empty table gives INS-1.
            string newinspecRefId = lastinspection == null ? "INS-1" : $"INS-{lastinspection.Inspec_Id + 1}";
            var inspection = new Inspection_Creation
            {
                inspection_refid = newinspecRefId,
                inspection_date = DateTime.UtcNow,
                vc_id = tripCreate_Request.vc_id,
                user_id = tripCreate_Request.driver_id,
                inspection_status = InspectionStatus.ToDo,
                vehicleonroad_status = VehicleOnroadStatus.NoIssues,
                trip_id = createtrip.trip_id,
                ck_json = await Trip_OwnDriver.InspectionJsonFromTemplates(_truckContext)
            };
            context.Inspection_Creations.Add(inspection);
            await context.SaveChangesAsync();

            // The trip keeps its own inspection id, and the vehicle and driver named in the
            // request become assigned.
            createtrip.inspectionid = inspection.Inspec_Id;
            await AssignAsync(context, createtrip.vc_id, createtrip.driver_id, true);
            await context.SaveChangesAsync();
            return createtrip;
        }

        // The trips with their vehicle's and driver's names.
        private static IQueryable<Get_Tripall> TripRows(Child_dbcontext context) =>
            from trip in context.Trip_Creations
            join vehicle in context.vehicle_creations on trip.vc_id equals (int?)vehicle.vc_id into vehicles
            from vehicle in vehicles.DefaultIfEmpty()
            join driver in context.user_creations on trip.driver_id equals (int?)driver.user_id into drivers
            from driver in drivers.DefaultIfEmpty()
            select new Get_Tripall
            {
                // Both joins are left joins through DefaultIfEmpty, so a trip with no vehicle or
                // no driver still appears, with a null vehicle_name or driver_name. vc_id and
                // user_id are cast to int? so they compare with the trip's nullable keys.
                trip_id = trip.trip_id,
                trip_refid = trip.trip_refid,
                trip_name = trip.trip_name,
                trip_description = trip.trip_description,
                trip_start = trip.trip_start,
                trip_end = trip.trip_end,
                order_status = trip.order_status,
                inspection_status = trip.inspection_status,
                vc_id = trip.vc_id,
                vehicle_name = vehicle.vehicle_name,
                driver_id = trip.driver_id,
                driver_name = driver.firstname,
            };

        /// <summary>
        /// Every trip, unfiltered and unpaged.
        /// </summary>
        public async Task<IEnumerable<Get_Tripall>> GetTripall(string domainname)
        {
            using var context = await CompanyAsync(domainname);
            return await TripRows(context).ToListAsync();
        }

        public async Task<(List<Get_Tripall> Get_Tripall, int TotalRecords)> GetTripAsync(CompanyRequest queryParameters, string domainname)
        {
            using var context = await CompanyAsync(domainname);
            var query = TripRows(context);

            if (!string.IsNullOrWhiteSpace(queryParameters.SearchTerm))
            {
                // The raw, untrimmed term is used. A trip matches if its reference, name, vehicle
                // name or driver name contains it.
                query = query.Where(t => t.trip_refid.Contains(queryParameters.SearchTerm) ||
                                         t.trip_name.Contains(queryParameters.SearchTerm) ||
                                         t.vehicle_name.Contains(queryParameters.SearchTerm) ||
                                         t.driver_name.Contains(queryParameters.SearchTerm));
            }

            // SortBy is matched to a Get_Tripall property ignoring case, and that property's
            // declared name is given to the string OrderBy of System.Linq.Dynamic.Core. So
            // "TRIP_NAME" sorts by trip_name, and a missing or unknown name falls back to the
            // highest trip_id first.
            var sortProperty = typeof(Get_Tripall).GetProperty(queryParameters.SortBy?.Trim() ?? "",
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            query = sortProperty == null
                ? query.OrderByDescending(t => t.trip_id)
                : query.OrderBy($"{sortProperty.Name} {(queryParameters.SortDescending ? "descending" : "ascending")}");

            // Counted before paging. PageNumber is 1-based, so page 2 with size 25 skips 25 rows.
            var totalCount = await query.CountAsync();
            var trips = await query.Skip((queryParameters.PageNumber - 1) * queryParameters.PageSize)
                                   .Take(queryParameters.PageSize)
                                   .ToListAsync();
            return (trips, totalCount);
        }

        /// <summary>
        /// Returns null for an unknown trip. Otherwise the vehicle, the driver (id and first name
        /// only) and the trip's newest inspection are each read by their own query, and any of them
        /// may be null.
        /// </summary>
        public async Task<TripResponseDto> GetTripById(int id, string domainname)
        {
            using var context = await CompanyAsync(domainname);
            var trip = await context.Trip_Creations.FirstOrDefaultAsync(t => t.trip_id == id);
            if (trip == null) return null;

            return new TripResponseDto
            {
                Trip = trip,
                Vehicle = await context.vehicle_creations.FirstOrDefaultAsync(v => v.vc_id == trip.vc_id),
                Driver = await context.user_creations.Where(u => u.user_id == trip.driver_id)
                    .Select(u => new Get_Users { user_id = u.user_id, first_name = u.firstname }).FirstOrDefaultAsync(),
                Inspection = await context.Inspection_Creations.Where(i => i.trip_id == id)
                    .OrderByDescending(i => i.Inspec_Id).FirstOrDefaultAsync(),
            };
        }

        /// <summary>
        /// Only the name, description, planned start and end, and the modification fields change;
        /// the vehicle, driver and statuses stay as they are. An unknown trip gives null.
        /// </summary>
        public async Task<Trip_Creation> UpdateTripAsync(Trip_UpdateRequest trip_Update, string domainname)
        {
            using var context = await CompanyAsync(domainname);
            var existingtrip = await context.Trip_Creations.FirstOrDefaultAsync(t => t.trip_id == trip_Update.trip_id);
            if (existingtrip == null) return null;

            existingtrip.trip_name = trip_Update.trip_name;
            existingtrip.trip_description = trip_Update.trip_description;
            existingtrip.trip_start = trip_Update.trip_start;
            existingtrip.trip_end = trip_Update.trip_end;
            existingtrip.modified_by = trip_Update.modified_by;
            existingtrip.last_modified_date = DateTime.UtcNow;
            await context.SaveChangesAsync();
            return existingtrip;
        }

        //get without response
        public async Task<Trip_Creation> GetByTripIdNormal(int tripid, string domainname)
        {
            // Returns the stored entity as it is, or null.
            using var context = await CompanyAsync(domainname);
            return await context.Trip_Creations.FirstOrDefaultAsync(t => t.trip_id == tripid);
        }

        // A trip goes with its inspections; a trip not yet ended gives its vehicle and driver back.
        public async Task<bool> DeleteTripAsync(int id, string domainname)
        {
            using var context = await CompanyAsync(domainname);
            // The inspections are loaded with the trip so they can be removed in the same save as
            // the trip itself.
            var trip = await context.Trip_Creations.Include(t => t.Inspection_Creations).FirstOrDefaultAsync(t => t.trip_id == id);
            if (trip == null) return false;

            // A completed trip has already freed its vehicle and driver in UpdateVehicleEnd, so
            // only an unfinished trip releases them here.
            if (trip.order_status != OrderStatus.Completed) await AssignAsync(context, trip.vc_id, trip.driver_id, false);
            context.Inspection_Creations.RemoveRange(trip.Inspection_Creations);
            context.Trip_Creations.Remove(trip);
            await context.SaveChangesAsync();
            return true;
        }

        public async Task<Trip_Creation> UpdateNewVehicleAsync(Assign_NewVehicle assign_NewVehicle, string domainname)
        {
            using var context = await CompanyAsync(domainname);
            var existingtrip = await context.Trip_Creations.FirstOrDefaultAsync(t => t.trip_id == assign_NewVehicle.trip_id);
            if (existingtrip == null) return null;

            // The old vehicle is freed before the new one is taken, and the driver's flags are
            // left alone. If the new vc_id equals the old one, the second call sets the flag back
            // to assigned.
            await AssignAsync(context, existingtrip.vc_id, null, false);
            await AssignAsync(context, assign_NewVehicle.vc_id, null, true);
            existingtrip.vc_id = assign_NewVehicle.vc_id;
            await context.SaveChangesAsync();
            return existingtrip;
        }

        public async Task<TripDriverResponseDto> Getdriverdashboard(int id, string domainname)
        {
            using var context = await CompanyAsync(domainname);
            // Among trips driven by this driver, this takes the row whose inspection by the same
            // driver has the highest Inspec_Id. The inner join on inspections leaves out trips
            // without one, while the vehicle join is a left join.
            var onetrip = await (from trip in context.Trip_Creations
                                 join inspection in context.Inspection_Creations
                                 on (int?)trip.trip_id equals inspection.trip_id
                                 join vehicle in context.vehicle_creations on trip.vc_id equals (int?)vehicle.vc_id into vehicles
                                 from vehicle in vehicles.DefaultIfEmpty()
                                 where trip.driver_id == id && inspection.user_id == id
                                 orderby inspection.Inspec_Id descending
                                 select new { Trip = trip, Vehicle = vehicle, LatestInspection = inspection })
                          .FirstOrDefaultAsync();

            // With no such trip, the response still carries empty counts, an empty inspection list
            // and an empty ck_json, and TripDetails stays unset.
            if (onetrip == null)
            {
                return new TripDriverResponseDto
                {
                    DailyTripCount = new DailyTripCountDto(),
                    InspectionCounts = new List<InspectionDto_Dash>(),
                    ck_json = string.Empty
                };
            }
            // A trip counts as completed only when it has both driver start and end times and
            // Completed status. The incomplete count takes the trips of this driver that miss any
            // of those three.
            var completedcount = await context.Trip_Creations.CountAsync(t => t.driver_id == id && t.drivertrip_start.HasValue && t.drivertrip_end.HasValue && t.order_status == OrderStatus.Completed);
            var incompletecount = await context.Trip_Creations.CountAsync(t => t.driver_id == id &&
                (!t.drivertrip_start.HasValue || !t.drivertrip_end.HasValue || t.order_status != OrderStatus.Completed));

            return new TripDriverResponseDto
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
                    trip_status = TripStatusText(onetrip.Trip.order_status),
                    breakdown_status = onetrip.Trip.breakdown_status,
                    continue_trip = onetrip.Trip.continue_trip
                },
                Vehicle = new Get_VehicleDash
                {
                    vehicle_name = onetrip.Vehicle?.vehicle_name,
                    vehicle_image = string.IsNullOrEmpty(onetrip.Vehicle?.vehicle_image) ? null : $"{baseUrl}{onetrip.Vehicle.vehicle_image}",
                },
                DailyTripCount = new DailyTripCountDto { CompletedCount = completedcount, IncompleteCount = incompletecount },
                inspection_status = InspectionStatusText(onetrip.LatestInspection.inspection_status),
                InspectionCounts = Trip_OwnDriver.InspectionCountsFromJson(onetrip.LatestInspection.Inspec_Id,
                    onetrip.LatestInspection.inspection_refid, onetrip.LatestInspection.ck_json).Values.ToList()
            };
        }

        public async Task<(IEnumerable<Getall_Mobile>, int TotalRecords)> GetTripallmobile(int userid, string domainname)
        {
            using var context = await CompanyAsync(domainname);
            // The inner join on vehicles leaves out trips without a vehicle. The newest inspection
            // per trip is chosen inside the query through the trip's navigation, and it may be
            // null.
            var trips = await context.Trip_Creations
                .Where(trip => trip.driver_id == userid)
                .Join(context.vehicle_creations, trip => trip.vc_id, vehicle => (int?)vehicle.vc_id, (trip, vehicle) => new
                {
                    trip,
                    vehicle,
                    LatestInspection = trip.Inspection_Creations.OrderByDescending(i => i.Inspec_Id).FirstOrDefault()
                })
                .ToListAsync();

            // Texts and checklist counts are built in memory after ToListAsync, so the helper runs
            // as plain C# on each loaded row.
            var result = trips.Select(x =>
            {
                // A trip with no inspection passes a null ck_json to the count helper.
                var counts = Trip_OwnDriver.CalculateCountsFromJson(x.LatestInspection?.ck_json);
                return new Getall_Mobile
                {
                    trip_id = x.trip.trip_id,
                    trip_refid = x.trip.trip_refid,
                    trip_name = x.trip.trip_name,
                    trip_start = x.trip.trip_start,
                    trip_end = x.trip.trip_end,
                    drivertrip_start = x.trip.drivertrip_start,
                    drivertrip_end = x.trip.drivertrip_end,
                    trip_status = TripStatusText(x.trip.order_status),
                    breakdown_status = x.trip.breakdown_status,
                    Vehicle = new VehicleDetails
                    {
                        vc_id = x.vehicle.vc_id,
                        vehicle_name = x.vehicle.vehicle_name,
                        vehicle_image = string.IsNullOrEmpty(x.vehicle.vehicle_image) ? null : $"{baseUrl}{x.vehicle.vehicle_image}"
                    },
                    Insp_refid = x.LatestInspection?.inspection_refid,
                    inspection_status = InspectionStatusText(x.LatestInspection?.inspection_status),
                    status = x.LatestInspection?.vehicleonroad_status switch
                    {
                        VehicleOnroadStatus.NoIssues => "No Issues",
                        VehicleOnroadStatus.Major => "Major",
                        VehicleOnroadStatus.Minor => "Minor",
                        _ => null
                    },
                    NoIssuesCount = counts.NoIssuesCount,
                    MajorCount = counts.MajorCount,
                    MinorCount = counts.MinorCount,
                    EmptyCount = counts.EmptyCount,
                };
            }).ToList();
            // No paging here; the total is simply the length of the list.
            return (result, result.Count);
        }

        public async Task<Trip_Creation> UpdateVehicleStart(Trip_StartEnd trip_StartEnd, string domainname)
        {
            using var context = await CompanyAsync(domainname);
            var existingtrip = await context.Trip_Creations.FirstOrDefaultAsync(t => t.trip_id == trip_StartEnd.tripId);
            if (existingtrip == null) return null;

            // Starting only records the driver's start time and sets InProgress; the vehicle and
            // driver stay assigned.
            existingtrip.drivertrip_start = trip_StartEnd.drivertrip_start;
            existingtrip.order_status = OrderStatus.InProgress;
            await context.SaveChangesAsync();
            return existingtrip;
        }

        // The trip ends; its vehicle and driver are free for the next one.
        public async Task<Trip_Creation> UpdateVehicleEnd(Trip_Enddate trip_Enddate, string domainname)
        {
            using var context = await CompanyAsync(domainname);
            var existingtrip = await context.Trip_Creations.FirstOrDefaultAsync(t => t.trip_id == trip_Enddate.tripId);
            if (existingtrip == null) return null;

            // Ending records the driver's end time, marks the trip Completed and sets the
            // end-terms flag. AssignAsync then frees the vehicle and driver before the single
            // save.
            existingtrip.drivertrip_end = trip_Enddate.drivertrip_end;
            existingtrip.order_status = OrderStatus.Completed;
            existingtrip.drivertripends_terms = true;
            await AssignAsync(context, existingtrip.vc_id, existingtrip.driver_id, false);
            await context.SaveChangesAsync();
            return existingtrip;
        }

        public async Task<List<Trip_Logs>> GetByTriplogID(int tripid, string domainname)
        {
            using var context = await CompanyAsync(domainname);
            // Logs come back oldest first, ordered by their id.
            return await context.Trip_Logs.Where(log => log.trip_id == tripid).OrderBy(log => log.triplogs_Id).ToListAsync();
        }

        // A trip interrupted by a breakdown goes on: it is marked continued and in progress, and its log says so.
        public async Task<Trip_Logs> continuetrip(int tripid, string domainname)
        {
            using var context = await CompanyAsync(domainname);
            var existingtrip = await context.Trip_Creations.FirstOrDefaultAsync(t => t.trip_id == tripid);
            if (existingtrip == null) return null;

            // No check is made on the current status; any existing trip is marked continued and
            // InProgress.
            existingtrip.continue_trip = true;
            existingtrip.order_status = OrderStatus.InProgress;
            // The log has no reference id. Its description and created_at both use the current UTC
            // time.
            var log = new Trip_Logs
            {
                trip_id = tripid,
                label = "Trip continued",
                description = $"Trip continued at {DateTime.UtcNow:MM-dd-yyyy hh:mm tt}",
                icons = Icons.start,
                is_Completed = true,
                created_at = DateTime.UtcNow
            };
            context.Trip_Logs.Add(log);
            await context.SaveChangesAsync();
            return log;
        }
    }
}
