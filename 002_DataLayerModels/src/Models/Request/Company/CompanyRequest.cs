/*
 * Request shapes for company screens: a list query with paging, sort, search, status flags and
 * date filters, an id lookup, and an update of a company's contact details with an optional
 * uploaded image. The using brings in IFormFile for that image.
 */
using Microsoft.AspNetCore.Http;

namespace DataLayer.Models.Request.Company
{
    public class CompanyRequest
    {
        public string SearchTerm { get; set; }
        public string SortBy { get; set; }
        public bool SortDescending { get; set; }
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 10;
        public string SearchValue { get; set; }
        public string SortColumn { get; set; }
        public string SortDirection { get; set; }
        public bool Unverified { get; set; }
        public bool Verified { get; set; }
        public bool Disable { get; set; }
        public bool Premium { get; set; }
        /// <summary>
        /// searchTerm differs from SearchTerm only in case; C# treats them as two separate
        /// properties, so a value in one is not seen through the other.
        /// </summary>
        public string searchTerm { get; set; }
        public int PageIndex { get; set; }
        public int? servicetype { get; set; }
        public string vehicletype { get; set; }
        /// <summary>
        /// fromdate and todate are strings, so no date parsing or range check happens in this
        /// class.
        /// </summary>
        public string fromdate { get; set; }
        public string todate { get; set; }
        public string repairstatus { get; set; }
        public string Search { get; set; }
    }

    public class Company_Getid
    {
        public int Company_Id { get; set; }
    }

    public class Company_Update
    {
        public int Id { get; set; }
        public string address { get; set; }
        public string contact_person_name { get; set; }
        public string contact_person_email { get; set; }
        public string contact_person_phone { get; set; }
        public int? updated_by { get; set; }
        /// <summary>
        /// IFormFile carries an uploaded file's stream and metadata from a multipart form and may
        /// be null when none is sent.
        /// </summary>
        public IFormFile company_image { get; set; }
    }
}
