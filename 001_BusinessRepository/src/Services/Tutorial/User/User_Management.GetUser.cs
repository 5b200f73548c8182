/*
 * Reads users from the company database chosen by the domain name. get_user lists active users
 * with role value 4 as id and first-name pairs. Get_user fetches a single user matching both an id
 * and a role.
 */
using BusinessRepository.IServices.IUserManagement;
using DataLayer.Data;
using DataLayer.Models.Child.User;
using DataLayer.Models.Enum;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Request.User;
using Microsoft.EntityFrameworkCore;

namespace BusinessRepository.Services.Tutorial.User
{
    public partial class User_Management : IUser_Management
    {
        /// <summary>
        /// Rows are loaded in full with ToListAsync and then mapped in memory; an empty result
        /// gives an empty list, not null.
        /// </summary>
        public async Task<IEnumerable<Get_Users>> get_user(string domainname)
        {
            var companyName = domainname + ".mom";

            // Fetch the company and retrieve the connection string in one query
            var company = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync()
                ?? throw new KeyNotFoundException("Company not found");

            using var dbContext = _childDbContextFactory.CreateDbContext(company.connection_string);

            // Both the Active status and the role value 4 must hold for a user to be listed.
            var data_user = await dbContext.user_creations
                .Where(uc => uc.status == Status.Active && uc.roles == 4)
                .ToListAsync();

            var list = new List<Get_Users>();

            foreach (var user in data_user)
            {

                list.Add(new Get_Users { user_id = user.user_id, first_name = user.firstname });
            }

            return list;
        }

        /// <summary>
        /// Returns null when no user has both the requested id and role, so a correct id with the
        /// wrong role finds nothing.
        /// </summary>
        public async Task<User_Creation?> Get_user(User_Request user_Request, string domainname)
        {
            var companyName = domainname + ".mom";

            // Fetch the company and retrieve the connection string in one query
            var company = await _truckContext.company
                .Where(c => c.domain_name == companyName)
                .Select(c => new { c.connection_string })
                .FirstOrDefaultAsync()
                ?? throw new KeyNotFoundException("Company not found");

            using var dbContext = _childDbContextFactory.CreateDbContext(company.connection_string);

            var data_user = await dbContext.user_creations.FirstOrDefaultAsync(u => u.user_id == user_Request.usertid && u.roles == user_Request.roleid);


            return data_user;
        }
    }
}
