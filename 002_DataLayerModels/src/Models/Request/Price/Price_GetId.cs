/*
 * Names the pricing plan to fetch by its Plan_Id.
 */
namespace DataLayer.Models.Request.Price
{
    public class Price_GetId
    {
        public int Plan_Id { get; set; }
    }
}
