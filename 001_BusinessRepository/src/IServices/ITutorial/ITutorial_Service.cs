/*
 * Declares the async contract for tutorial records: create, list, fetch by request object or by
 * plain id, update, change status, delete, and a paged listing that returns TotalRecords with the
 * page.
 */
using DataLayer.Models.Master.Tutorial;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Tutorial;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BusinessRepository.IServices.ITutorial
{
    public interface ITutorial_Service
    {
        Task<tutorial> CreateTutorialAsync(Tutorial_Request tutorial);
        Task<IEnumerable<tutorial>> GetTutorial();
        Task<tutorial> GetByTutorialId(TutorialId tutorialId);
        Task<tutorial> UpdateTutorialAsync(Tutorial_Update tutorial_Update);
        /// <summary>
        /// Status changes and deletes report success as a bool instead of returning the record.
        /// </summary>
        Task<bool> UpdateTutorialStatus(Update_Status update_Status);
        Task<bool> DeleteTutorialAsync(int id);
        Task<tutorial> GetByTutorialIdNormal(int id);

        Task<(List<tutorial> GettutorialAsync, int TotalRecords)> GettutorialAsync(CompanyRequest queryParameters);

    }
}
