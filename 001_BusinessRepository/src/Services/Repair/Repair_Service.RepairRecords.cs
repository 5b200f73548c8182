/*
 * Reads repair records from a tenant's own database. Each method first finds the tenant by adding
 * ".mom" to the given domain name and looking up its connection string in the shared company
 * table, and throws KeyNotFoundException when no company matches. It then opens a short-lived
 * child context through the factory, runs its query there, and disposes the context before
 * returning. The two list methods chain inner joins from a repair to its inspection, trip, vehicle
 * and users, and project the combined rows into response objects. They count the full filtered set
 * and return one page, ordered by repair id with the newest first.
 */
using BusinessRepository.IServices.IRepair;
using BusinessRepository.Global_Function;
using DataLayer.Models.Child.Repair;
using DataLayer.Models.DB_Context_Model.Common;
using DataLayer.Models.Request.Paging;
using DataLayer.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using BusinessRepository.Notification_Hup;
using DataLayer.Models.Master.Company;
using System.Data;
using DataLayer.Data;
using System.Linq.Dynamic.Core;
using DataLayer.Models.Request.Invoice;
using DataLayer.Models.Custom;
using DataLayer.Models.Response.Repair;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Response.StartTrip;
using DataLayer.Models.Notification.Admin;
using DataLayer.Models.Child.User;
using DataLayer.Models.Child.Item;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Child.Trailer.Trailer_Owner;
using static BusinessRepository.Services.Repair.Repair_Service;
using static BusinessRepository.Services.Trip.Trip_Service;
using DataLayer.Models.Master.Role;
namespace BusinessRepository.Services.Repair
{
    public partial class Repair_Service : IRepair_service
    {
        /// <summary>
        /// Returns the repair whose repair_Id matches, or null when the tenant database holds no
        /// such row. A missing tenant raises an exception instead, so callers can tell the two
        /// cases apart.
        /// </summary>
        public async Task<Repair_System> GetRepairById(int repair_id, string domainname)
        {
            // Fetch company connection string
            var companyName = domainname + ".mom";
            // The projection reads only connection_string from the master company table, so the
            // lookup does not load the whole company entity.
            var connectionStringResult = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    c.connection_string
                })
                .FirstOrDefaultAsync();

            // A domain with no matching company row stops here, before any tenant context is
            // created.
            if (connectionStringResult == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            // Create a context for the company database
            using (var _runtimeContext = _childDbContextFactory.CreateDbContext(connectionStringResult.connection_string))
            {
                // Query the repairs for the specific repair_id
                var repairs = await _runtimeContext.repair_Systems
                    .Where(p => p.repair_Id == repair_id)
                    .FirstOrDefaultAsync(); // Get the specific repair by repair_id

                // Callers receive this entity after the using block has disposed its context, so
                // they cannot rely on that context to load anything more for it.
                return repairs;
            }

        }

