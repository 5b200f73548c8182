/*
 * Holds the constructor that receives the class's shared services, the image-type check used by
 * the uploads in these methods, and CreateUser, which creates a role-3 user in a company's
 * database. CreateUser runs the same steps as driver creation. It saves an optional profile image
 * and signature to wwwroot/Images with three attempts and resolves the connection string from
 * domainname plus ".mom". Then it rejects a duplicate phone or email, builds an FM0- reference id
 * and hashes a random password. Finally it saves the user and then its roles_by_user row, mails
 * the password, and returns a copy without the hash.
 */
using System.IO;
using BusinessRepository.IServices.IUserManagement;
using DataLayer.Data;
using DataLayer.Models.Child.User;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Request.User;
using DataLayer.Models.Response;
using DataLayer.Models.Response.Drivers;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using BusinessRepository.Services.Data;
using Usermodel = DataLayer.Models.Authentication.User.ApplicationUser;

namespace BusinessRepository.Services.Tutorial.User;

public partial class User_Management : IUser_Management
{
    private readonly IWebHostEnvironment environment;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IDataProtectionProvider _dataProtectionProvider;
    /// <summary>
    /// _truckContext is the master database that holds company rows and their connection strings.
    /// _childDbContextFactory builds a context from one company's connection string, and each
    /// method creates its own.
    /// </summary>
    public User_Management(TruckDbContext truck_service,UserManager<Usermodel> userManager,IWebHostEnvironment environment,IHttpContextAccessor httpContextAccessor,IDataProtectionProvider dataProtectionProvider,ChildDbContextFactory childDbContextFactory){
        _truckContext=truck_service;
        _userManager = userManager;
        this.environment = environment;
        _httpContextAccessor = httpContextAccessor;
        _dataProtectionProvider=dataProtectionProvider;
       _childDbContextFactory=childDbContextFactory;
    }

    private static string GetImageExtension(IFormFile file)
    {
        var extension = Path.GetExtension(file.FileName);
        // Prefixing "file" gives the provider a full file name; only the extension decides the
        // content type.
        if (string.IsNullOrEmpty(extension)
            || !new FileExtensionContentTypeProvider().TryGetContentType("file" + extension, out var contentType)
            || !contentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase)
            || contentType.Equals("image/svg+xml", StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Unsupported image file type.");
        }
        return extension;
    }

    public async Task<User_Creation> CreateUser(Service_Request userResponse,string domainname)
    {
        try{
            
            string imageUploadPath = null;
            // A missing or empty upload leaves imageUploadPath null, so the user is saved without
            // an image.
            if (userResponse.profile_Image != null && userResponse.profile_Image.Length > 0)
            {
                imageUploadPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                var uniqueFileName = Guid.NewGuid().ToString() + GetImageExtension(userResponse.profile_Image);
                var filePath = Path.Combine(imageUploadPath, uniqueFileName);
                Directory.CreateDirectory(imageUploadPath);

                // The first two IOExceptions match the i < 2 filter and wait 100 ms. The third
                // matches i == 2 and is rethrown as a new IOException that keeps only the original
                // message.
                for (int i = 0; i < 3; i++) // Retry up to 3 times
                {
                    try
                    {
                        await using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await userResponse.profile_Image.CopyToAsync(stream);
                        }
                        // The variable switches from the folder to the web-relative path only
                        // after the copy has succeeded.
                        imageUploadPath = $"/Images/{uniqueFileName}";
                        break;
                    }
                    catch (IOException ex) when (i < 2)
                    {
                        await Task.Delay(100);
                    }
                    catch (IOException ex) when (i == 2)
                    {
                        throw new IOException($"Error saving image: {ex.Message}");
                    }
                }
            }

            string signatureUploadPath = null;
            // The signature uses the same rules and folder as the profile image, with its own GUID
            // name.
            if (userResponse.profile_signature != null && userResponse.profile_signature.Length > 0)
            {
                signatureUploadPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                var uniqueFileName = Guid.NewGuid().ToString() + GetImageExtension(userResponse.profile_signature);
                var filePath = Path.Combine(signatureUploadPath, uniqueFileName);
                Directory.CreateDirectory(signatureUploadPath);

                for (int i = 0; i < 3; i++) // Retry up to 3 times
                {
                    try
                    {
                        await using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await userResponse.profile_signature.CopyToAsync(stream);
                        }
                        signatureUploadPath = $"/Images/{uniqueFileName}";
                        break;
                    }
                    catch (IOException ex) when (i < 2)
                    {
                        await Task.Delay(100);
                    }
                    catch (IOException ex) when (i == 2)
                    {
                        throw new IOException($"Error saving image: {ex.Message}");
                    }
                }
            }

