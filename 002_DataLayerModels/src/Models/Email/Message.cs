/*
 * Builds an outgoing email from plain address strings, wrapping each string in a MimeKit
 * MailboxAddress and storing the subject and body text.
 */
using MimeKit;
using System.Collections.Generic;
using System.Linq;

namespace DataLayer.Models.Email
{
    public class Message
    {
        public List<MailboxAddress> To { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public Message(IEnumerable<string>to,string subject,string content)
        {
            To = new List<MailboxAddress>();
            // Every recipient gets the literal display name "email", and a null sequence makes
            // Select throw.
            To.AddRange(to.Select(x=>new MailboxAddress("email",x)));
            Subject = subject;
            Content = content;
        }
    }
}
