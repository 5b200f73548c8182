using DataLayer.Data;
using DataLayer.Models.Child.User;
using DataLayer.Models.Request.Checklist;
using DataLayer.Utils;
using DataLayer.Models.Request;
using BusinessRepository.IServices.IMaster;
using Microsoft.EntityFrameworkCore;
using DataLayer.Repository.Interfaces;
using DataLayer.Models.Child.Mob_Notification;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using Stripe;
using Newtonsoft.Json;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.Setting.Email;
using DataLayer.Models.Child.Master;
using DataLayer.Models.Child.Inspection.checklistview;
using BusinessRepository.IServices.IChecklist;

namespace BusinessRepository.Services.Checklist
{
    public partial class Checklist_Service : IChecklist_Service
    {
    }
}
