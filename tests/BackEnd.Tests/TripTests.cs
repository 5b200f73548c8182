/*
 * Checks the trip service against company databases that the shared BackEndFixture creates. Each
 * test uses its own company domain, so counts and "Single()" lookups see only that test's rows.
 * TwoTripsAsync seeds the shared checklist template once, then the vehicles, drivers and two trips
 * that every test builds on. The tests then read those trips back through the checklist, repair,
 * truck and user services. They check what each service shows after a trip is created, started,
 * broken down, continued, ended, moved to another vehicle or deleted. Services are resolved from
 * the fixture at each use with _fx.Get.
 */
using BusinessRepository.IServices.IChecklist;
using BusinessRepository.IServices.IRepair;
using BusinessRepository.IServices.ITrip_Details;
using BusinessRepository.IServices.ITruck_Details;
using BusinessRepository.IServices.IUserManagement;
using DataLayer;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Enum;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Checklist;
using DataLayer.Models.Request.Checklist;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Repair;
using DataLayer.Models.Request.Trip;
using DataLayer.Models.Request.Truck;
using DataLayer.Models.Request.User;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    // A company's trips (ITrip_Service) and what the checklists, repairs, vehicles and users read of them.
    public class TripTests : IClassFixture<BackEndFixture>
    {
        /// <summary>
        /// One fixture instance serves every test in the class through IClassFixture, so the master
        /// data it holds is seen by all of them; that is why each test picks a distinct domain.
        /// </summary>
        private readonly BackEndFixture _fx;
        public TripTests(BackEndFixture fx) => _fx = fx;

        // A company with three vehicles, two drivers, the checklist templates (one checklist, two questions) and two trips:
        // vehicle 0 with driver 0, vehicle 1 with driver 1.
        private async Task<(int[] vehicles, int[] drivers, Trip_Creation[] trips)> TwoTripsAsync(string domain)
        {
            // Creates the company the domain names; service calls with a domain that was never
            // added throw KeyNotFoundException, as the first test checks.
            await _fx.AddCompanyAsync(domain);
            var master = _fx.Get<TruckDbContext>();
            // The templates sit in the master context shared by every test here, so they are
            // seeded only while the table is empty; later tests reuse the same one checklist with
            // two questions, which the "Single()", "-1 -1" and EmptyCount 2 assertions depend on.
            if (!await master.ck_masters.AnyAsync())
            {
                master.ck_masters.Add(new ck_master
                {
                    ck_title = "Brakes",
                    items = new List<ck_items> { new ck_items { ck_item_name = "Pads", subitem = new List<ck_subitems> {
                        new ck_subitems { ck_subitem_name = "Front" }, new ck_subitems { ck_subitem_name = "Rear" } } } },
                });
                await master.SaveChangesAsync();
            }
            var vehicles = new List<int>();
            // Three vehicles are created; the first two get trips and the third stays free, which
            // is why tests expect it as the one vehicle offered for a new trip and an
            // assigned/unassigned count of (2, 1).
            foreach (var name in new[] { "Alpha", "Bravo", "Charlie" })
                vehicles.Add((await _fx.Get<ITruck_Service>().CreateTruck(new CreateTruck_Details_Request { vehicle_name = name, status = Status.Active }, domain)).vc_id);
            var drivers = new List<int>();
            // Email and phone include the domain so the drivers created by different tests in this
            // class differ from each other.
            foreach (var name in new[] { "Dana", "Eli" })
                drivers.Add((await _fx.Get<IUser_Management>().CreatedriverAsync(new User_Response
                { firstname = name, email = $"{name}.{domain}@trip.test", phone = name + domain, status = Status.Active }, domain)).user_id);
            var trips = new List<Trip_Creation>();
            // Trip i pairs vehicles[i] with drivers[i], so index 0 and index 1 line up across the
            // three returned arrays.
            for (var i = 0; i < 2; i++)
                trips.Add(await _fx.Get<ITrip_Service>().CreateTrip(new TripCreate_Request
                { trip_name = "Run " + i, trip_description = "to the port", vc_id = vehicles[i], driver_id = drivers[i], created_by = 1 }, domain));
            return (vehicles.ToArray(), drivers.ToArray(), trips.ToArray());
        }

        [Fact]
        public async Task Creates_trips_with_inspections_that_checklists_repairs_vehicles_and_users_find()
        {
            var (vehicles, drivers, trips) = await TwoTripsAsync("tripnew");
            // A trip's reference is "TR0-" followed by its database id; both trips are compared at
            // once as a tuple.
            Assert.Equal(($"TR0-{trips[0].trip_id}", $"TR0-{trips[1].trip_id}"), (trips[0].trip_refid, trips[1].trip_refid));
            Assert.Equal((OrderStatus.Initiated, InspectionStatus.ToDo), (trips[0].order_status, trips[0].inspection_status));

            var checklist = _fx.Get<IChecklist_Service>();
            // Each trip gets its own inspection, referenced as "INS-" plus the trip's
            // inspectionid, and the inspection carries the same driver, vehicle and trip id as the
            // trip.
            var inspection = await checklist.Check_Insp_ID($"INS-{trips[0].inspectionid}", "tripnew");
            Assert.Equal((trips[0].inspectionid, drivers[0], vehicles[0], (int?)trips[0].trip_id, InspectionStatus.ToDo),
                ((int?)inspection.Inspec_Id, inspection.user_id, inspection.vc_id, inspection.trip_id, inspection.inspection_status.Value));
            // ck_json holds the template copied into the inspection: one checklist whose one item
            // has two subitems, both with answer "-1", the value later counted as an empty answer.
            var brakes = JObject.Parse(inspection.ck_json)["inspection"].Single();
            Assert.Equal(("Brakes", "-1 -1"), ((string)brakes["ck_title"], string.Join(" ", brakes["items"].Single()["subitem"].Select(s => (string)s["answer"]))));
            // Starting the checklist also writes the given username onto the trip as modified_by,
            // which the next lines read back through GetByTripIdNormal.
            var started = await checklist.Insert_StartChecklist(new Inspection_Start
            { insp_refid = inspection.inspection_refid, trip_refid = trips[0].trip_refid, insp_check_id = 4, insp_check_name = "Pre-trip", username = "Dana" }, "tripnew");
            Assert.Equal((inspection.Inspec_Id, "Pre-trip"), (started.Inspec_Id, started.insp_check_name));
            Assert.Equal("Dana", (await _fx.Get<ITrip_Service>().GetByTripIdNormal(trips[0].trip_id, "tripnew")).modified_by);
            // Both inspections are listed, and listed[0] being trip 1 shows the default order puts
            // the newest first.
            var (listed, total) = await checklist.GetAllInspectionNew(new QueryParameters { PageNumber = 1, PageSize = 10 }, "tripnew");
            Assert.Equal(2, total);
            Assert.Equal((trips[1].trip_refid, "Bravo", "Eli"), (listed[0].Trip_Id, listed[0].Vehicle.vehicle_name, listed[0].Driver));

            var repairs = _fx.Get<IRepair_service>();
            // A breakdown repair on trip 1 resolves to that trip's vehicle and driver, and the
            // trip's inspection is found through the repair service as well.
            await repairs.CreateRepair(new Repair_Create { breakdown = true, tripid = trips[1].trip_id, fcmDevice = new() }, "tripnew");
            var breakdown = await repairs.Getbreakdown(trips[1].trip_id, "tripnew");
            Assert.Equal((vehicles[1], drivers[1]), (breakdown.vehicleid, breakdown.driverid));
            Assert.Equal(trips[1].inspectionid, (await repairs.GetInspectionByTripIdAsync(trips[1].trip_id, "tripnew")).Single().inspectionId);

            var trucks = _fx.Get<ITruck_Service>();
            // Only vehicle 2 has no trip, so it is the single vehicle offered for a new trip; the
            // truck counts are 2 assigned and 1 unassigned, with both drivers assigned.
            Assert.Equal(vehicles[2], (await trucks.Getvehicletrip("tripnew")).Single().vc_id);
            Assert.Equal((2, 1), await trucks.CountAssignedAndUnassignedStatusAsync("tripnew"));
            Assert.Equal(2, (await trucks.dashboardCountAssignedAndUnassignedStatusAsync("tripnew")).driverassigned);
            // Both drivers are on trips, so none is returned by Get_Users_Request.
            Assert.Empty(await _fx.Get<IUser_Management>().Get_Users_Request("tripnew"));

            var trip = _fx.Get<ITrip_Service>();
            // Vehicle id 999 does not exist, so saving the trip fails in the database with
            // DbUpdateException; an unknown domain fails earlier with KeyNotFoundException.
            await Assert.ThrowsAsync<DbUpdateException>(() => trip.CreateTrip(new TripCreate_Request { vc_id = 999, driver_id = drivers[0] }, "tripnew"));
            await Assert.ThrowsAsync<KeyNotFoundException>(() => trip.CreateTrip(new TripCreate_Request { vc_id = vehicles[2], driver_id = drivers[0] }, "nobody"));
            // Neither failed call leaves a trip behind; the company still has exactly two.
            Assert.Equal(2, (await trip.GetTripall("tripnew")).Count());
        }

        [Fact]
        public async Task Lists_pages_reads_updates_moves_and_deletes_trips()
        {
            var (vehicles, drivers, trips) = await TwoTripsAsync("triplist");
            var service = _fx.Get<ITrip_Service>();
            // Sorted by trip_id here so the check does not depend on GetTripall's own order;
            // vehicle and driver names come joined onto each trip.
            var all = (await service.GetTripall("triplist")).OrderBy(t => t.trip_id).ToList();
            Assert.Equal(new[] { ("Run 0", "Alpha", "Dana"), ("Run 1", "Bravo", "Eli") }, all.Select(t => (t.trip_name, t.vehicle_name, t.driver_name)));

            // The search term matches trip 1's driver name, so one trip is found and the total is
            // 1.
            var (found, total) = await service.GetTripAsync(new CompanyRequest { SearchTerm = "Eli", PageNumber = 1, PageSize = 10 }, "triplist");
            Assert.Equal((1, trips[1].trip_id), (total, found.Single().trip_id));
            // Sorted by vehicle name descending with one row per page, page 2 holds the second
            // row, Alpha; the second tuple value is the row count, 2, not a page count.
            var (page, pages) = await service.GetTripAsync(new CompanyRequest { SortBy = "vehicle_name", SortDescending = true, PageNumber = 2, PageSize = 1 }, "triplist");
            Assert.Equal((2, "Alpha"), (pages, page.Single().vehicle_name));
            // Without a sort the newest trip comes first.
            var (newest, _) = await service.GetTripAsync(new CompanyRequest { PageNumber = 1, PageSize = 1 }, "triplist");
            Assert.Equal(trips[1].trip_id, newest.Single().trip_id);

            // GetTripById returns the trip with its vehicle, driver and inspection, and null
            // rather than an exception for an unknown id.
            var one = await service.GetTripById(trips[0].trip_id, "triplist");
            Assert.Equal(("Run 0", "Alpha", "Dana", $"INS-{trips[0].inspectionid}"), (one.Trip.trip_name, one.Vehicle.vehicle_name, one.Driver.first_name, one.Inspection.inspection_refid));
            Assert.Null(await service.GetTripById(999, "triplist"));

            // After the update the stored name, description, start and modified_by all match the
            // request.
            var updated = await service.UpdateTripAsync(new Trip_UpdateRequest { trip_id = trips[0].trip_id, trip_name = "Night run", trip_description = "to the depot", trip_start = new DateTime(2026, 5, 1), modified_by = "Fay" }, "triplist");
            var stored = await _fx.Get<ITrip_Service>().GetByTripIdNormal(trips[0].trip_id, "triplist");
            Assert.Equal(("Night run", "to the depot", new DateTime(2026, 5, 1), "Fay"), (stored.trip_name, stored.trip_description, stored.trip_start, stored.modified_by));
            Assert.Null(await service.GetByTripIdNormal(999, "triplist"));

            // Moving trip 0 to vehicle 2 frees vehicle 0, which becomes the only vehicle offered
            // for a new trip.
            var moved = await _fx.Get<ITrip_Service>().UpdateNewVehicleAsync(new Assign_NewVehicle { trip_id = trips[0].trip_id, vc_id = vehicles[2] }, "triplist");
            Assert.Equal(vehicles[2], moved.vc_id);
            Assert.Equal(vehicles[0], (await _fx.Get<ITruck_Service>().Getvehicletrip("triplist")).Single().vc_id);

            // Deleting trip 1 removes its inspection too and frees driver 1 and vehicle 1; an
            // unknown id returns false instead of throwing.
            Assert.True(await _fx.Get<ITrip_Service>().DeleteTripAsync(trips[1].trip_id, "triplist"));
            Assert.Null(await _fx.Get<ITrip_Service>().GetByTripIdNormal(trips[1].trip_id, "triplist"));
            Assert.Null(await _fx.Get<IChecklist_Service>().Check_Insp_ID($"INS-{trips[1].inspectionid}", "triplist"));
            Assert.Equal(drivers[1], (await _fx.Get<IUser_Management>().Get_Users_Request("triplist")).Single().user_id);
            Assert.Equal(new[] { vehicles[0], vehicles[1] }, (await _fx.Get<ITruck_Service>().Getvehicletrip("triplist")).Select(v => v.vc_id).OrderBy(i => i));
            Assert.False(await _fx.Get<ITrip_Service>().DeleteTripAsync(999, "triplist"));
        }

        [Fact]
        public async Task A_driver_starts_breaks_down_continues_and_ends_a_trip_and_sees_it_on_the_phone()
        {
            var (vehicles, drivers, trips) = await TwoTripsAsync("tripdrive");
            var service = _fx.Get<ITrip_Service>();
            var id = trips[0].trip_id;
            var start = new DateTime(2026, 3, 1, 8, 0, 0);
            // Starting a trip sets it InProgress and stores the driver's start time.
            var running = await service.UpdateVehicleStart(new Trip_StartEnd { tripId = id, drivertrip_start = start }, "tripdrive");
            Assert.Equal((OrderStatus.InProgress, start), (running.order_status, running.drivertrip_start));

            // A breakdown adds a "Breakdown" log entry. Continuing the trip adds a completed "Trip
            // continued" entry, keeps the trip InProgress and sets both breakdown_status and
            // continue_trip.
            await _fx.Get<IRepair_service>().Add_Breakdown(new Breakdown_Create { trip_id = id, reason_Comments = "Flat tyre" }, "tripdrive");
            var log = await _fx.Get<ITrip_Service>().continuetrip(id, "tripdrive");
            Assert.Equal(("Trip continued", true), (log.label, log.is_Completed));
            var continued = await _fx.Get<ITrip_Service>().GetByTripIdNormal(id, "tripdrive");
            Assert.Equal((true, true, OrderStatus.InProgress), (continued.breakdown_status, continued.continue_trip, continued.order_status));
            Assert.Equal(new[] { "Breakdown", "Trip continued" }, (await _fx.Get<ITrip_Service>().GetByTriplogID(id, "tripdrive")).Select(l => l.label));
            // continuetrip returns null for a trip that does not exist.
            Assert.Null(await _fx.Get<ITrip_Service>().continuetrip(999, "tripdrive"));

            // The phone list for driver 0 holds only trip 0. Statuses come as display text ("In
            // Progress", "To Do"), and EmptyCount 2 is the two unanswered template questions.
            var (rows, count) = await _fx.Get<ITrip_Service>().GetTripallmobile(drivers[0], "tripdrive");
            var row = rows.Single();
            Assert.Equal((1, "In Progress", "Alpha", $"INS-{trips[0].inspectionid}", "To Do", 2), (count, row.trip_status, row.Vehicle.vehicle_name, row.Insp_refid, row.inspection_status, row.EmptyCount));
            // Driver 0's dashboard shows the running trip with its breakdown and continue flags
            // and one incomplete, no completed trip. Its single checklist has two empty answers,
            // so it is not complete.
            var dash = await _fx.Get<ITrip_Service>().Getdriverdashboard(drivers[0], "tripdrive");
            Assert.Equal(("Run 0", "In Progress", true, true), (dash.TripDetails.trip_name, dash.TripDetails.trip_status, dash.TripDetails.breakdown_status, dash.TripDetails.continue_trip));
            Assert.Equal(("Alpha", "To Do", 0, 1), (dash.Vehicle.vehicle_name, dash.inspection_status, dash.DailyTripCount.CompletedCount, dash.DailyTripCount.IncompleteCount));
            Assert.Equal((2, false), (dash.InspectionCounts.Single().EmptyAnswerCount, dash.InspectionCounts.Single().checklist_completed));

            var end = new DateTime(2026, 3, 1, 17, 0, 0);
            // Ending the trip sets Completed, the end time and drivertripends_terms, so vehicle 0
            // and driver 0 count as free again: (1, 2) vehicles and driver 0 among the free users.
            var ended = await _fx.Get<ITrip_Service>().UpdateVehicleEnd(new Trip_Enddate { tripId = id, drivertrip_end = end }, "tripdrive");
            Assert.Equal((OrderStatus.Completed, end, true), (ended.order_status, ended.drivertrip_end, ended.drivertripends_terms));
            Assert.Equal((1, 2), await _fx.Get<ITruck_Service>().CountAssignedAndUnassignedStatusAsync("tripdrive"));
            var board = await _fx.Get<ITruck_Service>().dashboardCountAssignedAndUnassignedStatusAsync("tripdrive");
            Assert.Equal((1, 0), (board.tripfinished, board.tripinprogress));
            Assert.Equal(drivers[0], (await _fx.Get<IUser_Management>().Get_Users_Request("tripdrive")).Single().user_id);
            // After the end the dashboard shows one completed trip and no incomplete one.
            var done = (await _fx.Get<ITrip_Service>().Getdriverdashboard(drivers[0], "tripdrive")).DailyTripCount;
            Assert.Equal((1, 0), (done.CompletedCount, done.IncompleteCount));
            // A driver id that matches no user gets a dashboard with an empty inspection list
            // rather than an exception.
            Assert.Empty((await _fx.Get<ITrip_Service>().Getdriverdashboard(drivers[1] + 100, "tripdrive")).InspectionCounts);
        }

        [Fact]
        public async Task Lists_an_inspection_whose_trip_broke_down_beside_another_trips_inspection()
        {
            var (vehicles, drivers, trips) = await TwoTripsAsync("tripbroken");
            // Recording a breakdown reason on trip 0 changes how its inspection is listed, while
            // trip 1's inspection is unaffected.
            await _fx.Get<IRepair_service>().breakdownreason(new Breakdown_Create
            { trip_id = trips[0].trip_id, vc_id = vehicles[0], user_id = drivers[0], inspection_id = trips[0].inspectionid.Value, issue_description = "Engine stalled" }, "tripbroken");

            var checklist = _fx.Get<IChecklist_Service>();
            // Sorting by inspection_status keeps the total at 2; rows are keyed by Insp_Id so the
            // assertions do not depend on the order.
            var (listed, total) = await checklist.GetAllInspectionNew(new QueryParameters { SortBy = "inspection_status", PageNumber = 1, PageSize = 10 }, "tripbroken");
            Assert.Equal(2, total);
            var byTrip = listed.ToDictionary(l => l.Insp_Id);
            // Trip 0's inspection still lists its vehicle, but its Trip_Id and Comments come back
            // null.
            Assert.Equal(((string)null, (string)null, "Alpha"), (byTrip[trips[0].inspectionid.Value].Trip_Id, byTrip[trips[0].inspectionid.Value].Comments, byTrip[trips[0].inspectionid.Value].Vehicle.vehicle_name));
            // The other inspection shows its trip reference and the trip description as Comments.
            Assert.Equal((trips[1].trip_refid, "to the port"), (byTrip[trips[1].inspectionid.Value].Trip_Id, byTrip[trips[1].inspectionid.Value].Comments));
            // The default sort also lists both inspections.
            Assert.Equal(2, (await checklist.GetAllInspectionNew(new QueryParameters { PageNumber = 1, PageSize = 10 }, "tripbroken")).TotalCount);
        }
    }
}
