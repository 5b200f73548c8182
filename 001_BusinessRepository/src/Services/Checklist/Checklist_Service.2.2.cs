using DataLayer.Models.Child.Inspection.checklistview;
using DataLayer.Models.Child.Logs;
using DataLayer.Models.Child.Mob_Notification;
using DataLayer.Models.Child.User;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Master;
using DataLayer.Models.Request;
using DataLayer.Models.Request.Checklist;
using DataLayer.Utils;
using DataLayer.Models.Child.Trip;
using BusinessRepository.IServices.IMaster;
using Microsoft.EntityFrameworkCore.Storage;
using BusinessRepository.MobileNotification.Firebase;
using Microsoft.Extensions.Options;
using BusinessRepository.MobileNotification;
using BusinessRepository.IServices.IChecklist;

namespace BusinessRepository.Services.Checklist
{
    public partial class Checklist_Service : IChecklist_Service
    {
    }
}