        /// <summary>
        /// Lists repairs with their invoice, trip, vehicle, inspection, driver and owner,
        /// optionally limited to one invoice. It returns the requested page together with the count
        /// of all matching rows, so callers can work out page totals.
        /// </summary>
        public async Task<(List<Repair_Invoiceid> repair_creation, int TotalRecordsCount)> GetRepairByidInviocieid(CompanyRequest queryParameters, string domainname)
        {
            // Fetch company connection string
            var companyName = domainname + ".mom";
            // This is the same tenant lookup as in GetRepairById: only the connection string is
            // fetched, keyed by the domain with ".mom" appended.
            var connectionStringResult = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            // An unknown domain ends the call here with KeyNotFoundException.
            if (connectionStringResult == null)
                throw new KeyNotFoundException("Company not found");

            // Repairs are first filtered by invoice, and a null InvoiceId turns the filter off so
            // every invoice is included. They are then inner-joined in turn to the inspection, the
            // trip, the vehicle (through the inspection), the driver and owner (both through the
            // trip, against the same user table) and the invoice. Because every join is inner, a
            // repair that lacks any of these related rows is left out of both the page and the
            // count. The query is only composed here; nothing runs until CountAsync.
            using (var _mySqlContext = _childDbContextFactory.CreateDbContext(connectionStringResult.connection_string))
            {
                // Filtering logic based on InvoiceId
                var filteredRepairs = _mySqlContext.repair_Systems
                   .Where(person =>queryParameters.InvoiceId == null || person.invoice_id == queryParameters.InvoiceId)
                   .Join(
                       _mySqlContext.inspection_Creations,
                       ct => ct.inspection_id,
                       inspection => inspection.Id,
                       (ct, inspection) => new { CurrentTrip = ct, Inspection = inspection }
                   )
                   .Join(
                       _mySqlContext.trip,
                       combined => combined.CurrentTrip.trip_id,
                       trip => trip.Trip_Id,
                       (combined, trip) => new
                       {
                           combined.CurrentTrip,
                           combined.Inspection,
                           Trip = trip,
                           trip.Trip_Id
                       }
                   )
                   .Join(
                       _mySqlContext.vehicles,
                       inspection => inspection.Inspection.vehicle_id,
                       vehicle => vehicle.Vehicle_Id,
                       (inspection, vehicle) => new
                       {
                           inspection.CurrentTrip,
                           inspection.Inspection,
                           inspection.Trip,
                           Vehicle = vehicle
                       }
                   )
                   .Join(
                       _mySqlContext.User_Creations,
                       trip => trip.Trip.driver_Id,
                       driver => driver.Id,
                       (trip, driver) => new
                       {
                           trip.CurrentTrip,
                           trip.Inspection,
                           trip.Trip,
                           trip.Vehicle,
                           Driver = driver
                       }
                   )
                   .Join(
                       _mySqlContext.User_Creations,
                       trip => trip.Trip.owner_id,
                       owner => owner.Id,
                       (trip, owner) => new
                       {
                           trip.CurrentTrip,
                           trip.Inspection,
                           trip.Trip,
                           trip.Vehicle,
                           trip.Driver,
                           Owner = owner
                       }
                   )
                                          .Join(
                       _mySqlContext.invoice,
                       combined => combined.CurrentTrip.invoice_id,
                       opening => opening.Id,
                       (combined, opening) => new
                       {
                           combined.CurrentTrip,
                           combined.Inspection,
                           combined.Trip,
                           combined.Vehicle,
                           combined.Driver,
                           combined.Owner,
                           Invoice = opening
                       }
                   )

                   .Select(person=>new DataLayer.Models.Response.Repair.Repair_Invoiceid
                   {
                       Repair_Id = person.CurrentTrip.repair_Id,
                       Additional_Hours = person.CurrentTrip.additional_Hours,
                       Repair_Cost = person.CurrentTrip.repair_Cost,
                       Repair_Start_Date = person.CurrentTrip.repair_Start_Date,
                       Repair_End_Date = person.CurrentTrip.repair_End_Date,
                       Status = person.CurrentTrip.status,
                       Invoice_id = person.Invoice.Id,
                       Isdriver = person.Trip.Isdriver,
                       Type = person.Vehicle.Type,
                       VinOwner = person.Vehicle.VinOwner,
                       NumberPlateOwner = person.Vehicle.NumberPlateOwner,
                       Additional_cost = person.Vehicle.Additional_cost,
                       Approved = person.Trip.Approved,
                       InspectionById = person.Inspection,
                       TripStartTime = person.CurrentTrip.start_time,
                       TripStartLatitude = person.CurrentTrip.start_latitude,
                       TripStartLongitude = person.CurrentTrip.start_longitude,
                       TripStartInterval = person.CurrentTrip.start_interval,
                       TripStartAddress = person.CurrentTrip.address,
                       TripStartCityOrState = person.CurrentTrip.city_or_state,
                       TripStartCountry = person.CurrentTrip.country,
                       TripStartZipCode = person.CurrentTrip.zip_code,
                       StopAddress = person.CurrentTrip.stop_address,
                       StopLatitude = person.CurrentTrip.stop_latitude,
                       StopLongitude = person.CurrentTrip.stop_longitude,
                       StopInterval = person.CurrentTrip.stop_interval,
                       StopCityOrState = person.CurrentTrip.stop_city_or_state,
                       StopCountry = person.CurrentTrip.stop_country,
                       StopZipCode = person.CurrentTrip.stop_zip_code,
                       DriverDetail = person.Driver,
                       OwnerDetail = person.Owner,
                   });
              

                // Apply pagination using Skip and Take
                var totalRecordsCount = await filteredRepairs.CountAsync();
                // The count runs as its own query before ordering and paging, so the total covers
                // every matching row. The page is then taken with the newest repair id first: with
                // PageCount 3 and PageSize 10, Skip(20) and Take(10) return the 21st to 30th rows
                // in that order.
                var paginatedRepairs = await filteredRepairs
                    .OrderByDescending(r => r.Repair_Id)
                    .Skip((queryParameters.PageCount - 1) * queryParameters.PageSize)
                    .Take(queryParameters.PageSize)
                    .ToListAsync();

                // The tuple pairs the page with the total. For example, a caller with PageSize 10
                // and 45 matches can show five pages.
                return (paginatedRepairs, totalRecordsCount);
            }
        }

