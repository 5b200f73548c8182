/*
 * Request body for a new service manager: the fields of Service_OpManager without service_id,
 * service_refid, created_at and the two update fields.
 */
namespace DataLayer.Models.Request.Carai_UserReq
{
    public class ServiceManager_Creation
    {
        public int carai_userid { get; set; }
        public string Servicemanager_name { get; set; }
        public string Servicemanager_email { get; set; }
        public string Servicemanager_phone { get; set; }
        public string company_name { get; set; }
        public string company_address1 { get; set; }
        public string company_address2 { get; set; }
        public string company_city { get; set; }
        public string company_state { get; set; }
        public int? company_zipcode { get; set; }
        /// <summary>
        /// Nullable, so the request may omit it.
        /// </summary>
        public int? created_by { get; set; }
    }
}
