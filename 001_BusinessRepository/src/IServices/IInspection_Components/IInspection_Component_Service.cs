/*
 * Declares one async lookup of Inspection_Components by inspection reference id within a company's
 * domain.
 */
namespace BusinessRepository.IServices.IInspection_Components
{
    public interface IInspection_Component_Service
    {
        Task<IEnumerable<DataLayer.Models.Child.Repair.Inspection_Components>> GetAllInspectionComponents(string inspection_Refid, string domainname);
    }
}
