namespace DataLayer.Models.Response.Repair
{
    // An inspection component in a repair.
    public class Repair_componentslist
    {
        public int id { get; set; }
        public string componentname { get; set; }
        public int status { get; set; }
    }
}
