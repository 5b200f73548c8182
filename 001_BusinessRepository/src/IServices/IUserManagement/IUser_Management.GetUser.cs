/*
 * Declares one part of the user management contract that User_Management implements: creating
 * ApplicationUser accounts with tokens and roles, super admin profile reads and updates, and,
 * inside one company's domain, creating, listing, updating, status changes and deleting drivers,
 * fleet and service users, plus dashboard counts. The first five members take no domain name; all
 * the rest do.
 */
using DataLayer.Models.Authentication.SignUp;
using DataLayer.Models.Authentication.User;
using DataLayer.Models.Master.Super_admin;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.User;
using DataLayer.Models.Response;
using DataLayer.Models.Response.Company;
using DataLayer.Models.Response.Driver;
using DataLayer.Models.Response.Get_Fleet;
using DataLayer.Models.Response.Repair;
using DataLayer.Models.Response.Service_Manager;
using DataLayer.Models.Response.Users;
using DataLayer.Models.Response.User_Response;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BusinessRepository.IServices.IUserManagement
{
    public partial interface IUser_Management
    {
        Task<Api_Response<Create_User_Response>> CreateUserWithTokenAsync(Register_User registerUser);
        Task<API_Response_Data> AssignRoleToUserAsync(string roles, ApplicationUser user);
        Task<superadmins> GetuserbyId(SuperadminUpdateRequest updateRequest);
        Task<superadmins> GetuserbyIdnew(int id);
        Task<superadmins> Updateuserbyid(SuperadminUpdateRequest request);
        Task<DataLayer.Models.Child.User.User_Creation> CreatedriverAsync(DataLayer.Models.Request.User.User_Response userResponse, string domainname);
        Task<DataLayer.Models.Child.User.User_Creation> CreateUser(Service_Request userResponse, string domainname);
        /// <summary>
        /// Has the same parameters and result as CreateUser.
        /// </summary>
        Task<DataLayer.Models.Child.User.User_Creation> Insert_User_Creation(Service_Request userResponse, string domainname);
        /// <summary>
        /// The three list methods take the same User_GetallId request and return rows with an int
        /// total.
        /// </summary>
        Task<(List<Get_Driver> users, int total_users)> Get_Driver(User_GetallId user_GetallId, string domainname);
        Task<(List<Get_AllFleet> fleets, int totalRecords)> GetUser_AllFleets(User_GetallId user_GetallId, string domainname);
        Task<(List<Get_ServiceManager>, int)> GetAll(User_GetallId user_GetallId, string domainname);
        Task<DataLayer.Models.Child.User.User_Creation> User_Update(User_Update user, string domainname);
        Task<DataLayer.Models.Child.User.User_Creation> UpdateServiceUser(Update_ServiceFleet user, string domainname);
        Task<bool> Addstatus(User_Status user_Status, string domainname);
        Task<bool> DeleteUserAsync(int id, string domainname);
        Task<bool> DeleteFleetAsync(int id, string domainname);
        Task<bool> DeleteServiceAsync(int id, string domainname);
        Task<DataLayer.Models.Child.User.User_Creation> Updateadminprofile(SuperadminUpdateRequest request, string domainname);
        /// <summary>
        /// Looks up by e-mail, phone and a user id; the next method adds a role id.
        /// </summary>
        Task<DataLayer.Models.Child.User.User_Creation> GetUserByEmailPhone(string email, string phone, int userId, string domainname);
        Task<DataLayer.Models.Child.User.User_Creation> GetUserByEmailPhoneandRoleId(string email, string phone, int userid, int roleid, string domainname);
        Task<UserWithCompanyDetails> GetUserDetailsById(Get_MobileUser user_Request, string domainname);
        Task<DataLayer.Models.Child.User.User_Creation> Update_UserforMobile(Update_UserforMobilecs request, string domainname);
        Task<IEnumerable<Get_Users>> Get_Users_Request(string domainname);
        Task<IEnumerable<Get_TripUsers>> Get_Users_Trip(string domainname);
        /// <summary>
        /// The domain name may be null here; the result is two separately named counts.
        /// </summary>
        Task<(int unservicecount, int unassginecount)> CountUnAssignedandUnservicedTechnicans(string? domainname);
        /// <summary>
        /// The tuple has eight elements, the last itself a pair, so the inactive and out-of-service
        /// vehicle counts are read as result.Item8.inActive_vehicle_count and
        /// result.Item8.outofservice_vehicle_count.
        /// </summary>
        Task<(int total_driver_count, int active_driver_count, int inActive_driver_count, int total_service_manager_count, int active_service_manager_count, int inActive_service_manager_count, int active_vehicle_count, (int inActive_vehicle_count, int outofservice_vehicle_count))> Get_All_Count_In_consolidated_DashBoard(string domainname);
        /// <summary>
        /// Returns three plain counts plus a RepairStatusCounts object in one named tuple.
        /// </summary>
        Task<(int Total, int New, int Apps, DataLayer.Models.Response.Repair.RepairStatusCounts StatusCounts)> GetMobileDashboardCounts(string domainname);

    }
}
