/*
 * Several names share each value, so only 0 to 6 exist; for example, partsOrdered, OrderingParts
 * and PARTS_TO_BE_ORDERED all equal 1, and ToString on a shared value may return any of those
 * names.
 */
namespace DataLayer.Models.Enum
{
    // Stages of a repair (stored as int).
    public enum RepairStatus
    {
        pending = 0,
        partsOrdered = 1,
        repairReceived = 2,
        serviceInprogress = 3,
        serviceCompleted = 4,
        OrderingParts = 1,
        PartsArrived = 2,
        WorkInProgress = 3,
        Completed = 4,
        FinalTesting = 5,
        REPAIR_INITIATED = pending,
        PARTS_TO_BE_ORDERED = partsOrdered,
        SPARE_RECEIVED = repairReceived,
        REPAIR_ONGOING = serviceInprogress,
        REPAIR_COMPLETED = serviceCompleted,
        Processing = serviceInprogress,
        Cancelled = 6
    }
}
