/*
 * Inspection states 1 to 3, each reachable under several spellings that share one value.
 */
namespace DataLayer.Models.Enum
{
    // Status of an inspection.
    public enum InspectionStatus
    {
        ToDo = 1,
        Todo = ToDo,
        InProgress = 2,
        Completed = 3,
        pending = ToDo,
        inprogress = InProgress,
        completed = Completed
    }
}
