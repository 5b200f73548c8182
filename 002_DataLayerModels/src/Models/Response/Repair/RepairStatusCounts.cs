/*
 * Holds eight int counters, one per repair stage or group of stages, each reading 0 until set.
 */
namespace DataLayer.Models.Response.Repair
{
    // Repairs counted by status for a dashboard.
    public class RepairStatusCounts
    {
        public int ServiceInitiated { get; set; }
        public int PartsOrdered { get; set; }
        public int SpareReceived { get; set; }
        public int RepairInProgress { get; set; }
        public int RepairCompleted { get; set; }
        public int PendingApprovalOrWorkOrder { get; set; }
        public int InProgressOrEstimation { get; set; }
        public int Completed { get; set; }
    }
}
