using DataLayer.Models.Child.Repair;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Repair;
using DataLayer.Models.Response.Company;
using DataLayer.Models.Response.workshop;
using DataLayer.Models.Response.Repair;
using DataLayer.Models.Response.Inspection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BusinessRepository.IServices.IRepair
{
    public interface IRepair_service
    {
        Task<Repair_System> CreateRepair(Repair_Create repair_Create, string domainname);
        Task<(List<Repair_GetAll> Repair_GetAll, int TotalRecords)> GetRepairAsync(CompanyRequest queryParameters, string domainname);
        Task<Repair_GetById> GetRepairById(int repair_id, string domainname);
        Task<Repair_System> GetRepairByIdNormal(int repair_id, string domainname);
        Task<bool> CheckCompleteStatus(int repair_id, string domainname);
        Task<Repair_System> UpdateRepairAsync(Repair_UpdateRequest repair_update, string domainname);
        Task<Breakdown_Reason> Createbreakdown(Breakdown_Create breakdown_Create, string domainname);
        Task<Breakdown_Reason> Getbreakdown(int tripid, string domainname);
        Task<List<inspectionList_repair>> GetInspectionByTripIdAsync(int tripId, string domainname);
        Task<Repair_System> UpdateCompleteAsync(SummaryRepair summaryRepair, string domainname);
        Task<List<Repair_Logs>> GetByRepairlogID(int repairid, string domainname);
        Task<Repair_System> UpdateRepairStatus(Repair_Status repairComponent_update, string domainname);
        Task<(List<Repair_Invoiceid> Repair_Invoiceid, int TotalRecords)> GetRepairinvoiceAsync(CompanyRequest queryParameters, string domainname);
        Task<(List<Repair_GetAll> Repair_GetAll, int TotalRecords)> GetRepairserviceAsync(CompanyRequestservice queryParameters, string domainname);

    }
}
