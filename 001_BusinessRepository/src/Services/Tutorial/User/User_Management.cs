/*
 * Manages users for a system with one master database (_truckContext) and a separate child
 * database per tenant, chosen by domain name through _childDbContextFactory. Identity registration
 * and role assignment go through UserManager and RoleManager, and superadmin profile edits write
 * to the master tables. Drivers and service managers are created, listed, read, updated and
 * counted in the child tables drivers and servicemangers, where numeric role ids decide which
 * table and which filter apply. Uploaded profile images are written under wwwroot/Images with GUID
 * names. The database keeps only the relative "/Images/..." path, and responses prefix it with
 * baseUrl. The dashboard methods build counts from direct_asign_driver, trip_creation and
 * mobilerepairs.
 */
using BCrypt.Net;
using BusinessRepository.IServices.IData;
using BusinessRepository.IServices.IEmailNotification;
using BusinessRepository.IServices.IUserManagement;
using System;
using System.IO;
using DataLayer.Data;
using DataLayer.Migrations.Child;
using DataLayer.Models;
using DataLayer.Models.Authentication.Login.LoginDto;
using DataLayer.Models.Authentication.SignUp;
using DataLayer.Models.Authentication.User;
using DataLayer.Models.Child.Company;
using DataLayer.Models.Child.User;
using DataLayer.Models.Email;
using DataLayer.Models.Master.Super_admin;
using DataLayer.Models.Master.TruckCompanies;
using DataLayer.Models.Request.Driver;
using DataLayer.Models.Request.Fleet;
using DataLayer.Models.Request.User;
using DataLayer.Models.Response;
using DataLayer.Models.Response.Company;
using DataLayer.Models.Response.Driver;
using DataLayer.Models.Response.Fleet;
using DataLayer.Models.Response.Get_Fleet;
using DataLayer.Models.Response.Repair;
using DataLayer.Models.Response.Service_Manager;
using DataLayer.Models.Response.Users;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using MySqlConnector;
using Newtonsoft.Json;
using System.Data;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;

namespace BusinessRepository.Services.Tutorial.User
{
    public partial class User_Management : IUser_Management
    {
        /// <summary>
        /// Identity managers used only by the registration and role methods; the tenant methods
        /// below work on plain EF tables instead.
        /// </summary>
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly SignInManager<ApplicationUser> _signInManager;
        private readonly RoleManager<IdentityRole<int>> _roleManager;
        /// <summary>
        /// Master database context, holding the superadmin rows, the Identity Users set and the
        /// driverroles table that the detail lookups use to resolve role names.
        /// </summary>
        private readonly TruckDbContext _truckContext;
        private readonly Child_dbcontext _child_Dbcontext;
        private readonly IEmail_Notification _emailNotification;
        private readonly IDatabaseConnectionService _databaseConnectionService;
        /// <summary>
        /// Gives a child context for a tenant domain name. Methods call it many times, and an
        /// entity read through one call is later saved through another with Update, so each call is
        /// treated as a separate context.
        /// </summary>
        private readonly IChildDbContextFactory _childDbContextFactory;
        /// <summary>
        /// Prefix joined to stored relative image paths such as "/Images/&lt;guid&gt;.png" to build
        /// the absolute URLs in responses.
        /// </summary>
        private const string baseUrl = "https://backend.example";
        /// <summary>
        /// Every dependency comes from the container. The class keeps no other state, so it holds
        /// nothing between calls apart from what the injected services hold.
        /// </summary>
        public User_Management(UserManager<ApplicationUser> userManager, RoleManager<IdentityRole<int>> roleManager, SignInManager<ApplicationUser> signInManager, TruckDbContext truckDbContext, Child_dbcontext child_Dbcontext,
             IEmail_Notification emailNotification, IDatabaseConnectionService databaseConnectionService, IChildDbContextFactory childDbContextFactor)
        {
            _userManager = userManager;
            _roleManager = roleManager;
            _signInManager = signInManager;
            _truckContext = truckDbContext;
            _child_Dbcontext = child_Dbcontext;
            _emailNotification = emailNotification;
            _databaseConnectionService = databaseConnectionService;
            _childDbContextFactory = childDbContextFactor;

        }
        /// <summary>
        /// Returns 404 when the role name is unknown and 500 when Identity rejects the assignment.
        /// Response carries the role name only when it was newly added. If the user already has the
        /// role, nothing changes and the result is still 200 with an empty Response.
        /// </summary>
        public async Task<API_Response_Data> AssignRoleToUserAsync(string roles, ApplicationUser user)
        {
            string assignedRole = "";
            // The role must exist before membership is checked. Without this, AddToRoleAsync would
            // be called on a missing role.
            if (await _roleManager.RoleExistsAsync(roles))
            {
                // Skipping users who already hold the role keeps AddToRoleAsync from being called
                // twice for the same pair.
                if (!await _userManager.IsInRoleAsync(user, roles))
                {
                    var result = await _userManager.AddToRoleAsync(user, roles);
                    if (!result.Succeeded)
                        return new API_Response_Data { IsSuccess = false, StatusCode = 500, Message = "Role assignment failed", Response = assignedRole };
                    // Set only after a successful add, so the caller can tell a new assignment
                    // (role name) from an existing one (empty string).
                    assignedRole = roles;
                }
            }
            else
                return new API_Response_Data { IsSuccess = false, StatusCode = 404, Message = "Role does not exist", Response = assignedRole };
            // Reached both after a new assignment and when the user already had the role.
            return new API_Response_Data { IsSuccess = true, StatusCode = 200, Message = "Roles has been assigned", Response = assignedRole };


        }

        /// <summary>
        /// Registers an Identity user and, on success, returns the user together with an email
        /// confirmation token. A duplicate email returns 403 before any write. Any Identity failure
        /// returns 500, and the IdentityResult errors are not passed on.
        /// </summary>
        public async Task<Api_Response<Create_User_Response>> CreateUserWithTokenAsync(Register_User registerUser)
        {
            // Uniqueness is checked by email only. Identity's own validator still runs inside
            // CreateAsync and can reject the user for other reasons.
            var userExist = await _userManager.FindByEmailAsync(registerUser.email);
            if (userExist != null)
            {
                return new Api_Response<Create_User_Response> { IsSuccess = false, StatusCode = 403, Message = "User already exists!" };
            }
            // UserName is taken from the first name, and two-factor is switched on from the start.
            // With Identity's default validation, UserName must be unique and use the allowed
            // characters, so a first name that repeats or contains a space fails in CreateAsync.
            var user = new ApplicationUser
            {
                Email = registerUser.email,
                SecurityStamp = Guid.NewGuid().ToString(),
                UserName = registerUser.first_name,
                lastname = registerUser.last_name,
                PhoneNumber = registerUser.phone,
                TwoFactorEnabled = true,
                Roles = registerUser.Roles,
            };
            // CreateAsync validates the password against the configured Identity password rules,
            // then stores a hash of it.
            var result = await _userManager.CreateAsync(user, registerUser.password);

            if (result.Succeeded) // Succeeded is not an async method
            {
                // The confirmation token is produced only after the user is stored, because it is
                // tied to that stored user and its security stamp.
                var token = await _userManager.GenerateEmailConfirmationTokenAsync(user);
                return new Api_Response<Create_User_Response>
                {
                    Response = new Create_User_Response
                    {
                        User = user,
                        Token = token
                    },
                    IsSuccess = true,
                    StatusCode = 201,
                    Message = "User created successfully!"


                };


            }

            // Covers every failed CreateAsync: weak password, invalid or taken user name, and so
            // on.
            return new Api_Response<Create_User_Response> { IsSuccess = false, StatusCode = 500, Message = "User creation failed" };
        }

