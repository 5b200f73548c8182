/*
 * Integration tests call the repair, repair-component and breakdown services against company
 * databases created through a shared fixture, and each test uses its own company domain. Seed
 * helpers write the people, vehicle, trip and inspection a repair needs. Tests call a service
 * method, read rows back through a new company context, and assert reference ids, statuses, logs
 * and notifications. Push delivery is checked by asking the push endpoint what each device token
 * received. In-app delivery is checked through a SignalR client connected to a started host.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using BusinessRepository.IServices.IRepair;
using DataLayer;
using DataLayer.Data;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.Service;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Enum;
using DataLayer.Models.Master.Vehicle;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Fcm;
using DataLayer.Models.Request.Invoices;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Repair;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The fixture instance is shared by every test in the class, so rows survive between tests.
    /// Every test therefore picks a domain string no other test uses, which lets counts and
    /// SingleAsync lookups see only that test's rows.
    /// </summary>
    public class RepairTests : IClassFixture<BackEndFixture>
    {
        private readonly BackEndFixture _fx;
        /// <summary>
        /// xUnit creates one BackEndFixture for the class and injects the same instance into every
        /// test-class instance it constructs.
        /// </summary>
        public RepairTests(BackEndFixture fx) => _fx = fx;

        /// <summary>
        /// The checklist has four subitems. The first three are complete, with answers "0", "2" and
        /// "2", and the fourth is incomplete with answer "1". The one-repair read test expects
        /// counts of 1 no-issue, 0 minor, 2 major and 0 empty, so only the three complete answers
        /// are counted.
        /// </summary>
        private const string Checklist = "{\"inspection\":[{\"items\":[{\"subitem\":[" +
            "{\"subitem_complete\":true,\"answer\":\"0\"},{\"subitem_complete\":true,\"answer\":\"2\"}," +
            "{\"subitem_complete\":true,\"answer\":\"2\"},{\"subitem_complete\":false,\"answer\":\"1\"}]}]}]}";

        // A driver (7) and a service manager (8), a vehicle (30) on a trip (40) with its inspection (50).
        private async Task SeedAsync(string domain)
        {
            // The company has to exist before _fx.Company(domain) can open its database.
            await _fx.AddCompanyAsync(domain);
            using var db = _fx.Company(domain);
            // Only the driver starts with assigned_status true. The repair-opening test expects
            // this flag to move to the manager and be cleared on the driver.
            db.user_creations.AddRange(
                new User_Creation { user_id = 7, firstname = "Dan", lastname = "Driver", assigned_status = true },
                new User_Creation { user_id = 8, firstname = "Sam", lastname = "Service", profile_Image = "/img/sam.png" });
            // The vehicle starts assigned and in service. Breakdown and repair calls are expected
            // to change outofservice, assigned_status and breakdown_status on this row.
            db.vehicle_creations.Add(new Vehicle_Creation { vc_id = 30, vc_refid = "VC-30", vehicle_name = "Kenworth", license_plate = "TX-30", assigned_status = true });
            // The trip's inspectionid and vc_id must match the inspection and vehicle ids seeded
            // here. The services look the inspection and vehicle up through these ids.
            db.Trip_Creations.Add(new Trip_Creation { trip_id = 40, inspectionid = 50, trip_refid = "TRIP-40", trip_name = "Dallas run", vc_id = 30, trip_status = "Started" });
            // The inspection is what ties the driver (user 7) to the repair. Driver names read
            // back in later tests, such as "Dan Driver", come through this row.
            db.Inspection_Creations.Add(new Inspection_Creation { Inspec_Id = 50, inspection_refid = "INSP-50", user_id = 7, vc_id = 30, trip_id = 40, ck_json = Checklist, inspection_status = InspectionStatus.Completed, vehicleonroad_status = VehicleOnroadStatus.defected });
            // A single SaveChangesAsync writes every seeded row together. The context is disposed
            // when the method returns, so tests open a new context to read.
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Builds a request for Create_Repair. user_id 8 is the manager who is checked for and
        /// assigned, created_by 7 is the driver, and each named component gets an issue of its own
        /// name plus " worn". Calling it with no names produces an empty component list.
        /// </summary>
        private static Repair_Create NewRepair(string name, params string[] components) => new Repair_Create
        {
            repair_name = name, complaint = "Brakes squeal", type_of_repair = 1, user_id = 8, inspection_id = 50, created_by = 7,
            components = components.Select(c => new RepairComponents_Create { component = c, issue = c + " worn" }).ToList(),
        };

        // The interface's older repair calls: a service request (60) and the inspection's checklist components, which no built call writes.
        private async Task<IRepair_service> SeedOlderAsync(string domain)
        {
            // Wraps the base seed and adds the service request and two inspection checklist
            // components. GetRepairById is expected to list these components as "Brakes - Pad" and
            // "Brakes - Rotor".
            await SeedAsync(domain);
            using var db = _fx.Company(domain);
            db.service_Creation.Add(new Service_Creation { id = 60, Servicename = "Brake service", type = 2 });
            db.inspection_Components.AddRange(new() { Inspection_id = 50, Category = "Brakes", ComponentName = "Pad" },
                new() { Inspection_id = 50, Category = "Brakes", ComponentName = "Rotor" });
            await db.SaveChangesAsync();
            // The service is resolved only after the rows are saved, and callers pass the same
            // domain to every call.
            return _fx.Get<IRepair_service>();
        }

        /// <summary>
        /// Returns two devices, one android and one ios, both registered for user "7". Each token
        /// joins two GUIDs in "N" form (32 hex characters each), so every call yields tokens no
        /// earlier test used, and a per-token query sees only this test's pushes.
        /// </summary>
        private static List<FcmDevice_Create> Devices() => new[] { "android", "ios" }
            .Select(t => new FcmDevice_Create { userId = "7", devicetype = t, token = "repair-" + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N") }).ToList();

        /// <summary>
        /// Fetches the messages the push endpoint holds for one token as a JSON array. The tests
        /// expect exactly one entry per device and read ["message"]["notification"]["title"] from
        /// it.
        /// </summary>
        private static async Task<JsonArray> PushedTo(string token)
        {
            using var http = new HttpClient();
            // The token is escaped because it goes into a query string.
            return await http.GetFromJsonAsync<JsonArray>("https://fcm.googleapis.com/stand-in/messages?token=" + Uri.EscapeDataString(token));
        }

        // A breakdown on trip 40 whose inspection failed one checklist item.
        private static Task<Repair_System> OpenFromTrip(IRepair_service service, string domain, List<FcmDevice_Create> devices) => service.CreateRepair(new Repair_Create
        {
            breakdown = true, tripid = 40, vehicle_id = 30, service_id = 60, inspection_id = 50, userId = 8, createdby = 7, repair_officer = 8,
            startDate = DateTime.UtcNow, startTime = "09:00", failedreason = "Brakes", fcmDevice = devices,
            checklistcomponent = new() { new Repair_Checklist { ok_not_ok = 2, breakdown = true, componentid = 1 }, new Repair_Checklist { ok_not_ok = 1 } },
        }, domain);

        /// <summary>
        /// Follows one older-style repair from creation to its log. The test covers the push and
        /// in-app notices sent on creation, the joined read, the open-component check, and the
        /// status log written by Repair_update.
        /// </summary>
        [Fact]
        public async Task Opens_a_repair_from_a_trips_inspection_and_reads_it_its_open_components_and_its_log()
        {
            var service = await SeedOlderAsync("older");
            var devices = Devices();
            var repair = await OpenFromTrip(service, "older", devices);

            Assert.NotEqual(0, repair.repair_Id);
            // Each of the two devices must have received exactly one push, so a repeated send
            // would fail Assert.Single.
            foreach (var d in devices) Assert.Equal("Component has issue", (string)Assert.Single(await PushedTo(d.token))["message"]["notification"]["title"]);
            // Two in-app rows carry this title after one creation call with two devices.
            Assert.Equal(2, await _fx.Company("older").notification_.CountAsync(n => n.title == "Component has issue"));
            var read = await service.GetRepairById(repair.repair_Id, "older");
            // The read joins the vehicle's plate, the driver's full name from user 7 and the
            // service request's name.
            Assert.Equal((repair.repair_Id, "TX-30", "Dan Driver", "Brake service"), (read.id, read.vehiclename, read.drivername, read.service_name));
            // The read holds one repair-component group, and its list is built from the seeded
            // inspection components as "Category - ComponentName".
            Assert.Equal(new[] { "Brakes - Pad", "Brakes - Rotor" }, read.repair_Components.Single().componentslist.Select(c => c.componentname));

            // CheckCompleteStatus returns true while any component of the repair is still open. It
            // turns false once the only open component is marked COMPLETED.
            Assert.True(await service.CheckCompleteStatus(repair.repair_Id, "older"));
            var components = _fx.Get<IRepairComponent_Service>();
            var open = (await components.GetRepairComponentByRepairId(repair.repair_Id, "older")).Single();
            await components.UpdateRepairComponentAsync(new RepairComponent_Update { repair_component_id = open.repair_component_id, status = RepairComponentStatus.COMPLETED }, "older");
            Assert.False(await service.CheckCompleteStatus(repair.repair_Id, "older"));
            // id carries the acting user, 8, which appears as userid in the log.
            await service.Repair_update(new Repair_Status { repairid = repair.repair_Id, repair_status = RepairStatus.partsOrdered, id = 8 }, "older");
            var logs = await service.GetByRepairlogID(repair.repair_Id, "older");
            // The log taken as logs[0] records fromstatus 1 and tostatus 0 for user 8. Together
            // with the creation entry there are two logs in all.
            Assert.Equal((1, 0, 8), (logs[0].fromstatus, logs[0].tostatus, logs[0].userid));
            Assert.Equal(2, logs.Count);
        }

        /// <summary>
        /// Vehicle 31 was never seeded and no service_id is sent. The read must still succeed, with
        /// null vehicle and service names.
        /// </summary>
        [Fact]
        public async Task Reads_an_older_repair_without_a_service_or_a_vehicle()
        {
            var service = await SeedOlderAsync("noservice");
            var repair = await service.CreateRepair(new Repair_Create { breakdown = true, tripid = 40, vehicle_id = 31, inspection_id = 50, repair_officer = 8, fcmDevice = new() }, "noservice");

            var read = await service.GetRepairById(repair.repair_Id, "noservice");
            // The driver name still resolves because the inspection (50) links to user 7
            // regardless of the vehicle.
            Assert.Equal((repair.repair_Id, null, null, "Dan Driver"), (read.id, read.vehiclename, read.service_name, read.drivername));
        }

        /// <summary>
        /// Opens two repairs and checks that each list view keys them by their own repair id, both
        /// when listing all rows and when searching by that id.
        /// </summary>
        [Fact]
        public async Task Lists_each_repair_under_its_own_number_and_finds_it_by_that_number()
        {
            var service = await SeedOlderAsync("numbers");
            var ids = new[] { (await OpenFromTrip(service, "numbers", new())).repair_Id, (await OpenFromTrip(service, "numbers", new())).repair_Id };
            // Both local functions default to no search term and ask for the first page of ten
            // rows, which holds both repairs.
            CompanyRequest Page(string term = null) => new CompanyRequest { PageIndex = 1, PageSize = 10, searchTerm = term };
            CompanyRequestservice ServicePage(string term = null) => new CompanyRequestservice { PageIndex = 1, PageSize = 10, searchTerm = term };

            // repairno combines the vehicle's plate and the repair id, e.g. "TX-30 - 12" for
            // repair id 12, and rows come back in creation order.
            Assert.Equal(ids.Select(i => $"TX-30 - {i}"), (await service.GetRepairAsync(Page(), "numbers")).repairHistory.Select(r => r.repairno));
            Assert.Equal(ids, (await service.GetRepairserviceAsync(ServicePage(), "numbers")).repairHistory.Select(r => r.id));
            Assert.Equal(ids, (await service.GetRepairinvoiceAsync(Page(), "numbers")).repairinvoiceHistory.Select(r => r.repairpoid));
            // Searching by the second repair's id as text must match only that repair, not the
            // first one.
            var term = ids[1].ToString();
            Assert.Equal(ids[1], (await service.GetRepairAsync(Page(term), "numbers")).repairHistory.Single().id);
            Assert.Equal(ids[1], (await service.GetRepairserviceAsync(ServicePage(term), "numbers")).repairHistory.Single().id);
            // The invoice view derives job_id as "Job_" plus the repair id, so searching "12"
            // yields "Job_12".
            Assert.Equal($"Job_{term}", (await service.GetRepairinvoiceAsync(Page(term), "numbers")).repairinvoiceHistory.Single().job_id);
        }

        /// <summary>
        /// Covers the edit, finish and complete calls. Only the two status calls write in-app rows,
        /// and each device gets a single push.
        /// </summary>
        [Fact]
        public async Task Updates_finishes_and_completes_repairs_with_an_in_app_row_and_one_push_a_device()
        {
            var service = await SeedOlderAsync("finish");
            var first = await OpenFromTrip(service, "finish", new());
            var second = await OpenFromTrip(service, "finish", new());
            // UpdateRepairAsync stores cost and note. The note is read back through
            // GetRepairByIdNormal to show it was saved.
            var updated = await service.UpdateRepairAsync(new Repair_UpdateRequest { id = first.repair_Id, vehicle_id = 30, service_id = 60, inspection_id = 50, cost = 120m, note = "Pads replaced", userId = 8 }, "finish");
            Assert.Equal((120m, "Pads replaced"), (updated.cost.Value, (await service.GetRepairByIdNormal(first.repair_Id, "finish")).note));

            var devices = Devices();
            // status 2 on UpdateRepairStatus is the finished state. Its pushes carry the title
            // "Finished".
            var finished = await service.UpdateRepairStatus(new Repair_Status { id = first.repair_Id, vehicle_id = 30, service_id = 60, status = 2, note = "Done", createdby = 8, fcmDevice = devices }, "finish");
            Assert.Equal((2, "Done"), (finished.status, finished.note));
            foreach (var d in devices) Assert.Equal("Finished", (string)Assert.Single(await PushedTo(d.token))["message"]["notification"]["title"]);
            // UpdateCompleteAsync acts on the second repair so that the two status calls do not
            // overlap on one row.
            var completed = await service.UpdateCompleteAsync(new SummaryRepair { id = second.repair_Id, status = 2, note = "Wrapped up", createdby = 8, fcmDevice = Devices() }, "finish");
            Assert.Equal((2, "Wrapped up"), (completed.status, (await service.GetRepairByIdNormal(second.repair_Id, "finish")).note));
            using var db = _fx.Company("finish");
            // Exactly two in-app rows exist, in id order. UpdateRepairAsync and the two repair
            // creations with no devices add none.
            Assert.Equal(new[] { "Finished", "Your maintenance finished" }, await db.notification_.OrderBy(n => n.notification_id).Select(n => n.title).ToListAsync());
            // userId is unsigned, hence 7u. The first notice goes to the driver, not to createdby
            // 8.
            Assert.Equal(7u, (await db.notification_.FirstAsync()).userId);
        }

        /// <summary>
        /// Runs a Create_Repair repair through four Repair_update stages. A log entry is numbered
        /// for each call, and the completion notice appears only after the last stage.
        /// </summary>
        [Fact]
        public async Task Moves_a_repair_through_four_stages_with_a_log_number_each_and_the_completion_notice_at_completion()
        {
            await SeedAsync("four");
            var service = _fx.Get<IRepair_service>();
            var create = NewRepair("Brake job", "Brake pad");
            // Both created_by and the manager are 8 here, yet the completion notice is still
            // expected for users 7 and 8.
            create.created_by = 8;
            var repair = await service.Create_Repair(create, "four");
            const string done = "The repair has been successfully completed, and the vehicle is now ready for use.";
            using var db = _fx.Company("four");
            // Before each stage update the completion notice must not exist yet. This proves the
            // first three stages do not send it.
            foreach (var stage in new[] { RepairStatus.partsOrdered, RepairStatus.repairReceived, RepairStatus.serviceInprogress, RepairStatus.serviceCompleted })
            {
                Assert.Equal(0, await db.Notification_Creations.CountAsync(n => n.notif_message == done));
                await service.Repair_update(new Repair_Status { repairid = repair.repair_Id, repair_status = stage, id = 8 }, "four");
            }
            // The last stage, serviceCompleted, writes one notice each to user 7 and user 8.
            Assert.Equal(new[] { 7, 8 }, await db.Notification_Creations.Where(n => n.notif_message == done).OrderBy(n => n.to_user).Select(n => n.to_user).ToListAsync());
            // Log refids run "RLog-" plus a counter: one from creation and one for each of the
            // four stages, 1 to 5.
            Assert.Equal(new[] { "RLog-1", "RLog-2", "RLog-3", "RLog-4", "RLog-5" }, await db.Repair_Logs.OrderBy(l => l.repairlogs_Id).Select(l => l.repairlogs_refid).ToListAsync());
        }

        /// <summary>
        /// Reports a breakdown for the seeded trip and checks its side effects. The vehicle goes
        /// out of service, driver and vehicle are unassigned, the trip is interrupted, the
        /// inspection loses its trip link, and one trip log is written.
        /// </summary>
        [Fact]
        public async Task Reports_a_breakdown_for_a_trip_and_reads_it_back()
        {
            await SeedAsync("breaks");
            var service = _fx.Get<IRepair_service>();
            await service.breakdownreason(new Breakdown_Create
            {
                trip_id = 40, vc_id = 30, user_id = 7, inspection_id = 50, location = "I-35", urgency = "high", issue_description = "Engine stalled",
                current_latitude = "32.7", current_longitude = "-96.8",
            }, "breaks");

            // GetBreakdown_Reason looks the breakdown up by trip id, not by breakdown id.
            var read = await service.GetBreakdown_Reason(40, "breaks");
            Assert.Equal("Engine stalled", read.issue_description);
            using var db = _fx.Company("breaks");
            var vehicle = await db.vehicle_creations.SingleAsync(v => v.vc_id == 30);
            Assert.True(vehicle.outofservice);
            Assert.False(vehicle.assigned_status);
            Assert.False((await db.user_creations.SingleAsync(u => u.user_id == 7)).assigned_status);
            Assert.Equal("Interrupted", (await db.Trip_Creations.SingleAsync()).trip_status);
            Assert.Null((await db.Inspection_Creations.SingleAsync()).trip_id);
            Assert.Equal("Trip Interrupted", (await db.Trip_Logs.SingleAsync(l => l.trip_id == 40)).event_type);

            // A Createbreakdown request with status 1 returns null.
            Assert.Null(await service.Createbreakdown(new Breakdown_Create { tripid = 41, status = 1 }, "breaks"));
            // Trip 41 is not seeded. The breakdown is still stored and read back by that trip id
            // with its reason and vehicle.
            await service.Createbreakdown(new Breakdown_Create { tripid = 41, vehicleid = 30, driverid = 7, failedreason = "Tyre", createdby = 8 }, "breaks");
            Assert.Equal(("Tyre", 30), ((await service.Getbreakdown(41, "breaks")).failedreason, (await service.Getbreakdown(41, "breaks")).vehicleid));
        }

        /// <summary>
        /// Add_Breakdown sets breakdown_status on the trip, the inspection and the vehicle, sets
        /// the trip's order_status to Inspected, and writes a trip log labelled "Breakdown".
        /// </summary>
        [Fact]
        public async Task Records_a_breakdown_with_flags_on_trip_inspection_and_vehicle()
        {
            await SeedAsync("flags");
            var service = _fx.Get<IRepair_service>();
            var added = await service.Add_Breakdown(new Breakdown_Create { trip_id = 40, latitude = "1", longitude = "2", reason_Comments = "Flat tyre", created_by = 7 }, "flags");

            Assert.Equal("Flat tyre", (await service.GetBreakdown_Reason(40, "flags")).reason_Comments);
            using var db = _fx.Company("flags");
            Assert.True((await db.Trip_Creations.SingleAsync()).breakdown_status);
            Assert.Equal(OrderStatus.Inspected, (await db.Trip_Creations.SingleAsync()).order_status);
            Assert.True((await db.Inspection_Creations.SingleAsync()).breakdown_status);
            Assert.True((await db.vehicle_creations.SingleAsync()).breakdown_status);
            Assert.Equal("Breakdown", (await db.Trip_Logs.SingleAsync()).label);
        }

        /// <summary>
        /// Trip 99 does not exist, and trip 41 has no inspection. Neither call may fail, and each
        /// writes a trip log under its own trip id.
        /// </summary>
        [Fact]
        public async Task Records_a_breakdown_for_a_missing_trip_and_for_a_trip_without_an_inspection()
        {
            await SeedAsync("bare");
            using var db = _fx.Company("bare");
            // Trip 41 is added with no inspectionid, so the second call has no inspection to flag.
            db.Trip_Creations.Add(new Trip_Creation { trip_id = 41, vc_id = 30 });
            await db.SaveChangesAsync();
            var service = _fx.Get<IRepair_service>();
            foreach (var trip in new[] { 99, 41 })
                await service.Add_Breakdown(new Breakdown_Create { trip_id = trip, reason_Comments = "Flat tyre" }, "bare");

            // Logs are ordered by triplogs_Id, so the expected order is the order of the calls:
            // 99, then 41.
            Assert.Equal(new int?[] { 99, 41 }, await db.Trip_Logs.OrderBy(l => l.triplogs_Id).Select(l => l.trip_id).ToListAsync());
        }

        /// <summary>
        /// Opens a repair through a started host with a SignalR client connected as user 8. It
        /// checks the pushed message, the ownership flags, the first log, the numbered components
        /// and the in-app notice.
        /// </summary>
        [Fact]
        public async Task Opens_a_repair_with_its_components_log_and_notification()
        {
            await SeedAsync("opens");
            await using var host = await HubHost.StartAsync(_fx.Configuration);
            // The client's connection is registered under user id "8", the manager.
            var client = await host.ConnectAsync("8");
            var pushed = new TaskCompletionSource<string>();
            // The event name is prefixed with the receiving user's id. TrySetResult keeps only the
            // first message, so a later message cannot throw.
            client.On<string>("8_ReceiveNotification", m => pushed.TrySetResult(m));

            // The service is resolved from the same host the client is connected to.
            var repair = await host.Get<IRepair_service>().Create_Repair(NewRepair("Brake job", "Brake pad", "Rotor"), "opens");

            // The first repair in a company gets refid "RE0-1". The listing test shows later
            // repairs counting on as "RE0-2", "RE0-3".
            Assert.Equal("RE0-1", repair.repair_refid);
            Assert.Equal(RepairStatus.pending, repair.repair_status);
            // The wait is capped at 30 seconds, so a message that never arrives fails the test
            // instead of hanging it.
            Assert.Equal("This vehicle has been moved to repair management.", await pushed.Task.WaitAsync(TimeSpan.FromSeconds(30)));
            using var db = _fx.Company("opens");
            Assert.True((await db.vehicle_creations.SingleAsync()).outofservice);
            // Opening the repair assigns manager 8 and clears the driver's assignment.
            Assert.True((await db.user_creations.SingleAsync(u => u.user_id == 8)).assigned_status);
            Assert.False((await db.user_creations.SingleAsync(u => u.user_id == 7)).assigned_status);
            var log = await db.Repair_Logs.SingleAsync();
            Assert.Equal(("RLog-1", "Service Initiated", repair.repair_Id), (log.repairlogs_refid, log.label, log.repair_id));
            var components = await db.repair_Components.OrderBy(c => c.repair_component_id).ToListAsync();
            // Component refids count up per company as "REPCOMP-" plus a number, and both start
            // OPEN.
            Assert.Equal(new[] { "REPCOMP-1", "REPCOMP-2" }, components.Select(c => c.repair_component_Refid));
            Assert.All(components, c => Assert.Equal(RepairComponentStatus.OPEN, c.status));
            var note = await db.Notification_Creations.SingleAsync();
            // The notice goes from the driver (7) to the manager (8).
            Assert.Equal((7, 8), (note.from_user, note.to_user));
        }

        /// <summary>
        /// An unknown inspection id or an unknown manager id must each throw KeyNotFoundException
        /// before any repair row is written.
        /// </summary>
        [Fact]
        public async Task Refuses_a_repair_for_a_missing_inspection_or_manager_and_saves_nothing()
        {
            await SeedAsync("missing");
            var service = _fx.Get<IRepair_service>();
            var noInspection = NewRepair("Brake job", "Brake pad");
            noInspection.inspection_id = 99;
            var noManager = NewRepair("Brake job", "Brake pad");
            noManager.user_id = 99;

            await Assert.ThrowsAsync<KeyNotFoundException>(() => service.Create_Repair(noInspection, "missing"));
            await Assert.ThrowsAsync<KeyNotFoundException>(() => service.Create_Repair(noManager, "missing"));
            // A count of zero shows that neither failed call left a partial repair behind.
            Assert.Equal(0, await _fx.Company("missing").repair_Systems.CountAsync());
        }

        /// <summary>
        /// The domain has no repairs at all. Each of the four calls must return null for repair 99
        /// instead of throwing.
        /// </summary>
        [Fact]
        public async Task Answers_a_missing_repair_with_null()
        {
            await _fx.AddCompanyAsync("gone");
            var service = _fx.Get<IRepair_service>();
            Assert.Null(await service.AddRepair_Component(new SummaryRepair { repair_id = 99, completed_message = "Done" }, "gone"));
            Assert.Null(await service.AddUpdateRepair_Acknowledgement(new SummaryRepair { repair_id = 99, completed_message = "Done" }, "gone"));
            Assert.Null(await service.UpdateRepair_System(new Repair_UpdateRequest { repair_id = 99, repair_name = "Brake job" }, "gone"));
            Assert.Null(await service.DeleteRepairComponentDetail(new Repair_DeleteRequest { repair_id = 99, is_deleted = true }, "gone"));
        }

        /// <summary>
        /// CreateRepair aimed at an existing repair whose component is still OPEN is refused. It
        /// returns a result with id 0 and adds no row.
        /// </summary>
        [Fact]
        public async Task Refuses_to_open_a_repair_while_its_components_are_open()
        {
            await SeedAsync("refuses");
            var service = _fx.Get<IRepair_service>();
            var open = await service.Create_Repair(NewRepair("Brake job", "Brake pad"), "refuses");

            var refused = await service.CreateRepair(new Repair_Create { repairid = open.repair_Id, breakdown = true, fcmDevice = new() }, "refuses");
            Assert.Equal(0, refused.id);
            Assert.Equal(1, await _fx.Company("refuses").repair_Systems.CountAsync());
        }

        /// <summary>
        /// Reads one repair through GetBy_Id_Repair with vehicle, manager and checklist counts.
        /// </summary>
        [Fact]
        public async Task Reads_one_repair_with_vehicle_manager_counts_and_components()
        {
            await SeedAsync("reads");
            var service = _fx.Get<IRepair_service>();
            var repair = await service.Create_Repair(NewRepair("Brake job", "Brake pad", "Rotor"), "reads");

            var read = await service.GetBy_Id_Repair(repair.repair_Id, "reads", "https://files.example");
            Assert.Equal(("RE0-1", "Kenworth", "TX-30", "Sam"), (read.repair_refid, read.vehicle_name, read.vehicle_number, read.service_managername));
            // The manager image is the base address passed in, joined to the stored profile_Image
            // path "/img/sam.png".
            Assert.Equal("https://files.example/img/sam.png", read.service_managerimage);
            // "Major" is the overall status because the checklist holds two major answers.
            Assert.Equal(("Completed", "Major"), (read.InspectionStatus, read.status));
            Assert.Equal((1, 0, 2, 0), (read.NoIssuesCount, read.MinorCount, read.MajorCount, read.EmptyCount));
            Assert.Equal(2, read.repairComponents.Count);
            // An id one past the only repair matches nothing and returns null. The empty base
            // address is never used.
            Assert.Null(await service.GetBy_Id_Repair(repair.repair_Id + 1, "reads", ""));
            Assert.Equal("Brake job", (await service.GetRepairByIdNormal(repair.repair_Id, "reads")).repair_name);

            Assert.True(await service.CheckCompleteStatus(repair.repair_Id, "reads"));
            var components = _fx.Get<IRepairComponent_Service>();
            foreach (var c in await components.GetRepairComponentByRepairId(repair.repair_Id, "reads"))
                await components.UpdateRepairComponentAsync(new RepairComponent_Update { repair_component_id = c.repair_component_id, status = RepairComponentStatus.COMPLETED }, "reads");
            // Once every component is COMPLETED, the check returns false.
            Assert.False(await service.CheckCompleteStatus(repair.repair_Id, "reads"));
        }

        /// <summary>
        /// Creates three repairs and checks paging, search, sorting, the per-user filter and the
        /// invoice and service listings.
        /// </summary>
        [Fact]
        public async Task Pages_searches_and_sorts_repairs_and_lists_them_by_user_and_for_invoicing()
        {
            await SeedAsync("pages");
            var service = _fx.Get<IRepair_service>();
            foreach (var name in new[] { "Alpha brakes", "Bravo tyres", "Charlie lights" })
                await service.Create_Repair(NewRepair(name, "Part"), "pages");

            // Sorted by name with two rows a page, page 2 holds only the third name, "Charlie
            // lights". The total still counts all 3.
            var (page, total) = await service.GetRepairSystemAsync("pages", "", new Query_Parameters { SortBy = "repair_name", PageNumber = 2, PageSize = 2 });
            Assert.Equal(3, total);
            Assert.Equal("Charlie lights", page.Single().Repair_System.repair_name);
            // A new repair's pending status is shown as "Initiated". type_of_repair 1 is shown as
            // "Normal", and the creator's first name "Dan" comes from user 7.
            Assert.Equal("Initiated", page.Single().Repair_System.repair_status);
            Assert.Equal(("Normal", "TRIP-40", "Dan"), (page.Single().Repair_System.type_of_repair, page.Single().trip_refid, page.Single().created_by_name));
            // PageSize -1 returns every match. The search "bravo" matches "Bravo tyres" regardless
            // of case.
            var (found, foundTotal) = await service.GetRepairSystemAsync("pages", "", new Query_Parameters { SearchTerm = "bravo", PageSize = -1 });
            Assert.Equal((1, "Bravo tyres"), (foundTotal, found.Single().Repair_System.repair_name));
            // With no sort field the rows come back newest refid first.
            var (desc, _) = await service.GetRepairSystemAsync("pages", "", new Query_Parameters { PageSize = -1 });
            Assert.Equal(new[] { "RE0-3", "RE0-2", "RE0-1" }, desc.Select(r => r.Repair_System.repair_refid));

            // The user filter matches manager 8, and the search narrows the result to one repair.
            var (mine, mineTotal) = await service.GetRepairsByUserIdAsync(new CompanyRequestservice { user_id = 8, SearchTerm = "alpha", PageSize = 10, PageNumber = 1 }, "pages", "");
            Assert.Equal((1, "Alpha brakes"), (mineTotal, mine.Single().Repair_System.repair_name));
            // User 7 is only the creator of these repairs, so the user filter finds none.
            var (none, noneTotal) = await service.GetRepairsByUserIdAsync(new CompanyRequestservice { user_id = 7, PageSize = -1 }, "pages", "");
            Assert.Equal(0, noneTotal);

            var (forInvoice, invoiceTotal) = await service.GetRepairinvoiceAsync(new CompanyRequest { PageIndex = 1, PageSize = 10 }, "pages");
            Assert.Equal(3, invoiceTotal);
            var (byService, serviceTotal) = await service.GetRepairserviceAsync(new CompanyRequestservice { PageIndex = 1, PageSize = 10 }, "pages");
            Assert.Equal(3, serviceTotal);
        }

        /// <summary>
        /// Shows a trip's inspection, with the vehicle type name read from the master database.
        /// </summary>
        [Fact]
        public async Task Shows_the_inspection_of_a_trip()
        {
            await _fx.AddCompanyAsync("shows");
            // Vehicle types live in the master TruckDbContext. The type is saved there first so
            // that its generated id can be stored on the company's vehicle.
            var master = _fx.Get<TruckDbContext>();
            var type = new vehicle_types { type_name = "Reefer" };
            master.vehicle_Type.Add(type);
            await master.SaveChangesAsync();
            // The block closes this context before the service reads, so the service sees only
            // saved rows.
            using (var db = _fx.Company("shows"))
            {
                db.vehicle_creations.Add(new Vehicle_Creation { vc_id = 5, vehicle_typeid = type.id });
                db.Trip_Creations.Add(new Trip_Creation { trip_id = 11, vc_id = 5, inspectionid = 12 });
                db.Inspection_Creations.Add(new Inspection_Creation { Inspec_Id = 12, triplog = 3, failedreason = "Mirror cracked", inspection_date = DateTime.UtcNow });
                await db.SaveChangesAsync();
            }

            var shown = (await _fx.Get<IRepair_service>().GetInspectionByTripIdAsync(11, "shows")).Single();
            // inspectionId, tripLogId and remarks come from the inspection's Inspec_Id, triplog
            // and failedreason.
            Assert.Equal(("Reefer", 12, 3, "Mirror cracked"), (shown.vehicleType, shown.inspectionId, shown.tripLogId, shown.remarks));
            Assert.NotNull(shown.createDate);
            // An unknown trip returns null, not an empty list.
            Assert.Null(await _fx.Get<IRepair_service>().GetInspectionByTripIdAsync(99, "shows"));
        }

        /// <summary>
        /// Edits a repair, sets an ordering stage, runs three Repair_update stages, and
        /// acknowledges the repair. The driver's hub client must receive the completion message.
        /// </summary>
        [Fact]
        public async Task Edits_a_repair_moves_it_through_its_stages_and_completes_it()
        {
            await SeedAsync("stages");
            await using var host = await HubHost.StartAsync(_fx.Configuration);
            var driver = await host.ConnectAsync("7");
            var messages = new List<string>();
            // Messages may arrive on another thread, so every access to the list is locked.
            driver.On<string>("7_ReceiveNotification", m => { lock (messages) messages.Add(m); });
            var service = host.Get<IRepair_service>();
            var repair = await service.Create_Repair(NewRepair("Brake job", "Brake pad"), "stages");

            var edited = await service.UpdateRepair_System(new Repair_UpdateRequest { repair_id = repair.repair_Id, repair_name = "Brake and rotor job", complaint = "Grinding", status = RepairStatus.WorkInProgress, completed_message = "ignored", updated_by = 8 }, "stages");
            // completed_message is sent as "ignored" but comes back as "", so this edit does not
            // take it. Name, complaint and status are applied.
            Assert.Equal(("Brake and rotor job", "", RepairStatus.WorkInProgress), (edited.repair_name, edited.completed_message, edited.repair_status));

            // UpdateRepair_Status stores the order message and writes a schedule row holding the
            // "40%" progress.
            var staged = await service.UpdateRepair_Status(new Repair_Status { repair_id = repair.repair_Id, repair_status = RepairStatus.OrderingParts, order_message = "Pads ordered", order_acknowledge = true, repair_schedule_progress = "40%" }, "stages");
            Assert.Equal("Pads ordered", staged.order_message);

            foreach (var stage in new[] { RepairStatus.partsOrdered, RepairStatus.serviceInprogress, RepairStatus.serviceCompleted })
                await service.Repair_update(new Repair_Status { repairid = repair.repair_Id, repair_status = stage, id = 8 }, "stages");

            var ack = await service.AddUpdateRepair_Acknowledgement(new SummaryRepair { repair_id = repair.repair_Id, completed_message = "All good" }, "stages");
            Assert.Equal("All good", ack.completed_message);

            using var db = _fx.Company("stages");
            var row = await db.repair_Systems.SingleAsync();
            // The row keeps the last Repair_update stage, serviceCompleted, and acknowledgement
            // sets is_acknowledged. Start and end dates are both filled by now.
            Assert.Equal((RepairStatus.serviceCompleted, true), (row.repair_status, row.is_acknowledged));
            Assert.NotNull(row.repair_startdate);
            Assert.NotNull(row.repair_enddate);
            var logs = await db.Repair_Logs.OrderBy(l => l.repairlogs_Id).ToListAsync();
            // Four labels: one from creation and one for each Repair_update stage. The edit, the
            // ordering status and the acknowledgement add no log.
            Assert.Equal(new[] { "Service Initiated", "Spare Parts Ordered", "Service Inprogress", "Service Completed" }, logs.Select(l => l.label));
            Assert.NotNull(logs[0].spareparts_ordered_at);
            Assert.Equal("40%", (await db.Schedule_In_Progress.SingleAsync()).repair_schedule_progress);
            var vehicle = await db.vehicle_creations.SingleAsync();
            // Completion returns the vehicle to service, reversing the out-of-service flag set on
            // creation.
            Assert.False(vehicle.outofservice);
            // At least two notices go from manager 8 to driver 7 during the stages.
            Assert.True(await db.Notification_Creations.CountAsync(n => n.to_user == 7 && n.from_user == 8) >= 2);
            // Polls the list for up to 30 seconds (300 tries × 100 ms) and stops as soon as one
            // message has arrived.
            for (var i = 0; i < 300 && messages.Count == 0; i++) await Task.Delay(100);
            lock (messages) Assert.Contains("The repair has been successfully completed, and the vehicle is now ready for use.", messages);
        }

        [Fact]
        public async Task Reads_a_repairs_logs_and_adds_one()
        {
            await SeedAsync("logs");
            var service = _fx.Get<IRepair_service>();
            var repair = await service.Create_Repair(NewRepair("Brake job", "Brake pad"), "logs");

            // A manually added log continues the same counter, so after the creation log it
            // becomes "RLog-2".
            var added = await service.Add_Repair_Logs(new Add_Repair { repair_id = repair.repair_Id, label = "Mechanic assigned", description = "Joe", icons = DataLayer.Models.Enums.Icons.Gear, is_Completed = true, created_by = 8 }, "logs");
            Assert.Equal("RLog-2", added.repairlogs_refid);
            var logs = await service.Repair_Logs_List(repair.repair_Id, "logs");
            Assert.Equal(new[] { "Service Initiated", "Mechanic assigned" }, logs.OrderBy(l => l.repairlogs_Id).Select(l => l.label));
            // A repair with no logs yields an empty list rather than null.
            Assert.Empty(await service.Repair_Logs_List(repair.repair_Id + 1, "logs"));
        }

        /// <summary>
        /// Soft-deletes a repair and checks that a second delete, and any later status update,
        /// return null. It also checks the audit row.
        /// </summary>
        [Fact]
        public async Task Soft_deletes_a_repair_once_with_an_audit_record()
        {
            await SeedAsync("deletes");
            var service = _fx.Get<IRepair_service>();
            var repair = await service.Create_Repair(NewRepair("Brake job"), "deletes");
            var request = new Repair_DeleteRequest { repair_id = repair.repair_Id, is_deleted = true, deleted_by = 8, deleted_at = DateTime.UtcNow };

            // The first delete flips is_deleted and returns the row.
            Assert.True((await service.DeleteRepairComponentDetail(request, "deletes")).is_deleted);
            // The same request again finds no live repair and returns null.
            Assert.Null(await service.DeleteRepairComponentDetail(request, "deletes"));
            using var db = _fx.Company("deletes");
            Assert.True((await db.repair_Systems.SingleAsync()).is_deleted);
            var audit = await db.Audit_Logs.SingleAsync();
            // The audit row records the action "DELETE", the entity name, the repair id and the
            // deleting user.
            Assert.Equal(("DELETE", "Repair_System", repair.repair_Id, 8), (audit.action, audit.entity_name, audit.entity_id, audit.performed_by.Value));
            Assert.Null(await service.UpdateRepair_Status(new Repair_Status { repair_id = repair.repair_Id, repair_status = RepairStatus.Completed }, "deletes"));
        }

        /// <summary>
        /// Creates, updates and lists repair components and invoice lines directly through the
        /// component service.
        /// </summary>
        [Fact]
        public async Task Creates_updates_and_reads_repair_components_and_invoice_lines()
        {
            await _fx.AddCompanyAsync("parts");
            var service = _fx.Get<IRepairComponent_Service>();
            var first = await service.CreateRepairComponent(new RepairComponents_Create { component = "Pad", issue = "Worn" }, 3, "parts");
            var second = await service.CreateRepairComponent(new RepairComponents_Create { component = "Rotor", issue = "Scored" }, 3, "parts");
            await service.CreateRepairComponent(new RepairComponents_Create { component = "Lamp" }, 4, "parts");
            // Refids count per company, not per repair, so the second component created is
            // "REPCOMP-2".
            Assert.Equal("REPCOMP-2", second.repair_component_Refid);

            var updated = await service.UpdateRepairComponentAsync(new RepairComponent_Update { repair_component_id = first.repair_component_id, status = RepairComponentStatus.INPROGRESS }, "parts");
            Assert.Equal(RepairComponentStatus.INPROGRESS, (await service.GetRepairComponentByIdNormal(first.repair_component_id, "parts")).status);
            // Only the components of repair 3 are listed. "Lamp" belongs to repair 4 and is left
            // out.
            Assert.Equal(new[] { "Pad", "Rotor" }, (await service.GetRepairComponentByRepairId(3, "parts")).Select(c => c.component).OrderBy(c => c));

            var line = await service.CreateInvoicerepaircomponent(new Create_Invoicerepaicomp { component = "Pad", amount = 2, cost = 40m, invoice_Id = 9 }, 9, "parts");
            // Invoice lines use their own counter, "INVREPCOMP-" plus a number, starting at 1.
            Assert.Equal("INVREPCOMP-1", line.inv_repairRefid);
            var changed = await service.UpdateInvoicerepaircomponent(new Update_Invoicerepaicomp { inv_repairid = line.inv_repairid, component = "Pads", amount = 4, cost = 80m }, "parts");
            using var db = _fx.Company("parts");
            var stored = await db.Invoice_Repaircomponents.SingleAsync();
            // The update replaces component, amount and cost, and keeps the invoice id from
            // creation.
            Assert.Equal(("Pads", 4m, 80m, 9), (stored.component, stored.amount.Value, stored.cost.Value, stored.invoice_Id));
            // The domain "nobody" was never added as a company, so the lookup throws
            // KeyNotFoundException.
            await Assert.ThrowsAsync<KeyNotFoundException>(() => service.GetRepairComponentByRepairId(3, "nobody"));
        }
    }
}
