/*
 * Checks two vehicle-side services. ITruck_Service stores company vehicles, saving uploaded images
 * under wwwroot/Images, and lists, pages, counts, frees and deletes them. ITrip_OwnDriver serves
 * drivers kept in the master TruckDbContext rather than in a company, with their vehicle, trips,
 * inspections, profile and service manager. Company rows are arranged directly through
 * _fx.Company(domain) contexts, and master rows through TypeAsync and OwnDriverAsync; assertions
 * then go through the services. AnswerAsync edits an inspection's ck_json in place to stand for a
 * driver's answers, so the issue counts shown on the phone list, dashboard and vehicle view can be
 * checked.
 */
using BusinessRepository.IServices.ITrip_Driver;
using BusinessRepository.IServices.ITruck_Details;
using DataLayer;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Enum;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Checklist;
using DataLayer.Models.Master.Inspection_Driver;
using DataLayer.Models.Master.User_Master;
using DataLayer.Models.Master.Vehicle;
using DataLayer.Models.Master.Vehicle_Master;
using DataLayer.Models.Request.Carai_UserReq;
using DataLayer.Models.Request.Carai_vehicleReq;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Trip;
using DataLayer.Models.Request.Truck;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    public class TrucksTests : IClassFixture<BackEndFixture>
    {
        /// <summary>
        /// One fixture instance serves every test in the class, so master rows such as vehicle
        /// types and checklist templates build up across tests.
        /// </summary>
        private readonly BackEndFixture _fx;
        public TrucksTests(BackEndFixture fx) => _fx = fx;

        /// <summary>
        /// Wraps the bytes as an uploaded form file with field name "image"; the file name defaults
        /// to a .png and is changed where a test needs another type.
        /// </summary>
        private static IFormFile Image(byte[] bytes, string name = "truck.png") =>
            new FormFile(new MemoryStream(bytes), 0, bytes.Length, "image", name);

        private const string baseUrl = "https://development-truckingapp-backend.example";

        /// <summary>
        /// Maps a returned image path or full URL to the file on disk by appending everything from
        /// "/Images/" onward to wwwroot under the working directory, so both forms find the saved
        /// file.
        /// </summary>
        private static string Saved(string url) =>
            Path.Combine(Directory.GetCurrentDirectory(), "wwwroot") + url.Substring(url.IndexOf("/Images/"));

        /// <summary>
        /// Adds a vehicle type to the master context; types are shared by every company, so tests
        /// refer to them by the returned id.
        /// </summary>
        private async Task<vehicle_types> TypeAsync(string name, Status status = Status.Active)
        {
            var master = _fx.Get<TruckDbContext>();
            var type = new vehicle_types { type_name = name, status = status };
            master.vehicle_types.Add(type);
            await master.SaveChangesAsync();
            return type;
        }

        /// <summary>
        /// Creates a company vehicle whose plate and VIN are derived from the name; type, make and
        /// year can be overridden for search and sort tests.
        /// </summary>
        private Task<Vehicle_Creation> VehicleAsync(string domain, string name, int type = 1, string make = "Volvo", int year = 2020) =>
            _fx.Get<ITruck_Service>().CreateTruck(new CreateTruck_Details_Request
            {
                vehicle_name = name, vehicle_typeid = type, license_plate = "PL-" + name, vin_number = "VIN-" + name,
                year = year, make = make, model = "FH", vehicle_description = "d", status = Status.Active, created_by = 1,
            }, domain);

        [Fact]
        public async Task Registers_a_vehicle_with_an_image_and_numbers_it()
        {
            await _fx.AddCompanyAsync("trkreg");
            var service = _fx.Get<ITruck_Service>();
            var bytes = new byte[] { 9, 8, 7, 6 };
            var first = await service.CreateTruck(new CreateTruck_Details_Request
            {
                vehicle_name = "Rig", vehicle_typeid = 1, license_plate = "AB-1", year = 2019, status = Status.Active,
                vehicle_image = Image(bytes),
            }, "trkreg");
            // The first vehicle in a new company gets reference "VE0-1", and the stored image path
            // starts with /Images/.
            Assert.Equal(("VE0-1", Status.Active), (first.vc_refid, first.status));
            Assert.StartsWith("/Images/", first.vehicle_image);
            // The file written to disk holds exactly the uploaded bytes.
            Assert.Equal(bytes, File.ReadAllBytes(Saved(first.vehicle_image)));

            var second = await VehicleAsync("trkreg", "Second");
            // The reference is "VE0-" plus the vehicle id, so the next vehicle's number is one
            // higher.
            Assert.Equal($"VE0-{first.vc_id + 1}", second.vc_refid);
            // Without an upload the image stays null.
            Assert.Null(second.vehicle_image);
            using var child = _fx.Company("trkreg");
            var stored = await child.vehicle_creations.FindAsync(first.vc_id);
            // A new vehicle starts unassigned and in service.
            Assert.Equal(("Rig", false, false), (stored.vehicle_name, stored.assigned_status, stored.outofservice));

            // An unknown domain fails with KeyNotFoundException.
            await Assert.ThrowsAsync<KeyNotFoundException>(() => VehicleAsync("nobody", "X"));
        }

        [Fact]
        public async Task Lists_pages_searches_and_sorts_vehicles_with_type_names_and_reads_one()
        {
            await _fx.AddCompanyAsync("trklist");
            var tractor = await TypeAsync("Tractor");
            var trailer = await TypeAsync("Trailer");
            // Alpha and Charlie share a make and the tractor type; Bravo has another make and the
            // trailer type. Only Bravo gets an image, through UpdateTruck.
            var a = await VehicleAsync("trklist", "Alpha", tractor.id, "Volvo", 2018);
            var b = await VehicleAsync("trklist", "Bravo", trailer.id, "Scania", 2021);
            var c = await VehicleAsync("trklist", "Charlie", tractor.id, "Volvo", 2022);
            await _fx.Get<ITruck_Service>().UpdateTruck(new Truck_Update_Request
            {
                vc_id = b.vc_id, vehicle_name = "Bravo", vehicle_typeid = trailer.id, make = "Scania", year = 2021,
                license_plate = "PL-Bravo", status = Status.Active, vehicle_image = Image(new byte[] { 1 }),
            }, "trklist");
            var service = _fx.Get<ITruck_Service>();

            var all = (await service.GetTruck("trklist")).ToList();
            Assert.Equal(3, all.Count);
            // GetTruck returns a stored image as a full https URL and leaves a missing one null.
            Assert.StartsWith("https://", all.Single(v => v.vc_id == b.vc_id).vehicle_image);
            Assert.Null(all.Single(v => v.vc_id == a.vc_id).vehicle_image);

            // The search term matches the make, so two vehicles are found; descending by name with
            // one row per page gives Charlie, with its type name joined in.
            var (page, total) = await service.GetTruckAsync(new CompanyRequest { SearchTerm = "Volvo", SortBy = "vehicle_name", SortDescending = true, PageNumber = 1, PageSize = 1 }, "trklist");
            Assert.Equal(2, total);
            Assert.Equal(("Charlie", "Tractor"), (page.Single().vehicle_name, page.Single().vehical_typename));

            // The search also matches the year as text, finding only the 2021 vehicle.
            var (byYear, yearTotal) = await service.GetTruckAsync(new CompanyRequest { SearchTerm = "2021", PageNumber = 1, PageSize = 10 }, "trklist");
            Assert.Equal(1, yearTotal);
            Assert.Equal(("Bravo", "Trailer"), (byYear.Single().vehicle_name, byYear.Single().vehical_typename));

            // Without a sort the newest comes first, so page 2 of size 2 holds only the oldest
            // vehicle, Alpha.
            var (newest, _) = await service.GetTruckAsync(new CompanyRequest { PageNumber = 2, PageSize = 2 }, "trklist");
            Assert.Equal(a.vc_id, newest.Single().vc_id);

            // GetByTruckId takes a request object; GetByTruckIdNormal takes the id and returns
            // null for an unknown one.
            Assert.Equal("Bravo", (await service.GetByTruckId(new Truck_Request { TruckId = b.vc_id }, "trklist")).vehicle_name);
            Assert.Equal("Charlie", (await service.GetByTruckIdNormal(c.vc_id, "trklist")).vehicle_name);
            Assert.Null(await service.GetByTruckIdNormal(999, "trklist"));
        }

        [Fact]
        public async Task Updates_a_vehicle_sets_its_status_and_deletes_it_only_when_no_trip_references_it()
        {
            await _fx.AddCompanyAsync("trkupd");
            var used = await VehicleAsync("trkupd", "Used");
            var free = await VehicleAsync("trkupd", "Free");
            var service = _fx.Get<ITruck_Service>();

            var bytes = new byte[] { 4, 4, 4 };
            // Every field in the request replaces the stored one, including type id and
            // updated_by, and the new image is saved with its path stored on the vehicle.
            var updated = await service.UpdateTruck(new Truck_Update_Request
            {
                vc_id = free.vc_id, vehicle_name = "Renamed", vehicle_typeid = 3, license_plate = "NEW-1", vin_number = "V2",
                make = "MAN", model = "TGX", year = 2024, vehicle_description = "new", status = Status.Active, updated_by = 5,
                updated_at = new DateTime(2026, 1, 2), vehicle_image = Image(bytes),
            }, "trkupd");
            Assert.Equal(bytes, File.ReadAllBytes(Saved(updated.vehicle_image)));
            var stored = await service.GetByTruckIdNormal(free.vc_id, "trkupd");
            Assert.Equal(("Renamed", "MAN", 2024, 3, 5), (stored.vehicle_name, stored.make, stored.year, stored.vehicle_typeid, stored.updated_by));
            Assert.Equal(updated.vehicle_image, stored.vehicle_image);

            // isActive 2 leaves the vehicle Inactive, as the check below shows; 7 is refused with
            // false, and so is an unknown vehicle id.
            Assert.True(await service.UpdateTruckStatus(new Update_Status { Id = free.vc_id, isActive = 2 }, "trkupd"));
            Assert.False(await service.UpdateTruckStatus(new Update_Status { Id = free.vc_id, isActive = 7 }, "trkupd"));
            Assert.False(await service.UpdateTruckStatus(new Update_Status { Id = 999, isActive = 1 }, "trkupd"));
            Assert.Equal(Status.Inactive, (await service.GetByTruckIdNormal(free.vc_id, "trkupd")).status);

            // A trip referencing the vehicle is written straight into the company context so that
            // the delete has something to refuse.
            using (var child = _fx.Company("trkupd"))
            {
                child.Add(new Trip_Creation { vc_id = used.vc_id });
                await child.SaveChangesAsync();
            }
            // While a trip refers to the vehicle, delete returns false and the vehicle stays; a
            // vehicle with no trip is deleted.
            Assert.False(await service.DeleteTruckAsync(used.vc_id, "trkupd"));
            Assert.NotNull(await service.GetByTruckIdNormal(used.vc_id, "trkupd"));
            Assert.True(await service.DeleteTruckAsync(free.vc_id, "trkupd"));
            Assert.Null(await service.GetByTruckIdNormal(free.vc_id, "trkupd"));
        }

        [Fact]
        public async Task Refuses_a_vehicle_or_own_driver_image_of_another_type()
        {
            await _fx.AddCompanyAsync("trktype");
            // An own driver and vehicle are needed so the two own-driver upload paths can be
            // called.
            var (user, vehicle, _) = await OwnDriverAsync("type");
            // Two bytes uploaded as page.html; all four upload paths, two company and two
            // own-driver, refuse them with InvalidOperationException.
            var page = new byte[] { 60, 104 };
            var trucks = _fx.Get<ITruck_Service>();
            await Assert.ThrowsAsync<InvalidOperationException>(() => trucks.CreateTruck(new CreateTruck_Details_Request { vehicle_name = "X", vehicle_image = Image(page, "page.html") }, "trktype"));
            var truck = await VehicleAsync("trktype", "Typed");
            await Assert.ThrowsAsync<InvalidOperationException>(() => trucks.UpdateTruck(new Truck_Update_Request { vc_id = truck.vc_id, vehicle_image = Image(page, "page.html") }, "trktype"));
            var own = _fx.Get<ITrip_OwnDriver>();
            await Assert.ThrowsAsync<InvalidOperationException>(() => own.UpdateCaraiUser(new Update_CaraiUser { id = user.user_id, profile_Image = Image(page, "page.html") }));
            await Assert.ThrowsAsync<InvalidOperationException>(() => own.Updatevehicle(new Vehicle_CreateCarai { vc_id = vehicle.vc_id, vehicle_image = Image(page, "page.html") }));
        }

        [Fact]
        public async Task Lists_only_active_vehicle_types()
        {
            // Types are shared, so the test checks only its own two by id rather than the list
            // length.
            var active = await TypeAsync("Reefer");
            var inactive = await TypeAsync("Retired", Status.Inactive);
            var types = (await _fx.Get<ITruck_Service>().GetVehicle_type()).ToList();
            Assert.Contains(types, t => t.id == active.id && t.type_name == "Reefer");
            Assert.DoesNotContain(types, t => t.id == inactive.id);
        }

        [Fact]
        public async Task Offers_free_vehicles_for_a_new_trip_and_active_ones_for_editing_a_trip()
        {
            await _fx.AddCompanyAsync("trkfree");
            var free = await VehicleAsync("trkfree", "Free");
            var assigned = await VehicleAsync("trkfree", "Assigned");
            var outofservice = await VehicleAsync("trkfree", "Out");
            var broken = await VehicleAsync("trkfree", "Broken");
            var inactive = await VehicleAsync("trkfree", "Inactive");
            // Each flag is set directly on its own vehicle, one per reason a vehicle might not be
            // offered for a new trip.
            using (var child = _fx.Company("trkfree"))
            {
                (await child.vehicle_creations.FindAsync(assigned.vc_id)).assigned_status = true;
                (await child.vehicle_creations.FindAsync(outofservice.vc_id)).outofservice = true;
                (await child.vehicle_creations.FindAsync(broken.vc_id)).breakdown_status = true;
                (await child.vehicle_creations.FindAsync(inactive.vc_id)).status = Status.Inactive;
                // The free vehicle's finished trip has an inspection marked Major on road; it is
                // reported as trip_status "Finished" and vehicle_status "major".
                child.Add(new Trip_Creation
                {
                    vc_id = free.vc_id, order_status = OrderStatus.Finished,
                    Inspection_Creations = new List<Inspection_Creation> { new Inspection_Creation { vehicleonroad_status = VehicleOnroadStatus.Major } },
                });
                await child.SaveChangesAsync();
            }
            var service = _fx.Get<ITruck_Service>();

            // Only the vehicle that is active, unassigned, in service and not broken down is
            // offered for a new trip.
            var forTrip = (await service.Getvehicletrip("trkfree")).Single();
            Assert.Equal((free.vc_id, "Finished", "major"), (forTrip.vc_id, forTrip.trip_status, forTrip.vehicle_status));

            // For editing a trip, every active vehicle is offered whatever its flags; only the
            // inactive one is left out.
            var forEdit = (await service.Getvehicletripedit("trkfree")).Select(v => v.vc_id).OrderBy(i => i);
            Assert.Equal(new[] { free.vc_id, assigned.vc_id, outofservice.vc_id, broken.vc_id }, forEdit);
        }

        [Fact]
        public async Task Counts_vehicles_drivers_trips_and_coordinators_for_the_dashboards()
        {
            await _fx.AddCompanyAsync("trkdash");
            var one = await VehicleAsync("trkdash", "One");
            await VehicleAsync("trkdash", "Two");
            await VehicleAsync("trkdash", "Three");
            using (var child = _fx.Company("trkdash"))
            {
                (await child.vehicle_creations.FindAsync(one.vc_id)).assigned_status = true;
                (await child.vehicle_creations.FirstAsync(v => v.vehicle_name == "Two")).outofservice = true;
                // Users of roles 1, 2 and 3 with mixed statuses, plus one assigned role-2 user,
                // feed the dashboard counts.
                child.user_creations.AddRange(
                    new User_Creation { roles = 2, status = Status.Active, assigned_status = true },
                    new User_Creation { roles = 2, status = Status.Active },
                    new User_Creation { roles = 2, status = Status.Active },
                    new User_Creation { roles = 2, status = Status.Inactive },
                    new User_Creation { roles = 1, status = Status.Active },
                    new User_Creation { roles = 1, status = Status.Inactive },
                    new User_Creation { roles = 1, status = Status.Inactive },
                    new User_Creation { roles = 3, status = Status.Active });
                // One completed, two in-progress and one trip left at its default status.
                child.AddRange(new Trip_Creation { order_status = OrderStatus.Completed }, new Trip_Creation { order_status = OrderStatus.InProgress },
                    new Trip_Creation { order_status = OrderStatus.InProgress }, new Trip_Creation());
                await child.SaveChangesAsync();
            }
            var service = _fx.Get<ITruck_Service>();
            // Vehicle One is assigned; Two is out of service yet counted as unassigned together
            // with Three, giving (1, 2).
            Assert.Equal((1, 2), await service.CountAssignedAndUnassignedStatusAsync("trkdash"));
            // The dashboard's eight counts are compared as one tuple in the order the method
            // returns them.
            Assert.Equal((1, 2, 1, 1, 1, 2, 1, 2), await service.dashboardCountAssignedAndUnassignedStatusAsync("trkdash"));
        }

        // An own driver with a vehicle, and checklist templates: two checklists, three questions in all.
        private async Task<(CaraiUser_Creation user, Vehicle_CreationCarai vehicle, vehicle_types type)> OwnDriverAsync(string name)
        {
            // Each call gets its own type, user and vehicle with references derived from the name,
            // so callers use distinct names.
            var type = await TypeAsync("Own " + name);
            var master = _fx.Get<TruckDbContext>();
            // The user is saved first so its generated user_id can be set on the vehicle.
            var user = new CaraiUser_Creation { user_refid = "CU-" + name, firstname = name, email = name + "@own.test", phone = "555-" + name };
            master.CaraiUser_Creations.Add(user);
            await master.SaveChangesAsync();
            var vehicle = new Vehicle_CreationCarai { carai_userid = user.user_id, vehicle_name = name + " truck", vehicle_typeid = type.id, vc_refid = "VC-" + name };
            master.Vehicle_CreationCarais.Add(vehicle);
            // Two templates, Brakes with two questions and Lights with one, are seeded only while
            // none exist; later inspections copy all three questions.
            if (!await master.ck_masters.AnyAsync())
            {
                master.ck_masters.AddRange(
                    new ck_master
                    {
                        ck_title = "Brakes", ck_master_icon = "b.svg",
                        items = new List<ck_items> { new ck_items { ck_item_name = "Pads", subitem = new List<ck_subitems> {
                            new ck_subitems { ck_subitem_name = "Front" }, new ck_subitems { ck_subitem_name = "Rear" } } } },
                    },
                    new ck_master
                    {
                        ck_title = "Lights",
                        items = new List<ck_items> { new ck_items { ck_item_name = "Head", subitem = new List<ck_subitems> {
                            new ck_subitems { ck_subitem_name = "Left" } } } },
                    });
            }
            // Saves the vehicle and any templates just seeded in one call.
            await master.SaveChangesAsync();
            return (user, vehicle, type);
        }

        // Answers the questions of a trip's inspection in order and marks them complete.
        private async Task AnswerAsync(int tripId, params string[] answers)
        {
            var master = _fx.Get<TruckDbContext>();
            // Each trip has exactly one inspection in the master context; SingleAsync throws if
            // there is none or more than one.
            var inspection = await master.Inspection_Masters.SingleAsync(i => i.trip_id == tripId);
            var json = JObject.Parse(inspection.ck_json);
            // Flattens the subitems of all checklists and items in ck_json order, so answers[i]
            // goes to the i-th question. By the later assertions "0" counts as no issue, "1" as
            // minor and "2" as major.
            var subitems = json["inspection"].SelectMany(ck => ck["items"]).SelectMany(i => i["subitem"]).ToList();
            // Answered questions are flagged complete; the rest keep "-1" and count as empty.
            for (var i = 0; i < answers.Length; i++) { subitems[i]["answer"] = answers[i]; subitems[i]["subitem_complete"] = true; }
            // An item is complete only when every one of its subitems is.
            foreach (var item in json["inspection"].SelectMany(ck => ck["items"]))
                item["item_completed"] = item["subitem"].All(s => (bool)s["subitem_complete"]);
            // Writes the edited JSON back so the services read the new answers.
            inspection.ck_json = json.ToString();
            await master.SaveChangesAsync();
        }

        [Fact]
        public async Task An_own_driver_creates_a_trip_with_its_inspection_from_the_templates_then_starts_and_ends_it()
        {
            var (user, vehicle, _) = await OwnDriverAsync("trip");
            var service = _fx.Get<ITrip_OwnDriver>();
            // Own-driver trips take no domain; they live in the master context.
            var trip = await service.CreateTripDriver(new Trip_CreatedOwn
            {
                trip_name = "Run", trip_description = "to the port", vc_id = vehicle.vc_id, user_id = user.user_id, created_by = user.user_id,
                trip_start = new DateTime(2026, 3, 1, 8, 0, 0),
            });
            // The trip reference follows the same "TR0-" plus id pattern as company trips.
            Assert.Equal($"TR0-{trip.trip_id}", trip.trip_refid);
            Assert.Equal((OrderStatus.Initiated, InspectionStatus.ToDo, Status.Active), (trip.trip_status.Value, trip.inspection_status.Value, trip.status));

            var inspection = await _fx.Get<TruckDbContext>().Inspection_Masters.SingleAsync(i => i.trip_id == trip.trip_id);
            Assert.Equal($"INS-{inspection.Inspec_Id}", inspection.inspection_refid);
            Assert.Equal((vehicle.vc_id, user.user_id, InspectionStatus.ToDo), (inspection.vc_id, inspection.user_id, inspection.inspection_status.Value));
            // The inspection copies every template: titles, icons and each question with answer
            // "-1" and subitem_complete false.
            var checklists = JObject.Parse(inspection.ck_json)["inspection"];
            Assert.Equal(new[] { "Brakes", "Lights" }, checklists.Select(ck => (string)ck["ck_title"]).OrderBy(t => t));
            var brakes = checklists.Single(ck => (string)ck["ck_title"] == "Brakes");
            Assert.Equal("b.svg", (string)brakes["ck_icon"]);
            var questions = brakes["items"].Single()["subitem"];
            Assert.Equal(2, questions.Count());
            Assert.All(questions, q => Assert.Equal(("-1", false), ((string)q["answer"], (bool)q["subitem_complete"])));

            var start = new DateTime(2026, 3, 1, 8, 30, 0);
            // Starting sets the trip InProgress; ending sets Completed, stores both times and sets
            // drivertripends_terms.
            Assert.Equal(OrderStatus.InProgress, (await service.UpdateVehicleStart(new Trip_StartEnd { tripId = trip.trip_id, drivertrip_start = start })).trip_status);
            var end = new DateTime(2026, 3, 1, 17, 0, 0);
            await _fx.Get<ITrip_OwnDriver>().UpdateVehicleEnd(new Trip_Enddate { tripId = trip.trip_id, drivertrip_end = end });
            var stored = await _fx.Get<ITrip_OwnDriver>().GetByTripIdNormal(trip.trip_id);
            Assert.Equal((OrderStatus.Completed, start, end, true), (stored.trip_status.Value, stored.drivertrip_start.Value, stored.drivertrip_end.Value, stored.drivertripends_terms.Value));
        }

        [Fact]
        public async Task The_phone_lists_a_drivers_trips_with_the_latest_inspection_counts_and_shows_the_dashboard()
        {
            var (user, vehicle, _) = await OwnDriverAsync("phone");
            var master = _fx.Get<TruckDbContext>();
            (await master.Vehicle_CreationCarais.FindAsync(vehicle.vc_id)).vehicle_image = "/Images/p.png";
            await master.SaveChangesAsync();
            var service = _fx.Get<ITrip_OwnDriver>();
            // Before any trip the dashboard has no trip details and zero completed and incomplete
            // counts.
            var empty = await service.Getdriverdashboard(user.user_id);
            Assert.Null(empty.TripDetails);
            Assert.Equal((0, 0), (empty.DailyTripCount.CompletedCount, empty.DailyTripCount.IncompleteCount));

            var done = await service.CreateTripDriver(new Trip_CreatedOwn { trip_name = "Done", vc_id = vehicle.vc_id, user_id = user.user_id });
            // Trip "Done" is started and ended with the current UTC time, and "Open" is only
            // created.
            await service.UpdateVehicleStart(new Trip_StartEnd { tripId = done.trip_id, drivertrip_start = DateTime.UtcNow });
            await _fx.Get<ITrip_OwnDriver>().UpdateVehicleEnd(new Trip_Enddate { tripId = done.trip_id, drivertrip_end = DateTime.UtcNow });
            var open = await _fx.Get<ITrip_OwnDriver>().CreateTripDriver(new Trip_CreatedOwn { trip_name = "Open", vc_id = vehicle.vc_id, user_id = user.user_id });
            // "Open" gets 0, 2 and 1: one no-issue, one major, one minor, none empty. "Done" gets
            // 0 on one question: one no-issue, two empty.
            await AnswerAsync(open.trip_id, "0", "2", "1");
            await AnswerAsync(done.trip_id, "0");

            var (trips, total) = await _fx.Get<ITrip_OwnDriver>().GetTripallmobile(user.user_id);
            Assert.Equal(2, total);
            var openRow = trips.Single(t => t.trip_id == open.trip_id);
            Assert.Equal((1, 1, 1, 0), (openRow.NoIssuesCount, openRow.MinorCount, openRow.MajorCount, openRow.EmptyCount));
            Assert.Equal(("Initiated", "phone truck", "To Do"), (openRow.trip_status, openRow.Vehicle.vehicle_name, openRow.inspection_status));
            var doneRow = trips.Single(t => t.trip_id == done.trip_id);
            Assert.Equal((1, 2, "Completed"), (doneRow.NoIssuesCount, doneRow.EmptyCount, doneRow.trip_status));

            // The dashboard shows the open trip, one completed and one incomplete trip, and the
            // stored image path prefixed with baseUrl, the same URL the phone list shows.
            var dash = await _fx.Get<ITrip_OwnDriver>().Getdriverdashboard(user.user_id);
            Assert.Equal(("Open", "Initiated", "phone truck"), (dash.TripDetails.trip_name, dash.TripDetails.trip_status, dash.Vehicle.vehicle_name));
            Assert.Equal((1, 1), (dash.DailyTripCount.CompletedCount, dash.DailyTripCount.IncompleteCount));
            Assert.Equal("To Do", dash.inspection_status);
            Assert.Equal(baseUrl + "/Images/p.png", dash.Vehicle.vehicle_image);
            Assert.Equal(dash.Vehicle.vehicle_image, openRow.Vehicle.vehicle_image);
            var counts = dash.InspectionCounts.OrderBy(c => c.ck_id).ToList();
            // For the open trip, the first checklist has "0" and "2" and is complete; the second
            // has one "1" and is complete too.
            Assert.Equal((1, 1, 0, 0, true), (counts[0].NoIssuesCount, counts[0].MajorCount, counts[0].MinorCount, counts[0].EmptyAnswerCount, counts[0].checklist_completed));
            Assert.Equal((1, true), (counts[1].MinorCount, counts[1].checklist_completed));
        }

        [Fact]
        public async Task An_own_driver_updates_reads_and_deletes_the_profile_with_the_service_manager()
        {
            var (user, _, _) = await OwnDriverAsync("profile");
            var (other, _, _) = await OwnDriverAsync("other");
            var service = _fx.Get<ITrip_OwnDriver>();
            var bytes = new byte[] { 5, 6 };
            // The update writes name into firstname along with the contact, address and company
            // fields, and saves the uploaded photo.
            var updated = await service.UpdateCaraiUser(new Update_CaraiUser
            {
                id = user.user_id, name = "Pat", email = "pat@own.test", phone = "777", address1 = "1 Road", city = "Leeds", zipcode = 12345,
                driving_licenceno = "DL-1", company_name = "Pat Haulage", profile_Image = Image(bytes, "me.jpg"),
            });
            Assert.Equal(bytes, File.ReadAllBytes(Saved(updated.profile_Image)));
            // A file claiming 104857601 bytes, one over 100 × 1024 × 1024, is refused with
            // InvalidOperationException.
            var huge = new FormFile(new MemoryStream(), 0, 104857601, "image", "huge.jpg");
            await Assert.ThrowsAsync<InvalidOperationException>(() => _fx.Get<ITrip_OwnDriver>().UpdateCaraiUser(new Update_CaraiUser { id = user.user_id, profile_Image = huge }));
            var read = await _fx.Get<ITrip_OwnDriver>().GetByUserIdNormal(user.user_id);
            Assert.Equal(("Pat", "pat@own.test", "777", 12345, "Pat Haulage"), (read.firstname, read.email, read.phone, read.zipcode.Value, read.company_name));

            // Finds a user other than the given id whose email or phone matches either argument;
            // matching only the caller's own details gives null.
            Assert.Equal(other.user_id, (await service.GetByEmailOrPhoneExcluding("other@own.test", "none", user.user_id)).user_id);
            Assert.Equal(other.user_id, (await service.GetByEmailOrPhoneExcluding("none", "555-other", user.user_id)).user_id);
            Assert.Null(await service.GetByEmailOrPhoneExcluding("pat@own.test", "777", user.user_id));

            // Service is null until a service manager is created for the user.
            Assert.Null((await service.GetByDriverrmal(user.user_id)).Service);
            await service.CreateServiceManager(new ServiceManager_Creation { carai_userid = user.user_id, Servicemanager_name = "Sam", company_zipcode = 999 });
            var withService = await _fx.Get<ITrip_OwnDriver>().GetByDriverrmal(user.user_id);
            // After creation the profile returns the manager, white_list false and the photo as an
            // https URL; id 0 gives null.
            Assert.Equal(("Pat", "Sam", 999, false), (withService.firstname, withService.Service.Servicemanager_name, withService.Service.company_zipcode.Value, withService.white_list));
            Assert.StartsWith("https://", withService.profile_Image);
            Assert.Null(await service.GetByDriverrmal(0));

            // Delete only sets Is_deleted, so the user can still be read; id 0 returns false.
            Assert.True(await service.DeleteUserAsync(user.user_id));
            Assert.True((await _fx.Get<ITrip_OwnDriver>().GetByUserIdNormal(user.user_id)).Is_deleted);
            Assert.False(await service.DeleteUserAsync(0));
        }

        [Fact]
        public async Task An_own_driver_updates_the_vehicle_and_reads_it_with_the_latest_inspection_counts()
        {
            var (user, vehicle, type) = await OwnDriverAsync("vehicle");
            var service = _fx.Get<ITrip_OwnDriver>();
            var bytes = new byte[] { 3, 1, 4 };
            var updated = await service.Updatevehicle(new Vehicle_CreateCarai
            {
                vc_id = vehicle.vc_id, vehicle_name = "Big Blue", vehicle_typeid = type.id, vin_number = "VIN9", license_plate = "OWN-9",
                trailer_number = "T-9", year = 2023, make = "Kenworth", model = "W990", updated_by = user.user_id, vehicle_image = Image(bytes),
            });
            Assert.Equal(bytes, File.ReadAllBytes(Saved(updated.vehicle_image)));

            // Reading the vehicle needs its owner's user id; any other user id gives null.
            var read = await _fx.Get<ITrip_OwnDriver>().GetByVehicleNormal(vehicle.vc_id, user.user_id);
            Assert.Equal(("Big Blue", type.type_name, "T-9", 2023), (read.vehicle_name, read.TypeName, read.trailer_number, read.year));
            Assert.StartsWith("https://", read.vehicle_image);
            // Before any trip the vehicle has no inspection counts.
            Assert.Empty(read.Inspections);
            Assert.Null(await service.GetByVehicleNormal(vehicle.vc_id, user.user_id + 1000));

            var trip = await service.CreateTripDriver(new Trip_CreatedOwn { trip_name = "V", vc_id = vehicle.vc_id, user_id = user.user_id });
            // The first two questions, those of the first checklist, are answered "2" (major); the
            // third question stays empty.
            await AnswerAsync(trip.trip_id, "2", "2");
            var withCounts = await _fx.Get<ITrip_OwnDriver>().GetByVehicleNormal(vehicle.vc_id, user.user_id);
            Assert.Equal("To Do", withCounts.inspection_status);
            var counts = withCounts.Inspections.OrderBy(c => c.ck_id).ToList();
            // The first checklist shows two major answers and is complete; the second has one
            // empty answer and is not.
            Assert.Equal((2, 0, true), (counts[0].MajorCount, counts[0].EmptyAnswerCount, counts[0].checklist_completed));
            Assert.Equal((1, false), (counts[1].EmptyAnswerCount, counts[1].checklist_completed));
        }

        [Fact]
        public async Task An_own_driver_creates_updates_and_reads_the_service_manager()
        {
            var (user, _, _) = await OwnDriverAsync("manager");
            var service = _fx.Get<ITrip_OwnDriver>();
            var created = await service.CreateServiceManager(new ServiceManager_Creation
            {
                carai_userid = user.user_id, Servicemanager_name = "Mo", Servicemanager_email = "mo@shop.test", company_name = "Mo's Shop",
                company_city = "York", company_zipcode = 111, created_by = user.user_id,
            });
            // The reference is "SE0-" plus service_id.
            Assert.Equal($"SE0-{created.service_id}", created.service_refid);

            // The update replaces the manager's name, phone, company name and city and records
            // updated_by.
            await _fx.Get<ITrip_OwnDriver>().UpdateserviceAsync(new ServiceManager_Update
            {
                service_id = created.service_id, Servicemanager_name = "Mo B", Servicemanager_phone = "888", company_name = "Mo's Garage",
                company_city = "Hull", updated_by = 4,
            });
            // GetByserviceid is called with the user id, not the service id, and returns the
            // updated row with updated_at set.
            var read = await _fx.Get<ITrip_OwnDriver>().GetByserviceid(user.user_id);
            Assert.Equal((created.service_id, "Mo B", "888", "Mo's Garage", "Hull", 4), (read.service_id, read.Servicemanager_name, read.Servicemanager_phone, read.company_name, read.company_city, read.updated_by.Value));
            Assert.NotNull(read.updated_at);
        }
    }
}