        /// <summary>
        /// Lists repairs for one trip, or for all trips when StopId is 0. Each repair comes with
        /// its inspection, inspection type, trip, vehicle, trailer, driver and owner. The method
        /// returns one page plus the total match count.
        /// </summary>
        public async Task<(List<Repair_GetAll> repair_creation, int TotalRecordsCount)> GetAllRepairRecord(CompanyRequestservice queryParameters, string domainname)
        {
            // Fetch company connection string
            var companyName = domainname + ".mom";
            // This is the same tenant lookup by domain plus ".mom", fetching only the connection
            // string.
            var connectionStringResult = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            // An unknown domain ends the call here, before the tenant database is opened.
            if (connectionStringResult == null)
                throw new KeyNotFoundException("Company not found");

            // StopId is compared with the repair's trip_id. Unlike the invoice listing, the driver
            // comes from the inspection's driver_id and the vehicle from the inspection's
            // vehicle_id, while the owner still comes from the trip. All joins are inner, so a
            // repair missing any of these rows is dropped. The trailer is not joined: the
            // projection looks it up by the inspection's trailer_id only when that id is set and
            // leaves TrailerDetail null otherwise, so repairs without a trailer stay in the list.
            using (var _mySqlContext = _childDbContextFactory.CreateDbContext(connectionStringResult.connection_string))
            {
                // Filtering logic based on StopId
                var filteredRepairs = _mySqlContext.repair_Systems
                    .Where(person => queryParameters.StopId == 0 || person.trip_id == queryParameters.StopId)
                    .Join(_mySqlContext.inspection_Creations, ct => ct.inspection_id, Inspection_Creation => Inspection_Creation.Id, (ct, Inspection_Creation) => new { CurrentTrip = ct, Inspection_Creation = Inspection_Creation })

                      .Join(_mySqlContext.trip,
                       combined => combined.CurrentTrip.trip_id,
                       trip => trip.Trip_Id,
                       (combined, trip) => new
                       {
                           combined.CurrentTrip,
                           combined.Inspection_Creation,
                           Trip = trip
                       })

                       .Join(_mySqlContext.User_Creations, trip => trip.Inspection_Creation.driver_id, User_Creation => User_Creation.Id,(trip, User_Creation) => new
                       {
                           trip.CurrentTrip,
                           trip.Inspection_Creation,
                           trip.Trip,
                           User_Creation = User_Creation
                       })

                      .Join(_mySqlContext.vehicles,
                      combined => combined.Inspection_Creation.vehicle_id,
                      vehicle => vehicle.Vehicle_Id,
                      (combined, vehicle) => new { combined.CurrentTrip, combined.Inspection_Creation, combined.User_Creation, combined.Trip,vehicle_Creation = vehicle })

                      .Join(_mySqlContext.User_Creations, combined => combined.Trip.owner_id, owner => owner.Id, (combined, owner) => new { combined.CurrentTrip, combined.User_Creation, combined.Inspection_Creation, combined.Trip, combined.vehicle_Creation, owner = owner })

                      .Select(person => new DataLayer.Models.Response.Repair.Repair_GetAll
                      {
                          RecducedCost = person.Inspection_Creation._inspectionType.reducedCost,
                          inspecion_id = person.Inspection_Creation.Id,
                          _inspectionType = person.Inspection_Creation._inspectionType,
                          inspection_creation = person.Inspection_Creation,
                          Repair_Id = person.CurrentTrip.repair_Id,
                          repair_add_time = person.CurrentTrip.repair_add_time,
                          repair_end_time = person.CurrentTrip.repair_end_time,
                          cost = person.CurrentTrip.cost,
                          repair_status = person.CurrentTrip.repair_status,
                          bill_status = person.CurrentTrip.bill_status,
                          details = person.CurrentTrip.details,
                          SignatureImage = person.CurrentTrip.SignatureImage,
                          SignatureImage2 = person.CurrentTrip.SignatureImage2,
                          status = person.CurrentTrip.status,
                          invoice_id = person.CurrentTrip.invoice_id,
                          TripDetail = person.Trip,
                          VehicleDetail = person.vehicle_Creation,
                          TrailerDetail = person.Inspection_Creation.trailer_id != null ? _mySqlContext.trailers.FirstOrDefault(trailer => trailer.Id == person.Inspection_Creation.trailer_id) : null,
                          DriverDetail = person.User_Creation,
                          OwnerDetail = person.owner,
                      });


                // Apply pagination using Skip and Take
                var totalRecordsCount = await filteredRepairs.CountAsync();
                // Paging follows the same rule as the invoice listing: the count covers every
                // match, and the page skips (PageCount - 1) * PageSize rows of the newest-first
                // order.
                var paginatedRepairs = await filteredRepairs
                    .OrderByDescending(r => r.Repair_Id)
                    .Skip((queryParameters.PageCount - 1) * queryParameters.PageSize)
                    .Take(queryParameters.PageSize)
                    .ToListAsync();

                // Both values are produced inside the using block, so the context is still open
                // when the queries run.
                return (paginatedRepairs, totalRecordsCount);
            }
        }
    }
}
