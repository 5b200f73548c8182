/*
 * Declares the async contract for vehicles, named trucks here, within a domain: create, read,
 * update, status change and delete, paged and unpaged listings, vehicle types, and trip-related
 * vehicle lists. It also exposes count queries that return their results as named tuples for a
 * dashboard.
 */
using DataLayer.DriverDetails;
using DataLayer.Models;
using DataLayer.Models.Child.Vehicle;
using DataLayer.Models.Request.Carai_vehicleReq;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Truck;
using DataLayer.Models.Response.Company;
using DataLayer.Models.Response.vehicle;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BusinessRepository.IServices.ITruck_Details
{
    public interface ITruck_Service
    {
        Task<Vehicle_Creation> CreateTruck(CreateTruck_Details_Request createTruck_Details_, string domainname);
        Task<IEnumerable<Get_Vehicle>> GetTruck(string domainname);
        Task<Vehicle_Creation> GetByTruckId(Truck_Request truck_Request, string domainname);
        Task<Vehicle_Creation> UpdateTruck(Truck_Update_Request truck_Update_, string domainname);
        Task<bool> UpdateTruckStatus(Update_Status update_Status, string domainname);
        Task<bool> DeleteTruckAsync(int id, string domainname);
        /// <summary>
        /// The paged listing returns the page together with totalcount.
        /// </summary>
        Task<(List<Get_Vehicle> Vehicle, int totalcount)> GetTruckAsync(CompanyRequest queryParameters, string domainname);
        Task<Vehicle_Creation> GetByTruckIdNormal(int id, string domainname);
        /// <summary>
        /// GetVehicle_type is the only method in this interface without a domainname argument.
        /// </summary>
        Task<IEnumerable<GetVehicle_type>> GetVehicle_type();

        Task<IEnumerable<Get_VehicleAll>> Getvehicletrip(string domainname);

        Task<IEnumerable<Get_Vehicletrip>> Getvehicletripedit(string domainname);
        
        /// <summary>
        /// Returns two counts as a named tuple, assigned and unassigned.
        /// </summary>
        Task<(int assigned, int unassigned)> CountAssignedAndUnassignedStatusAsync(string domainname);
        /// <summary>
        /// Returns eight counts in one tuple; callers that deconstruct it by position depend on
        /// this order, so reordering the elements would silently swap values.
        /// </summary>
        Task<(int driverassigned, int driverunassigned,
            int vehicleassigned, int brokencount, int tripfinished, int tripinprogress,
            int adminusersactive, int adminusersinactive)> dashboardCountAssignedAndUnassignedStatusAsync(string domainname);
    }
}
