namespace DataLayer.Models.Enum
{
    public enum VehicleOnroadStatus
    {
        NoIssues,
        Major,
        Minor,
        no_issues = NoIssues,
        Ready = NoIssues,
        Onroad = NoIssues,
        defected = Major,
        Not_Ready = Major,
        CriticalOffRoad = Major,
        minor = Minor,
        Ready_with_Minor_and_No_Issues = Minor,
        PerformanceOffRoad = Minor
    }
}
