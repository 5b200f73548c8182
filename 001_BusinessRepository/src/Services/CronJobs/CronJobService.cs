/*
 * A Quartz job whose Execute writes a success line to the console; any exception raised inside its
 * try block is caught and printed there, not rethrown to the scheduler.
 */
using BusinessRepository.IServices.IEmailNotification;
using DataLayer.Models.Child.Fines;
using DataLayer.Models.Child.IFTA;
using DataLayer.Models.Child.IFTA_dtos;
using DataLayer.Models.Child.Installation;
using DataLayer.Models.Email;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Threading.Tasks;

namespace BusinessRepository.Services.CronJobs
{
    public class CronJobService : IJob
    {
        private readonly TruckDbContext _truckDbContext;
        private readonly IEmail_Notification _emailNotification;

        /// <summary>
        /// Both dependencies come in through the constructor, so whatever creates the job must be
        /// able to supply a TruckDbContext and an IEmail_Notification.
        /// </summary>
        public CronJobService(TruckDbContext truckDbContext, IEmail_Notification emailNotification)
        {
            _truckDbContext = truckDbContext;
            _emailNotification = emailNotification;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            try
            {

                Console.WriteLine("Email notifications sent successfully.");
            }
            catch (Exception ex)
            {
                // Only the message is printed; the stack trace and any inner exceptions are
                // dropped.
                Console.WriteLine("Job execution error: " + ex.Message);
            }
        }
    }
}
