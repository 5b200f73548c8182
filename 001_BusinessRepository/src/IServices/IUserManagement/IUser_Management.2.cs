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
    public interface IUser_Management
    {
        Task<Api_Response<Create_User_Response>> CreateUserWithTokenAsync(Register_User registerUser);
        Task<API_Response_Data> AssignRoleToUserAsync(string roles, ApplicationUser user);
        Task<superadmins> GetuserbyId(SuperadminUpdateRequest updateRequest);
        Task<superadmins> GetuserbyIdnew(int id);
        Task<superadmins> Updateuserbyid(SuperadminUpdateRequest request);
        Task<DataLayer.Models.Child.User.User_Creation> CreateUserDetails(DataLayer.Models.Request.User.User_Response userResponse, string domainname);
        Task<DataLayer.Models.Child.User.User_Creation> Createfleet(Service_Request userResponse, string domainname);
        Task<DataLayer.Models.Child.User.User_Creation> Createservice(Service_Request userResponse, string domainname);
        Task<(List<Get_Driver> Get_Driver, int TotalRecords)> GetAllUsersAsync(User_GetallId user_GetallId, string domainname);
        Task<(List<Get_AllFleet> Get_AllFleet, int TotalRecords)> GetAllfleetAsync(User_GetallId user_GetallId, string domainname);
        Task<(List<Get_ServiceManager> Get_Driver, int TotalRecords)> GetAllUsersservice(User_GetallId user_GetallId, string domainname);
        Task<DataLayer.Models.Child.User.User_Creation> GetUserDetailById(User_Request user_Request, string domainnames);
        Task<DataLayer.Models.Child.User.User_Creation> UpdateUserAsync(User_Update user, string domainname);
        Task<DataLayer.Models.Child.User.User_Creation> Updatefleet(Update_ServiceFleet user, string domainname);
        Task<DataLayer.Models.Child.User.User_Creation> Updateservice(Update_ServiceFleet user, string domainname);
        Task<bool> UpdateUserStatus(User_Status user_Status, string domainname);
        Task<bool> DeleteUserAsync(int id, string domainname);
        Task<bool> DeleteFleetAsync(int id, string domainname);
        Task<bool> DeleteServiceAsync(int id, string domainname);
        Task<DataLayer.Models.Child.User.User_Creation> GetByUserIdNormal(int userid,int roleid, string domainname);
        Task<DataLayer.Models.Child.User.User_Creation> Updateadminprofile(SuperadminUpdateRequest request, string domainname);
        Task<DataLayer.Models.Child.User.User_Creation> GetByEmailOrPhoneExcluding(string email, string phone, int userId, string domainname);
        Task<UserWithCompanyDetails> GetMobileUserById(Get_MobileUser user_Request, string domainname);
        Task<DataLayer.Models.Child.User.User_Creation> UpdateMobileprofile(Update_UserforMobilecs request, string domainname);
        Task<IEnumerable<Get_Users>> GetDriverall(string domainname);
        Task<IEnumerable<Get_Users>> GetServicemanager(string domainname);
        Task<IEnumerable<Get_TripUsers>> GetDriver(string domainname);
        Task<(int, int)> CountAssignedAndUnassignedStatusAsync(string domainname);
        Task<(int, int, int, int, int, int, int, int, int)> Fleetdashboard(string domainname);
        Task<(int, int, int, DataLayer.Models.Response.Repair.RepairStatusCounts)> Servicedashboard(string domainname);

    }
}
