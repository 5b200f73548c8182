/*
 * Handles user accounts for a truck application, using ASP.NET Core Identity managers for creation
 * and roles and the TruckDbContext for direct reads and updates. Registration checks for a
 * duplicate email, creates the Identity user with its password, and returns an email confirmation
 * token inside an Api_Response. The read methods load every user and every truck row into memory
 * and join them by UserId, giving each user at most one truck, and fill empty strings or false
 * when there is none. Updates write straight through the context and save at once.
 */
using BusinessRepository.IServices.IUserManagement;
using DataLayer;
using DataLayer.Models.Authentication.SignIn;
using DataLayer.Models.Authentication.SignUp;
using DataLayer.Models.Authentication.User;
using DataLayer.Models.Request.Truck;
using DataLayer.Models.Request_Class;
using DataLayer.Models.Response;
using DataLayer.Models.Truck;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Security.Claims;
using System.Threading.Tasks;
namespace BusinessRepository.Services.UserManagement
{
    public class User_Management : IUser_Management
    {

        private readonly UserManager<ApplicationUser> _userManager;
        private readonly SignInManager<ApplicationUser> _signInManager;
        private readonly RoleManager<IdentityRole<int>> _roleManager;
        private readonly TruckDbContext _truckContext;

        public User_Management(
            UserManager<ApplicationUser> userManager,
            RoleManager<IdentityRole<int>> roleManager,
             SignInManager<ApplicationUser> signInManager,
             TruckDbContext truckDbContext
             )

        {
			_userManager = userManager;
            _roleManager = roleManager;
            _signInManager = signInManager;
            _truckContext = truckDbContext;
        }

        /// <summary>
        /// Returns 404 if the role is missing and 500 if Identity rejects the add. A user already
        /// in the role still gets 200, but Response stays an empty string; it holds the role name
        /// only when the role was newly added.
        /// </summary>
        public async Task<API_Response_Data> AssignRoleToUserAsync(string roles, ApplicationUser user)
        {

            string assignedRole = "";
            if (await _roleManager.RoleExistsAsync(roles))
            {
                if (!(await _userManager.IsInRoleAsync(user, roles)))
                {
                    var result = await _userManager.AddToRoleAsync(user, roles);
                    if (!result.Succeeded)
                        return new API_Response_Data { IsSuccess = false, StatusCode = 500, Message = "Role assignment failed", Response = assignedRole };
                    assignedRole = roles;
                }
            }
            else
                return new API_Response_Data { IsSuccess = false, StatusCode = 404, Message = "Role does not exist", Response = assignedRole };
            return new API_Response_Data { IsSuccess = true, StatusCode = 200, Message = "Roles has been assigned", Response = assignedRole };
        }

        public async Task<Api_Response<Create_User_Response>> CreateUserWithTokenAsync(Register_User registerUser)
        {

            //check user exist
            var userExist = await _userManager.FindByEmailAsync(registerUser.Email);
            // A matching email stops registration with 403 before any user is written.
            if (userExist != null)
            {
                var errorResponse = new Api_Response<Create_User_Response>
                {
                    IsSuccess = false,
                    StatusCode = 403, // Forbidden
                    Message = "User already exists!"
                };
                return errorResponse;
            }

            //add the user in the database
            ApplicationUser user = new()
            {
                Email = registerUser.Email,
                SecurityStamp = Guid.NewGuid().ToString(),
                UserName = registerUser.User_Name,
                PhoneNumber = registerUser.Phone_Number,
                TwoFactorEnabled = true,
                Roles = registerUser.Roles,
                CompanyName = registerUser.Company_Name,
                LicenseNumber = registerUser.License_Number,
                User_Status = registerUser.User_Status,
            };
            // CreateAsync validates and hashes the password; on failure only a generic 500 message
            // is returned and Identity's error details are dropped.
            var result = await _userManager.CreateAsync(user, registerUser.Password);
            if (!result.Succeeded)
            {
                var errorResponse = new Api_Response<Create_User_Response>
                {
                    IsSuccess = false,
                    StatusCode = 500, // Internal Server Error
                    Message = "User creation failed"
                };
                return errorResponse;
            }
			// The token is generated only after CreateAsync succeeds, since it is built from the
			// stored user, and it goes back to the caller in the response.
			string emailConfirmToken = await _userManager.GenerateEmailConfirmationTokenAsync(user);
            var createUserResponse = new Create_User_Response
            {
                User = user,
                Token = emailConfirmToken,
            };
            
            var successResponse = new Api_Response<Create_User_Response>
            {
                Response = createUserResponse,
                IsSuccess = true,
                StatusCode = 201, // Created
                Message = "User created successfully!"
            };

            return successResponse;
        }

