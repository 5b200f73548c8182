/*
 * Declares repair component operations inside one company's domain: create under a repair id,
 * update, fetch one or all for a repair, and create or update Invoice_repaircomponents under an
 * invoice id.
 */
using DataLayer.Models.Child.Repair;
using DataLayer.Models.Request.Invoices;
using DataLayer.Models.Request.Repair;

namespace BusinessRepository.IServices.IRepair
{
    public interface IRepairComponent_Service
    {
        Task<RepairComponents> CreateRepairComponent(RepairComponents_Create repairComponents_Create, int repair_id, string domainname);
        Task<RepairComponents> UpdateRepairComponentAsync(RepairComponent_Update repairComponent_update, string domainname);
        Task<RepairComponents> GetRepairComponentByIdNormal(int repair_id, string domainname);
        Task<List<RepairComponents>> GetRepairComponentByRepairId(int repair_id, string domainname);
        Task<Invoice_repaircomponents> CreateInvoicerepaircomponent(Create_Invoicerepaicomp create_Invoicerepaicomp, int invoiceid, string domainname);
        Task<Invoice_repaircomponents> UpdateInvoicerepaircomponent(Update_Invoicerepaicomp update_Invoicerepaicomp, string domainname);
    }
}
