namespace DataLayer.Models.Request.Repair
{
    // A component to repair.
    public class RepairComponents_Create
    {
        public string component { get; set; }
        public string issue { get; set; }
    }
}
