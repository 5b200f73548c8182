using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Master.Course_Admin
{
    // The Stripe keys: client_* publishable, stripe_* secret, live and test.
    public class Payment_Keylive
    {
        [Key]
        public int id { get; set; }
        public string client_keylive { get; set; }
        public string stripe_keylive { get; set; }
        public string client_keytest { get; set; }
        public string stripe_keytest { get; set; }
    }
}
