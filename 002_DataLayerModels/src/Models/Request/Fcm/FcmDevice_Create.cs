namespace DataLayer.Models.Request.Fcm
{
    // A user's device for push messages.
    public class FcmDevice_Create
    {
        public string userId { get; set; }
        public string devicetype { get; set; }
        public string token { get; set; }
    }
}
