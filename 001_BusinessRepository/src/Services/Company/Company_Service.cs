/*
 * Manages company records in a master database and gathers per-company figures from each company's
 * own database. Lookups, updates, status changes, deletes and counts work only on the injected
 * master context. The paged listing filters, sorts, counts and pages companies in the master
 * database. It then opens a short-lived context for each returned company, using that company's
 * stored connection string, to count users and vehicles.
 */
using BusinessRepository.Services.Data;
using BusinessRepository.IServices.ICompany;
using BusinessRepository.IServices.IData;
using DataLayer.Data;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Tutorial;
using DataLayer.Models.Response.Company;
using DataLayer.Models.Response.Repair;
using DataLayer.Models.Response.Users;
using DataLayer.Models.Response.vehicle;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace BusinessRepository.Services.Company
{
    public class Company_Service : ICompany_Service
    {
        /// <summary>
        /// Master database context, holding the company rows and their plan links; every method
        /// here saves through this one instance.
        /// </summary>
        private readonly TruckDbContext _truckDbContext;
        private readonly IDatabaseConnectionService _databaseConnectionService;
        /// <summary>
        /// Builds a context for a single company's database from a connection string; callers
        /// dispose each context once their counts are done.
        /// </summary>
        private readonly IChildDbContextFactory _childDbContextFactory;
        public Company_Service(TruckDbContext truckDbContext, IDatabaseConnectionService databaseConnectionService, IChildDbContextFactory childDbContextFactor)
        {
            _truckDbContext = truckDbContext;
            _databaseConnectionService = databaseConnectionService;
            _childDbContextFactory = childDbContextFactor;
        }
        /// <summary>
        /// Loads every company with its plan links in one query, rethrowing any failure wrapped in
        /// a generic Exception with the original as the inner exception.
        /// </summary>
        public async Task<IEnumerable<DataLayer.Models.Master.Company.company>> GetCompannies()
        {
            try
            {
                // Get the companies with their plans
                var getcompany = await _truckDbContext.company.Include(c => c.CompanyPlans)
                    .ToListAsync();

                return getcompany;
            }
            catch (Exception ex)
            {
                throw new Exception("An error occurred while fetching companies", ex);
            }
        }
        public async Task<DataLayer.Models.Master.Company.company> GetByCompanyId(Company_Getid company_Getid)
        {
            // FindAsync checks entities already tracked by the context before querying, and yields
            // null when no company has this id.
            return await _truckDbContext.company.FindAsync(company_Getid.Company_Id);
        }

        public async Task<DataLayer.Models.Master.Company.company> UpdateCompanyAsync(Company_Update company_Update)
        {
            // Throws ArgumentException rather than returning null when the id matches no company.
            var existingCompany = await _truckDbContext.company.FindAsync(company_Update.Id);
            if (existingCompany == null)
            {
                throw new ArgumentException("company plan not found");
            }

            // Save the updated image if provided
            if (company_Update.company_image != null && company_Update.company_image.Length > 0)
            {
                // The extension from this helper becomes the saved file's suffix.
                var imageExtension = UploadExtensions.Image(company_Update.company_image);

                // Save the image to the Images folder
                string companyImagePath = Path.Combine(Directory.GetCurrentDirectory(), "Images");
                // A fresh GUID name keeps uploads from overwriting each other, since
                // FileMode.Create below would replace any existing file.
                string fileName = Guid.NewGuid().ToString() + imageExtension;
                string filePath = Path.Combine(companyImagePath, fileName);

                // CreateDirectory does nothing if the folder already exists, so it is safe to call
                // on every upload.
                Directory.CreateDirectory(companyImagePath);

                // Up to three write attempts, with 100 ms between them: failures at attempt 0 and
                // 1 delay and retry, and a failure at attempt 2 throws an IOException carrying
                // only the last error's message.
                int attempt = 0;
                while (attempt < 3)
                {
                    try
                    {
                        await using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await company_Update.company_image.CopyToAsync(stream);
                        }
                        // Leaving on success skips the attempt++ below, so the loop ends after the
                        // first successful write.
                        break;
                    }
                    catch (IOException ex)
                    {
                        if (attempt == 2)
                        {
                            throw new IOException($"Error saving image: {ex.Message}");
                        }
                        // Delay before retrying
                        await Task.Delay(100);
                    }
                    attempt++;
                }

                // Set the relative path
                companyImagePath = $"/Images/{fileName}";
                existingCompany.company_image_Path = companyImagePath;
            }

            // These fields are always copied from the request, so a null in the request replaces
            // the stored value; the image path changes only when a non-empty image was sent.
            existingCompany.address = company_Update.address;
            existingCompany.contact_person_name = company_Update.contact_person_name;
            existingCompany.contact_person_email = company_Update.contact_person_email;
            existingCompany.contact_person_phone = company_Update.contact_person_phone;
            existingCompany.updated_by = company_Update.updated_by;
            existingCompany.updated_at = DateTime.UtcNow;

            // A single save commits the new image path together with the other field changes.
            await _truckDbContext.SaveChangesAsync();
            return existingCompany;
        }

        /// <summary>
        /// Returns false in two cases: when no company has the id, and when the requested value is
        /// not a declared Status member. In either case nothing is saved.
        /// </summary>
        public async Task<bool> UpdateCompanyStatus(Update_Status update_Status)
        {
            var company = await _truckDbContext.company.FindAsync(update_Status.Id);
            if (company == null)
            {
                return false;
            }
            if (Enum.IsDefined(typeof(Status), update_Status.isActive))
            {
                company.status = (Status)update_Status.isActive;
                await _truckDbContext.SaveChangesAsync();
                return true;
            }
            return false;
        }





        /// <summary>
        /// Returns false for an unknown id; otherwise the company row is removed and saved at once.
        /// </summary>
        public async Task<bool> DeleteCompanyAsync(int id)
        {
            var company = await _truckDbContext.company.FindAsync(id);
            if (company == null)
            {
                return false;
            }

            _truckDbContext.company.Remove(company);
            await _truckDbContext.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Same lookup as GetByCompanyId, but it takes the raw id instead of a request object.
        /// </summary>
        public async Task<DataLayer.Models.Master.Company.company> GetByCompanyIdNormal(int id)
        {
            return await _truckDbContext.company.FindAsync(id);
        }



  
        /// <summary>
        /// Returns one page of companies with their figures, plus the number of companies matching
        /// the filter before paging.
        /// </summary>
        public async Task<(List<CompanyData>, int)> GetCompaniesAsync(CompanyRequest queryParameters)
        {
            var query = _truckDbContext.company.AsQueryable();
            query = query.Include(c => c.CompanyPlans).ThenInclude(cp => cp.plans);

            // Add filtering
            if (!string.IsNullOrWhiteSpace(queryParameters.SearchTerm))
            {
                // A company matches when the search text occurs inside its domain name, company
                // name, reference id or contact person name.
                query = query.Where(c => c.domain_name.Contains(queryParameters.SearchTerm) ||
                                         c.company_name.Contains(queryParameters.SearchTerm) ||
                                         c.company_refid.Contains(queryParameters.SearchTerm) ||
                                         c.contact_person_name.Contains(queryParameters.SearchTerm));
            }


            // Add sorting
            if (!string.IsNullOrWhiteSpace(queryParameters.SortBy))
            {
                var sortDirection = queryParameters.SortDescending ? "descending" : "ascending";
                // The sort name is trimmed and matched case-insensitively against company's public
                // properties. For example, " Company_Name" with SortDescending true becomes
                // "company_name descending" for Dynamic LINQ. Unknown names are rejected before
                // any query runs.
                var sortProperty = typeof(company).GetProperty(queryParameters.SortBy.Trim(),
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (sortProperty == null)
                {
                    throw new InvalidOperationException("Invalid sorting property.");
                }
                try
                {
                    query = query.OrderBy($"{sortProperty.Name} {sortDirection}");
                }
                catch (Exception ex)
                {
                    // Dynamic LINQ failures on a property that exists but cannot be ordered
                    // surface as the same error as an unknown name.
                    throw new InvalidOperationException("Invalid sorting property.", ex);
                }
            }
            else
            {
                // Without a requested sort, the newest ids come first, which gives Skip/Take a
                // stable order.
                query = query.OrderByDescending(c => c.id);
            }

            // The count runs after filtering but before paging, so it reflects every match rather
            // than the page size.
            int totalRecords = await query.CountAsync();

            List<company> filteredCompanies;
            // A PageSize of -1 disables paging and returns every matching company.
            if (queryParameters.PageSize == -1)
            {

                filteredCompanies = await query.ToListAsync();
              
            }
            else
            {

                // Page numbers start at 1: PageNumber 3 with PageSize 10 skips 20 rows and takes
                // the next 10.
                filteredCompanies = await query.Skip((queryParameters.PageNumber - 1) * queryParameters.PageSize)
                  .Take(queryParameters.PageSize).ToListAsync(); // Load filtered data
              

            }


         


            var companyDataList = new List<CompanyData>();

            foreach (var company in filteredCompanies)
            {
                // Each company gets its own context, disposed at the end of the iteration. A page
                // of N companies therefore issues five extra queries per company: four counts here
                // and one plan lookup.
                using var dbContext = _childDbContextFactory.CreateDbContext(company.connection_string);
                var fleetManagerCount = await dbContext.user_creations.CountAsync(u => u.roles == (int)Roles.Fleet);
                // The service manager role is matched by the literal value 4 rather than by a
                // Roles member.
                var serviceManagerCount = await dbContext.user_creations.CountAsync(u => u.roles == 4);
                var driverCount = await dbContext.user_creations.CountAsync(u => u.roles == (int)Roles.Driver);
                var NoOfTruckCount = await dbContext.vehicle_creations.CountAsync();

                // Plan names come from the master database, and Include loads the plan row each
                // name is read from.
                var pricing_Plans = await _truckDbContext.company_plans
                  .Where(cp => cp.company_id == company.id)
                  .Include(cp=>cp.plans)
                  .ToListAsync();

                var pricingplandata = pricing_Plans.Select(cp => new PricingPlanData
                {
                    PlanName = cp.plans.plan_name,
                }).ToList();

                companyDataList.Add(new CompanyData
                {
                    Company = company,
                    FleetManagerCount = fleetManagerCount,
                    ServiceManagerCount = serviceManagerCount,
                    DriverCount = driverCount,
                    NoOfTruckCount = NoOfTruckCount,
                    PricingPlans = pricingplandata,
                });
            }

            return (companyDataList, totalRecords);
        }


        /// <summary>
        /// The domain name is matched after ".mom" is appended, so "acme" looks up "acme.mom". Only
        /// the connection string is selected, and a missing company throws KeyNotFoundException.
        /// </summary>
        private async Task<UserCounts> GetUserCountsAsync(string domainname)
        {

            var companyName =  domainname + ".mom";
            var company = await _truckDbContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            // The counts below read the company's own database, not the master one.
            using var dbContext = _childDbContextFactory.CreateDbContext(company.connection_string);

            var fleetManagerCount = await dbContext.user_creations.CountAsync(u => u.roles == (int)Roles.Fleet);
            var serviceManagerCount = await dbContext.user_creations.CountAsync(u => u.roles == 4);
            var driverCount = await dbContext.user_creations.CountAsync(u => u.roles == (int)Roles.Driver);


            var userCounts = new UserCounts
            {
                FleetManagerCount = fleetManagerCount,
                ServiceManagerCount = serviceManagerCount,
                DriverCount = driverCount
            };

            return userCounts;
        }

        private async Task<VehicleCounts> GetVehicleCountsAsync(string domainname)
        {


            // Same domain lookup and not-found rule as GetUserCountsAsync.
            var companyName = domainname + ".mom";
            var company = await _truckDbContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync();

            if (company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            using var dbContext = _childDbContextFactory.CreateDbContext(company.connection_string);


            // The count starts here and is awaited in the initializer below, before the using
            // declaration disposes the context at method end.
            var totalVehicleCount = dbContext.vehicle_creations.CountAsync();

     

    

            var vehicleCounts = new VehicleCounts
            {
                TotalVehicleCount = await totalVehicleCount
            };




            return vehicleCounts;

        }

        public async Task<int> GetActiveCompanyCountAsync()
        {
            // Only companies whose status is Active are counted.
            return await _truckDbContext.company.CountAsync(c => c.status == Status.Active);
        }

        public async Task<(int ActiveCompanies, int InactiveCompanies)> GetActiveAndInactiveCompanyCountsAsync()
        {
            // These are two separate queries, so a company whose status is neither Active nor
            // Inactive appears in neither total.
            int activeCount = await _truckDbContext.company.CountAsync(c => c.status == Status.Active);
            int inactiveCount = await _truckDbContext.company.CountAsync(c => c.status == Status.Inactive);

            return (activeCount, inactiveCount);
        }

    }
}
