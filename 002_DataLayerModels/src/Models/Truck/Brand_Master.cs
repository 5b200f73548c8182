/*
 * A brand lookup row that holds a name under a Brand_Id key.
 */
namespace DataLayer.Models.Truck
{
    public class Brand_Master
    {

        [System.ComponentModel.DataAnnotations.Key]
        public int Brand_Id { get; set; }
        public string Brand_Name { get; set; }
    }
}