		/// <summary>
		/// Both tables are read in full and matched in memory. Each truck field runs its own
		/// FirstOrDefault over the truck list, so a user with trucks takes values from the first
		/// row whose UserId matches. A user with no truck gets "" for text fields and false for
		/// Truck_Status. Roles is always "User" whatever the stored value.
		/// </summary>
		public async Task<IEnumerable<Register_User>> Getusermgnt()
		{
			var users = await _truckContext.Users.ToListAsync();
			var trucks = await _truckContext.Truck_Details.ToListAsync();

			return users.Select(u => new Register_User
			{
				ID = u.Id,
				User_Name = u.UserName,
				Email = u.Email,
				Phone_Number = u.PhoneNumber,
				Roles = "User",
				Model = trucks.FirstOrDefault(t => t.UserId == u.Id)?.Model ?? "",
				License_Plate = trucks.FirstOrDefault(t => t.UserId == u.Id)?.License_Plate ?? "",
				License_Number = u.LicenseNumber,
				Company_Name = u.CompanyName,
				Truck_Status = trucks.FirstOrDefault(t => t.UserId == u.Id)?.Truck_Status ?? false,
				User_Status = u.User_Status,
				Year = trucks.FirstOrDefault(t => t.UserId == u.Id)?.Year ?? "",
				Truck_Image = trucks.FirstOrDefault(t => t.UserId == u.Id)?.Truck_Image ?? "",
				Created_By = trucks.FirstOrDefault(t => t.UserId == u.Id)?.Created_By ?? "",
				Vin_Number = trucks.FirstOrDefault(t => t.UserId == u.Id)?.Vin_Number ?? "",
			}).ToList();
		}

		/// <summary>
		/// Returns null when no user has this Id. Otherwise it joins the first truck with a
		/// matching UserId, and Truck_Id is 0 when the user has no truck.
		/// </summary>
		public async Task<Truck_User_Request?> GetusermgntId(int UserId)
        {

			var users = await _truckContext.Users.ToListAsync();
			var trucks = await _truckContext.Truck_Details.ToListAsync();
            var user = users.FirstOrDefault(u => u.Id == UserId);
            if(user != null)
            {
                var truck = trucks.FirstOrDefault(t => t.UserId == UserId);
				return new Truck_User_Request
                {
                    ID = user.Id,
                    User_Name = user.UserName,
                    Email = user.Email,
                    Phone_Number = user.PhoneNumber,
                    License_Number = user.LicenseNumber,
                    Company_Name = user.CompanyName,
                    Roles = "User",
                    License_Plate = truck?.License_Plate ?? "",
                    Model = truck?.Model ?? "",
                    Truck_Status = truck?.Truck_Status ?? false,
                    User_Status = user.User_Status,
                    Year = truck?.Year ?? "",
                    Truck_Image = truck?.Truck_Image ?? "",
                    Created_By = truck?.Created_By ?? "",
                    Vin_Number = truck?.Vin_Number ?? "",
                    Truck_Id = truck?.Truck_Id ?? 0,
                };
            }
            return null;
		}

		/// <summary>
		/// Only user name and phone number change. The rest of the entity is left as loaded, and
		/// null is returned when the Id is not found.
		/// </summary>
		public async Task<User_Detail_Model> Updateusermgnt(int Id, User_Detail_Model detail)
		{
			var user = await _truckContext.Users.FirstOrDefaultAsync(x => x.Id == Id);

			if (user != null)
			{
				user.UserName = detail.User_Name;
				user.PhoneNumber = detail.Phone_Number;
                  // The entity is edited through the context instead of UserManager, so the
                  // normalized name has to be set here. Without it, Identity lookups by user name
                  // would still match the old name.
                  user.NormalizedUserName = _userManager.NormalizeName(detail.User_Name);

				await _truckContext.SaveChangesAsync();

				return new User_Detail_Model
				{
					Id = user.Id,
					User_Name = user.UserName,
					Phone_Number = user.PhoneNumber,
				};
			}

            return null;
		}

        /// <summary>
        /// FindAsync looks up Truck_Details by its primary key, so the value passed here is matched
        /// against that key. On a match only Truck_Status changes, and false means no such row.
        /// </summary>
        public async Task<bool> UpdateUserStatus(int UserId, bool isActive)
        {
            var truck = await _truckContext.Truck_Details.FindAsync(UserId);
            if (truck == null)
                return false;

            truck.Truck_Status = isActive;
            await _truckContext.SaveChangesAsync();

            return true; 
        }
    }
}
