/*
 * Maps a provider's product with created, updated and deleted audit stamps.
 */
using DataLayer.Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Product_
{
    // A product of a provider; product_image holds a JSON array of image paths.
    public class Product_Creation
    {
        [Key]
        public int prod_id { get; set; }
        public string prod_refid { get; set; }
        /// <summary>
        /// Plain ints for the provider and the category; no navigations are declared, so EF Core
        /// links neither.
        /// </summary>
        public int courseadmin_id { get; set; }
        public string prod_title { get; set; }
        public int prod_categoryid { get; set; }
        public string product_desc { get; set; }
        public string product_image { get; set; }
        public string contact_email { get; set; }
        public string contact_number { get; set; }
        public string contact_address { get; set; }
        /// <summary>
        /// Shared Status enum, stored as int by default.
        /// </summary>
        public Status status { get; set; }
        public int? created_by { get; set; }
        public DateTime? created_at { get; set; }
        public int? updated_by { get; set; }
        public DateTime? updated_at { get; set; }
        /// <summary>
        /// Is_deleted sits beside deleted_by and deleted_at, which stay null until they are set.
        /// </summary>
        public bool Is_deleted { get; set; }
        public int? deleted_by { get; set; }
        public DateTime? deleted_at { get; set; }
    }
}
