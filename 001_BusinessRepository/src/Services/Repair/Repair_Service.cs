/*
 * Handles repair, breakdown and repair-log records for one tenant per call. Each public method
 * turns the domain name into "{domainname}.mom", reads that company's connection string from the
 * master company table, throws KeyNotFoundException if there is none, and opens a tenant context
 * through the factory that is disposed when the method ends. CreateRepair writes the repair, its
 * first log row, OPEN components for failed checklist items, an optional breakdown row, and push
 * notifications with stored notification rows. The two status updaters act only on status 2: they
 * stamp the end time, set the vehicle Active, move the linked type-2 service and notify. The list
 * methods add filters to one query, count it, page it, and add the vehicle plate per row.
 */
using BusinessRepository.IServices.Account;
using BusinessRepository.IServices.Fcm;
using BusinessRepository.IServices.Mob_Notification;
using BusinessRepository.IServices.Odometer;
using BusinessRepository.IServices.IRepair;
using BusinessRepository.IServices.Trip;
using BusinessRepository.IServices.User;
using BusinessRepository.IServices.Vehicle;
using BusinessRepository.IServices.Inspection;
using DataLayer.Data;
using DataLayer.IRepository;
using DataLayer.Models;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Mob_Notification;
using DataLayer.Models.Child.Odometer;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Child.Service;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Enum;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Master.Vehicle;
using DataLayer.Models.Request.Fcm;
using DataLayer.Models.Request.Inspection;
using DataLayer.Models.Request.Repair;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Company;
using WebApplication3.Hubs;
using BusinessRepository.IServices;
using DataLayer.Models.Request.Service;
using DataLayer.Models.Request.Trip;
using DataLayer.Models.Response;
using DataLayer.Models.Response.Repair;
using DataLayer.Models.Response.Service;
using DataLayer.Models.Response.Trip;
using DataLayer.Models.Response.Inspection;
using DataLayer.Response.Dashboard;
using DataLayer.Response.Driver;
using DataLayer.Utilities;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using MimeKit;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Dynamic.Core;
using Opt = Microsoft.AspNetCore.Http.IFormFile;
using BusinessRepository.IServices.IData;
using BusinessRepository.Services.Invoice;
using System.Security.Claims;
using System.Reflection.Metadata;
using BusinessRepository.Services.Notification;

namespace BusinessRepository.Services.Repair
{
    public partial class Repair_Service : IRepair_service
    {
        /// <summary>
        /// Master database context: every method reads the company table here to find the tenant's
        /// connection string, and the list and inspection methods also load vehicle_Type names from
        /// it.
        /// </summary>
        private readonly TruckDbContext _truckContext;
        /// <summary>
        /// Injected child context. Each method here declares a local with this same name for the
        /// tenant context it builds, so inside those methods the name refers to that local and not
        /// to this field.
        /// </summary>
        private readonly Child_dbcontext _child_Dbcontext;
        private readonly IDatabaseConnectionService _databaseConnectionService;
        /// <summary>
        /// Builds a tenant context from a connection string. Each method disposes the context it
        /// creates at the end of its using block or scope, so entities tracked in one call are not
        /// reachable from the next.
        /// </summary>
        private readonly IChildDbContextFactory _childDbContextFactory;
        private readonly IRepairComponent_Service _repairComponent_Service;
        private readonly IHubContext<TripNotificationHub> _hubContext;
        private readonly IAuditLog_Service _auditLog;
        /// <summary>
        /// Only stores the injected dependencies and does no lookups, so an unknown tenant only
        /// shows up as a KeyNotFoundException on the first method call.
        /// </summary>
        public Repair_Service(TruckDbContext truckDbContext, Child_dbcontext child_Dbcontext, IDatabaseConnectionService databaseConnectionService, IChildDbContextFactory childDbContextFactory, IRepairComponent_Service repairComponent_Service, IHubContext<TripNotificationHub> hubContext, IAuditLog_Service auditLog)
        {
            _truckContext = truckDbContext;
            _child_Dbcontext = child_Dbcontext;
            _databaseConnectionService = databaseConnectionService;
            _childDbContextFactory = childDbContextFactory;
            _repairComponent_Service = repairComponent_Service;
            _hubContext = hubContext;
            _auditLog = auditLog;
        }
        private const string baseUrl = "https://development-backend.example";
        #region BreakdownRepair

