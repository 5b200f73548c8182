namespace DataLayer.Models.Email
{
    // The SMTP server mail is sent through (settings section "EmailConfiguration").
    public class Email_Configuration
    {
        public string From { get; set; }
        public string SmtpServer { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
