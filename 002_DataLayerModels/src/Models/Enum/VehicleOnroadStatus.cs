namespace DataLayer.Models.Enum
{
    // As the checklist answers: 0 no issues, 1 minor, 2 major.
    public enum VehicleOnroadStatus
    {
        NoIssues = 0,
        Minor = 1,
        Major = 2
    }
}
