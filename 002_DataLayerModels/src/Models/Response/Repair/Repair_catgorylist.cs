namespace DataLayer.Models.Response.Repair
{
    // A category of an inspection's components.
    public class Repair_catgorylist
    {
        public string catgoryname { get; set; }
        public List<Repair_componentslist> componentslist { get; set; }
    }
}
