/*
 * Request fields for a checklist transaction. User_Id is a string, whereas the entity's UserId is
 * an int.
 */
using System;

namespace DataLayer.Models.Request.Checklist
{
    public class Checklist_Transaction_DTO
    {
        public string User_Id { get; set; }
        public int Truck_Id { get; set; }
        public DateTime? Trans_CreatedOn { get; set; }
        public int Trans_CreatedBy { get; set; }
    }
}
