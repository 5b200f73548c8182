using DataLayer.Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.OwnDriver
{
    // One identity check of a driver; the latest one (highest KYC_id) counts.
    public class Kyc
    {
        [Key]
        public int KYC_id { get; set; }
        public int user_id { get; set; }
        public Kyc_Status status { get; set; }
    }
}
