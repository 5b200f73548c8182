/*
 * A flattened row per transaction that combines its id, creation time and a count with truck
 * plate, company and user display text.
 */
using DataLayer.Models.Authentication.User;
using DataLayer.Models.Truck;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Request.Checklist
{
    public class TransactionSummary
    {
        public int TransactionId { get; set; }
        /// <summary>
        /// This field is non-nullable, unlike the entity's Trans_CreatedOn, so a null source value
        /// needs a fallback when projected into it.
        /// </summary>
        public DateTime Trans_CreatedOn { get; set; }
        public int Count { get; set; }
        public string License_Plate { get; set; }
        public string CompanyName { get; set; }
        public string Username { get; set; }

    }
}
