/*
 * Declares the async contract for trips and accounts without a domain parameter: trip creation,
 * start and end, the driver dashboard and mobile listing, plus lookups and updates for service
 * managers, users and vehicles. Several names mirror ITrip_Service but return Trip_Master instead
 * of Trip_Creation.
 */
using DataLayer.Models.Master.Trip_Driver;
using DataLayer.Models.Master.User_Master;
using DataLayer.Models.Master.Vehicle_Master;
using DataLayer.Models.Request.Carai_UserReq;
using DataLayer.Models.Request.Carai_vehicleReq;
using DataLayer.Models.Request.Trip;
using DataLayer.Models.Response.OwnDriver_res;
using DataLayer.Models.Response.Trip;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BusinessRepository.IServices.ITrip_Driver
{
    public interface ITrip_OwnDriver
    {
        Task<Trip_Master> CreateTripDriver(Trip_CreatedOwn trip_CreatedOwn);
        Task<(IEnumerable<Getall_Mobile>, int Totalcount)> GetTripallmobile(int userid);
        Task<TripDriverResponseDto> Getdriverdashboard(int id);
        Task<Trip_Master> UpdateVehicleStart(Trip_StartEnd trip_StartEnd);
        Task<Trip_Master> GetByTripIdNormal(int tripid);
        Task<Trip_Master> UpdateVehicleEnd(Trip_Enddate trip_Enddate);
        Task<Service_OpManager> CreateServiceManager(ServiceManager_Creation serviceManager_Creation);
        Task<Service_OpManager> UpdateserviceAsync(ServiceManager_Update manager_Update);
        Task<CaraiUser_Creation> UpdateCaraiUser(Update_CaraiUser update_CaraiUser);
        Task<CaraiUser_Creation> GetByUserIdNormal(int userid);
        /// <summary>
        /// Looks up a user by email or phone while excluding userId, which lets an update check
        /// whether another account already holds that contact.
        /// </summary>
        Task<CaraiUser_Creation> GetByEmailOrPhoneExcluding(string email, string phone, int userId);
        Task<Vehicle_CreationCarai> Updatevehicle(Vehicle_CreateCarai vehicle_CreateCarai);
        /// <summary>
        /// The vehicle lookup needs both vc_id and user_id.
        /// </summary>
        Task<Vehicle_All> GetByVehicleNormal(int vc_id, int user_id);
        Task<CaraiUserServiceDetails> GetByDriverrmal(int userid);
        /// <summary>
        /// GetByserviceid takes a parameter named userid, not a service id.
        /// </summary>
        Task<Service_OpManager> GetByserviceid(int userid);
        Task<bool> DeleteUserAsync(int id);
    }
}
