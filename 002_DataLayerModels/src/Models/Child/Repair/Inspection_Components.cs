namespace DataLayer.Models.Child.Repair
{
    // A component that an inspection found defective.
    public class Inspection_Components
    {
        public string name { get; set; }
        public string status { get; set; }
    }
}
