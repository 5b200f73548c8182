/*
 * Declares one part of the repair contract that Repair_Service implements, covering repairs,
 * breakdown reasons, inspections by trip, repair components on a summary and repair logs. Every
 * member is asynchronous and takes the company's domain name, and list queries return their rows
 * together with an int total in a tuple.
 */
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Request.Paging;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Repair;
using DataLayer.Models.Response.Company;
using DataLayer.Models.Response.workshop;
using DataLayer.Models.Response.Repair;
using DataLayer.Models.Response.Inspection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BusinessRepository.IServices.IRepair
{
    public partial interface IRepair_service
    {
        Task<Repair_System> CreateRepair(Repair_Create repair_Create, string domainname);
        Task<(List<Repair_GetAll> repairHistory, int totalRecords)> GetRepairAsync(CompanyRequest queryParameters, string domainname);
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
        Task<(List<Repair_Invoiceid> repairinvoiceHistory, int totalRecords)> GetRepairinvoiceAsync(CompanyRequest queryParameters, string domainname);
        Task<(List<Repair_GetAll> repairHistory, int totalRecords)> GetRepairserviceAsync(CompanyRequestservice queryParameters, string domainname);
        /// <summary>
        /// Has the same parameters and result type as CreateRepair.
        /// </summary>
        Task<Repair_System> Create_Repair(Repair_Create repair_Create, string domainname);
        /// <summary>
        /// Breakdown_Reason creation is declared three times with one signature: Createbreakdown,
        /// breakdownreason and Add_Breakdown.
        /// </summary>
        Task<Breakdown_Reason> breakdownreason(Breakdown_Create breakdown_Create, string domainname);
        Task<Breakdown_Reason> Add_Breakdown(Breakdown_Create breakdown_Create, string domainname);
        /// <summary>
        /// Same signature as Getbreakdown: a trip id to its Breakdown_Reason.
        /// </summary>
        Task<Breakdown_Reason> GetBreakdown_Reason(int tripid, string domainname);
        /// <summary>
        /// Unlike GetRepairById, takes a baseUrl, as do the two list methods after it.
        /// </summary>
        Task<Repair_GetById> GetBy_Id_Repair(int repair_id, string domainname, string baseUrl);
        /// <summary>
        /// Takes Query_Parameters, a third request type next to CompanyRequest and
        /// CompanyRequestservice used above.
        /// </summary>
        Task<(List<Repair_GetAll>, int)> GetRepairSystemAsync(string domainname, string baseUrl, Query_Parameters queryParameters);
        Task<(List<Repair_GetAll>, int)> GetRepairsByUserIdAsync(CompanyRequestservice queryParameters, string domainname, string baseUrl);
        /// <summary>
        /// UpdateRepair_System matches UpdateRepairAsync, and UpdateRepair_Status and Repair_update
        /// match UpdateRepairStatus, in parameters and result.
        /// </summary>
        Task<Repair_System> UpdateRepair_System(Repair_UpdateRequest repair_update, string domainname);
        Task<Repair_System> UpdateRepair_Status(Repair_Status repairComponent_update, string domainname);
        Task<Repair_System> Repair_update(Repair_Status repairComponent_update, string domainname);
        /// <summary>
        /// This and AddRepair_Component both take a SummaryRepair and return the Repair_System,
        /// like UpdateCompleteAsync.
        /// </summary>
        Task<Repair_System> AddUpdateRepair_Acknowledgement(SummaryRepair summaryRepair, string domainname);
        Task<Repair_System> AddRepair_Component(SummaryRepair summaryRepair, string domainname);
        Task<Repair_System> DeleteRepairComponentDetail(Repair_DeleteRequest repair_delete, string domainname);
        /// <summary>
        /// Same signature as GetByRepairlogID.
        /// </summary>
        Task<List<Repair_Logs>> Repair_Logs_List(int repairid, string domainname);

    }
}
