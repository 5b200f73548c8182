/*
 * Declares one asynchronous operation in a partial service contract for repair logs.
 */
using DataLayer.Models.Child.Repair;
using System.Threading.Tasks;

namespace BusinessRepository.IServices.IRepair
{
    public partial interface IRepair_service
    {
        /// <summary>
        /// Takes an Add_Repair input and a domain name, resolving to a Repair_Logs result.
        /// </summary>
        Task<Repair_Logs> Add_Repair_Logs(Add_Repair add_Repair, string domainname);
    }
}
