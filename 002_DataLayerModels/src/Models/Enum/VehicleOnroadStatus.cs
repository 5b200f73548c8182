namespace DataLayer.Models.Enum
{
    // Road state of a vehicle after its inspection.
    public enum VehicleOnroadStatus
    {
        no_issues = 1,
        minor = 2,
        defected = 3
    }
}