        /// <summary>
        /// Despite its name, this updates the superadmin row matching updateRequest.id with the
        /// email, name, phone and an optional new image, then returns a copy with an absolute
        /// profile URL. It returns null when no row has that id.
        /// </summary>
        public async Task<superadmins> GetuserbyId(SuperadminUpdateRequest updateRequest)
        {
            // The lookup runs first, but its null result is only acted on after the image handling
            // below.
            var user = await _truckContext.superadmin.FirstOrDefaultAsync(t => t.id == updateRequest.id);
            string filePath = null;

            // A missing or zero-length upload skips file handling, and the stored profile_url is
            // then kept as it is.
            if (updateRequest.profile_image != null && updateRequest.profile_image.Length > 0)
            {
                // Define fixed directory for image upload
                filePath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                // The GUID name keeps concurrent uploads from overwriting each other. The
                // extension comes from GetImageExtension based on the uploaded file.
                var fileName = Guid.NewGuid().ToString() + GetImageExtension(updateRequest.profile_image);

                // Full physical path on disk. filePath still holds the directory at this point and
                // is reused below for the web path.
                var imagePath = Path.Combine(filePath, fileName);

                // Ensure directory exists
                Directory.CreateDirectory(filePath);

                // Retry logic for file access
                int retryCount = 0;
                // Bounds the write to three attempts. Trace of failures: attempt 0 fails, wait,
                // retryCount becomes 1; attempt 1 fails, wait, retryCount becomes 2; attempt 2
                // fails and retryCount equals MaxRetries - 1, so an IOException is thrown.
                const int MaxRetries = 3;

                // The loop ends either through break after a successful write or through the throw
                // on the last attempt. It never ends quietly without a file.
                while (retryCount < MaxRetries)
                {
                    try
                    {
                        // Create the file asynchronously with temporary FileStream options
                        await using (var stream = new FileStream(imagePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            // FileMode.Create truncates any existing file, and FileShare.None
                            // stops other handles from opening it while it is being written.
                            await updateRequest.profile_image.CopyToAsync(stream);
                        }
                        // Leaving on success skips the retryCount increment, so the counter only
                        // counts failed attempts.
                        break;
                    }
                    catch (IOException ioEx)
                    {
                        // Only the last failed attempt throws. The message wraps the original
                        // IOException message, but the original exception is not attached as the
                        // inner exception.
                        if (retryCount == MaxRetries - 1)
                        {
                            throw new IOException("Error saving image: " + ioEx.Message);
                        }
                        // Short pause so that a transient lock held by another process has a
                        // chance to clear before the next attempt.
                        await Task.Delay(100); // Small delay before retry
                    }

                    // Reached only after a caught IOException, because success breaks out first.
                    retryCount++;
                }
                // filePath now changes meaning from a disk directory to the web-relative path that
                // goes into the database.
                filePath = "/Images/" + fileName;
            }
            // Checked after the upload, so an unknown id returns null only once any image has
            // already been written.
            if (user is null)
            {
                return null;
            }
            user.email = updateRequest.email;
            user.name = updateRequest.name;
            user.phone_number = updateRequest.phone;
            // filePath stays null when no image was sent, and the ?? then keeps the existing URL.
            user.profile_url = filePath ?? user.profile_url;
            // Save changes asynchronously
            await _truckContext.SaveChangesAsync();
            // user is already known to be non-null here, so this branch always runs.
            if (user is not null)
            {
                // Builds a new superadmins object instead of returning the tracked entity. The
                // absolute URL therefore goes only to the caller, while the database keeps the
                // relative path.
                return new DataLayer.Models.Master.Super_admin.superadmins
                {
                    id = user.id,
                    name = user.name,
                    email = user.email,
                    phone_number = user.phone_number,
                    country = user.country,
                    zipcode = user.zipcode,
                    profile_url = string.IsNullOrEmpty(user.profile_url) ? null : baseUrl + user.profile_url,
                    created_at = user.created_at,
                    updated_at = user.updated_at,
                    deleted_at = user.deleted_at,
                    created_by = user.created_by,
                    updated_by = user.updated_by,
                    deleted_by = user.deleted_by,
                    profile_image = user.profile_image

                };
            }

            return null;


        }
        /// <summary>
        /// Returns the tracked master entity itself, or null. Unlike the update methods,
        /// profile_url stays as the stored relative path.
        /// </summary>
        public async Task<superadmins> GetuserbyIdnew(int id)
        {
            // Matches on primary id only. If more than one row shares an id, FirstOrDefault takes
            // whichever the database returns first.
            var user = await _truckContext.superadmin.FirstOrDefaultAsync(t => t.id == id);

            if (user is not null)
            {
                // The caller gets the tracked entity, so changing it and saving the same context
                // would write to the database.
                return user;
            }

            return null;


        }
        /// <summary>
        /// Updates a superadmin's name, email, phone and optional image, stamps updated_at in UTC,
        /// and returns a partial copy with an absolute image URL. Fields not copied into the
        /// result, such as created_at, keep their defaults. Returns null when the id is unknown.
        /// </summary>
        public async Task<superadmins> Updateuserbyid(SuperadminUpdateRequest request)
        {
            // The row is tracked by _truckContext, so the property assignments below are saved by
            // SaveChangesAsync without any explicit Update call.
            var user = await _truckContext.superadmin
                                       .FirstOrDefaultAsync(x => x.id == request.id);

            if (user is not null)
            {
                // Update user properties
                user.name = request.name;
                user.email = request.email;
                user.phone_number = request.phone;
                // This method uses UtcNow, while the tenant-side methods stamp times with
                // GetCurrentIST from the connection service.
                user.updated_at = DateTime.UtcNow;
                // The editor is recorded as the superadmin's own id from the request.
                user.updated_by = request.id;


                // No upload or an empty one leaves profile_url unchanged.
                if (request.profile_image != null && request.profile_image.Length > 0)
                {
                    // Path to the wwwroot folder and the images directory
                    string uploadsFolderPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");

                    // Generate a unique filename for the uploaded file
                    string fileName = Guid.NewGuid().ToString() + GetImageExtension(request.profile_image);
                    // Unlike GetuserbyId, there is no retry here. An IOException from the write
                    // goes straight to the caller, and nothing has been saved to the database at
                    // that point.
                    string filePath = Path.Combine(uploadsFolderPath, fileName);

                    // Ensure the directory exists
                    if (!Directory.Exists(uploadsFolderPath))
                    {
                        // Directory.CreateDirectory also does nothing when the folder already
                        // exists, so the Exists check only skips a call.
                        Directory.CreateDirectory(uploadsFolderPath);
                    }

                    // Save the uploaded file to the specified path
                    using (var fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        // The file is written before SaveChangesAsync. If saving fails, the image
                        // stays on disk with no row pointing to it.
                        await request.profile_image.CopyToAsync(fileStream);
                    }

                    // Store the file path (you can decide if you want to store just the filename or the full path)
                    user.profile_url = "/Images/" + fileName;
                }


                // Save changes asynchronously
                await _truckContext.SaveChangesAsync();

                // Return the updated superadmin info
                return new DataLayer.Models.Master.Super_admin.superadmins
                {
                    id = user.id,
                    name = user.name,
                    email = user.email,
                    phone_number = user.phone_number,
                    country = user.country,
                    zipcode = user.zipcode,
                    profile_url = string.IsNullOrEmpty(user.profile_url) ? null : baseUrl + user.profile_url,
                    updated_at = user.updated_at,
                    updated_by = user.updated_by
                };
            }

            return null; // If user is not found, return null (controller handles the error response)
        }






        /// <summary>
        /// Creates a driver in the tenant database. Steps: validate the base64 token, resolve the
        /// role by userResponse.role_id, reject a duplicate phone and then a duplicate email, take
        /// the next id, hash the password, save, and email the credentials. Each rejection throws
        /// an Exception whose message is the reason, so the caller must catch it. On success the
        /// request object is echoed back with status 201.
        /// </summary>
        public async Task<User_Creation> CreateUserDetails(User_Response userResponse, string domainname)
        {

            // Despite the name, this holds the raw token as received. That raw value, not the
            // decoded text, is what is stored later as user_id.
            string decodedToken = userResponse.data.Token;
            // DecodeBase64 reports bad input by returning the text "Invalid Base64 String" instead
            // of throwing, so the result must be compared with that text.
            string decodedbyte = DataLayer.Common.Encoders.DecodeBase64(decodedToken);

            // Only validity matters here. The decoded text is not used after this check.
            if (decodedbyte == "Invalid Base64 String")
            {
                throw new Exception("Invalid Base64 String");
            }


            // Looks the role up in the tenant's driverroles. If no role has that id, rolefind is
            // null and reading rolefind.id while building the driver throws
            // NullReferenceException.
            var rolefind = _childDbContextFactory.CreateDbContext(domainname).driverroles.Where(x => x.id == userResponse.role_id).FirstOrDefault();




            //if user not exit first check the email is already exit  
            bool isUserExist = _childDbContextFactory.CreateDbContext(domainname).drivers
            .Any(c => (c.phone == userResponse.data.Phone));
            // Phone is checked before email, so a request that duplicates both reports the phone.
            if (isUserExist)
            {
                throw new Exception("Phone  number already exists");
            }
            // Check if the email already exists
            bool isEmailExist = _childDbContextFactory.CreateDbContext(domainname).drivers.Any(c => c.email == userResponse.data.Email);
            // Email match is exact string equality, as translated to SQL. Whether case is ignored
            // depends on the database collation.
            if (isEmailExist)
            {
                throw new Exception("Email address already exists");
            }

            MySqlConnection mySqlConnection = await _databaseConnectionService.EstablishConnectionAsync(domainname);

            // Ids are assigned in code instead of by the database. All existing driver ids are
            // loaded into memory to find the highest one.
            var existingDrivers = _childDbContextFactory.CreateDbContext(domainname).drivers
            .Where(d => d.id != null)
            .Select(d => d.id)
            .ToList();
            // Next id is max + 1. For example, existing ids 3, 7 and 9 give 10, and an empty table
            // gives 1. Gaps left by deletions are never reused.
            var highestId = existingDrivers.Any() ? existingDrivers.Max() : 0;


            //create the user in this table
            DataLayer.Models.Child.User.Driver driver = new DataLayer.Models.Child.User.Driver()
            {
                id = highestId + 1,
                name = userResponse.data.FullName,
                email = userResponse.data.Email,
                phone = userResponse.data.Phone,
                role_id = rolefind.id,
                joining_date = userResponse.data.joiningdate,
                street_address = userResponse.data.street_address,
                status = userResponse.data.status,
                country = userResponse.data.country,
                state = userResponse.data.state,
                zipcode = userResponse.data.zipcode,
                salary = userResponse.data.salary,
                user_id = decodedToken,
                city = userResponse.data.city,
                password = await driver_Details.HashPassword(userResponse.data.Password),
                unit_number = userResponse.data.unit_number,
                created_at = _databaseConnectionService.GetCurrentIST(),
                created_by = userResponse.data.created_by,

            };

            //save this to the company table
            using var childDb = _childDbContextFactory.CreateDbContext(domainname);
            // A fresh context, disposed at the end of the method, performs the insert. The earlier
            // read contexts take no part in it.
            childDb.drivers.Add(driver);
            // Synchronous save inside an async method. A database failure throws here, before any
            // email is sent.
            childDb.SaveChanges();

            // The email gets the password as submitted, before hashing, so the message shows what
            // the user types to log in. It is sent only after the row is saved.
            confirm_Mail_driver(userResponse.data.FullName, userResponse.data.Email, userResponse.data.Password);



            // Response is the incoming request, not the stored driver, so the generated id is not
            // returned.
            return new User_Creation
            {
                IsSuccess = true,
                StatusCode = 201,
                Message = "User created successfully",
                Response = userResponse

            };

        }

        /// <summary>
        /// Same flow as CreateUserDetails, but the role is fixed to id 4, the row goes into
        /// servicemangers with its goal, and the success message names a fleet. Failures throw
        /// Exceptions with the reason as message.
        /// </summary>
        public async Task<User_Creation> Createfleet(Service_Request userResponse, string domainname)
        {

            // The raw token is kept for user_id, and the decode below only validates it.
            string decodedToken = userResponse.data.Token;
            string decodedbyte = DataLayer.Common.Encoders.DecodeBase64(decodedToken);

            if (decodedbyte == "Invalid Base64 String")
            {
                throw new Exception("Invalid Base64 String");
            }


            // Role id 4 is hard-coded. If the tenant has no such role, rolefind is null and the
            // constructor below throws NullReferenceException.
            var rolefind = _childDbContextFactory.CreateDbContext(domainname).driverroles.Where(x => x.id == 4).FirstOrDefault();




            //if user not exit first check the email is already exit  
            bool isUserExist = _childDbContextFactory.CreateDbContext(domainname).drivers
            .Any(c => (c.phone == userResponse.data.Phone));
            if (isUserExist)
            {
                throw new Exception("Phone  number already exists");
            }
            // Check if the email already exists
            bool isEmailExist = _childDbContextFactory.CreateDbContext(domainname).drivers.Any(c => c.email == userResponse.data.Email);
            if (isEmailExist)
            {
                throw new Exception("Email address already exists");
            }

            MySqlConnection mySqlConnection = await _databaseConnectionService.EstablishConnectionAsync(domainname);

            // The next id comes from servicemangers, the table this method inserts into. The
            // duplicate phone and email checks above read drivers.
            var existingDrivers = _childDbContextFactory.CreateDbContext(domainname).servicemangers
            .Where(d => d.id != null)
            .Select(d => d.id)
            .ToList();
            // Highest servicemangers id + 1, or 1 when the table is empty. For example, ids 1, 2
            // and 5 give 6.
            var highestId = existingDrivers.Any() ? existingDrivers.Max() : 0;


            //create the user in this table
            DataLayer.Models.Child.User.Servicemanager servicemanager = new DataLayer.Models.Child.User.Servicemanager()
            {
                id = highestId + 1,
                name = userResponse.data.FullName,
                email = userResponse.data.Email,
                phone = userResponse.data.Phone,
                role_id = rolefind.id,
                joining_date = userResponse.data.joiningdate,
                street_address = userResponse.data.street_address,
                status = userResponse.data.status,
                country = userResponse.data.country,
                state = userResponse.data.state,
                zipcode = userResponse.data.zipcode,
                salary = userResponse.data.salary,
                user_id = decodedToken,
                city = userResponse.data.city,
                password = await driver_Details.HashPassword(userResponse.data.Password),
                unit_number = userResponse.data.unit_number,
                created_at = _databaseConnectionService.GetCurrentIST(),
                created_by = userResponse.data.created_by,
                goal = userResponse.data.goal

            };

            //save this to the company table
            using var childDb = _childDbContextFactory.CreateDbContext(domainname);
            // The insert and the synchronous SaveChanges use a dedicated disposable context.
            childDb.servicemangers.Add(servicemanager);
            childDb.SaveChanges();

            // Sends the plain submitted password to the new account's email once the save has
            // succeeded.
            confirm_Mail_driver(userResponse.data.FullName, userResponse.data.Email, userResponse.data.Password);



            return new User_Creation
            {
                IsSuccess = true,
                StatusCode = 201,
                Message = "fleet created successfully",
                Response = userResponse

            };

        }

        /// <summary>
        /// Creates a service manager like Createfleet, but with the role fixed to id 3 and its own
        /// success message. The row also goes into servicemangers, with the same token, duplicate
        /// and id rules.
        /// </summary>
        public async Task<User_Creation> Createservice(Service_Request userResponse, string domainname)
        {

            string decodedToken = userResponse.data.Token;
            string decodedbyte = DataLayer.Common.Encoders.DecodeBase64(decodedToken);

            if (decodedbyte == "Invalid Base64 String")
            {
                throw new Exception("Invalid Base64 String");
            }


            // Role id 3 is hard-coded, and a missing role leads to NullReferenceException when the
            // entity is built.
            var rolefind = _childDbContextFactory.CreateDbContext(domainname).driverroles.Where(x => x.id == 3).FirstOrDefault();




            //if user not exit first check the email is already exit  
            bool isUserExist = _childDbContextFactory.CreateDbContext(domainname).drivers
            .Any(c => (c.phone == userResponse.data.Phone));
            if (isUserExist)
            {
                throw new Exception("Phone  number already exists");
            }
            // Check if the email already exists
            bool isEmailExist = _childDbContextFactory.CreateDbContext(domainname).drivers.Any(c => c.email == userResponse.data.Email);
            if (isEmailExist)
            {
                throw new Exception("Email address already exists");
            }

            MySqlConnection mySqlConnection = await _databaseConnectionService.EstablishConnectionAsync(domainname);

            // Both Createfleet and this method take ids from servicemangers with max + 1. Calls
            // that run at the same time read the same maximum.
            var existingDrivers = _childDbContextFactory.CreateDbContext(domainname).servicemangers
            .Where(d => d.id != null)
            .Select(d => d.id)
            .ToList();
            var highestId = existingDrivers.Any() ? existingDrivers.Max() : 0;


            //create the user in this table
            DataLayer.Models.Child.User.Servicemanager servicemanager = new DataLayer.Models.Child.User.Servicemanager()
            {
                id = highestId + 1,
                name = userResponse.data.FullName,
                email = userResponse.data.Email,
                phone = userResponse.data.Phone,
                role_id = rolefind.id,
                joining_date = userResponse.data.joiningdate,
                street_address = userResponse.data.street_address,
                status = userResponse.data.status,
                country = userResponse.data.country,
                state = userResponse.data.state,
                zipcode = userResponse.data.zipcode,
                salary = userResponse.data.salary,
                user_id = decodedToken,
                city = userResponse.data.city,
                password = await driver_Details.HashPassword(userResponse.data.Password),
                unit_number = userResponse.data.unit_number,
                created_at = _databaseConnectionService.GetCurrentIST(),
                created_by = userResponse.data.created_by,
                goal = userResponse.data.goal

            };

            //save this to the company table
            using var childDb = _childDbContextFactory.CreateDbContext(domainname);
            childDb.servicemangers.Add(servicemanager);
            childDb.SaveChanges();

            confirm_Mail_driver(userResponse.data.FullName, userResponse.data.Email, userResponse.data.Password);



            return new User_Creation
            {
                IsSuccess = true,
                StatusCode = 201,
                Message = "user created as service manager successfully",
                Response = userResponse

            };

        }
        /// <summary>
        /// BCrypt generates a random salt and embeds it, with the work factor, in the output.
        /// Hashing the same password twice gives different strings, so checks must use
        /// BCrypt.Verify, not string equality.
        /// </summary>
        private string HashPassword(string password) // helper methos for hasing password
        {
            // Uses the library's default work factor.
            return BCrypt.Net.BCrypt.HashPassword(password);
        }
        /// <summary>
        /// Builds a 12-character password with at least one uppercase letter, one lowercase letter,
        /// one digit and one symbol from "!@#$%^&amp;*()". All randomness comes from the
        /// cryptographic RandomNumberGenerator.
        /// </summary>
        private string GenerateRandomPassword()// helper method to  generate random password
        {
            // The four required characters are placed first and then moved by the shuffle, so
            // their positions are not fixed.
            var passwordChars = new List<char>
                {
                     "ABCDEFGHIJKLMNOPQRSTUVWXYZ"[RandomNumberGenerator.GetInt32(26)],   // One uppercase
                     "abcdefghijklmnopqrstuvwxyz"[RandomNumberGenerator.GetInt32(26)],   // One lowercase
                     "0123456789"[RandomNumberGenerator.GetInt32(10)],                    // One digit
                     "!@#$%^&*()"[RandomNumberGenerator.GetInt32(10)]                    // One special char
                 };
            // Pool of 72 characters (26 + 26 + 10 + 10) used for the remaining positions, so those
            // may repeat any class.
            string str = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789!@#$%^&*()";

            // Fill the rest of the password with random chars
            for (int i = passwordChars.Count; i < 12; i++)
            {
                // Runs from index 4 to 11, adding eight characters and bringing the total to 12.
                // GetInt32(str.Length) returns 0 to 71, which always falls inside the pool.
                passwordChars.Add(str[RandomNumberGenerator.GetInt32(str.Length)]);
            }

            // Shuffle the list and join into a string
            return new string(passwordChars.OrderBy(c => RandomNumberGenerator.GetInt32(int.MaxValue)).ToArray());
        }



        //for superadmin creating any user
        private void confirm_Mail_driver(string contactPersonName, string contactPersonEmail, string passwordHash)
        {

            // Credential email for users created by the tenant methods above. Unlike confirm_Mail,
            // it carries no login URL. The passwordHash parameter receives whatever the caller
            // passes, and the callers here pass the plain password.
            var subject = $" Your Login Registration Successfully";

            // Verbatim interpolated string, so the indentation and line breaks inside the quotes
            // become part of the email body.
            string plainTextBody = $@"
                          Hello {contactPersonName},
                          
                           Please use the following credentials to access your portal:
                          
                          Username: {contactPersonEmail}
                          Password: {passwordHash}
                          
                          Regards,
                          Mom
                        ";


            // One recipient only. The body is sent as plain text.
            var message = new DataLayer.Models.Email.Message(new[] { contactPersonEmail }, subject, plainTextBody);
            // Delivery is left entirely to IEmail_Notification, and nothing here checks or awaits
            // its result.
            _emailNotification.SendEmail(message);
        }
        //new function below to create new function with url and company name
        private void confirm_Mail(string contactPersonName, string contactPersonEmail, string passwordHash, string domainname)
        {
            //baseUrl
            string baseUrl = "https://" + domainname + ".portal.example/login";


            // The local baseUrl hides the class field of the same name inside this method. It
            // builds a tenant-specific login address by placing domainname as a subdomain.
            var subject = $" Your Login Registration Successful";

            // Same layout as confirm_Mail_driver, plus a URL line holding the tenant login
            // address.
            string plainTextBody = $@"
                          Hello {contactPersonName},
                          
                           Please use the following credentials to access your portal:
                          
                          URL: {baseUrl}
                          Username: {contactPersonEmail}
                          Password: {passwordHash}
                          
                          Regards,
                          Mom
                        ";

            // A single recipient, sent through the same notification service as the other
            // credential mail.
            var message = new DataLayer.Models.Email.Message(new[] { contactPersonEmail }, subject, plainTextBody);
            _emailNotification.SendEmail(message);
        }
        //function to get the driver all user
        public async Task<(List<Get_Driver> users, int total_count)> GetAllUsersAsync(User_GetallId user_GetallId, string domainname)
        {
            // Console output only, written on every call.
            Console.WriteLine("Debug: DbContext created for AllocationGetAll");
            // One context, disposed at method end, serves the whole query, the count and the page
            // fetch.
            using var childDb = _childDbContextFactory.CreateDbContext(domainname);
            // Driver listing for roles 1 and 2. Each driver row is paired with its most recent
            // direct_asign_driver row (highest id), or with a placeholder whose AssignDriver is 2
            // when it has none. AssignDriver values 2 and 3 (and the placeholder) give
            // "Available", and anything else gives "Assigned". The returned id is the assignment
            // row's id, so a driver with no assignment shows "0", and both D_ID and role hold the
            // role name.
            var query = childDb.driverroles
    .Where(ur => new[] { 1, 2 }.Contains(ur.id))
    .SelectMany(ur => childDb.drivers
        .Where(d => d.role_id == ur.id)
        .Select(d => new
        {
            name = d.name,
            email = d.email,
            phone = d.phone,
            joining_date = d.joining_date,
            ur.role_name,
            // Use a default value of 2 if direct_asign_driver or AssignDriver is null
            direct_asign_driver = (childDb.direct_asign_driver.Where(x => x.driver_id == d.id).OrderByDescending(x => x.id).FirstOrDefault()
                                  ?? (new direct_asign_driver { AssignDriver = 2 }))
        })
        .Select(joined => new Get_Driver
        {
            id = joined.direct_asign_driver.id.ToString(),
            name = joined.name,
            email = joined.email,
            phone = joined.phone,
            D_ID = joined.role_name,
            joining_date = joined.joining_date,
            role = joined.role_name,
            // Check if AssignDriver is null, and assign status accordingly
            status = (joined.direct_asign_driver == null || joined.direct_asign_driver.AssignDriver == 2 || joined.direct_asign_driver.AssignDriver == 3)
                     ? "Available"
                     : "Assigned"
        }));



            // If filter is provided, filter the query
            if (!string.IsNullOrWhiteSpace(user_GetallId.search))
            {
                // Search is a substring match on name or email, applied before counting so
                // total_count reflects the filter.
                query = query.Where(x => x.name.Contains(user_GetallId.search) || x.email.Contains(user_GetallId.search));
            }

            // Get the total count of users matching the filter before pagination
            int total_count = await query.CountAsync();

            // Apply pagination to the filtered result
            var paginatedUsers = await query
                .Skip(user_GetallId.pageNumber * user_GetallId.page_size)
                .Take(user_GetallId.page_size)
                .ToListAsync();

            // total_count counts all matches, while the list holds one page. pageNumber is
            // zero-based: pageNumber 2 with page_size 10 skips 20 rows and returns rows 21 to 30.
            // A page_size of 0 returns an empty list.
            return (paginatedUsers, total_count);
        }


        //get the fleet user 

        public async Task<(List<Get_AllFleet> users, int total_count)> GetAllfleetAsync(User_GetallId user_GetallId, string domainname)
        {
            // One context serves query, count and page. The projection below fills many
            // Get_AllFleet fields with fixed blanks or zeros and takes the current time for
            // created and updated dates.
            using var childDb = _childDbContextFactory.CreateDbContext(domainname);
            // Fleet listing for roles 4, 5 and 6. Each driver is paired with its latest assignment
            // by date, falling back to a placeholder with AssignDriver 1. Only the assignment's id
            // is used, so id is 0 for drivers with no assignment. status is Active only when the
            // driver's status is 1, and assignstatus is always 0.
            var query = childDb.driverroles
    .Where(ur => ur.id == 4 || ur.id == 5 || ur.id == 6)
    .SelectMany(ur => childDb.drivers
        .Where(d => d.role_id == ur.id)
        .Select(d => new
        {
            name = d.name,
            email = d.email,
            phone_number = d.phone,
            joining_date = d.joining_date,
            country = d.country,
            status = d.status,
            first_name = d.name,
            last_name = "", // Explicitly add last_name
            zipcode = d.zipcode,
            role_name = ur.role_name,
            id = d.id, // Add an ID to track the order
            direct_asign_driver = (
                childDb
                    .direct_asign_driver
                    .Where(x => x.driver_id == d.id) // Get the latest assignment
                    .OrderByDescending(x => x.date) // Sort by date if needed
                    .FirstOrDefault()
                ?? new direct_asign_driver { AssignDriver = 1 } // Default if no matching assignment
            )
        })
        .Select(joined => new Get_AllFleet
        {
            id = joined.direct_asign_driver.id,
            name = joined.first_name + " " + joined.last_name,
            email = joined.email,
            phone = joined.phone_number,
            joining_date = joined.joining_date,
            status = joined.status == 1 ? DataLayer.Models.Enums.Status.Active : DataLayer.Models.Enums.Status.Inactive,
            unit_number = "",
            city = "",
            service_goals = 0,
            repair_goals = 0,
            productive_hours = "",
            street_address = "",
            country = joined.country,
            zipcode = (int)joined.zipcode,
            days_off = "",
            department = "",
            role = joined.role_name,
            created_date = DateTime.Now,
            updated_date = DateTime.Now,
            super_admin_user_id = "",
            staff_user_id = "",
            service_person_user_Id = "",
            admin_user_id = "",
            driver_user_id = "",
            sales_user_Id = "",
            w2_forms1099 = "",
            pay_stab = "",
            in_active = false,
            ExtendedProps = null,
            profile_image_url = "",
            profile_image_thumbnail_url = "",
            assignstatus=0
        }));


            // If filter is provided, filter the query
            if (!string.IsNullOrWhiteSpace(user_GetallId.search))
            {
                // Matches against the projected name, which is the driver name followed by a
                // single space, and against email.
                query = query.Where(x => x.name.Contains(user_GetallId.search) || x.email.Contains(user_GetallId.search));
            }

            // Get the total count of users matching the filter before pagination
            int total_count = await query.CountAsync();

            // Apply pagination to the filtered result
            var paginatedUsers = await query
                .Skip(user_GetallId.pageNumber * user_GetallId.page_size)
                .Take(user_GetallId.page_size)
                .ToListAsync();

            // Zero-based pages: Skip(pageNumber * page_size), with the count taken before paging.
            return (paginatedUsers, total_count);
        }

        //function to get all users based on role name
        public async Task<(List<Get_ServiceManager> users, int total_count)> GetAllUsersservice(User_GetallId user_GetallId, string domainname)
        {
            // Console output only. The context created below is not wrapped in using.
            Console.WriteLine("Debug: DbContext created for AllocationGetAll");

            // Base query for ServiceManagers with necessary properties
            var serviceManagerQuery = _childDbContextFactory.CreateDbContext(domainname).servicemangers
                .Where(x => x.role_id == 5 || x.role_id == 6)  // Filter roleId 5 or 6
                .Select(joined => new Get_ServiceManager
                {
                    id = joined.id,
                    name = joined.name,
                    email = joined.email,
                    phone = joined.phone,
                    joining_date = joined.joining_date,


                    status = joined.status == 1 ? DataLayer.Models.Enums.Status.Active : DataLayer.Models.Enums.Status.Inactive,
                    unit_number = "",
                    Service_goals = joined.goal ?? 0,
                    repair_goals = 0,
                    productive_hours = "",
                    street_address = joined.street_address,
                    country = joined.country,
                    state = joined.state,
                    city = "",
                    zipcode = joined.zipcode ?? 0,
                    department = "",
                    role = joined.role.role_name,
                    created_date = joined.created_at,
                    updated_date = joined.updated_at,
                });

            // If search filter is applied
            if (!string.IsNullOrWhiteSpace(user_GetallId.search))
            {
                // Search filters the projected Get_ServiceManager rows, so name and email here are
                // the service manager's own columns.
                serviceManagerQuery = serviceManagerQuery.Where(x => x.name.Contains(user_GetallId.search) || x.email.Contains(user_GetallId.search));
            }

            // Get total count of users before pagination
            int total_count = await serviceManagerQuery.CountAsync();

            // Apply pagination
            var paginatedUsers = await serviceManagerQuery
                .Skip(user_GetallId.pageNumber * user_GetallId.page_size)
                .Take(user_GetallId.page_size)
                .ToListAsync();

            // total_count is the number of role 5 and 6 service managers matching the search, and
            // the list is one zero-based page of them.
            return (paginatedUsers, total_count);
        }


        //get user by id

        public async Task<User_Creation> GetUserDetailById(User_Request user_Request, string domainname)
        {

            // Returns one driver's full detail as a User_Creation with absolute image URLs, or a
            // 400 result when the id is not in the tenant's drivers table.
            MySqlConnection mySqlConnection = await _databaseConnectionService.EstablishConnectionAsync(domainname);

            // The projection copies only the listed columns into an untracked Driver. Columns not
            // listed keep their defaults.
            var userdetails = await _childDbContextFactory.CreateDbContext(domainname).drivers
        .Where(x => x.id == user_Request.user_Id)
        .Select(driver => new Driver
        {
            id = driver.id,
            name = driver.name,
            email = driver.email,
            phone = driver.phone,
            joining_date = driver.joining_date,
            last_login = driver.last_login,
            role_id = driver.role_id,
            status = driver.status,
            unit_number = driver.unit_number,
            street_address = driver.street_address,
            country = driver.country,
            state = driver.state,
            city = driver.city,
            zipcode = driver.zipcode,
            driver_license_number = driver.driver_license_number,
            driver_license_expiration = driver.driver_license_expiration,
            days_off = driver.days_off,
            CDL_class = driver.CDL_class,
            department = driver.department,
            salary = driver.salary,
            created_at = driver.created_at,
            updated_at = driver.updated_at,
            employment_code = driver.employment_code,
            safety_bonus = driver.safety_bonus,
            profile_url = driver.profile_url,
            license_image_url = driver.license_image_url,
        })
        .FirstOrDefaultAsync();

            // The role name comes from the master database's driverroles, not the tenant's. An id
            // missing there leaves Role as an empty string.
            var masterDeails = userdetails is null ? null : await _truckContext.driverroles.FirstOrDefaultAsync(a => a.id == userdetails.role_id);
            string Role = "";
            if (masterDeails is not null)
            {
                Role = masterDeails.role_name;
            }

            // Only the literal text "null" in profile_url or license_image_url maps to null below.
            // Any other value is prefixed with baseUrl.
            if (userdetails is not null)
            {

                return new DataLayer.Models.Child.User.User_Creation
                {
                    user_id = userdetails.id,
                    id = userdetails.id,
                    name = userdetails.name,
                    email = userdetails.email,
                    phone = userdetails.phone,
                    emergency_contact_name = "",

                    date_joining = userdetails.joining_date,
                    ID = userdetails.employment_code,
                    user_status = userdetails.status,
                    user_role = Role,
                    role_id = userdetails.role_id,
                    cdl_class = userdetails.CDL_class,
                    license_number = userdetails.driver_license_number,
                    salary = Convert.ToInt32(userdetails.salary),
                    expiry_date = userdetails.driver_license_expiration,
                    days_off = "",
                    profile_image_url = userdetails.profile_url != "null" ? baseUrl + userdetails.profile_url : null,
                    driver_license_image_url = userdetails.license_image_url != "null" ? baseUrl + userdetails.license_image_url : null,
                    address = userdetails.street_address,
                    country = userdetails.country,
                    state = userdetails.state,
                    city = userdetails.city,
                    unit_number = userdetails.unit_number,
                    safety_bonus = userdetails.safety_bonus,
                    zipcode = userdetails.zipcode,
                    is_active = "true",
                    productive_hours = default,
                    created_date = userdetails.created_at,
                    updated_date = userdetails.updated_at,
                    super_admin_user_id = "",
                    staff_user_id = "",
                    service_person_user_Id = "",
                    driver_user_id = "",
                    admin_user_id = "",
                    sales_user_Id = "",
                    w2_forms1099 = "",
                    pay_stab = "",
                    in_active = false


                };
            }
            else
            {
                // IsSuccess false with status 400. The normal path above leaves IsSuccess and
                // StatusCode unset.
                return new User_Creation
                {
                    IsSuccess = false,
                    StatusCode = 400,
                    Message = "User Id not found in databas."
                };

            }

        }
        //get fleet details by id
        public async Task<User_Creation> GetByUserIdNormal(int userid, int roleid, string domainname)
        {
            // roleid chooses the table: 4 reads drivers with the full driver field set, and any
            // other value reads servicemangers with fewer fields.
            MySqlConnection mySqlConnection = await _databaseConnectionService.EstablishConnectionAsync(domainname);

            // Only the exact value 4 takes this branch. Every other role id, including driver
            // roles 1 and 2, goes to servicemangers.
            if (roleid == 4)
            {
                // Same projection and response mapping as GetUserDetailById, including the
                // master-database role lookup and the "null" text check on image URLs.
                var userdetails = await _childDbContextFactory.CreateDbContext(domainname).drivers
            .Where(x => x.id == userid)
            .Select(driver => new Driver
            {
                id = driver.id,
                name = driver.name,
                email = driver.email,
                phone = driver.phone,
                joining_date = driver.joining_date,
                last_login = driver.last_login,
                role_id = driver.role_id,
                status = driver.status,
                unit_number = driver.unit_number,
                street_address = driver.street_address,
                country = driver.country,
                state = driver.state,
                city = driver.city,
                zipcode = driver.zipcode,
                driver_license_number = driver.driver_license_number,
                driver_license_expiration = driver.driver_license_expiration,
                days_off = driver.days_off,
                CDL_class = driver.CDL_class,
                department = driver.department,
                salary = driver.salary,
                created_at = driver.created_at,
                updated_at = driver.updated_at,
                employment_code = driver.employment_code,
                safety_bonus = driver.safety_bonus,
                profile_url = driver.profile_url,
                license_image_url = driver.license_image_url,
            })
            .FirstOrDefaultAsync();

                // Resolves the role name from the master driverroles. A missing role gives an
                // empty user_role.
                var masterDeails = userdetails is null ? null : await _truckContext.driverroles.FirstOrDefaultAsync(a => a.id == userdetails.role_id);
                string Role = "";
                if (masterDeails is not null)
                {
                    Role = masterDeails.role_name;
                }

                if (userdetails is not null)
                {

                    return new DataLayer.Models.Child.User.User_Creation
                    {
                        user_id = userdetails.id,
                        id = userdetails.id,
                        name = userdetails.name,
                        email = userdetails.email,
                        phone = userdetails.phone,
                        emergency_contact_name = "",

                        date_joining = userdetails.joining_date,
                        ID = userdetails.employment_code,
                        user_status = userdetails.status,
                        user_role = Role,
                        role_id = userdetails.role_id,
                        cdl_class = userdetails.CDL_class,
                        license_number = userdetails.driver_license_number,
                        salary = Convert.ToInt32(userdetails.salary),
                        expiry_date = userdetails.driver_license_expiration,
                        days_off = "",
                        profile_image_url = userdetails.profile_url != "null" ? baseUrl + userdetails.profile_url : null,
                        driver_license_image_url = userdetails.license_image_url != "null" ? baseUrl + userdetails.license_image_url : null,

                        address = userdetails.street_address,
                        country = userdetails.country,
                        state = userdetails.state,
                        city = userdetails.city,
                        unit_number = userdetails.unit_number,
                        safety_bonus = userdetails.safety_bonus,
                        zipcode = userdetails.zipcode,
                        is_active = "true",
                        productive_hours = default,
                        created_date = userdetails.created_at,
                        updated_date = userdetails.updated_at,
                        super_admin_user_id = "",
                        staff_user_id = "",
                        service_person_user_Id = "",
                        driver_user_id = "",
                        admin_user_id = "",
                        sales_user_Id = "",
                        w2_forms1099 = "",
                        pay_stab = "",
                        in_active = false


                    };
                }
                else
                {
                    return new User_Creation
                    {
                        IsSuccess = false,
                        StatusCode = 400,
                        Message = "User Id not found in databas."
                    };

                }
            }
            else
            {
                // Service manager branch. Servicemanager has no license or employment-code fields,
                // so ID becomes an empty string and the license fields stay at their defaults.
                var fleetuserdetails = await _childDbContextFactory.CreateDbContext(domainname).servicemangers
.Where(x => x.id == userid)
.Select(driver => new Servicemanager
{
    id = driver.id,
    name = driver.name,
    email = driver.email,
    phone = driver.phone,
    joining_date = driver.joining_date,
    last_login = driver.last_login,
    role_id = driver.role_id,
    status = driver.status,
    unit_number = driver.unit_number,
    street_address = driver.street_address,
    country = driver.country,
    state = driver.state,
    city = driver.city,
    zipcode = driver.zipcode,
    days_off = driver.days_off,
    department = driver.department,
    salary = driver.salary,
    created_at = driver.created_at,
    updated_at = driver.updated_at,
    goal = driver.goal,
    profile_url = driver.profile_url,
})
.FirstOrDefaultAsync();

                // The role name is again read from the master database, using the service
                // manager's role_id.
                var masterDeails = fleetuserdetails is null ? null : await _truckContext.driverroles.FirstOrDefaultAsync(a => a.id == fleetuserdetails.role_id);
                string Role = "";
                if (masterDeails is not null)
                {
                    Role = masterDeails.role_name;
                }

                if (fleetuserdetails is not null)
                {

                    // Only profile_image_url is set here. A stored "null" text gives null, and any
                    // other value is prefixed with baseUrl.
                    return new DataLayer.Models.Child.User.User_Creation
                    {
                        user_id = fleetuserdetails.id,
                        id = fleetuserdetails.id,
                        name = fleetuserdetails.name,
                        email = fleetuserdetails.email,
                        phone = fleetuserdetails.phone,
                        emergency_contact_name = "",

                        date_joining = fleetuserdetails.joining_date,
                        ID = "",
                        user_status = fleetuserdetails.status,
                        user_role = Role,
                        role_id = fleetuserdetails.role_id,
                        salary = Convert.ToInt32(fleetuserdetails.salary),
                        profile_image_url = fleetuserdetails.profile_url != "null" ? baseUrl + fleetuserdetails.profile_url : null,

                        address = fleetuserdetails.street_address,
                        country = fleetuserdetails.country,
                        state = fleetuserdetails.state,
                        city = fleetuserdetails.city,
                        unit_number = fleetuserdetails.unit_number,
                        zipcode = fleetuserdetails.zipcode,
                        is_active = "true",
                        productive_hours = default,
                        created_date = fleetuserdetails.created_at,
                        updated_date = fleetuserdetails.updated_at,
                        super_admin_user_id = "",
                        staff_user_id = "",
                        service_person_user_Id = "",
                        driver_user_id = "",
                        admin_user_id = "",
                        sales_user_Id = "",
                        w2_forms1099 = "",
                        pay_stab = "",
                        in_active = false


                    };
                }
                else
                {
                    // Same not-found result as the driver branch: IsSuccess false, status 400.
                    return new User_Creation
                    {
                        IsSuccess = false,
                        StatusCode = 400,
                        Message = "User Id not found in databas."
                    };

                }
            }

        }




        /// <summary>
        /// Updates a tenant driver after checking phone and email against the master superadmin
        /// table, validating the role id and the base64 token. Every failure, thrown here or by EF,
        /// is caught and returned with IsSuccess false and the exception message.
        /// </summary>
        public async Task<User_Creation> UpdateUserAsync(User_Update user, string domainname)
        {
            // The try covers the whole update, so even NullReferenceException or database errors
            // become an error result instead of propagating.
            try
            {
                // Retrieve the user based on ID from the request
                var userdata = await _childDbContextFactory.CreateDbContext(domainname).drivers.FirstOrDefaultAsync(c => c.id == user.Id);

                // Thrown only so the catch below turns it into the returned message.
                if (userdata == null)
                {
                    throw new Exception("User not found");
                }

                // Check if the phone number is already in use by another user
                int removecountry = user.PhoneNumber.Length - user.phone_code.Length;

                // Keeps the first PhoneNumber.Length - phone_code.Length characters. For
                // "5551234567" with phone_code "+1", that is Substring(0, 8) = "55512345". A
                // phone_code longer than the number gives a negative length, which throws
                // ArgumentOutOfRangeException and is returned as the error message.
                string updatedPhoneNumber = user.PhoneNumber.Substring(0, removecountry);
                // Searches the master superadmin rows for the shortened number together with the
                // country code.
                int phoneexit = await _truckContext.superadmin.CountAsync(c => c.phone_number == updatedPhoneNumber && c.phon_country == user.phone_code);

                // Checks the tenant drivers against the full, unshortened number.
                var phoneexitchild = _childDbContextFactory.CreateDbContext(domainname).drivers
                    .Any(c => c.phone == user.PhoneNumber);

                // If the phone number exists, allow it if it belongs to the current user
                if (phoneexit > 0 && !phoneexitchild)
                {
                    // Reached only when the number is in superadmin but in no tenant driver. The
                    // earlier count is above zero, so a row is expected here, and the request is
                    // rejected unless that row's id equals user.Id.
                    var existingUser = await _truckContext.superadmin
                        .FirstOrDefaultAsync(c => c.phone_number == updatedPhoneNumber && c.phon_country == user.phone_code);

                    // Allow if the phone number matches the current user's phone number
                    if (existingUser.id != user.Id)
                    {
                        throw new Exception("Phone number already exists");
                    }
                }

                // Check if the email is already in use by another user
                int emailexit = await _truckContext.superadmin.CountAsync(c => c.email == user.Email);

                // Same two-sided rule as the phone: an email present in superadmin blocks the
                // update only if no tenant driver already has it and the superadmin id differs
                // from user.Id.
                bool emailexitchild = _childDbContextFactory.CreateDbContext(domainname).drivers
                    .Any(c => c.email == user.Email);

                // If the email exists, allow it if it belongs to the current user
                if (emailexit > 0 && emailexitchild == false)
                {
                    // An exact email match in superadmin. Its id is compared with the driver id
                    // sent in the request.
                    var existingUser = await _truckContext.superadmin
                        .FirstOrDefaultAsync(c => c.email == user.Email);


                    // Allow if the email matches the current user's email
                    if (existingUser.id != user.Id)
                    {
                        throw new Exception("Email address already exists");
                    }
                }

                // Retrieve the role based on role name
                var findrole = _childDbContextFactory.CreateDbContext(domainname).driverroles
                    .FirstOrDefault(x => x.id == user.Role);

                // The role must exist in the tenant's driverroles, but the lookup only validates
                // it, and userdata.role_id is left as stored.
                if (findrole == null)
                {
                    throw new Exception("Role not found");
                }
                // The token is validated last, after the uniqueness checks, and its decoded value
                // is discarded.
                string decodedToken = user.Token;
                string decodedbyte = DataLayer.Common.Encoders.DecodeBase64(decodedToken);

                // The sentinel text from DecodeBase64 marks bad input, and throwing it sends the
                // message through the catch.
                if (decodedbyte == "Invalid Base64 String")
                {
                    throw new Exception("Invalid Base64 String");
                }
                // Update user details
                userdata.name = user.Name;
                userdata.email = user.Email;
                userdata.phone = user.PhoneNumber;

                userdata.joining_date = user.date_joining;
                userdata.street_address = user.address;
                userdata.status = user.user_status;
                userdata.country = user.country;
                userdata.state = user.state;
                userdata.city = user.city;
                userdata.unit_number = user.unit_number;
                userdata.zipcode = user.zipcode;
                userdata.salary = user.salary;

                // The editor id is taken from the request's created_by field.
                userdata.updated_by = user.created_by;
                userdata.updated_at = _databaseConnectionService.GetCurrentIST();


                // Save the changes to the database
                using var childDb = _childDbContextFactory.CreateDbContext(domainname);
                // userdata was loaded by a different context call, so Update attaches it to this
                // one and marks every column modified. Every mapped column is then written, not
                // only the changed ones.
                childDb.drivers.Update(userdata);
                // Synchronous save. A failure is caught below.
                childDb.SaveChanges();

                // Response carries the updated entity itself.
                return new User_Creation
                {
                    IsSuccess = true,
                    StatusCode = 200,
                    Message = "User updated successfully",
                    Response = userdata
                };
            }
            catch (Exception ex)
            {
                 // Every error path ends here with IsSuccess false, StatusCode 201 and the
                 // exception text as Message.
                 return new User_Creation
                {
                    IsSuccess = false,
                    StatusCode = 201,
                    Message = ex.Message
                };
            }
        }


        /// <summary>
        /// Formats a byte count with binary units, rounded to two decimals. For example, 1536 gives
        /// "1.5 KB", 1048575 gives "1024 KB" because 1023.999 rounds up before the unit is chosen,
        /// and any value below 1024, including negative numbers, gives "&lt;n&gt; Bytes".
        /// </summary>
        public static string GetReadableFileSize(long bytes)
        {
            // Thresholds go from largest to smallest, so the first that matches picks the unit.
            // 1073741824 is 1024³, 1048576 is 1024², and 1024 is one kilobyte.
            if (bytes >= 1073741824) // 1 GB in bytes
                return $"{Math.Round(bytes / 1073741824.0, 2)} GB";
            else if (bytes >= 1048576) // 1 MB in bytes
                return $"{Math.Round(bytes / 1048576.0, 2)} MB";
            else if (bytes >= 1024) // 1 KB in bytes
                return $"{Math.Round(bytes / 1024.0, 2)} KB";
            else
                return $"{bytes} Bytes";
        }

        //update service fleet
        public async Task<User_Creation> Updatefleet(Update_ServiceFleet user, string domainname)
        {
            // Same update and checks as UpdateUserAsync, but without the role and token checks.
            // The driver is found by user.user_id, while the superadmin comparisons use user.Id.
            try
            {
                // Retrieve the user based on ID from the request
                var userdata = await _childDbContextFactory.CreateDbContext(domainname).drivers.FirstOrDefaultAsync(c => c.id == user.user_id);

                if (userdata == null)
                {
                    throw new Exception("User not found");
                }

                // Check if the phone number is already in use by another user
                int removecountry = user.PhoneNumber.Length - user.phone_code.Length;

                // Same prefix rule: drop phone_code.Length characters from the end of PhoneNumber,
                // or throw if the code is longer than the number.
                string updatedPhoneNumber = user.PhoneNumber.Substring(0, removecountry);
                int phoneexit = await _truckContext.superadmin.CountAsync(c => c.phone_number == updatedPhoneNumber && c.phon_country == user.phone_code);

                var phoneexitchild = _childDbContextFactory.CreateDbContext(domainname).drivers
                    .Any(c => c.phone == user.PhoneNumber);

                // If the phone number exists, allow it if it belongs to the current user
                if (phoneexit > 0 && !phoneexitchild)
                {
                    var existingUser = await _truckContext.superadmin
                        .FirstOrDefaultAsync(c => c.phone_number == updatedPhoneNumber && c.phon_country == user.phone_code);

                    // Allow if the phone number matches the current user's phone number
                    if (existingUser.id != user.Id)
                    {
                        throw new Exception("Phone number already exists");
                    }
                }

                // Check if the email is already in use by another user
                int emailexit = await _truckContext.superadmin.CountAsync(c => c.email == user.Email);

                bool emailexitchild = _childDbContextFactory.CreateDbContext(domainname).drivers
                    .Any(c => c.email == user.Email);

                // If the email exists, allow it if it belongs to the current user
                if (emailexit > 0 && emailexitchild == false)
                {
                    var existingUser = await _truckContext.superadmin
                        .FirstOrDefaultAsync(c => c.email == user.Email);


                    // Allow if the email matches the current user's email
                    if (existingUser.id != user.Id)
                    {
                        throw new Exception("Email address already exists");
                    }
                }



                // Update user details
                userdata.name = user.Name;
                userdata.email = user.Email;
                userdata.phone = user.PhoneNumber;

                userdata.joining_date = user.date_joining;
                userdata.street_address = user.address;
                userdata.status = user.user_status;
                userdata.country = user.country;
                userdata.state = user.state;
                userdata.city = user.city;
                userdata.unit_number = user.unit_number;
                userdata.zipcode = user.zipcode;
                userdata.salary = user.salary;

                userdata.updated_by = user.created_by;
                userdata.updated_at = _databaseConnectionService.GetCurrentIST();


                // Save the changes to the database
                using var childDb = _childDbContextFactory.CreateDbContext(domainname);
                childDb.drivers.Update(userdata);
                childDb.SaveChanges();

                return new User_Creation
                {
                    IsSuccess = true,
                    StatusCode = 200,
                    Message = "User updated successfully",
                    Response = userdata
                };
            }
            catch (Exception ex)
            {
                // Every failure comes back as IsSuccess false with StatusCode 201 and the
                // exception message.
                return new User_Creation
                {
                    IsSuccess = false,
                    StatusCode = 201,
                    Message = ex.Message
                };
            }
        }


        //update  service manager

        public async Task<User_Creation> Updateservice(Update_ServiceFleet user, string domainname)
        {
            // Service manager update, identical in shape to Updatefleet, except that the row is
            // loaded and saved in servicemangers and the tenant-side duplicate checks read
            // servicemangers.
            try
            {
                // Retrieve the user based on ID from the request
                var userdata = await _childDbContextFactory.CreateDbContext(domainname).servicemangers.FirstOrDefaultAsync(c => c.id == user.user_id);

                if (userdata == null)
                {
                    throw new Exception("User not found");
                }

                // Check if the phone number is already in use by another user
                int removecountry = user.PhoneNumber.Length - user.phone_code.Length;

                string updatedPhoneNumber = user.PhoneNumber.Substring(0, removecountry);
                int phoneexit = await _truckContext.superadmin.CountAsync(c => c.phone_number == updatedPhoneNumber && c.phon_country == user.phone_code);

                // The tenant-side phone check looks for the full number among service managers. If
                // any service manager has it, the superadmin comparison is skipped.
                var phoneexitchild = _childDbContextFactory.CreateDbContext(domainname).servicemangers
                    .Any(c => c.phone == user.PhoneNumber);

                // If the phone number exists, allow it if it belongs to the current user
                if (phoneexit > 0 && !phoneexitchild)
                {
                    var existingUser = await _truckContext.superadmin
                        .FirstOrDefaultAsync(c => c.phone_number == updatedPhoneNumber && c.phon_country == user.phone_code);

                    // Allow if the phone number matches the current user's phone number
                    if (existingUser.id != user.Id)
                    {
                        throw new Exception("Phone number already exists");
                    }
                }

                // Check if the email is already in use by another user
                int emailexit = await _truckContext.superadmin.CountAsync(c => c.email == user.Email);

                // The tenant-side email check also reads servicemangers, so an email held only by
                // a driver does not count here.
                bool emailexitchild = _childDbContextFactory.CreateDbContext(domainname).servicemangers
                    .Any(c => c.email == user.Email);

                // If the email exists, allow it if it belongs to the current user
                if (emailexit > 0 && emailexitchild == false)
                {
                    var existingUser = await _truckContext.superadmin
                        .FirstOrDefaultAsync(c => c.email == user.Email);


                    // Allow if the email matches the current user's email
                    if (existingUser.id != user.Id)
                    {
                        throw new Exception("Email address already exists");
                    }
                }



                // Update user details
                userdata.name = user.Name;
                userdata.email = user.Email;
                userdata.phone = user.PhoneNumber;

                userdata.joining_date = user.date_joining;
                userdata.street_address = user.address;
                userdata.status = user.user_status;
                userdata.country = user.country;
                userdata.state = user.state;
                userdata.city = user.city;
                userdata.unit_number = user.unit_number;
                userdata.zipcode = user.zipcode;
                userdata.salary = user.salary;

                userdata.updated_by = user.created_by;
                userdata.updated_at = _databaseConnectionService.GetCurrentIST();


                // Save the changes to the database
                using var childDb = _childDbContextFactory.CreateDbContext(domainname);
                // The entity was loaded by another context call, so Update marks the entire row
                // modified before the synchronous save.
                childDb.servicemangers.Update(userdata);
                childDb.SaveChanges();

                return new User_Creation
                {
                    IsSuccess = true,
                    StatusCode = 200,
                    Message = "User updated successfully",
                    Response = userdata
                };
            }
            catch (Exception ex)
            {
                return new User_Creation
                {
                    IsSuccess = false,
                    StatusCode = 201,
                    Message = ex.Message
                };
            }
        }





        //update user status 
        public async Task<bool> UpdateUserStatus(User_Status user_Status, string domainname)
        {
            // One context does both the read and the save, so the tracked driver's change is saved
            // without calling Update.
            using var childDb = _childDbContextFactory.CreateDbContext(domainname);
            var driver = await childDb.drivers
                .FirstOrDefaultAsync(x => x.id == user_Status.user_ID);

            if (driver == null)
            {
                return false;
            }

            // Only 1 and 2 are applied. Any other value leaves status as it was, still saves, and
            // still returns true, so true means only that the driver exists.
            switch (user_Status.UserStatus)
            {
                case 1:
                    driver.status = 1;
                    break;
                case 2:
                    driver.status = 2;
                    break;

            }

            // With no property changed, SaveChangesAsync has nothing to write and completes
            // without sending an update.
            await childDb.SaveChangesAsync();
            return true;
        }

        //delete user


        public async Task<bool> DeleteUserAsync(int id, string domainname)
        {
            // Deletion uses a company context from CreateCompanyDbContextAsync, keyed by the
            // domain name with ".mom" appended, and removes from user_creations, not from drivers
            // or servicemangers.
            using var childDb = await _databaseConnectionService.CreateCompanyDbContextAsync(domainname + ".mom");
            // Matches on user_id and removes only the first matching row. Returns false when there
            // is none.
            var user = (childDb.user_creations.FirstOrDefault(x => x.user_id == id));
            if (user is null)
            {
                return false;
            }
            else
            {
                childDb.user_creations.Remove(user);
                childDb.SaveChanges();
                return true;
            }
        }

        // fleet delete user

        public async Task<bool> DeleteFleetAsync(int id, string domainname)
        {
            // Same steps as DeleteUserAsync: the ".mom" company context, the first user_creations
            // row with this user_id, removed and saved synchronously.
            using var childDb = await _databaseConnectionService.CreateCompanyDbContextAsync(domainname + ".mom");
            var user = (childDb.user_creations.FirstOrDefault(x => x.user_id == id));
            if (user is null)
            {
                return false;
            }
            else
            {
                childDb.user_creations.Remove(user);
                childDb.SaveChanges();
                return true;
            }
        }

        //service manager delete
        public async Task<bool> DeleteServiceAsync(int id, string domainname)
        {
            // The service manager delete runs the same query on the same user_creations table as
            // the two delete methods above.
            using var childDb = await _databaseConnectionService.CreateCompanyDbContextAsync(domainname + ".mom");
            var user = (childDb.user_creations.FirstOrDefault(x => x.user_id == id));
            if (user is null)
            {
                return false;
            }
            else
            {
                childDb.user_creations.Remove(user);
                childDb.SaveChanges();
                return true;
            }
        }






        //api for super admin
        public async Task<User_Creation> Updateadminprofile(SuperadminUpdateRequest request, string domainname)
        {


            // Edits the Identity user in the master database: name, email, phone and optional
            // image. domainname is not used. Returns a User_Creation holding the updated fields
            // and an absolute image URL, or null when the id is unknown.
            var user = await _truckContext.Users
                                       .FirstOrDefaultAsync(x => x.Id == request.id);

            if (user is not null)
            {
                // Update user properties
                user.Name = request.name;
                user.Email = request.email;
                // Assigning Email and PhoneNumber directly skips UserManager, so Identity's
                // normalized email and security stamp are not recomputed.
                user.PhoneNumber = request.phone;


                if (request.profile_image != null && request.profile_image.Length > 0)
                {
                    // Path to the wwwroot folder and the images directory
                    string uploadsFolderPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");

                    // Generate a unique filename for the uploaded file
                    string fileName = Guid.NewGuid().ToString() + GetImageExtension(request.profile_image);
                    string filePath = Path.Combine(uploadsFolderPath, fileName);

                    // Ensure the directory exists
                    if (!Directory.Exists(uploadsFolderPath))
                    {
                        Directory.CreateDirectory(uploadsFolderPath);
                    }

                    // Save the uploaded file to the specified path
                    using (var fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        await request.profile_image.CopyToAsync(fileStream);
                    }

                    // Store the file path (you can decide if you want to store just the filename or the full path)
                    user.ProfileImageUrl = "/Images/" + fileName;
                }


                // Save changes asynchronously
                await _truckContext.SaveChangesAsync();

                // Return the updated superadmin info
                return new User_Creation
                {

                    id = user.Id,
                    name = user.Name,
                    email = user.Email,
                    driver_ID = user.Driver_num,
                    phon_country = user.phon_country,
                    profile_url = string.IsNullOrEmpty(user.ProfileImageUrl) ? null : baseUrl + user.ProfileImageUrl,
                    updated_at = user.UpdatedAt,
                    updated_by = user.UpdatedById




                };
            }

            // Returned when no Identity user has that id.
            return null;
        }







        //get users for email these are all user
        public async Task<User_Creation> GetByEmailOrPhoneExcluding(string email, string phone, int userId, string domainname)
        {
            // Build query
            var query = _childDbContextFactory.CreateDbContext(domainname).drivers.AsQueryable();

            // message only carries email and id into the query filter below and into nothing else.
            var message = new User_Creation
            {
                email = email,
                id = userId

            };
            // Exclude a specific user if `excludeUserId` is provided
            if (userId > 0)
            {
                // A userId of 0 or less means no user is excluded.
                query = query.Where(c => c.id != userId);
            }

            // An empty or null email adds no filter, so the query then matches any driver apart
            // from the excluded one.
            if (!string.IsNullOrEmpty(email))
            {
                // Reads the email from message instead of the parameter. Both hold the same value.
                query = query.Where(c => c.email == message.email);
            }

            // Execute the query to find a user
            var user = await query.FirstOrDefaultAsync();

            // The result is built from the three arguments alone.
            return new User_Creation
            {
                email = email,
                phone = phone,
                id = userId
            };
        }







        //upadte profile for mobile when a service manager login he can change the profile next time when login same

        public async Task<User_Creation> UpdateMobileprofile(Update_UserforMobilecs request, string domainname)
        {


            // A single context for both lookups and the save, so changes to the tracked entity are
            // saved directly.
            using var childDb = _childDbContextFactory.CreateDbContext(domainname);
            // The same id is looked up in both tables. If both tables have a row with that id, the
            // service manager is the one updated.
            var user = await childDb.servicemangers
                                        .FirstOrDefaultAsync(x => x.id == request.id);
            // Used only when servicemangers has no row with this id.
            var driver = await childDb.drivers
                                        .FirstOrDefaultAsync(x => x.id == request.id);

            // Updates the contact and address fields, stamps the time, records the user as its own
            // editor, and optionally replaces the image. The driver branch below follows the same
            // steps.
            if (user is not null)
            {
                // Update user properties
                user.name = request.name;
                user.email = request.email;
                user.phone = request.phone;
                user.country = request.country;
                user.state = request.state;
                user.city = request.city;
                user.street_address = request.address;
                user.zipcode = request.zipcode;
                // Tenant-side rows are stamped with GetCurrentIST, unlike the master superadmin
                // methods, which use UtcNow.
                user.updated_at = _databaseConnectionService.GetCurrentIST();
                user.updated_by = request.id;


                if (request.profile_image != null && request.profile_image.Length > 0)
                {
                    // Path to the wwwroot folder and the images directory
                    string uploadsFolderPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");

                    // Generate a unique filename for the uploaded file
                    string fileName = Guid.NewGuid().ToString() + GetImageExtension(request.profile_image);
                    string filePath = Path.Combine(uploadsFolderPath, fileName);

                    // Ensure the directory exists
                    if (!Directory.Exists(uploadsFolderPath))
                    {
                        Directory.CreateDirectory(uploadsFolderPath);
                    }

                    // Save the uploaded file to the specified path
                    using (var fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        await request.profile_image.CopyToAsync(fileStream);
                    }

                    // Store the file path (you can decide if you want to store just the filename or the full path)
                    user.profile_url = "/Images/" + fileName;
                }


                // Save changes asynchronously
                await childDb.SaveChangesAsync();

                // Return the updated superadmin info
                return new User_Creation
                {
                    id = user.id,
                    name = user.name,
                    email = user.email,
                    phone = user.phone,
                    street_address = user.street_address,
                    state = user.state,
                    city = user.city,
                    zipcode = user.zipcode,
                    country = user.country,
                    profile_url = string.IsNullOrEmpty(user.profile_url) ? null : baseUrl + user.profile_url,
                    profile_image_url = string.IsNullOrEmpty(user.profile_url) ? null : baseUrl + user.profile_url,
                    updated_date = user.updated_at,
                };
            }
            else if (driver is not null)
            {
                // Update user properties
                driver.name = request.name;
                driver.email = request.email;
                driver.phone = request.phone;
                driver.country = request.country;
                driver.state = request.state;
                driver.city = request.city;
                driver.street_address = request.address;
                driver.zipcode = request.zipcode;
                driver.updated_at = _databaseConnectionService.GetCurrentIST();
                driver.updated_by = request.id;


                if (request.profile_image != null && request.profile_image.Length > 0)
                {
                    // Path to the wwwroot folder and the images directory
                    string uploadsFolderPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");

                    // Generate a unique filename for the uploaded file
                    string fileName = Guid.NewGuid().ToString() + GetImageExtension(request.profile_image);
                    string filePath = Path.Combine(uploadsFolderPath, fileName);

                    // Ensure the directory exists
                    if (!Directory.Exists(uploadsFolderPath))
                    {
                        Directory.CreateDirectory(uploadsFolderPath);
                    }

                    // Save the uploaded file to the specified path
                    using (var fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        await request.profile_image.CopyToAsync(fileStream);
                    }

                    // Store the file path (you can decide if you want to store just the filename or the full path)
                    driver.profile_url = "/Images/" + fileName;
                }


                // Save changes asynchronously
                await childDb.SaveChangesAsync();

                // Return the updated superadmin info
                return new User_Creation
                {
                    id = driver.id,
                    name = driver.name,
                    email = driver.email,
                    phone = driver.phone,
                    street_address = driver.street_address,
                    state = driver.state,
                    city = driver.city,
                    zipcode = driver.zipcode,
                    country = driver.country,
                    profile_url = string.IsNullOrEmpty(driver.profile_url) ? null : baseUrl + driver.profile_url,
                    profile_image_url = string.IsNullOrEmpty(driver.profile_url) ? null : baseUrl + driver.profile_url,
                    updated_date = driver.updated_at,
                };
            }

            // Neither table has the id, so nothing is saved and the caller receives null.
            return null;
        }






        //get mobile user based otn the birth id
        public async Task<UserWithCompanyDetails> GetMobileUserById(Get_MobileUser user_Request, string domainname)
        {

            // Role ids 1 and 2 read drivers, and every other role id reads servicemangers.
            string profilepath = null;
            string profilepathfinal = null;

            // Drivers path. The result is one UserWithCompanyDetails, or null when the id is
            // absent.
            if (user_Request.RoleId == 1 || user_Request.RoleId == 2)
            {
                var query = _childDbContextFactory.CreateDbContext(domainname).drivers
               .Where(a => a.id == user_Request.userId);

                profilepath = await query
                    .Select(a => a.profile_url)
                    .FirstOrDefaultAsync();


                // profilepath is null either when the user is missing or when the column itself is
                // null.
                if (profilepath is not null)
                {
                    // Turns a relative path into an absolute URL unless it holds the literal text
                    // "null".
                    profilepathfinal = profilepath != "null" ? baseUrl + profilepath : null;
                }
                MySqlConnection mySqlConnection = await _databaseConnectionService.EstablishConnectionAsync(domainname);

                // Here a profile URL counts as missing when it is the text "null", a real null, or
                // empty. Only otherwise is baseUrl prefixed.
                var userdetails = await _childDbContextFactory.CreateDbContext(domainname).drivers
                    .Where(x => x.id == user_Request.userId)
                    .Select(driver => new UserWithCompanyDetails
                    {
                        id = driver.id,
                        name = driver.name,
                        email = driver.email,
                        phone = driver.phone,
                        street_address = driver.street_address,
                        state = driver.state,
                        city = driver.city,
                        zipcode = driver.zipcode,
                        country = driver.country,
                        profile_url = driver.profile_url != "null" && driver.profile_url != null && driver.profile_url != "" ? baseUrl + driver.profile_url : null,

                    })
                    .FirstOrDefaultAsync();

                return userdetails;
            }
            else
            {
                // Service manager path for every role id other than 1 and 2.
                var query = _childDbContextFactory.CreateDbContext(domainname).servicemangers
               .Where(a => a.id == user_Request.userId);

                profilepath = await query
                    .Select(a => a.profile_url)
                    .FirstOrDefaultAsync();



                if (profilepath is not null)
                {
                    profilepathfinal = profilepath != "null" ? baseUrl + profilepath : null;
                }

                MySqlConnection mySqlConnection = await _databaseConnectionService.EstablishConnectionAsync(domainname);

                // Same projection as the driver path, applied to servicemangers, with the same
                // three cases treated as no image.
                var userdetails = await _childDbContextFactory.CreateDbContext(domainname).servicemangers
                    .Where(x => x.id == user_Request.userId)
                    .Select(driver => new UserWithCompanyDetails
                    {
                        id = driver.id,
                        name = driver.name,
                        email = driver.email,
                        phone = driver.phone,
                        street_address = driver.street_address,
                        state = driver.state,
                        city = driver.city,
                        zipcode = driver.zipcode,
                        country = driver.country,
                        profile_url = driver.profile_url != "null" && driver.profile_url != null && driver.profile_url != "" ? baseUrl + driver.profile_url : null


                    })
                    .FirstOrDefaultAsync();

                return userdetails;
            }


        }





        //get all driver


        public async Task<IEnumerable<Get_Users>> GetDriverall(string domainname)
        {

            // Returns id and name for every role 1 user in the tenant's drivers table, with no
            // paging.
            MySqlConnection mySqlConnection = await _databaseConnectionService.EstablishConnectionAsync(domainname);


            // An empty list, not null, when the tenant has no role 1 drivers.
            var userdetails = await _childDbContextFactory.CreateDbContext(domainname).drivers
                .Where(x => x.role_id == 1)
                .Select(driver => new Get_Users
                {
                    id = driver.id,
                    name = driver.name,

                })
                .ToListAsync();

            return userdetails;

        }

        //for get all the service manger 
        public async Task<IEnumerable<Get_Users>> GetServicemanager(string domainname)
        {

            // Returns id and name for service managers with role 5 or 6.
            MySqlConnection mySqlConnection = await _databaseConnectionService.EstablishConnectionAsync(domainname);


            // Only roles 5 and 6 are included. Role 3 rows created by Createservice are not
            // returned.
            var userdetails = await _childDbContextFactory.CreateDbContext(domainname).servicemangers
                .Where(x => x.role_id == 5 || x.role_id == 6)
                .Select(driver => new Get_Users
                {
                    id = driver.id,
                    name = driver.name,

                })
                .ToListAsync();

            return userdetails;

        }

        //now below function for fetching drivers on service and fleet page

        public async Task<IEnumerable<Get_TripUsers>> GetDriver(string domainname)
        {

            // Combines role 1 drivers, labeled "Driver", with role 5 service managers, labeled
            // "Service", into one list for trip screens.
            MySqlConnection mySqlConnection = await _databaseConnectionService.EstablishConnectionAsync(domainname);
            // One disposable context serves both queries and the union, which lets EF compose them
            // into a single query.
            using var childDb = _childDbContextFactory.CreateDbContext(domainname);
            // user_id is converted to an int in the projection. The creation methods store the raw
            // token string in this column.
            var driverquery = childDb.drivers
            .Where(x => x.role_id == 1)
            .Select(driver => new Get_TripUsers
            {
                id = driver.id,
                name = driver.name,
                role = "Driver",
                user_id = Convert.ToInt32(driver.user_id)
            });
            // Role 5 only. Role 6 service managers are left out of this list.
            var managerquery = childDb.servicemangers
                .Where(driver => driver.role_id == 5)
                .Select(driver => new Get_TripUsers
                {
                    id = driver.id,
                    name = driver.name,
                    role = "Service",
                    user_id = Convert.ToInt32(driver.user_id)
                });

            // Union has set semantics, so rows equal in all four fields appear once. The role
            // label differs between the two sources, so merging happens only within one source.
            var query = driverquery.Union(managerquery);

            // The combined query runs here, and the order of the rows is not specified.
            var userdetails = await query.ToListAsync();

            return userdetails;

        }

        //below to get the asssigned count and unsigned  count

        public async Task<(int assignedCount, int unassignedCount)> CountAssignedAndUnassignedStatusAsync(string domainname)
        {
            // AssignDriver 2 or 3 counts as assigned and 1 as unassigned. Any other value is in
            // neither count.
            var assignedCount = await _childDbContextFactory.CreateDbContext(domainname).direct_asign_driver
     .CountAsync(x => x.AssignDriver == 2 || x.AssignDriver == 3);

            // Count unassigned status
            var unassignedCount = await _childDbContextFactory.CreateDbContext(domainname).direct_asign_driver
                .CountAsync(x => x.AssignDriver == 1);

            // Returned as (assigned, unassigned). The two counts come from separate queries and
            // separate contexts.
            return (assignedCount, unassignedCount);

        }

        //below  to get the count of the fleet dasboard
        public async Task<(int totalFleetmanger,int availableFleetmanger, int assigendfleetmanger, int totalFleet, int availableFleet, int assigendFleet, int totalDriver, (int, int) jobstatus)> Fleetdashboard(string domainname)
        {
            // Counts with the same assigned and unassigned rule as
            // CountAssignedAndUnassignedStatusAsync. These two totals are not part of the returned
            // tuple.
            var assignedCount = await _childDbContextFactory.CreateDbContext(domainname).direct_asign_driver
     .CountAsync(x => x.AssignDriver == 2 || x.AssignDriver == 3);

            // Count unassigned status
            var unassignedCount = await _childDbContextFactory.CreateDbContext(domainname).direct_asign_driver
                .CountAsync(x => x.AssignDriver == 1);


            //fleet
            var totalFleet = await _childDbContextFactory.CreateDbContext(domainname).driverroles.Where(x => x.id == 6 || x.id == 4).ToListAsync();

            // One entry per fleet role (ids 6 and 4) that exists in the tenant: number of drivers,
            // available assignments and assigned assignments.
            List<int> totalFleetcount = new List<int>();
            List<int> availableFleetcount = new List<int>();
            List<int> assigndFleetcount = new List<int>();
            foreach (var list in totalFleet)
            {
                // Drivers holding this fleet role, counted from the drivers table.
                int fleetCount = await _childDbContextFactory.CreateDbContext(domainname)
                .drivers.CountAsync(x => x.role_id == list.id);
                // Assignment rows are matched to the role through their own RoleId, not through a
                // join to drivers, so a driver with several rows is counted several times.
                int totalFleetassigned = await _childDbContextFactory.CreateDbContext(domainname)
                .direct_asign_driver.CountAsync(x => x.RoleId == list.id && (x.AssignDriver == 2 || x.AssignDriver == 3));
                int totalFleetavailable = await _childDbContextFactory.CreateDbContext(domainname)
                .direct_asign_driver.CountAsync(x => x.RoleId == list.id && (x.AssignDriver == 1));
                // The three lists grow together, so index i always refers to the same role.
                totalFleetcount.Add(fleetCount);
                availableFleetcount.Add(totalFleetavailable);
                assigndFleetcount.Add(totalFleetassigned);

            }

            ///service
            var totalService = await _childDbContextFactory.CreateDbContext(domainname).driverroles.Where(x => x.id == 3 ).ToListAsync();

            List<int> totalServicecount = new List<int>();
            List<int> availableServicecount = new List<int>();
            List<int> assigndServicecount = new List<int>();
            foreach (var list in totalService)
            {
                int serviceCount = await _childDbContextFactory.CreateDbContext(domainname)
                .drivers.CountAsync(x => x.role_id == list.id);
                int totalServiceassigned = await _childDbContextFactory.CreateDbContext(domainname)
                .direct_asign_driver.CountAsync(x => x.RoleId == list.id && (x.AssignDriver == 2 || x.AssignDriver == 3));
                int totalServiceavailable = await _childDbContextFactory.CreateDbContext(domainname)
                .direct_asign_driver.CountAsync(x => x.RoleId == list.id && (x.AssignDriver == 1));
                totalServicecount.Add(serviceCount);
                availableServicecount.Add(totalServiceavailable);
                assigndServicecount.Add(totalServiceassigned);

            }
            // Fleet figures summed over roles 4 and 6. With no matching roles, the sums are 0.
            var availableFleet = availableFleetcount.Sum();
            var assigendFleet= assigndFleetcount.Sum();
            // Total fleet includes role 3 drivers as well. For example, 5 role-4, 2 role-6 and 3
            // role-3 drivers give 10.
            var totalFleetfinal = totalFleetcount.Sum()+ totalServicecount.Sum();
            var assigendFleetmanger = assigndServicecount.Sum();
            var availableFleetmanger = availableServicecount.Sum();

            // Drivers are those with role 1 or 2 in the drivers table, summed across both roles.
            var totalDrivers = await _childDbContextFactory.CreateDbContext(domainname).driverroles.Where(x => x.id == 1 || x.id == 2).ToListAsync();

            List<int> totalDrivercount = new List<int>();
            foreach (var list in totalDrivers)
            {
                int driverCount = await _childDbContextFactory.CreateDbContext(domainname)
                    .drivers.CountAsync(x => x.role_id == list.id);
                totalDrivercount.Add(driverCount);
            }
            var drivercount = totalDrivercount.Sum();

            // Job counts cover trip_status ids 2 and 3, and each is counted separately in
            // trip_creation by order_status.
            var job = await _childDbContextFactory.CreateDbContext(domainname).trip_status.Where(x => x.id == 2 || x.id == 3).ToListAsync();

            List<int> jobstatus = new List<int>();
            foreach (var list in job)
            {
                // order_status is cast to int? so the comparison with the status id works even
                // when order_status is nullable.
                int driverCount = await _childDbContextFactory.CreateDbContext(domainname)
                    .trip_creation.CountAsync(x => (int?)x.order_status == list.id);
                jobstatus.Add(driverCount);
            }
            // Each count is looked up by position of its status id. If status 2 is missing from
            // trip_status, FindIndex returns -1, ElementAtOrDefault(-1) returns 0, and the pair
            // becomes (0, count for 3).
            var jobstatusfinal = (jobstatus.ElementAtOrDefault(job.FindIndex(x => x.id == 2)), jobstatus.ElementAtOrDefault(job.FindIndex(x => x.id == 3)));


            // Tuple order: role 3 driver total, available and assigned role 3 assignments, fleet
            // total including role 3, available and assigned fleet assignments, driver total, then
            // the job pair (status 2, status 3).
            return (totalServicecount.Sum(),availableFleetmanger, assigendFleetmanger, totalFleetfinal, availableFleet, assigendFleet, drivercount, jobstatusfinal);

        }


        //below function for the service dashborad count 

        public async Task<(int totalService, int pending, int completed, RepairStatusCounts statusCounts)> Servicedashboard(string domainname)
        {
            // Total service managers are those with role 3 in servicemangers.
            var totalServiceCount = await _childDbContextFactory.CreateDbContext(domainname)
.servicemangers.CountAsync(x => x.role_id == 3);
            // Pending means repair status 1 to 5, and completed means status 6, each counted by
            // its own query.
            var pendingService = await _childDbContextFactory.CreateDbContext(domainname)
.mobilerepairs
.Where(x => x.status == 1 || x.status == 2 || x.status == 3 || x.status == 4 || x.status == 5)
.CountAsync();
            var completedService = await _childDbContextFactory.CreateDbContext(domainname)
.mobilerepairs.CountAsync(x => x.status == 6);
            // Buckets every repair: status 1 or 2 goes to bucket 1, 3 or 4 to bucket 2, and every
            // other status, including 5 and 6, to bucket 3. GroupBy on a constant puts all rows in
            // one group so the three counts come from a single pass.
            var repairstatus = await _childDbContextFactory.CreateDbContext(domainname)
.mobilerepairs
.Select(r => new
{
    Status = (r.status == 1 || r.status == 2) ? 1 :  // Pending Approval & Work Order
                (r.status == 3 || r.status == 4) ? 2 :  // In Progress & Estimation
                 3 ,                             // Completed

})
.GroupBy(x => 1)
.Select(g => new RepairStatusCounts
{
    PendingApprovalOrWorkOrder = g.Count(x => x.Status == 1),
    InProgressOrEstimation = g.Count(x => x.Status == 2),
    Completed = g.Count(x => x.Status == 3)
})
.FirstOrDefaultAsync() ?? new RepairStatusCounts();

            // With no repair rows there is no group, FirstOrDefaultAsync yields null, and a
            // default RepairStatusCounts takes its place.
            return (totalServiceCount,pendingService,completedService,repairstatus);
        }



    }


}
