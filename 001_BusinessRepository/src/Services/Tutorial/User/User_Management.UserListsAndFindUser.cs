/*
 * Resolves a tenant database from a domain name and reads user records from it. Each method
 * appends ".mom" to the given name and looks up the matching company row in the shared
 * _truckContext. If no row matches, it throws KeyNotFoundException. The stored connection string
 * is passed to _childDbContextFactory, and the child context is disposed when the method returns.
 * Two methods return the id and first name of active users whose roles value is 2; the third
 * returns one user matched by id and role.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataLayer.Models.Request.User;
using BusinessRepository.IServices.IUserManagement;
using DataLayer.Models.Response.Users;
using DataLayer.Models.Child.User;
using DataLayer.Models.Enums;

namespace BusinessRepository.Services.Tutorial.User
{
    public partial class User_Management : IUser_Management
    {

        public async Task<IEnumerable<Get_TripUsers>> Get_Users_Trip(string domainname)
        {
            // For example, "demo" becomes "demo.mom", which must equal the stored domain_name
            // exactly.
            var companyName = domainname + ".mom";
            // Only connection_string is projected, and FirstOrDefaultAsync yields null when no
            // company matches.
            var get_Company = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    c.connection_string
                })
                .FirstOrDefaultAsync();
            if (get_Company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            // The using var declaration keeps the context open until the method ends, so the query
            // must be materialized with ToListAsync before returning.
            using var childContext = _childDbContextFactory.CreateDbContext(get_Company.connection_string);

            var get_Drivers = await childContext.user_creations
                .Where(uc => uc.status == Status.Active && uc.roles == 2)
                .Include(uc => uc.trip_Creations)
                .ToListAsync();

            var tripUsers = new List<Get_TripUsers>();
            // Only user_id and firstname are copied; the included trip_Creations are not read
            // here.
            foreach (var driver in get_Drivers)
            {
                var tripUser = new Get_TripUsers
                {
                    user_id = driver.user_id,
                    first_name = driver.firstname
                };
                tripUsers.Add(tripUser);
            }
            return tripUsers;
        }

        public async Task<IEnumerable<Get_Users>> Get_Users_Request(string domainname)
        {
            var companyName = domainname + ".mom";
            var get_Company = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    c.connection_string
                })
                .FirstOrDefaultAsync();
            if (get_Company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            using var childContext = _childDbContextFactory.CreateDbContext(get_Company.connection_string);

            // Same filter as Get_Users_Trip plus assigned_status == false, so users already marked
            // assigned are left out.
            var get_Drivers = await childContext.user_creations
                .Where(uc => uc.status == Status.Active && uc.roles == 2 && uc.assigned_status == false)
                .Include(uc => uc.trip_Creations)
                .ThenInclude(t => t.Inspection_Creations)
                .ToListAsync();

            var users = new List<Get_Users>();
            foreach (var driver in get_Drivers)
            {
                users.Add(new Get_Users
                {
                    user_id = driver.user_id,
                    first_name = driver.firstname
                });
            }
            return users;
        }
        public async Task<User_Creation> Find_User(int userid, int roleid, string domainname)
        {
            var companyName = domainname + ".mom";
            var get_Company = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new
                {
                    c.connection_string
                })
                .FirstOrDefaultAsync();
            if (get_Company == null)
            {
                throw new KeyNotFoundException("Company not found");
            }

            using var childContext = _childDbContextFactory.CreateDbContext(get_Company.connection_string);

            // Yields null rather than throwing when no user has both this id and this roles value;
            // it is awaited before the context is disposed.
            return await childContext.user_creations
                .FirstOrDefaultAsync(uc => uc.user_id == userid && uc.roles == roleid);
        }
    }
}
