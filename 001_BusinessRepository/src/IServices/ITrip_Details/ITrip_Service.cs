/*
 * Declares the async contract for trip handling: creating, listing, paging, updating and deleting
 * trips, assigning a new vehicle, driver dashboard and mobile views, and trip start, end and log
 * records. Every method takes a domainname string alongside its other inputs.
 */
using DataLayer.Models.Child.Logs;
using DataLayer.Models.Child.Trip;
using DataLayer.Models.Request.Carrier;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Trip;
using DataLayer.Models.Response.Company;
using DataLayer.Models.Response.Trip;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BusinessRepository.IServices.ITrip_Details
{
    public interface ITrip_Service
    {
        Task<Trip_Creation> CreateTrip(TripCreate_Request tripCreate_Request, string domainname);
        Task<IEnumerable<Get_Tripall>> GetTripall(string domainname);
        /// <summary>
        /// Returns a page of trips with TotalRecords so the caller can build paging controls.
        /// </summary>
        Task<(List<Get_Tripall> Get_Tripall, int TotalRecords)> GetTripAsync(CompanyRequest queryParameters, string domainname);
        Task<TripResponseDto> GetTripById(int id, string domainname);
        Task<Trip_Creation> UpdateTripAsync(Trip_UpdateRequest trip_Update, string domainname);
        Task<Trip_Creation> GetByTripIdNormal(int tripid, string domainname);
        Task<bool> DeleteTripAsync(int id, string domainname);
        Task<Trip_Creation> UpdateNewVehicleAsync(Assign_NewVehicle assign_NewVehicle, string domainname);
        Task<TripDriverResponseDto> Getdriverdashboard(int id, string domainname);
        /// <summary>
        /// The mobile listing is keyed by user id and also returns a total count.
        /// </summary>
        Task<(IEnumerable<Getall_Mobile>, int TotalRecords)> GetTripallmobile(int userid, string domainname);
        /// <summary>
        /// Start and end updates take different request types, Trip_StartEnd and Trip_Enddate, and
        /// both return a Trip_Creation.
        /// </summary>
        Task<Trip_Creation> UpdateVehicleStart(Trip_StartEnd trip_StartEnd, string domainname);
        Task<Trip_Creation> UpdateVehicleEnd(Trip_Enddate trip_Enddate, string domainname);
        Task<List<Trip_Logs>> GetByTriplogID(int tripid, string domainname);
        /// <summary>
        /// continuetrip returns a single Trip_Logs entry, while GetByTriplogID returns the whole
        /// list for a trip.
        /// </summary>
        Task<Trip_Logs> continuetrip(int tripid, string domainname);

    }
}
