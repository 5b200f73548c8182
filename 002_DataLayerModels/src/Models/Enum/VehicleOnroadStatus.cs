namespace DataLayer.Models.Enum
{
    // Road state of a vehicle after its inspection (the repair reads 1 no issues, 2 minor, 3 major).
    public enum VehicleOnroadStatus
    {
        NoIssues = 1,
        Minor = 2,
        Major = 3,
        no_issues = NoIssues,
        minor = Minor,
        defected = Major,
        Ready = NoIssues,
        Onroad = NoIssues,
        Ready_with_Minor_and_No_Issues = Minor,
        PerformanceOffRoad = Minor,
        Not_Ready = Major,
        CriticalOffRoad = Major
    }
}