        /// <summary>
        /// Returns a Repair_System with id 0 to mean nothing was created. That happens when the
        /// repair still has open components, when neither the request nor any failed checklist item
        /// asks for a breakdown, or, on the breakdown path, when the trip or its inspection is not
        /// found. Otherwise it returns the saved repair. The breakdown row is written before the
        /// repair row, so that one check can return the id-0 result after the breakdown is already
        /// stored.
        /// </summary>
        public async Task<Repair_System> CreateRepair(Repair_Create repair_Create, string domainname)
        {
            // Tenant key is the domain plus ".mom". For example "fleet" matches only a company row
            // whose domain_name equals "fleet.mom", and any other spelling finds nothing.
            var companyName = $"{domainname}.mom";

            // Fetch connection string from master database
            var connectionString = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            // An unknown tenant throws instead of returning the id-0 result, so callers must
            // handle KeyNotFoundException separately from the "not created" case.
            if (connectionString == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            // Tenant context for this call. Createbreakdown opens its own context on the same
            // connection string, so the breakdown row is committed on its own and stays in place
            // if a later step here throws.
            using (var _child_Dbcontext = _childDbContextFactory.CreateDbContext(connectionString.connection_string))
            {
                // Check for active (incomplete) repair components of the same repair
                var hasIncompleteRepairComponent = await _child_Dbcontext.repair_Components
                    .Where(p => p.repair_id == repair_Create.repairid && p.status != RepairComponentStatus.COMPLETED)
                    .ToListAsync();

                // Any component of the same repairid whose status is not COMPLETED blocks
                // creation. For example components OPEN and COMPLETED give a count of 1 and the
                // id-0 result, while a repairid with no components gives 0 and continues.
                if (hasIncompleteRepairComponent.Count > 0)
                {
                    return new Repair_System { id = 0 };
                }

                // Check if any checklist component is "Not OK" and requires a breakdown
                var failedChecklistComponents = repair_Create.checklistcomponent?
                    .Where(c => c.ok_not_ok == 2 && c.breakdown) // Only if breakdown is true
                    .ToList();

                // Creation goes ahead if the request is a breakdown or at least one failed item
                // asks for a breakdown. For example, breakdown false with one item (2, breakdown
                // true) continues, but items that are only (2, breakdown false) return the id-0
                // result even though they failed.
                bool createRepairs = repair_Create.breakdown
                    || (failedChecklistComponents != null && failedChecklistComponents.Any());

                if (!createRepairs)
                {
                    return new Repair_System
                    {
                        id = 0,
                        created_by = 0,
                        repair_officer = 0,
                        repair_id = 0
                    };
                }

                // The breakdown path needs both the trip and its inspection, because the breakdown
                // row takes its vehicle and driver from the inspection rather than from the
                // request.
                if (repair_Create.breakdown == true)
                {
                    Trip_Creation existingtrip = await _child_Dbcontext.trip_Creation
                        .FirstOrDefaultAsync(i => i.trip_id == repair_Create.tripid);

                    if (existingtrip == null)
                    {
                        return new Repair_System
                        {
                            id = 0,
                            created_by = 0,
                            repair_officer = 0,
                            repair_id = 0
                        };
                    }

                    // The inspection is found through the trip's inspectionid, not through the
                    // request's inspection_id, so the two can refer to different inspections.
                    Inspection_Creation existinginspec = await _child_Dbcontext.Inspection_
                        .FirstOrDefaultAsync(i => i.Inspec_Id == existingtrip.inspectionid);

                    if (existinginspec == null)
                    {
                        return new Repair_System
                        {
                            id = 0,
                            created_by = 0,
                            repair_officer = 0,
                            repair_id = 0
                        };
                    }

                    // status must be 0 here, because Createbreakdown writes a row only for status
                    // 0. Any other value would make it return null without saving anything.
                    var breakdown_Create = new Breakdown_Create
                    {
                        vehicleid = existinginspec.vc_id,
                        driverid = existinginspec.user_id,
                        tripid = repair_Create.tripid,
                        odometer = repair_Create.odometer,
                        drivercomment = repair_Create.drivercomment,
                        driversign = repair_Create.driversign,
                        officercomment = repair_Create.officercomment,
                        officersign = repair_Create.officersign,
                        failedreason = repair_Create.failedreason,
                        status = 0,
                        createdby = repair_Create.userId, // Use repair_Create.userId user who created the inspection
                        fcmDevice = repair_Create.fcmDevice, // FCM device for push notifications
                    };

                    // The returned breakdown is not kept. The row can be found again later only
                    // through Getbreakdown by trip id.
                    await Createbreakdown(breakdown_Create, domainname);
                }

                // Create Repair component
                var repairComponents = new Repair_System
                {
                    repair_id = repair_Create.repairid,
                    image = repair_Create.image,
                    vehicle_id = repair_Create.vehicle_id,
                    service_id = repair_Create.service_id,
                    componentname_id = repair_Create.componentname_id,
                    inspection_id = repair_Create.inspection_id,
                    failed_Reason = repair_Create.failed_Reason,
                    createDate = repair_Create.createDate,
                    startDate = repair_Create.startDate,
                    startTime = string.IsNullOrEmpty(repair_Create.startTime) ? "" : repair_Create.startTime,
                    endTime = string.IsNullOrEmpty(repair_Create.endTime) ? "" : repair_Create.endTime,
                    createdby = repair_Create.userId,
                    repair_officer = repair_Create.repair_officer,
                    status = 0, // 0 Pending 1 Progress 2 Completed
                    note = repair_Create.note,
                };

                // Saved before the log and component rows, because both of them read repair_Id
                // from this entity after the save.
                _child_Dbcontext.repair_System.Add(repairComponents);
                await _child_Dbcontext.SaveChangesAsync();

                // Create Repair Logs
                {
                    // Check if it's a breakdown scenario
                    if (repair_Create.breakdown)
                    {
                        // On this branch breakdown is true, so fromstatus evaluates to 1 and
                        // tostatus to 0, recording a move from breakdown to pending. The repair
                        // officer, not the creator, is logged as userid.
                        var repair_Logs = new Repair_Logs
                        {
                            repair_id = repairComponents.repair_Id,
                            fromstatus = repair_Create.breakdown ? 1 : 0, // Breakdown scenario, use status = 1
                            tostatus = 0, // Set to pending (status 0)
                            userid = repair_Create.repair_officer,
                            logdate = DateTime.UtcNow
                        };

                        _child_Dbcontext.repair_Logs.Add(repair_Logs);
                        await _child_Dbcontext.SaveChangesAsync();
                    }
                    else
                    {
                        // Reached only when the request is not a breakdown but a failed checklist
                        // item asks for one. It logs 0 → 0, so every created repair still gets a
                        // first row for GetByRepairlogID.
                        var repair_Logs = new Repair_Logs
                        {
                            repair_id = repairComponents.repair_Id,
                            fromstatus = 0,
                            tostatus = 0,
                            userid = repair_Create.repair_officer,
                            logdate = DateTime.UtcNow
                        };

                        _child_Dbcontext.repair_Logs.Add(repair_Logs);
                        await _child_Dbcontext.SaveChangesAsync();
                    }
                }

                // Check for "Not OK" components and create RepairComponents
                if (repair_Create.checklistcomponent != null)
                {
                    int serviceid = repair_Create.service_id??1;
                    // Every item with ok_not_ok 2 becomes a component, whatever its breakdown
                    // flag. For example, three failed items with only one flagged for breakdown
                    // still give three OPEN components.
                    foreach (var (checklist, index) in repair_Create.checklistcomponent.Select((c, i) => (c, i)))
                    {
                        if (checklist.ok_not_ok == 2)
                        {
                            // Only the stored name changes: it becomes a new GUID plus the
                            // original extension, for example "brake.jpg" → "<guid>.jpg". This
                            // also changes the checklist object inside the caller's request.
                            if (!string.IsNullOrEmpty(checklist.image))
                            {
                                string newFileName = $"{Guid.NewGuid()}{Path.GetExtension(checklist.image)}";
                                checklist.image = newFileName;
                            }

                            // trip_id becomes 0 when the request has no trip. startTime is the
                            // current UTC time, while createDate is copied from the request.
                            var repairComponent = new RepairComponents
                            {
                                componentid = checklist.componentid,
                                partId = checklist.partId,
                                serviceid = repair_Create.service_id,
                                repair_id = repairComponents.repair_Id,
                                trip_id = repair_Create.tripid??0,
                                status = RepairComponentStatus.OPEN, // 0 new 1 progress 2 complete 3 rejected
                                startTime = DateTime.UtcNow,
                                image=checklist.image,
                                createby = repair_Create.repair_officer,
                                createDate = repair_Create.createDate
                            };

                            // Each component is saved on its own, so if a later component or
                            // notification fails, the repair, its log and the earlier components
                            // stay in the database.
                            _child_Dbcontext.repair_Components.Add(repairComponent);
                            await _child_Dbcontext.SaveChangesAsync();

                            // This runs once per failed component, and each pass sends to every
                            // device. For example, 3 failed items and 2 devices give 6 pushes and
                            // 6 stored notification rows.
                            if (repair_Create.fcmDevice.Count != 0)
                            {

                                // Template whose title, text, type and sentas are copied into the
                                // per-device rows. The template itself is never added to the
                                // context.
                                var notification = new Notification_Creation
                                {
                                    userId = repair_Create.createdby,
                                    tripId = repair_Create.tripid,
                                    companyname = domainname,
                                    title = "Component has issue",
                                    text = "Component has issue",
                                    type = "creation",
                                    deviceType = "",
                                    sentas = "Mom",
                                    date = DateTime.UtcNow,
                                    viewed = false,
                                    usertype = "User"
                                };

                                // Fetch FCM device tokens
                                List<FcmDevice_Create> driverdevice = repair_Create.fcmDevice;

                                // Send notifications via FCM (sends to mobile app)
                                if (driverdevice.Count != 0)
                                {
                                    foreach (var device in driverdevice)
                                    {
                                        // A new NotificationController for each device, with a
                                        // one-device list and that device's own type, so each
                                        // device gets a separate call.
                                        NotificationController notify = new NotificationController();
                                        await notify.Sendmsgfcm(new List<FcmDevice_Create> { device }, true, false, false, repair_Create.createdby, repair_Create.tripid, notification.title, notification.text, domainname, device.devicetype, "driver");

                                        // Stored row goes to the device owner, whose string userId
                                        // is read with uint.Parse. A non-numeric userId throws
                                        // after the push for that device has already been sent.
                                        Notification_Creation userNotification = new Notification_Creation
                                        {
                                            userId = uint.Parse(device.userId),
                                            tripId = repair_Create.tripid,
                                            companyname = domainname,
                                            title = notification.title,
                                            text = notification.text,
                                            type = notification.type,
                                            deviceType = device.devicetype,
                                            sentas = notification.sentas,
                                            date = DateTime.UtcNow,
                                            viewed = false,
                                            usertype = "User"
                                        };

                                        // Saved per device, so an exception on a later device
                                        // leaves the earlier rows in place.
                                        _child_Dbcontext.notification_.Add(userNotification);
                                        await _child_Dbcontext.SaveChangesAsync();
                                    }
                                }
                            }
                        }
                    }
                }

                // Returns the entity after its context has been disposed. Its fields, including
                // repair_Id, are filled in, but it can no longer be saved through that context.
                return repairComponents;
            }
        }

        /// <summary>
        /// Builds a detail view by chaining lookups: repair, then vehicle plate and service name,
        /// then inspection, driver and the inspection's components grouped by category. It returns
        /// null when the repair, its inspection or the components are absent. An absent vehicle or
        /// service only leaves that name null.
        /// </summary>
        public async Task<Repair_GetById> GetRepairById(int repair_id, string domainname)
        {
            var companyName = $"{domainname}.mom";

            // Fetch connection string from master database
            var connectionString = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (connectionString == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            using var _child_Dbcontext = _childDbContextFactory.CreateDbContext(connectionString.connection_string);
            var repairSystem = await _child_Dbcontext.repair_System
                .FirstOrDefaultAsync(r => r.repair_Id == repair_id);

            if (repairSystem == null)
            {
                return null; // Return null if no repair record is found
            }

            // Vehicle and service are optional. The null-conditional reads leave vehicleName and
            // servicename null instead of throwing.
            var vehicles = await _child_Dbcontext.Vehicle_Creation
                .FirstOrDefaultAsync(v => v.vc_id == repairSystem.vehicle_id);
            string vehicleName = vehicles?.license_plate;

            var service = await _child_Dbcontext.service_Creation
                .FirstOrDefaultAsync(s => s.id == repairSystem.service_id);
            string servicename = service?.Servicename;

            // The driver comes from the inspection's user_id, not from the repair's createdby or
            // repair_officer.
            var inspectiondetail = await _child_Dbcontext.Inspection_
                .Where(i => i.Inspec_Id == repairSystem.inspection_id)
                .Select(i => new
                {
                    vehicle_id = i.vc_id,
                    inspector_id = i.user_id,  // Assuming this is the driver ID
                    i.inspection_date,
                    i.inspection_start_time,
                    i.inspection_end_time
                })
                .FirstOrDefaultAsync();

            if (inspectiondetail == null)
                return null; // Handle case where inspection is not found

            int vehicleid = inspectiondetail.vehicle_id;
            int driverId = inspectiondetail.inspector_id; // Assuming inspector is the driver

            // The name is built as "first last" from the user row matched on the inspection's
            // user_id, so that row has to exist.
            var driver = await _child_Dbcontext.User_Creation
                .FirstOrDefaultAsync(v => v.user_id == driverId);
            string drivername = $"{driver.firstname} {driver.lastname}";

            int inspectionid = repairSystem.inspection_id;

            // Loads every component of the repair's inspection, not only failed ones, so the
            // result shows the whole checklist, each item with its Repair_Status.
            var inspectionComponents = await _child_Dbcontext.inspection_Components
                .Where(i => i.Inspection_id == inspectionid)
                .ToListAsync();

            if (inspectionComponents == null || inspectionComponents.Count == 0)
                return null; // Handle case where no components are found

            // Groups by Category. For example, components (Brakes, Pads) and (Brakes, Disc) become
            // one group "Brakes" holding "Brakes - Pads" and "Brakes - Disc".
            var data = inspectionComponents
                .GroupBy(i => i.Category)
                .Select(prt => new Repair_catgorylist
                {
                    catgoryname = prt.Key,
                    componentslist = prt.Select(i => new Repair_componentslist
                    {
                        id = i.id,
                        componentname = i.Category +" - "+ i.ComponentName,
                        status = i.Repair_Status
                    }).ToList()
                }).ToList();

            // status is the numeric code as text, for example "2". startDate falls back to
            // default(DateTime) when it is null. startTime is parsed and reformatted by
            // Timeformat, while endTime is passed on as stored.
            var result = new Repair_GetById
            {
                id = repairSystem.repair_Id,
                image = repairSystem.image,
                vehicle_id = repairSystem.vehicle_id,
                vehiclename = vehicleName,
                driver_id = driverId,
                drivername = drivername,
                inspection_id = repairSystem.inspection_id,
                service_id = repairSystem.service_id,
                service_name = servicename,
                componentname_id = repairSystem.componentname_id,
                failed_Reason = repairSystem.failed_Reason,
                status = repairSystem.status.ToString(),
                createDate = repairSystem.createDate,
                startTime = string.IsNullOrEmpty(repairSystem.startTime) ? "" : DateTime.Parse(repairSystem.startTime).Timeformat(),
                endTime = repairSystem.endTime,
                startDate = repairSystem.startDate ?? default(DateTime),
                createdby = repairSystem.createdby,
                repair_officer = repairSystem.repair_officer,
                repair_Components = data
            };

            return result;
        }
        /// <summary>
        /// Adds filters one after another (service type, vehicle type, from and to date, status
        /// name, search term), and a row must pass all of them. The query is then counted and
        /// paged.
        /// </summary>
        public async Task<(List<Repair_GetAll> repairHistory, int totalRecords)> GetRepairAsync(CompanyRequest queryParameters, string domainname)
        {
            var companyName = $"{domainname}.mom";

            // Fetch connection string from master database
            var connection_String = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (connection_String == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            using var _child_Dbcontext = _childDbContextFactory.CreateDbContext(connection_String.connection_string);
            // Read-only query: rows are only projected into response items and never saved.
            var repairsQuery = _child_Dbcontext.repair_System
                .AsNoTracking()
                .AsQueryable();

            // Uses the first service whose type equals servicetype. When no service matches, this
            // filter is skipped and does not empty the result.
            var service = await _child_Dbcontext.service_Creation
                .FirstOrDefaultAsync(s => s.type == queryParameters.servicetype);

            if (service !=null)
            {
                repairsQuery = repairsQuery.Where(s => s.service_id == service.id);
            }

            // Vehicle type names live in the master database, so they are loaded whole as an id →
            // name dictionary, and the tenant query is filtered through in-memory id lists.
            var vehicleTypes = await _truckContext.vehicle_Type
                .ToDictionaryAsync(v => v.id, v => v.type_name);
            if (queryParameters.vehicletype!=null)
            {
                // Exact name match. For example, vehicletype "Truck" with types {1: "Truck", 2:
                // "Van"} gives [1], then the vehicles of type 1, then the repairs on those
                // vehicles. An unknown name gives empty lists and therefore no repairs.
                var selectedvehicletypeIds = vehicleTypes
                    .Where(v => v.Value == queryParameters.vehicletype)
                    .Select(v => v.Key)
                    .ToList();

                var vehicleIds = await _child_Dbcontext.Vehicle_Creation
                    .Where(v => selectedvehicletypeIds.Contains(v.vehicle_typeid))
                    .Select(v => v.vc_id)
                    .ToListAsync();

                repairsQuery = repairsQuery.Where(t => vehicleIds.Contains(t.vehicle_id));
            }

            // Dates are day-month-four-digit-year and are compared on the date part only, so the
            // from bound includes that whole day. If parsing fails, parsedDate stays
            // DateTime.MinValue and that value is used in the comparison.
            if (!string.IsNullOrEmpty(queryParameters.fromdate))
            {
                DateTime.TryParseExact(queryParameters.fromdate, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate);
                repairsQuery = repairsQuery.Where(p => DateTime.Compare(p.startDate.Value.Date, parsedDate.Date) >= 0);
            }
            // The to bound also compares dates only, so repairs on the end day are included.
            if (!string.IsNullOrEmpty(queryParameters.todate))
            {
                DateTime.TryParseExact(queryParameters.todate, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate);
                repairsQuery = repairsQuery.Where(p => DateTime.Compare(p.startDate.Value.Date, parsedDate.Date) <= 0);
            }

            // Status is matched by display name in Status_formaintain, and its id is compared with
            // the repair's numeric status. No matching name means no status filter.
            var status = await _child_Dbcontext.Status_formaintain
                .FirstOrDefaultAsync(s => s.statusname == queryParameters.repairstatus);

            if (status != null)
            {
                repairsQuery = repairsQuery.Where(s => s.status == status.id);
            }

            // The search term is tried as a date first, then as a repair id. Anything else returns
            // an empty page with total 0. For example "42" selects repair_Id 42, and "abc" returns
            // nothing.
            if (!string.IsNullOrEmpty(queryParameters.searchTerm))
            {
                if (DateTime.TryParseExact(queryParameters.searchTerm, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
                {
                    repairsQuery = repairsQuery.Where(t => t.startDate.Value.Date == parsedDate.Date);
                }
                else if (int.TryParse(queryParameters.searchTerm, out var searchTermInt))
                {
                    repairsQuery = repairsQuery.Where(s => s.repair_Id == searchTermInt);
                }
                else
                {
                    return (new List<Repair_GetAll>(), 0);
                }
            }

            // Counted after filtering and before paging, so totalRecords is the full match count.
            // For example, 45 matches at page size 10 report 45 while returning at most 10.
            int totalRecords = await repairsQuery.CountAsync();

            // PageIndex starts at 1: page 3 of size 10 skips 20 and takes 10. No ordering is
            // applied before Skip, so which rows land on a page depends on the order the database
            // returns.
            var repairSystems = await repairsQuery
                .Skip((queryParameters.PageIndex - 1) * queryParameters.PageSize)
                .Take(queryParameters.PageSize)
                .ToListAsync();

            var repairGetAll = new List<Repair_GetAll>();

            // One vehicle query per repair on the page, so a page of 10 rows costs 10 extra round
            // trips.
            foreach (var repairSystem in repairSystems)
            {
                // Fetch vehicle data
                var vehicle = await _child_Dbcontext.Vehicle_Creation
                    .FirstOrDefaultAsync(v => v.vc_id == repairSystem.vehicle_id);

                // repairno joins plate and id: plate "AB123" with id 7 gives "AB123 - 7", and with
                // no vehicle it gives " - 7". job_id is "Job_7".
                var repairGetAllItem = new Repair_GetAll
                {
                    id = repairSystem.repair_Id,
                    repairno = $"{vehicle?.license_plate ?? ""} - {repairSystem.repair_Id}",
                    job_id = "Job_" + repairSystem.repair_Id,
                    vehicle_id = repairSystem.vehicle_id,
                    vehicle_number = vehicle?.license_plate,
                    privider_id = repairSystem.privider_id,
                    cost = repairSystem.cost,
                    createDate = repairSystem.createDate,
                    startDate = repairSystem.startDate.Dateformat(),
                    startTime = repairSystem.startTime,
                    endTime = repairSystem.endTime,
                    createdby = repairSystem.createdby,
                    repair_officer = repairSystem.repair_officer,
                    status = repairSystem.status.ToString(),
                    note = repairSystem.note,
                    image = repairSystem.image,
                    failed_Reason = repairSystem.failed_Reason
                };

                repairGetAll.Add(repairGetAllItem);
            }

            return (repairGetAll, totalRecords);
        }

        /// <summary>
        /// Overwrites every listed field from the request, including createDate and createdby, so
        /// callers must send the full record. Fields left null in the request overwrite stored
        /// values with null. If the id is not found, it returns null and saves nothing.
        /// </summary>
        public async Task<Repair_System> UpdateRepairAsync(Repair_UpdateRequest repair_update, string domainname)
        {
            var companyName = $"{domainname}.mom";

            // Fetch connection string from master database
            var connectionString = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (connectionString == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            using var _child_Dbcontext = _childDbContextFactory.CreateDbContext(connectionString.connection_string);

            // Use FirstOrDefaultAsync with AsTracking for updates
            var repairComponent = await _child_Dbcontext.repair_System
                .AsTracking()
                .FirstOrDefaultAsync(p => p.repair_Id == repair_update.id);

            if (repairComponent != null)
            {
                // Update fields
                repairComponent.repair_id = repair_update.repairid;
                repairComponent.vehicle_id = repair_update.vehicle_id;
                repairComponent.privider_id = repair_update.privider_id;
                repairComponent.inspection_id = repair_update.inspection_id;
                repairComponent.cost = repair_update.cost;
                repairComponent.createDate = repair_update.createDate;
                repairComponent.startDate = repair_update.startDate;
                // Null or empty times are stored as "", the same as in CreateRepair.
                repairComponent.startTime = string.IsNullOrEmpty(repair_update.startTime) ? "" : repair_update.startTime;
                repairComponent.endTime = string.IsNullOrEmpty(repair_update.endTime) ? "" : repair_update.endTime;
                repairComponent.service_id = repair_update.service_id;
                repairComponent.failed_Reason = repair_update.failed_Reason;
                // The request's status is cast to its int code, which is how repair_System stores
                // status.
                repairComponent.status = (int)repair_update.status;
                repairComponent.note = repair_update.note;
                repairComponent.createdby = repair_update.userId;
                repairComponent.repair_officer = repair_update.repair_officer;

                // Update marks the entity as modified as a whole, so every mapped column is
                // written, not only the ones that changed.
                _child_Dbcontext.repair_System.Update(repairComponent);
                await _child_Dbcontext.SaveChangesAsync();
            }

            return repairComponent;
        }

        /// <summary>
        /// Returns true when at least one component of the repair is not COMPLETED, so true means
        /// work is still open. A repair with no components gives false.
        /// </summary>
        public async Task<bool> CheckCompleteStatus(int repair_id, string domainname)
        {
            var companyName = $"{domainname}.mom";

            // Fetch connection string from master database
            var connectionString = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (connectionString == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            using (var _child_Dbcontext = _childDbContextFactory.CreateDbContext(connectionString.connection_string))
            {
                // The whole matching set is loaded only to test whether it has any rows.
                var repaircomponent = await _child_Dbcontext.repair_Components
                    .Where(p => p.repair_id == repair_id && p.status != RepairComponentStatus.COMPLETED)
                    .ToListAsync();
                return repaircomponent.Count > 0;
            }
        }

        /// <summary>
        /// Plain entity lookup with no related data. It returns null when the id is not found, and
        /// the entity comes back after its context is disposed.
        /// </summary>
        public async Task<Repair_System> GetRepairByIdNormal(int repair_id, string domainname)
        {
            var companyName = $"{domainname}.mom";

            // Fetch connection string from master database
            var connectionString = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (connectionString == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            using var _child_Dbcontext = _childDbContextFactory.CreateDbContext(connectionString.connection_string);
            return await _child_Dbcontext.repair_System
                .Where(p => p.repair_Id == repair_id)
                .FirstOrDefaultAsync();
        }

        //Breakdown

        public async Task<Breakdown_Reason> Createbreakdown(Breakdown_Create breakdown_Create, string domainname)
        {
            // Only status 0 creates a row. Any other status returns null without touching either
            // database, even for an unknown tenant.
            if (breakdown_Create.status == 0)
            {
                var companyName = $"{domainname}.mom";
                var connectionString = await _truckContext.company
                    .Where(c => c.domain_name == companyName)
                    .Select(c => new { c.connection_string })
                    .FirstOrDefaultAsync();

                if (connectionString == null)
                {
                    throw new KeyNotFoundException("Company not found");
                }
                // Separate context from any caller's, so the row is committed here no matter what
                // the caller does afterwards.
                using var _child_Dbcontext = _childDbContextFactory.CreateDbContext(connectionString.connection_string);

                // createdate falls back to the current UTC time when the request leaves it null.
                var breakdown_Reason = new Breakdown_Reason
                {
                    vehicleid = breakdown_Create.vehicleid,
                    driverid = breakdown_Create.driverid,
                    tripid = breakdown_Create.tripid,
                    odometer = breakdown_Create.odometer,
                    drivercomment = breakdown_Create.drivercomment,
                    driversign = breakdown_Create.driversign,
                    officercomment = breakdown_Create.officercomment,
                    officersign = breakdown_Create.officersign,
                    failedreason = breakdown_Create.failedreason,
                    status = breakdown_Create.status,
                    createdby = breakdown_Create.createdby,
                    createdate = breakdown_Create.createdate ?? System.DateTime.UtcNow
                };

                _child_Dbcontext.breakdown_Reason.Add(breakdown_Reason);
                await _child_Dbcontext.SaveChangesAsync();

                return breakdown_Reason;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first breakdown row found for the trip, or null when there is none. No
        /// ordering is applied, so if a trip has several rows, which one comes back is not fixed.
        /// </summary>
        public async Task<Breakdown_Reason> Getbreakdown(int tripid, string domainname)
        {
            var companyName = $"{domainname}.mom";
            var connectionString = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (connectionString == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            using var _child_Dbcontext = _childDbContextFactory.CreateDbContext(connectionString.connection_string);
            var breakdown_Reason = await _child_Dbcontext.breakdown_Reason
                .FirstOrDefaultAsync(b => b.tripid == tripid);

            return breakdown_Reason; // Return null if no record is found
        }
        #endregion

        #region Repair Components

        /// <summary>
        /// Follows trip → vehicle type → inspection and returns a one-item list. It returns null
        /// when the trip is not found, has no inspectionid, or its inspection is not found.
        /// </summary>
        public async Task<List<inspectionList_repair>> GetInspectionByTripIdAsync(int tripId, string domainname)
        {
            var companyName = $"{domainname}.mom";

            // Fetch connection string from master database
            var connectionString = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (connectionString == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            using var _child_Dbcontext = _childDbContextFactory.CreateDbContext(connectionString.connection_string);

            // Retrieve TripInspectionId based on the tripId
            var trip = await _child_Dbcontext.trip_Creation
                .Where(t => t.trip_id == tripId)
                .Select(t => new { vehicleid = t.vc_id, t.vehicle_type, t.inspectionid, t.remarks })
                .SingleOrDefaultAsync();

            // A trip that is not found and a trip with no inspectionid both give null here.
            if (trip?.inspectionid == null)
            {
                return null; // Return null if trip is not found or TripInspectionId is null
            }

            // The type id is read from the vehicle row, not from the vehicle_type column projected
            // from the trip.
            var vechicletype = await _child_Dbcontext.Vehicle_Creation
            .Where(t => t.vc_id == trip.vehicleid)
            .Select(t => (int?)t.vehicle_typeid)
            .SingleOrDefaultAsync();

            // Retrieve all vehicle types from the master database
            var vehicleTypes = await _truckContext.vehicle_Type
                .ToDictionaryAsync(vt => vt.id, vt => vt.type_name);

            var inspection = await _child_Dbcontext.Inspection_
               .Where(i => i.Inspec_Id == trip.inspectionid)
               .Select(i => new
               {
                   createDate = i.inspection_date,
                   vehicleType = vehicleTypes.ContainsKey(vechicletype ?? 0)
                       ? vehicleTypes[vechicletype ?? 0]
                       : null,
                   inspectionId = i.Inspec_Id,
                   tripLogId = i.triplog,
                   failedreason = i.failedreason // Add failedreason from Inspection_ table
               })
               .OrderByDescending(i => i.createDate) // Sort by createDate in descending order
               .Select(i => new inspectionList_repair
               {
                   createDate = i.createDate,
                   vehicleType = i.vehicleType,
                   inspectionId = i.inspectionId,
                   tripLogId = i.tripLogId,
                   remarks = i.failedreason // Map failedreason to remarks
               })
               .FirstOrDefaultAsync();

            if (inspection == null)
            {
                return null; // Return null if the inspection is not found
            }

            // Return the inspection details
            return new List<inspectionList_repair> { inspection };
        }


        /// <summary>
        /// Sets the new status. Only status 2 also stamps endTime and the note, sets the vehicle
        /// Active, moves the linked type-2 service to "upcoming" and notifies devices. Any other
        /// status changes only the status. Returns null if the repair is not found.
        /// </summary>
        public async Task<Repair_System> UpdateCompleteAsync(SummaryRepair summaryRepair, string domainname)
        {
            string companyName = $"{domainname}.mom";

            // Fetch connection string from master database
            var connectionString = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (connectionString == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            using var _child_Dbcontext = _childDbContextFactory.CreateDbContext(connectionString.connection_string);

            var repairComponent = await _child_Dbcontext.repair_System
                .FirstOrDefaultAsync(p => p.repair_Id == summaryRepair.id);

            if (repairComponent != null)
            {
                // Update status
                repairComponent.status = summaryRepair.status;

                // Handle "Completed" status
                if (summaryRepair.status == 2)
                {
                    // endTime is the current UTC time as formatted by Timeformat, so it records
                    // when completion was processed, not a time sent by the caller.
                    repairComponent.endTime = DateTime.UtcNow.Timeformat();
                    repairComponent.note = summaryRepair.note;

                    // The vehicle is set Active and saved at once with synchronous calls, before
                    // the service and notification steps. It stays Active even if a later step
                    // throws.
                    var vehstatuschange = _child_Dbcontext.Vehicle_Creation.FirstOrDefault(p => p.vc_id == repairComponent.vehicle_id);
                    if (vehstatuschange != null)
                    {
                        vehstatuschange.status = DataLayer.Models.Enums.Status.Active;
                        _child_Dbcontext.Vehicle_Creation.Update(vehstatuschange);
                        _child_Dbcontext.SaveChanges();
                    }

                    // Status is found by trimmed, lower-cased name, so " Upcoming " matches. If no
                    // such status exists, the service step is skipped.
                    var maintenanceStatus = await _child_Dbcontext.Status_formaintain
                        .FirstOrDefaultAsync(p => p.statusname.Trim().ToLower() == "upcoming"); 

                    if (maintenanceStatus != null)
                    {
                        // Only a service of type 2 with the repair's service_id is moved.
                        // scheduleDate takes the repair's createDate and completedDate the current
                        // UTC time. The change is saved by the next SaveChangesAsync.
                        var servicerequest = await _child_Dbcontext.service_Creation
                        .FirstOrDefaultAsync(p => p.id == repairComponent.service_id && p.type == 2);
                        if (servicerequest != null)
                        {
                            servicerequest.maintenanceStatus = maintenanceStatus.id;
                            servicerequest.scheduleDate = repairComponent.createDate;
                            servicerequest.completedDate = DateTime.UtcNow;
                            _child_Dbcontext.service_Creation.Update(servicerequest);
                        }
                    }

                   

                    // Handle Notifications
                    if (summaryRepair.fcmDevice?.Any() == true)
                    {
                        var notification = new Notification_Creation
                        {
                            userId = summaryRepair.createdby,
                            tripId = 0,
                            companyname = domainname,
                            title = "Your maintenance finished",
                            text = "Done, we’ve wrapped up your car session. Thanks for coming by.",
                            type = "Completed",
                            deviceType = "",
                            sentas = "Mom",
                            date = DateTime.UtcNow,
                            viewed = false,
                            usertype= "User"
                        };

                        NotificationController notify = new NotificationController();
                        List<FcmDevice_Create> driverdevice = summaryRepair.fcmDevice;
                        // One push call covers the whole device list and uses the first device's
                        // type for all of them, unlike CreateRepair, which sends to each device
                        // separately.
                        await notify.Sendmsgfcm(summaryRepair.fcmDevice, true, false, false, summaryRepair.createdby, 0, notification.title, notification.text, domainname, driverdevice.FirstOrDefault().devicetype, "driver");
                            // Only one notification row is stored, for the first device's user,
                            // whatever the number of devices. Its userId is read with uint.Parse.
                            Notification_Creation userNotification = new Notification_Creation
                            {
                                userId = uint.Parse(driverdevice.FirstOrDefault().userId),
                                tripId = 0,
                                companyname = domainname,
                                title = notification.title,
                                text = notification.text,
                                type = notification.type,
                                deviceType = "",
                                sentas = notification.sentas,
                                date = DateTime.UtcNow,
                                viewed = false,
                                usertype = "User"
                            };

                            // This save also commits the service change marked above, because
                            // SaveChangesAsync writes every pending change in the context.
                            _child_Dbcontext.notification_.Add(userNotification);
                            await _child_Dbcontext.SaveChangesAsync();
                        
                    }


                }

                // Final save, run for every status, writes the repair and anything still pending.
                _child_Dbcontext.repair_System.Update(repairComponent);
                await _child_Dbcontext.SaveChangesAsync();
            }

            return repairComponent;
        }

        #endregion

        #region RepairLogs

        /// <summary>
        /// Returns every log row of the repair in database order, or an empty list when there are
        /// none.
        /// </summary>
        public async Task<List<Repair_Logs>> GetByRepairlogID(int repairid, string domainname)
        {
            string companyName = $"{domainname}.mom";

            // Fetch connection string from master database
            var connectionString = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (connectionString == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            using var _child_Dbcontext = _childDbContextFactory.CreateDbContext(connectionString.connection_string);

            return await _child_Dbcontext.repair_Logs
                .Where(p => p.repair_id == repairid)
                .ToListAsync();
        }

        #endregion

        #region UpdateRepairStatus

        /// <summary>
        /// Like UpdateCompleteAsync, but it first overwrites repair_id, vehicle_id and service_id
        /// from the request, and it picks the maintenance status by id 2 instead of by name.
        /// Returns null if the repair is not found.
        /// </summary>
        public async Task<Repair_System> UpdateRepairStatus(Repair_Status repairComponent_update, string domainname)
        {
            string companyName = $"{domainname}.mom";

            // Fetch connection string from master database
            var connectionString = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (connectionString == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            using var _child_Dbcontext = _childDbContextFactory.CreateDbContext(connectionString.connection_string);

            var existingRepairComponent = await _child_Dbcontext.repair_System
                .FirstOrDefaultAsync(p => p.repair_Id == repairComponent_update.id);

            if (existingRepairComponent != null)
            {
                // Update repair status
                existingRepairComponent.repair_id = repairComponent_update.repairid;
                // The status-2 steps below use the vehicle_id and service_id assigned here. The
                // vehicle set Active and the service updated are therefore the ones named in the
                // request, not the ones stored before.
                existingRepairComponent.vehicle_id = repairComponent_update.vehicle_id;
                existingRepairComponent.service_id = repairComponent_update.service_id;
                existingRepairComponent.status = repairComponent_update.status;

                if (repairComponent_update.status == 2)
                {
                    existingRepairComponent.endTime = DateTime.UtcNow.Timeformat();
                    existingRepairComponent.note = repairComponent_update.note;

                    var vehstatuschange = _child_Dbcontext.Vehicle_Creation.FirstOrDefault(p => p.vc_id == existingRepairComponent.vehicle_id);
                    if (vehstatuschange != null)
                    {
                        vehstatuschange.status = DataLayer.Models.Enums.Status.Active;
                        _child_Dbcontext.Vehicle_Creation.Update(vehstatuschange);
                        _child_Dbcontext.SaveChanges();
                    }

                    // Status row is fixed to id 2. Only maintenanceStatus of the matching type-2
                    // service is changed; its schedule and completion dates are left as they are.
                    var status = await _child_Dbcontext.Status_formaintain
                        .FirstOrDefaultAsync(p => p.id == 2);

                    if (status != null)
                    {
                        var servicerequest = await _child_Dbcontext.service_Creation
                        .FirstOrDefaultAsync(p => p.id == existingRepairComponent.service_id && p.type == 2);
                        if (servicerequest != null)
                        {
                            servicerequest.maintenanceStatus = status.id;
                            _child_Dbcontext.service_Creation.Update(servicerequest);
                        }
                    }

                    // Handle Notifications
                    if (repairComponent_update.fcmDevice?.Any() == true)
                    {
                        // The template leaves type and usertype unset, so the stored row below
                        // copies a null type.
                        var notification = new Notification_Creation
                        {
                            userId = repairComponent_update.createdby,
                            title = "Finished",
                            text = "Your maintenance Finished",
                            companyname = domainname,
                            tripId = 0,
                            deviceType = "",
                            sentas = "Mom",
                            date = DateTime.UtcNow,
                            viewed = false,
                        };

                        // Send notifications via FCM (sends to mobile app)
                        List<FcmDevice_Create> driverdevice = repairComponent_update.fcmDevice;

                        if (driverdevice.Count != 0)
                        {
                            NotificationController notify = new NotificationController();
                            // One push call for the whole device list, using the first device's
                            // type for all of them.
                            await notify.Sendmsgfcm(repairComponent_update.fcmDevice, true, false, false, repairComponent_update.createdby, 0, notification.title, notification.text, domainname, driverdevice.FirstOrDefault().devicetype, "driver");
                            // A single stored row for the first device's user, whose string userId
                            // is read with uint.Parse.
                            Notification_Creation userNotification = new Notification_Creation
                            {
                                userId = uint.Parse(driverdevice.FirstOrDefault().userId),
                                tripId = 0,
                                companyname = domainname,
                                title = notification.title,
                                text = notification.text,
                                type = notification.type,
                                deviceType = "",
                                sentas = notification.sentas,
                                date = DateTime.UtcNow,
                                viewed = false,
                                usertype = "User"
                            };

                            _child_Dbcontext.notification_.Add(userNotification);
                            await _child_Dbcontext.SaveChangesAsync();
                        }
                    }
                }

                // Final save writes the repair and the pending service change. It runs for every
                // status, not only 2.
                _child_Dbcontext.repair_System.Update(existingRepairComponent);
                await _child_Dbcontext.SaveChangesAsync();
            }

            return existingRepairComponent;
        }

        #endregion

        /// <summary>
        /// Same from/to date, status-name, search and paging rules as GetRepairAsync, but with no
        /// service or vehicle-type filters. Items carry the id as repairpoid and the numeric status
        /// unconverted.
        /// </summary>
        public async Task<(List<Repair_Invoiceid> repairinvoiceHistory, int totalRecords)> GetRepairinvoiceAsync(CompanyRequest queryParameters, string domainname)
        {
            var companyName = $"{domainname}.mom";

            // Fetch connection string from master database
            var connection_String = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (connection_String == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            using var _child_Dbcontext = _childDbContextFactory.CreateDbContext(connection_String.connection_string);
            var repairsQuery = _child_Dbcontext.repair_System
                .AsNoTracking()
                .AsQueryable();

            if (!string.IsNullOrEmpty(queryParameters.fromdate))
            {
                // Date bounds compare only the date part and include the whole day at each end. A
                // failed parse leaves DateTime.MinValue as the bound.
                DateTime.TryParseExact(queryParameters.fromdate, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate);
                repairsQuery = repairsQuery.Where(p => DateTime.Compare(p.startDate.Value.Date, parsedDate.Date) >= 0);
            }
            if (!string.IsNullOrEmpty(queryParameters.todate))
            {
                DateTime.TryParseExact(queryParameters.todate, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate);
                repairsQuery = repairsQuery.Where(p => DateTime.Compare(p.startDate.Value.Date, parsedDate.Date) <= 0);
            }

            var status = await _child_Dbcontext.Status_formaintain
                .FirstOrDefaultAsync(s => s.statusname == queryParameters.repairstatus);

            if (status != null)
            {
                repairsQuery = repairsQuery.Where(s => s.status == status.id);
            }

            // Date first, then repair id. Any other term returns an empty page with total 0.
            if (!string.IsNullOrEmpty(queryParameters.searchTerm))
            {
                if (DateTime.TryParseExact(queryParameters.searchTerm, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
                {
                    repairsQuery = repairsQuery.Where(t => t.startDate.Value.Date == parsedDate.Date);
                }
                else if (int.TryParse(queryParameters.searchTerm, out var searchTermInt))
                {
                    repairsQuery = repairsQuery.Where(s => s.repair_Id == searchTermInt);
                }
                else
                {
                    return (new List<Repair_Invoiceid>(), 0);
                }
            }

            // Total is counted before paging, so callers can compute the page count from it.
            int totalRecords = await repairsQuery.CountAsync();

            // Pages start at 1 with no ordering applied. Page 2 of size 25 skips 25 rows.
            var repairSystems = await repairsQuery
                .Skip((queryParameters.PageIndex - 1) * queryParameters.PageSize)
                .Take(queryParameters.PageSize)
                .ToListAsync();

            var repairinvoicehis = new List<Repair_Invoiceid>();
            foreach (var repairSystem in repairSystems)
            {
                // Fetch vehicle data
                var vehicle = await _child_Dbcontext.Vehicle_Creation
                    .FirstOrDefaultAsync(v => v.vc_id == repairSystem.vehicle_id);

                // repairno is "plate - id" and job_id is "Job_" plus the id, as in GetRepairAsync.
                // Status stays an int here instead of text.
                var repairGetAllItem = new Repair_Invoiceid
                {
                    repairpoid = repairSystem.repair_Id,
                    repairno = $"{vehicle?.license_plate ?? ""} - {repairSystem.repair_Id}",
                    job_id = "Job_" + repairSystem.repair_Id,
                    vehicle_id = repairSystem.vehicle_id,
                    vehicle_number = vehicle?.license_plate,
                    privider_id = repairSystem.privider_id,
                    cost = repairSystem.cost,
                    createDate = repairSystem.createDate,
                    startDate = repairSystem.startDate.Dateformat(),
                    startTime = repairSystem.startTime,
                    endTime = repairSystem.endTime,
                    createdby = repairSystem.createdby,
                    repair_officer = repairSystem.repair_officer,
                    status = repairSystem.status,
                    note = repairSystem.note,
                    image = repairSystem.image,
                    failed_Reason = repairSystem.failed_Reason
                };

                repairinvoicehis.Add(repairGetAllItem);
            }

            return (repairinvoicehis, totalRecords);
        }
        /// <summary>
        /// Filters by exact service name instead of service type and has no status filter. The
        /// date, search and paging rules match GetRepairAsync.
        /// </summary>
        public async Task<(List<Repair_GetAll> repairHistory, int totalRecords)> GetRepairserviceAsync(CompanyRequestservice queryParameters, string domainname)
        {
            var companyName = $"{domainname}.mom";

            // Fetch connection string from master database
            var connection_String = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (connection_String == null)
            {
                throw new KeyNotFoundException("Company not found");
            }
            using var _child_Dbcontext = _childDbContextFactory.CreateDbContext(connection_String.connection_string);
            var repairsQuery = _child_Dbcontext.repair_System
                .AsNoTracking()
                .AsQueryable();

            // An empty name or one that matches no service leaves the query unfiltered by service.
            if (!string.IsNullOrEmpty(queryParameters.services))
            {
                var service = await _child_Dbcontext.service_Creation
                .FirstOrDefaultAsync(s => s.Servicename == queryParameters.services);

                if (service != null)
                {
                    repairsQuery = repairsQuery.Where(s => s.service_id == service.id);
                }
            }

            if (!string.IsNullOrEmpty(queryParameters.fromdate))
            {
                DateTime.TryParseExact(queryParameters.fromdate, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate);
                repairsQuery = repairsQuery.Where(p => DateTime.Compare(p.startDate.Value.Date, parsedDate.Date) >= 0);
            }
            if (!string.IsNullOrEmpty(queryParameters.todate))
            {
                DateTime.TryParseExact(queryParameters.todate, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate);
                repairsQuery = repairsQuery.Where(p => DateTime.Compare(p.startDate.Value.Date, parsedDate.Date) <= 0);
            }

            // Date first, then repair id. Any other term returns an empty page with total 0.
            if (!string.IsNullOrEmpty(queryParameters.searchTerm))
            {
                if (DateTime.TryParseExact(queryParameters.searchTerm, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
                {
                    repairsQuery = repairsQuery.Where(t => t.startDate.Value.Date == parsedDate.Date);
                }
                else if (int.TryParse(queryParameters.searchTerm, out var searchTermInt))
                {
                    repairsQuery = repairsQuery.Where(s => s.repair_Id == searchTermInt);
                }
                else
                {
                    return (new List<Repair_GetAll>(), 0);
                }
            }

            // Counted before paging, so the total covers every matching repair.
            int totalRecords = await repairsQuery.CountAsync();



            var repairSystems = await repairsQuery
                .Skip((queryParameters.PageIndex - 1) * queryParameters.PageSize)
                .Take(queryParameters.PageSize)
                .ToListAsync();

            var repairGetAll = new List<Repair_GetAll>();

            foreach (var repairSystem in repairSystems)
            {
                // Fetch vehicle data
                var vehicle = await _child_Dbcontext.Vehicle_Creation
                    .FirstOrDefaultAsync(v => v.vc_id == repairSystem.vehicle_id);

                // startTime joins start and end, for example "09:00 - 11:30". When both are stored
                // as "" it becomes " - ".
                var repairGetAllItem = new Repair_GetAll
                {
                    id = repairSystem.repair_Id,
                    repairno = $"{vehicle?.license_plate ?? ""} - {repairSystem.repair_Id}",
                    job_id = "Job_" + repairSystem.repair_Id,
                    vehicle_id = repairSystem.vehicle_id,
                    vehicle_number = vehicle?.license_plate,
                    privider_id = repairSystem.privider_id,
                    cost = repairSystem.cost,
                    createDate = repairSystem.createDate,
                    startDate = repairSystem.startDate.Dateformat(),
                    startTime = repairSystem.startTime + " " + "-" + " " + repairSystem.endTime,
                    endTime = repairSystem.endTime,
                    createdby = repairSystem.createdby,
                    repair_officer = repairSystem.repair_officer,
                    status = repairSystem.status.ToString(),
                    note = repairSystem.note,
                    image = repairSystem.image,
                    failed_Reason = repairSystem.failed_Reason
                };

                repairGetAll.Add(repairGetAllItem);
            }

            return (repairGetAll, totalRecords);
        }
    }
}
