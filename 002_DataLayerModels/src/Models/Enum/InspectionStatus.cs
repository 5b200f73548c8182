namespace DataLayer.Models.Enum
{
    public enum InspectionStatus
    {
        ToDo = 1,
        InProgress = 2,
        Completed = 3,
        Todo = ToDo,
        pending = ToDo,
        inprogress = InProgress,
        completed = Completed
    }
}
