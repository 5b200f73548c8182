/*
 * Manages each tenant company's vehicle records. Every tenant-scoped method first turns a domain
 * name into a company row in the shared master database, reads that row's connection string, and
 * asks the factory for a child context for that tenant. Creating, reading, searching with paging,
 * updating, changing status and deleting vehicles all run against that per-call context, which is
 * disposed in a finally block before the method returns. Uploaded vehicle images are written under
 * wwwroot/Images with a GUID file name and stored as a relative path; the two list methods turn
 * that path into an absolute URL by prefixing the base address. Vehicle type names and the active
 * type list come from the master context, while the trip, inspection and user counts for the
 * dashboard come from the tenant context.
 */
using BusinessRepository.Services.Data;
using BusinessRepository.IServices.IData;
using BusinessRepository.IServices.ITruck_Details;
using BusinessRepository.IServices.IUsers;
using DataLayer.Data;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Enum;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Master.Vehicle;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Truck;
using DataLayer.Models.Request.Tutorial;
using DataLayer.Models.Response.vehicle;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.Extensions.Configuration;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BusinessRepository.Services.Truck_Detail
{
    /// <summary>
    /// Holds no per-tenant state: the master context is injected once, and every tenant-scoped call
    /// asks the factory for its own context and disposes it itself.
    /// </summary>
    public class Truck_Service : ITruck_Service
    {
        /// <summary>
        /// Master database context. It holds the company table, which maps domain names to tenant
        /// connection strings, and the shared vehicle_types table.
        /// </summary>
        private readonly TruckDbContext _truckContext;
        private readonly Child_dbcontext _child_Dbcontext;
        private readonly IDatabaseConnectionService _databaseConnectionService;
        /// <summary>
        /// Builds a child context from a tenant connection string. Each method that calls it owns
        /// the returned context and disposes it in its finally block.
        /// </summary>
        private readonly IChildDbContextFactory _childDbContextFactory;

        /// <summary>
        /// Prefixed to stored relative image paths when vehicles are listed, so "/Images/x.png"
        /// becomes this address followed by "/Images/x.png". It has no trailing slash because
        /// stored paths begin with one.
        /// </summary>
        private const string baseUrl = "https://development-truckingapp-backend.example";

        /// <summary>
        /// Only stores the injected services; no database work happens until a method is called.
        /// </summary>
        public Truck_Service(TruckDbContext truckDbContext,
            Child_dbcontext child_Dbcontext,
            IDatabaseConnectionService databaseConnectionService,
            IChildDbContextFactory childDbContextFactory
            )
        {
            _truckContext = truckDbContext;
            _child_Dbcontext = child_Dbcontext;
            _databaseConnectionService = databaseConnectionService;
            _childDbContextFactory = childDbContextFactory;
        }
        /// <summary>
        /// Saves the optional image first, then resolves the tenant, derives the next reference id
        /// and inserts the vehicle. It returns a separate copy that carries the generated vc_id.
        /// </summary>
        public async Task<Vehicle_Creation> CreateTruck(CreateTruck_Details_Request createTruck_Details_, string domainname)
        {
            // Stays null when no image is uploaded, so the record's vehicle_image is stored as
            // null and the list methods return null instead of a URL.
            string path = null;

            // A zero-length upload is treated the same as no upload.
            if (createTruck_Details_.vehicle_image != null && createTruck_Details_.vehicle_image.Length > 0)
            {
                // Whatever extension UploadExtensions.Image returns is appended to the GUID below,
                // so the saved file name ends with that extension.
                var fileExtension = UploadExtensions.Image(createTruck_Details_.vehicle_image);

                // The folder is built from the process's current directory, so files land under
                // wwwroot/Images of the directory the app was started from.
                path = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");

                // A fresh GUID for each upload keeps file names unique, so two uploads with the
                // same original name don't overwrite each other.
                var fileName = Guid.NewGuid().ToString() + fileExtension;
                var filePath = Path.Combine(path, fileName);
                // Creates wwwroot/Images on first use; the call does nothing when the folder
                // already exists.
                Directory.CreateDirectory(path);
                int retryCount = 0;

                // Allows up to three write attempts. Trace: attempt 0 fails with an IOException,
                // waits 100 ms and retryCount becomes 1; attempt 1 fails, waits and retryCount
                // becomes 2; attempt 2 fails and a new IOException carrying the original message
                // is thrown. The loop therefore ends only by success (break) or by throwing, so
                // the path assignment after it runs only after a successful write.
                while (retryCount < 3)
                {
                    try
                    {
                        // FileMode.Create truncates any partial file left by a failed attempt, and
                        // FileShare.None blocks other writers during the copy. The await using
                        // closes the stream before the next attempt or the break.
                        await using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                        await createTruck_Details_.vehicle_image.CopyToAsync(stream);
                        break;
                    }
                    catch (IOException ioEx)
                    {
                        // On the third failure the error goes to the caller, and no vehicle row is
                        // created because the database work comes later.
                        if (retryCount == 2)
                        {
                            throw new IOException("Error saving image: " + ioEx.Message);
                        }

                        // Wait a bit before retrying
                        await Task.Delay(100);
                    }
                    retryCount++;
                }

                // Set the path after successful save
                path = "/Images/" + fileName;
            }

            // The tenant lookup key is the domain plus ".mom", so "tenant1" becomes "tenant1.mom".
            // This must match company.domain_name exactly.
            var companyName = domainname + ".mom";
            // Projects only the connection string, so the master query reads just that column.
            var connectionInfo = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    connection_string = c.connection_string
                })
                .FirstOrDefaultAsync();

            // An unknown domain stops here, before any tenant context is created.
            if (connectionInfo == null) throw new KeyNotFoundException("Company not found");
            // The context is created outside the try, so if the factory throws there is nothing
            // for the finally block to dispose.
            var _context = _childDbContextFactory.CreateDbContext(connectionInfo.connection_string);

            try
            {
                // Reads the row with the highest vc_id to derive the next reference id.
                var truck = await _context.vehicle_creations.OrderByDescending(t => t.vc_id).FirstOrDefaultAsync();


                string vcrefid = string.Empty;
                // An empty table gives "VE0-1". Otherwise the highest existing vc_id plus one is
                // used, so a highest vc_id of 41 gives "VE0-42".
                if (truck == null)
                {
                    vcrefid = "VE0-1";
                }
                else
                {
                    int nextIdNumber = truck.vc_id + 1;
                    vcrefid = $"VE0-{nextIdNumber}";
                }


                // New vehicles always start unassigned and in service. created_by, created_at and
                // status are taken from the request as given.
                var create_vehicle = new Vehicle_Creation
                {
                    vehicle_name = createTruck_Details_.vehicle_name,
                    vc_refid = vcrefid,
                    license_plate = createTruck_Details_.license_plate,
                    vin_number = createTruck_Details_.vin_number,
                    year = createTruck_Details_.year,
                    make = createTruck_Details_.make,
                    model = createTruck_Details_.model,
                    vehicle_typeid = createTruck_Details_.vehicle_typeid,
                    vehicle_description = createTruck_Details_.vehicle_description,
                    created_by = createTruck_Details_.created_by,
                    created_at = createTruck_Details_.created_at,
                    vehicle_image = path,
                    status = createTruck_Details_.status,
                    assigned_status = false,
                    outofservice = false
                };

                _context.vehicle_creations.Add(create_vehicle);
                // After the save, EF Core writes the database-generated vc_id back onto
                // create_vehicle, and the returned copy reads it from there.
                await _context.SaveChangesAsync();
                // Returns a new object built from the saved entity rather than the tracked one,
                // leaving out assigned_status and outofservice. vehicle_image here is the relative
                // path, not a URL.
                return new Vehicle_Creation
                {
                    vc_id = create_vehicle.vc_id,
                    vc_refid = create_vehicle.vc_refid,
                    vehicle_name = create_vehicle.vehicle_name,
                    license_plate = create_vehicle.license_plate,
                    vin_number = create_vehicle.vin_number,
                    year = create_vehicle.year,
                    make = create_vehicle.make,
                    model = create_vehicle.model,
                    vehicle_typeid = create_vehicle.vehicle_typeid,
                    vehicle_description = create_vehicle.vehicle_description,
                    created_by = create_vehicle.created_by,
                    created_at = create_vehicle.created_at,
                    vehicle_image = path,
                    status = create_vehicle.status
                };

            }
            finally
            {
                // Disposes the tenant context on every exit, including when SaveChangesAsync
                // throws.
                if (_context is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }

        }


        /// <summary>
        /// Lists every vehicle of the tenant with no filter, paging or ordering, mapping images to
        /// absolute URLs. vc_refid and the type name are not filled in.
        /// </summary>
        public async Task<IEnumerable<Get_Vehicle>> GetTruck(string domainname)
        {
            var companyName = domainname + ".mom";
            var connectionInfo = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    connection_string = c.connection_string
                })
                .FirstOrDefaultAsync();

            if (connectionInfo == null) throw new KeyNotFoundException("Company not found");
            var _context = _childDbContextFactory.CreateDbContext(connectionInfo.connection_string);

            try
            {
                // The projection runs inside the query, so only the listed columns are read. An
                // empty or null image path maps to null rather than to a bare base address.
                var get_Vehicle = await _context.vehicle_creations
                .Select(v => new Get_Vehicle
                {
                    vc_id = v.vc_id,
                    vehicle_name = v.vehicle_name,
                    vehicle_typeid = v.vehicle_typeid,
                    license_plate = v.license_plate,
                    year = v.year,
                    make = v.make,
                    model = v.model,
                    vehicle_image = string.IsNullOrEmpty(v.vehicle_image) ? null : string.Format("{0}{1}", baseUrl, v.vehicle_image),
                    status = v.status
                })
                .ToListAsync();

                return get_Vehicle;
            }
            finally
            {
                if (_context is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }

        }


        #region  <-----------------------------------  Vehicle pagination   --------------------------------> 
        /// <summary>
        /// Filters, sorts and pages the tenant's vehicles, then adds vehicle type names from the
        /// master database. It returns one page together with the number of matches before paging.
        /// </summary>
        public async Task<(List<Get_Vehicle> Vehicle, int totalcount)> GetTruckAsync(CompanyRequest queryParameters, string domainname)
        {
            var companyName = domainname + ".mom";
            var connectionInfo = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    connection_string = c.connection_string
                })
                .FirstOrDefaultAsync();

            if (connectionInfo == null) throw new KeyNotFoundException("Company not found");
            var _context = _childDbContextFactory.CreateDbContext(connectionInfo.connection_string);

            try
            {
                // Kept as an IQueryable, so the search, sort, count and paging are each translated
                // into SQL rather than run in memory.
                var vehicelsquery = _context.vehicle_creations.AsQueryable();

                // A blank or whitespace-only search term applies no filter.
                if (!string.IsNullOrWhiteSpace(queryParameters.SearchTerm))
                {
                    // A numeric term matches vehicle_typeid and year exactly; a non-numeric term
                    // is matched as text against their string form. In both cases it is also
                    // matched as a substring of name, model, make and plate. For example, "2019"
                    // finds year 2019, type id 2019, or a plate containing "2019"; "abc" can never
                    // match the digit-only id or year text, so only the text fields can match it.
                    var isInteger = int.TryParse(queryParameters.SearchTerm, out var searchTermAsInt);

                    vehicelsquery = vehicelsquery.Where(vc =>
                    (isInteger ? vc.vehicle_typeid == searchTermAsInt : vc.vehicle_typeid.ToString().Contains(queryParameters.SearchTerm)) ||
                    (isInteger ? vc.year == searchTermAsInt : vc.year.ToString().Contains(queryParameters.SearchTerm)) ||
                    vc.vehicle_name.Contains(queryParameters.SearchTerm) ||
                    vc.model.Contains(queryParameters.SearchTerm) ||
                    vc.make.Contains(queryParameters.SearchTerm) ||
                    vc.license_plate.Contains(queryParameters.SearchTerm));
                }

                if (!string.IsNullOrWhiteSpace(queryParameters.SortBy))
                {
                    // The key is trimmed and lowercased, so " Make " and "MAKE" both select the
                    // make case.
                    var SortBy = queryParameters.SortBy.Trim().ToLower();
                    // Used only by the listed keys; the default branch ignores it.
                    var sortDescending = queryParameters.SortDescending;
                    switch (SortBy)
                    {
                        case "vehicle_typeid":
                            vehicelsquery = sortDescending
                           ? vehicelsquery.OrderByDescending(vc => vc.vehicle_typeid)
                           : vehicelsquery.OrderBy(vc => vc.vehicle_typeid);
                            break;

                        case "vehicle_name":
                            vehicelsquery = sortDescending
                                  ? vehicelsquery.OrderByDescending(vc => vc.vehicle_name)
                                  : vehicelsquery.OrderBy(vc => vc.vehicle_name);
                            break;

                        case "year":
                            vehicelsquery = sortDescending
                                  ? vehicelsquery.OrderByDescending(vc => vc.year)
                                  : vehicelsquery.OrderBy(vc => vc.year);
                            break;

                        case "model":
                            vehicelsquery = sortDescending
                                    ? vehicelsquery.OrderByDescending(vc => vc.model)
                                    : vehicelsquery.OrderBy(vc => vc.model);
                            break;
                        case "make":
                            vehicelsquery = sortDescending
                                  ? vehicelsquery.OrderByDescending(vc => vc.make)
                                  : vehicelsquery.OrderBy(vc => vc.make);
                            break;

                        case "license_plate":
                            vehicelsquery = sortDescending
                                   ? vehicelsquery.OrderByDescending(vc => vc.license_plate)
                                   : vehicelsquery.OrderBy(vc => vc.license_plate);
                            break;

                        case "vc_id":
                            vehicelsquery = sortDescending
                                    ? vehicelsquery.OrderByDescending(vc => vc.vc_id)
                                    : vehicelsquery.OrderBy(vc => vc.vc_id);
                            break;

                        case "status":
                            vehicelsquery = sortDescending
                                    ? vehicelsquery.OrderByDescending(vc => vc.status)
                                    : vehicelsquery.OrderBy(vc => vc.status);
                            break;

                        // An unknown sort key falls back to newest first by vc_id, the same order
                        // used when no key is given.
                        default:
                            vehicelsquery = vehicelsquery.OrderByDescending(vc => vc.vc_id);
                            break;
                    }
                }
                else
                {
                    // Without a sort key the newest vehicles come first, which also gives paging a
                    // fixed order.
                    vehicelsquery = vehicelsquery.OrderByDescending(vc => vc.vc_id);
                }

                // Counts after the search filter and before Skip/Take, so totalcount covers all
                // matches and can be used to work out the number of pages.
                var totalCount = await vehicelsquery.CountAsync();

                // PageNumber is 1-based: page 3 with PageSize 10 skips 20 rows and takes rows 21
                // to 30, and page 1 skips none.
                var Vehicle = await vehicelsquery.Skip((queryParameters.PageNumber - 1) * queryParameters.PageSize)
                                                    .Take(queryParameters.PageSize)
                                                    .ToListAsync();
                // Collects the distinct type ids of this page only, so the master query fetches
                // just the names it needs.
                var vehicleTypeIds = Vehicle.Select(vc => vc.vehicle_typeid).Distinct().ToList();
                // Type names live in the master database, not the tenant one, so they are fetched
                // separately through the master context and keyed by id.
                var vehicleTypes = await _truckContext.vehicle_types
                    .Where(vt => vehicleTypeIds.Contains(vt.id))
                    .ToDictionaryAsync(vt => vt.id, vt => vt.type_name);

                // Maps in memory after both queries. A type id with no master row gets a null
                // vehical_typename instead of throwing.
                var get_Vehicles = Vehicle.Select(vc => new Get_Vehicle
                {
                    vc_id = vc.vc_id,
                    vc_refid = vc.vc_refid,
                    vehicle_name = vc.vehicle_name,
                    vehicle_typeid = vc.vehicle_typeid,
                    license_plate = vc.license_plate,
                    year = vc.year,
                    make = vc.make,
                    model = vc.model,
                    vehical_typename = vehicleTypes.ContainsKey(vc.vehicle_typeid) ? vehicleTypes[vc.vehicle_typeid] : null,
                    vehicle_image = string.IsNullOrEmpty(vc.vehicle_image) ? null : string.Format("{0}{1}", baseUrl, vc.vehicle_image),
                    status = vc.status,
                    vin_number = vc.vin_number,
                    vehicle_description = vc.vehicle_description
                }).ToList();

                return (get_Vehicles, totalcount: totalCount);
            }
            finally
            {
                if (_context is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }

        #endregion  <-----------------------------------  Vehicle pagination   -------------------------------->



        /// <summary>
        /// Looks up one vehicle by the primary key carried in the request. FindAsync returns null
        /// when no row has that key, and the stored image path is returned without the base
        /// address.
        /// </summary>
        public async Task<Vehicle_Creation> GetByTruckId(Truck_Request truck_Request, string domainname)
        {
            var companyName = domainname + ".mom";
            var connectionInfo = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    connection_string = c.connection_string
                })
                .FirstOrDefaultAsync();

            if (connectionInfo == null) throw new KeyNotFoundException("Company not found");
            var _context = _childDbContextFactory.CreateDbContext(connectionInfo.connection_string);
            try
            {
                var truck = await _context.vehicle_creations.FindAsync(truck_Request.TruckId);

                return truck;
            }
            finally
            {
                if (_context is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Does the same lookup as GetByTruckId, with the key passed directly.
        /// </summary>
        public async Task<Vehicle_Creation> GetByTruckIdNormal(int id, string domainname)
        {
            var companyName = domainname + ".mom";
            var connectionInfo = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    connection_string = c.connection_string
                })
                .FirstOrDefaultAsync();

            if (connectionInfo == null) throw new KeyNotFoundException("Company not found");
            var _context = _childDbContextFactory.CreateDbContext(connectionInfo.connection_string);
            try
            {
                var truck = await _context.vehicle_creations.FindAsync(id);

                return truck;
            }
            finally
            {
                if (_context is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Loads the vehicle by vc_id, optionally replaces its image, overwrites the editable
        /// fields from the request and saves. The entity is tracked by this context, so
        /// SaveChangesAsync writes the changed values.
        /// </summary>
        public async Task<Vehicle_Creation> UpdateTruck(Truck_Update_Request truck_Update_n, string domainname)
        {
            var companyName = domainname + ".mom";
            var connectionInfo = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    connection_string = c.connection_string,
                })
                .FirstOrDefaultAsync();

            if (connectionInfo == null) throw new KeyNotFoundException("Company not found");
            var _context = _childDbContextFactory.CreateDbContext(connectionInfo.connection_string);
            try
            {
                // Loaded through the same context that saves it, so the assignments below are
                // tracked.
                var truck = await _context.vehicle_creations.FindAsync(truck_Update_n.vc_id);

                string path = null;
                // With no new upload the stored image path is kept. With one, a new file is
                // written by the same three-attempt loop as in CreateTruck and its path replaces
                // the stored one.
                if (truck_Update_n.vehicle_image != null && truck_Update_n.vehicle_image.Length > 0)
                {
                    var fileExtension = UploadExtensions.Image(truck_Update_n.vehicle_image);

                    path = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");

                    var fileName = Guid.NewGuid().ToString() + fileExtension;
                    var filePath = Path.Combine(path, fileName);
                    Directory.CreateDirectory(path);

                    int retryCount = 0;

                    while (retryCount < 3)
                    {
                        try
                        {
                            await using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                            await truck_Update_n.vehicle_image.CopyToAsync(stream);
                            break;
                        }
                        catch (IOException ioEx)
                        {
                            if (retryCount == 2)
                            {
                                throw new IOException("Error saving image: " + ioEx.Message);
                            }

                            // Wait a bit before retrying
                            await Task.Delay(100);
                        }
                        retryCount++;
                    }
                    // Set the path after successful save
                    path = "/Images/" + fileName;
                    truck.vehicle_image = path;
                }

                // Every listed field is overwritten with the request's value, even a null or
                // default one. assigned_status, outofservice and the created_* fields are left
                // unchanged.
                truck.vc_id = truck_Update_n.vc_id;
                truck.vehicle_name = truck_Update_n.vehicle_name;
                truck.license_plate = truck_Update_n.license_plate;
                truck.vin_number = truck_Update_n.vin_number;
                truck.make = truck_Update_n.make;
                truck.model = truck_Update_n.model;
                truck.year = truck_Update_n.year;
                truck.updated_by = truck_Update_n.updated_by;
                truck.updated_at = truck_Update_n.updated_at;
                truck.vehicle_description = truck_Update_n.vehicle_description;
                truck.status = truck_Update_n.status;
                truck.vehicle_typeid = truck_Update_n.vehicle_typeid;

                await _context.SaveChangesAsync();
                // Returns the tracked entity itself, with the relative image path.
                return truck;
            }
            finally
            {
                if (_context is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }

        }


        /// <summary>
        /// Sets a vehicle's status from a numeric value. It returns false without writing when no
        /// vehicle has the id or the value is not a defined Status member, and true after saving.
        /// </summary>
        public async Task<bool> UpdateTruckStatus(Update_Status update_Status, string domainname)
        {
            var companyName = domainname + ".mom";
            var connectionInfo = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    connection_string = c.connection_string,
                })
                .FirstOrDefaultAsync();

            if (connectionInfo == null) throw new KeyNotFoundException("Company not found");
            var _context = _childDbContextFactory.CreateDbContext(connectionInfo.connection_string);
            try
            {
                // FindAsync checks entities already tracked by this context before querying the
                // database.
                var vehicle = await _context.vehicle_creations.FindAsync(update_Status.Id);
                if (vehicle == null)
                    return false;

                // Enum.IsDefined guards the cast below, since a plain cast to Status accepts any
                // number and would let an undefined value be stored.
                var isKnownStatus = Enum.IsDefined(typeof(Status), update_Status.isActive);

                if (isKnownStatus)
                {
                    vehicle.status = (Status)(update_Status.isActive);
                    await _context.SaveChangesAsync();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                if (_context is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }

        }


        /// <summary>
        /// Deletes a vehicle by id and returns true once saved. If MySQL reports that other rows
        /// still reference the vehicle, the error is turned into false; any other exception
        /// propagates.
        /// </summary>
        public async Task<bool> DeleteTruckAsync(int id, string domainname)
        {
            var companyName = domainname + ".mom";
            var connectionInfo = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    connection_string = c.connection_string,
                })
                .FirstOrDefaultAsync();

            if (connectionInfo == null) throw new KeyNotFoundException("Company not found");
            var _context = _childDbContextFactory.CreateDbContext(connectionInfo.connection_string);

            try
            {
                // Remove only marks the entity for deletion; the DELETE runs in SaveChangesAsync,
                // which is where a foreign-key error surfaces.
                var vehicle = await _context.vehicle_creations.FindAsync(id);

                _context.vehicle_creations.Remove(vehicle);
                await _context.SaveChangesAsync();
                return true;
            }
            catch (DbUpdateException dbEx)
                when (dbEx.InnerException is MySqlException mySqlEx &&
                      mySqlEx.Number == (int)MySqlErrorCode.RowIsReferenced2)
            {
                // RowIsReferenced2 is MySQL's error for deleting a parent row that child rows
                // still reference through a foreign key. Filtering on the inner exception leaves
                // all other update errors unhandled.
                Console.WriteLine("Cannot delete Truck as it is referenced in other records.");
                return false;
            }
            finally
            {
                if (_context is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the shared vehicle types with Active status from the master database. It takes no
        /// domain, so every tenant sees the same list.
        /// </summary>
        public async Task<IEnumerable<GetVehicle_type>> GetVehicle_type()
        {
            var activeVehicleTypes = await _truckContext.vehicle_types
           .Where(vt => vt.status == Status.Active)
           .Select(vt => new GetVehicle_type
           {
               id = vt.id,
               type_name = vt.type_name
           })
           .ToListAsync();

            return activeVehicleTypes;
        }

        /// <summary>
        /// Lists vehicles free for a new trip: active, in service, not broken down and unassigned.
        /// For each one it adds the status of its first loaded trip and a label from the first
        /// inspection that has an on-road status.
        /// </summary>
        public async Task<IEnumerable<Get_VehicleAll>> Getvehicletrip(string domainname)
        {
            var companyName = domainname + ".mom";
            var connectionInfo = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    connection_string = c.connection_string,
                })
                .FirstOrDefaultAsync();

            if (connectionInfo == null) throw new KeyNotFoundException("Company not found");
            var _context = _childDbContextFactory.CreateDbContext(connectionInfo.connection_string);
            try
            {
                // Include and ThenInclude load each vehicle's trips and their inspections in this
                // query, so the loop below can read them from memory; all four filter conditions
                // run in SQL.
                var vehicles = await _context.vehicle_creations.Include(vc => vc.trip_Creations).ThenInclude(tc => tc.Inspection_Creations)
                    .Where(vc => vc.status == Status.Active && !vc.outofservice && !vc.breakdown_status && !vc.assigned_status).ToListAsync();
                var details = new List<Get_VehicleAll>();

                foreach (var truck in vehicles)
                {
                    if (truck.outofservice)
                        continue;

                    // Trips come from the vehicle's own navigation collection, and the vc_id check
                    // keeps only trips that point at this vehicle.
                    var releventTrip = truck.trip_Creations.Where(tc => tc.vc_id == truck.vc_id);

                    // No sort is applied, so "first" means the first trip in the loaded
                    // collection. With no trips, or a null order_status, trip_status is null.
                    var trip_status = releventTrip.FirstOrDefault()?.order_status?.ToString();

                    // Flattens all inspections of those trips, drops those without a status and
                    // labels the first remaining one. For example, statuses [null, Major, Minor]
                    // give "major". Any status other than the three named ones is labelled "no
                    // issues", and if none has a value the result is null.
                    var inspectionstatus = releventTrip.SelectMany(tc => tc.Inspection_Creations)
                                                       .Select(ic => ic.vehicleonroad_status)
                                                       .Where(status => status.HasValue)
                                                       .Select(status => status == VehicleOnroadStatus.NoIssues ? "no issues" :
                                                                         status == VehicleOnroadStatus.Major ? "major" :
                                                                         status == VehicleOnroadStatus.Minor ? "minor" : "no issues")
                                                       .FirstOrDefault();

                    details.Add(new Get_VehicleAll
                    {
                        vc_id = truck.vc_id,
                        vc_refid = truck.vc_refid,
                        vehicle_name = truck.vehicle_name,
                       vehicle_description=truck.vehicle_description,
                       vin_number=truck.vin_number,
                        license_plate = truck.license_plate,
                        trip_status = trip_status,
                        vehicle_status = inspectionstatus,
                    });
                }
                return details;
            }
            finally
            {
                if (_context is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }

        }
        /// <summary>
        /// Returns the id and name of every active vehicle, whatever its assignment, service or
        /// breakdown state, unlike Getvehicletrip, which lists only free vehicles.
        /// </summary>
        public async Task<IEnumerable<Get_Vehicletrip>> Getvehicletripedit(string domainname)
        {
            var companyName = domainname + ".mom";
            var connectionInfo = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    connection_string = c.connection_string,
                })
                .FirstOrDefaultAsync();

            if (connectionInfo == null) throw new KeyNotFoundException("Company not found");
            var _context = _childDbContextFactory.CreateDbContext(connectionInfo.connection_string);
            try
            {
                var vehicles = await _context.vehicle_creations.Include(vc => vc.trip_Creations).ThenInclude(tc => tc.Inspection_Creations)
                    .Where(vc => vc.status == Status.Active).ToListAsync();
                var details = new List<Get_Vehicletrip>();

                foreach (var truck in vehicles)
                {
                    var sendtrip = new Get_Vehicletrip
                    {
                        vc_id = truck.vc_id,
                        vehicle_name = truck.vehicle_name,
                    };
                    details.Add(sendtrip);

                }
                return details;
            }
            finally
            {
                if (_context is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }


        #region <=========================== Country_status_Assigned_or_Unassigned ================================>
        /// <summary>
        /// Counts the tenant's vehicles by assigned_status with two separate COUNT queries. No
        /// status or service filter is applied, so inactive and out-of-service vehicles are counted
        /// too.
        /// </summary>
        public async Task<(int assigned, int unassigned)> CountAssignedAndUnassignedStatusAsync(string domainname)
        {
            var companyName = domainname + ".mom";
            var connectionInfo = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    connection_string = c.connection_string
                })
                .FirstOrDefaultAsync();

            if (connectionInfo == null) throw new KeyNotFoundException("Company not found");
            var _context = _childDbContextFactory.CreateDbContext(connectionInfo.connection_string);

            try
            {
                // The awaits run one after another because a single DbContext cannot run two
                // queries at the same time.
                var assignedcount = await _context.vehicle_creations
                    .CountAsync(v => v.assigned_status == true);

                var unassignedcount = await _context.vehicle_creations
                    .CountAsync(v => v.assigned_status == false);

                return (assignedcount, unassignedcount);
            }
            finally
            {
                if (_context is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }
        #endregion <=========================== Country_status_Assigned_or_Unassigned ================================>


        #region <=========================== Dashboard_status_Assigned_or_Unassigned ================================>
        /// <summary>
        /// Gathers eight dashboard counts from the tenant database and returns them as a named
        /// tuple. Driver counts include only active users with the driver role, and coordinator
        /// counts are split by Active and Inactive status.
        /// </summary>
        public async Task<(int driverassigned, int driverunassigned,
            int vehicleassigned, int brokencount, int tripfinished, int tripinprogress,
            int adminusersactive, int adminusersinactive)> dashboardCountAssignedAndUnassignedStatusAsync(string domainname)
        {
            var companyName = domainname + ".mom";
            var connectionInfo = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    connection_string = c.connection_string
                })
                .FirstOrDefaultAsync();

            if (connectionInfo == null) throw new KeyNotFoundException("Company not found");
            var _context = _childDbContextFactory.CreateDbContext(connectionInfo.connection_string);

            try
            {
                // roles is stored as an int, so the Roles enum value is cast for the comparison.
                var assignedcount = await _context.User_Creation
                                          .CountAsync(u => u.assigned_status == true && 
                                          (u.roles == (int)Roles.Driver) && 
                                          u.status == Status.Active);

                var unassignedcount = await _context.User_Creation
                                          .CountAsync(u => u.assigned_status == false && 
                                          (u.roles == (int)Roles.Driver) && 
                                          u.status == Status.Active);

                // Counts assigned vehicles whatever their status or service state.
                var assignedvehiclecount = await _context.vehicle_creations
                   .CountAsync(v => v.assigned_status == true);

                // brokencount is filled from the outofservice flag, not from breakdown_status.
                var outOfServiceVehicleCount = await _context.vehicle_creations
                    .CountAsync(v => v.outofservice == true);

                // Only Completed and InProgress trips are counted, so trips in any other order
                // state appear in neither count.
                var completedTripCount = await _context.Set<Trip_Creation>()
                 .Where(u => u.order_status == OrderStatus.Completed).CountAsync();


                var inProgressTripCount = await _context.Set<Trip_Creation>()
                    .Where(u => u.order_status == OrderStatus.InProgress).CountAsync();


                // Coordinators with a status other than Active or Inactive fall into neither
                // count.
                var activeCoordinatorCount = await _context.User_Creation
                                   .CountAsync(u =>  u.status == Status.Active && u.roles==(int)Roles.Cordinator);

                var inactiveCoordinatorCount = await _context.User_Creation
                         .CountAsync(u => u.status == Status.Inactive && u.roles == (int)Roles.Cordinator);

                // Each query has been awaited in turn on the one context before this tuple is
                // built; these element names are what callers read.
                return (driverassigned: assignedcount, driverunassigned: unassignedcount,
                    vehicleassigned: assignedvehiclecount, brokencount: outOfServiceVehicleCount,
                    tripfinished: completedTripCount, tripinprogress: inProgressTripCount,
                    adminusersactive: activeCoordinatorCount, adminusersinactive: inactiveCoordinatorCount);
            }
            finally
            {
                if (_context is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }
        #endregion <=========================== Dashboard_status_Assigned_or_Unassigned ================================>



    }
}
