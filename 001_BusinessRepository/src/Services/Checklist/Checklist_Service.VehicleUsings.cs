using BusinessRepository.IServices.IChecklist;
using BusinessRepository.Services;
using DataLayer.Data;
using DataLayer.Models.Child.Create_Child.Entitlement;
using DataLayer.Models.Child.Create_Child.Vehicle;
using DataLayer.Models.Child.Inspection;
using DataLayer.Models.Child.Inspection.Query_Inspection;
using DataLayer.Models.Request;
using DataLayer.Models.Request.Checklist;
using DataLayer.Models.Response.Vehicle;
using DataLayer.Utils;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Child.Trip;
using BusinessRepository.IServices.IMaster;
using DataLayer.Models.Master;
using DataLayer.Models.Child.User;
using Microsoft.EntityFrameworkCore.Storage;
using DataLayer.Models.Child.Logs;
using Microsoft.EntityFrameworkCore;

namespace BusinessRepository.Services.Checklist
{
    public partial class Checklist_Service : IChecklist_Service
    {
    }
}
