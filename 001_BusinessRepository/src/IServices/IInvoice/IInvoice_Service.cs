/*
 * Declares the invoice contract that Invoice_Service implements, registered as scoped. Every
 * method is asynchronous and takes the company's domain name, which is nullable on the last three.
 * The three list methods each take a different request type, CompanyRequest,
 * request_queryParameters and Invoice_Paging, and each returns Invoice_GetAll rows with an int
 * total.
 */
using DataLayer.Models.Child.Invoice;
using DataLayer.Models.QueryParameters;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Invoices;
using DataLayer.Models.Response.Invoice;

namespace BusinessRepository.IServices.IInvoice
{
    public interface IInvoice_Service
    {
        Task<Invoice_Creation> Get_AddInvoice(Invoice_Create invoice_Create, string domainname);
        Task<bool> Update_InvoiceStatus(int id, string domainname);
        Task<Invoice_Creation> Get_EditInvoice(Invoice_Create invoice_Create, int invoiceid, string domainname);
        /// <summary>
        /// The result is nullable, as is the log list below, so callers must handle a missing
        /// invoice.
        /// </summary>
        Task<Invoice_Creation?> Add_Invoice_Async(int invoiceid, string domainname);
        Task<List<Invoice_Log>?> Get_Logs_By_Invoice_Id(int invoiceid, string domainname);
        Task<(List<Invoice_GetAll>, int)> Invoice_GetAll_Async(CompanyRequest queryParameters, string domainname);
        Task<(List<Invoice_GetAll>, int)> Get_Invoice_All(string domainname, request_queryParameters queryParameters);
        Task<Invoice_Creation> Update_Invoicestatus(Invoice_Status invoice_Status, string domainname);
        /// <summary>
        /// Takes a user id besides the invoice id, which GetById_Invoice further down does not.
        /// </summary>
        Task<Invoice_GetById> Get_Invoicebyid(int invoice_id, int user_id, string domainname);
        Task<(List<Invoice_GetAll> Invoice_Paging, int Total)> Get_All_Invoice(Invoice_Paging queryParameters, string domainname);
        Task<Invoice_Creation> UpdateInvoice(Invoice_Update invoice_Update, string domainname);
        Task<Invoice_Creation> CreateInvoice(string invoiceRefNo, string? domainName);
        Task<Invoice_GetById> GetById_Invoice(int invoice_id, string? domainname);
        Task<Invoice_Creation> ApproveDenyInvoice(Invoice_Status invoice_Status, string? domainname);
    }
}
