/*
 * Sets the active flag, held as an int, of the record Id.
 */
namespace DataLayer.Models.Request.Paging
{
    public class Update_Status
    {
        public int Id { get; set; }
        public int isActive { get; set; }
    }
}
