/*
 * Top-level checklist entry holding a text value, referenced by items and transactions.
 */
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.CheckList
{
    public class Checklist_Master
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Chk_Master_Id { get; set; }
        public string Checklist_Master_Value { get; set; }
    }
}
