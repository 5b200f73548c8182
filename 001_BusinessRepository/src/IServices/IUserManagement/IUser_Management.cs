/*
 * Declares user lookups scoped by a domain name: fetching one user and listing users.
 */
using DataLayer.Models.Child.User;
using DataLayer.Models.Request.User;

namespace BusinessRepository.IServices.IUserManagement
{
    public partial interface IUser_Management
    {
        /// <summary>
        /// The result may be null, so callers must check it.
        /// </summary>
        Task<User_Creation?> Get_user(User_Request user_Request, string domainname);
        /// <summary>
        /// This is a separate member from Get_user; the names differ only in letter case.
        /// </summary>
        Task<IEnumerable<Get_Users>> get_user(string domainname);
    }
}
