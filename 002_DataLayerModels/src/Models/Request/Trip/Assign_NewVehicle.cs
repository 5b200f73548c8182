namespace DataLayer.Models.Request.Trip
{
    public class Assign_NewVehicle
    {
    }
}