            // For domain "x" the lookup key is "x.mom", which must equal company.domain_name
            // exactly.
            var companyName = domainname + ".mom";
            var connectionstring = await _truckContext.company.Where(c => c.domain_name == companyName).Select(c=>new{c.connection_string}).FirstOrDefaultAsync();

            if(connectionstring==null){
                throw new KeyNotFoundException("Company not found");
            }

            using (var _childDbContext = _childDbContextFactory.CreateDbContext(connectionstring.connection_string))
            {
               // Duplicates are checked only within this company, phone before email, so a request
               // repeating both reports the phone.
               if (await _childDbContext.user_creations.AnyAsync(c => c.phone == userResponse.phone)) throw new Exception("Phone  number already exists");
               if (await _childDbContext.user_creations.AnyAsync(c => c.email == userResponse.email)) throw new Exception("Email address already exists");
               // Role-3 reference ids come from the current count of role-3 users: seven existing
               // users give FM0-8.
               var roleCount=await _childDbContext.user_creations.CountAsync(u=>u.roles==3);
               var generateId = $"FM0-{roleCount+1}";
               var randompassword = GenerateRandomPassword();

               // Only the BCrypt hash is saved; randompassword is used once more, for the welcome
               // mail.
               var hashedpassword= BCrypt.Net.BCrypt.HashPassword(randompassword);
               var user = new User_Creation
               {
                firstname=userResponse.firstname,
                email= userResponse.email,
                phone=userResponse.phone,
                address=userResponse.address,
                address2=userResponse.address2,
                city=userResponse.city,
                state= userResponse.state,
                zipcode=userResponse.zipcode,
                password_hash= hashedpassword,
                profile_Image=imageUploadPath,
                profile_signature=signatureUploadPath,
                roles=3,
                status=userResponse.status,
                created_by=userResponse.created_by,
                created_at=DateTime.UtcNow,
                user_refid=generateId,
                assigned_status=false
                };
               _childDbContext.user_creations.Add(user);
               // This save assigns user.user_id, which the roles_by_user row needs before it can
               // be added.
               await _childDbContext.SaveChangesAsync();

               var rolesByUser = new roles_by_user{
                user_id=user.user_id,
                role_id=user.roles
               };
               _childDbContext.Roles_By_Users.Add(rolesByUser);
               await _childDbContext.SaveChangesAsync();

               // Unlike the driver mail helper, this one also receives domainname.
               confirm_Mail(userResponse.firstname,userResponse.email,randompassword,domainname);
               
               // created_at was set just above, so reading .Value does not throw. The copy leaves
               // out password_hash and returns the stored relative image paths.
               var result= new User_Creation{
                          user_id=user.user_id,
                          user_refid=user.user_refid,
                          firstname=user.firstname,
                          email= user.email,
                          phone=user.phone,
                          address=user.address,
                          address2=user.address2,
                          city=user.city,
                          state= user.state,
                          zipcode=user.zipcode,
                          profile_Image=imageUploadPath,
                          profile_signature=signatureUploadPath,
                          roles=user.roles,
                          status=user.status,
                          created_by=user.created_by,
                          created_at=user.created_at.Value
               };

               return result;
            }

        }
        catch(Exception e){
            throw;
        }
    }
}
