using DataLayer.Models.Authentication.User;
using DataLayer.Models.Truck;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Request.Truck
{
    public class Truck_Update_Request
    {
    
        public int Truck_Id { get; set; }
        public string Vin_Number { get; set; }
        public string License_Plate { get; set; }
        public int OdoMeter { get; set; }
        public string Model { get; set; }
        public string Year { get; set; }
        public string Truck_Image { get; set; }

    }
}
