/*
 * Declares the checklist and inspection contract that Checklist_Service implements and
 * BackEndRegistration registers as scoped. Every method is asynchronous and takes the company's
 * domain name, which the implementations shown turn into "{domainname}.mom" to find that company's
 * child database.
 */
using DataLayer.Models.CheckList;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Request.Checklist;
using DataLayer.Models.Response.Inspection;
using Microsoft.AspNetCore.Http;

namespace BusinessRepository.IServices.IChecklist
{
    public interface IChecklist_Service
    {
        Task UpdateIssueChecklist_Action(int? tripId, string ck_json, string domainname);
        Task<(List<inspectionList> Data, int TotalCount)> GetAllInspectionNew(QueryParameters queryParameters, string domainname);
        Task<Inspection_Creation?> Check_Insp_ID(string insp_id, string domainname);
        Task<Inspection_Creation?> Insert_StartChecklist(Inspection_Start inspection_Start, string domainname);
        Task<Inspection_Creation> Update_Inspection_With_StatusInProgress(Inspection_Start inspection_Start, string domainname);
        Task<(List<ItemCount>, int)> Get_ItemCount(string inspRefId, int ckId, string domainname);
        Task<(List<ItemCount> itemCount_list, int subitemCompletionCount)> Get_Item_And_SubItem_Count(string inspRefId, int ckId, string domainname);
        Task<(List<SubItemDto> subItemList, int subitemCompleted)> Get_Subitems_List_BasedOn_Item(string inspRefId, int itemId, string domainname);
        Task<object> GetInspection_Creation_Chart(string domainName);
        Task<object> CkGraphUsingAdmin(string domainName);
        /// <summary>
        /// Also returns an anonymous value, holding response_of_user with status and message, and
        /// resultList with per-checklist data and overall_comment.
        /// </summary>
        Task<object> GetMasterDetailsUsingAdmin(string inspRefId, string domainname);
        Task<bool> OverAllCommentFormAdmin(string inspectionRefId, string newComment, string domainname);
        Task<bool> InspectionCompletionServiceAsync(string inspectionRefId, string companyName, string domainname, string newComment);
        Task<bool> UpdateInspectionAsync(SubItemUpdateDtos updateDto, string domainname);
        Task<bool> UpdateChecklistItem(SubItemUpdateDto updateDto, string domainname);
        Task<string> Upload_Image_for_Inspection(string domainname, string inspRefId, int CkId, int itemId, int subItemId, IFormFile uploadedFiles, string fileType);
    }
}
