namespace DataLayer.Models.Request.Subscriber
{
    // The marketplace directory: search, comma-separated country and city lists, sort.
    public class CompanyRequestmarket
    {
        public string SearchTerm { get; set; }
        public string CountryFilter { get; set; }
        public string CityFilter { get; set; }
        public string SortBy { get; set; }
        public bool SortDescending { get; set; }
    }
}
