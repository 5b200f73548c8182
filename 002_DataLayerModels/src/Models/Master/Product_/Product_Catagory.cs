/*
 * Maps a product category with a name and a shared Status value.
 */
using DataLayer.Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Product_
{
    // A product category (Product_Creation.prod_categoryid).
    public class Product_Catagory
    {
        [Key]
        public int prod_typeid { get; set; }
        public string prod_type { get; set; }
        /// <summary>
        /// Stored as int; 0 names no member.
        /// </summary>
        public Status status { get; set; }
    }
}
