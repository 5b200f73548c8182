namespace DataLayer.Models.Enum
{
    // As the checklist answers: 0 no issues, 1 minor, 2 major.
    public enum VehicleOnroadStatus
    {
        NoIssues = 0,
        Minor = 1,
        Major = 2,
        no_issues = NoIssues,
        Ready = NoIssues,
        Onroad = NoIssues,
        minor = Minor,
        Ready_with_Minor_and_No_Issues = Minor,
        PerformanceOffRoad = Minor,
        defected = Major,
        Not_Ready = Major,
        CriticalOffRoad = Major
    }
}
