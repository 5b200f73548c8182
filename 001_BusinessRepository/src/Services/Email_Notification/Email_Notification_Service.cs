/*
 * Sends plain-text email over SMTP with MailKit. SendEmail turns a Message into a MimeMessage,
 * taking the sender address and server settings from the injected Email_Configuration, then Send
 * connects, authenticates and delivers it. Each call opens and closes its own SMTP connection, and
 * any failure reaches the caller.
 */
using BusinessRepository.IServices.IEmailNotification;
using DataLayer.Models.Email;
using MailKit.Net.Smtp;
using MimeKit;
using System.Collections.Generic;

namespace BusinessRepository.Services.Email_Notification
{
    public class Email_Notification_Service : IEmail_Notification
    {
        private readonly Email_Configuration _emailConfig;
        public Email_Notification_Service(Email_Configuration emailConfig)
            => _emailConfig = emailConfig;

        public void SendEmail(Message message)
        {
            var mailMessage = CreateEmailMessage(message);
            Send(mailMessage);
        }
        private MimeMessage CreateEmailMessage(Message message)
        {
            var emailMessage = new MimeMessage();
            // The sender's display name is the fixed text "email"; only the address comes from
            // configuration.
            emailMessage.From.Add(new MailboxAddress("email", _emailConfig.From));
            emailMessage.To.AddRange(message.To);
            emailMessage.Subject = message.Subject;
            emailMessage.Body = new TextPart(MimeKit.Text.TextFormat.Text) { Text = message.Content };
            return emailMessage;
        }
        private void Send(MimeMessage mailMessage)
        {
            using (var client = new SmtpClient())
            {
                try
                {
                    // Passing true asks for SSL from the start of the connection, so the
                    // configured port must be one that expects implicit TLS.
                    client.Connect(_emailConfig.SmtpServer, _emailConfig.Port, true);
                    // Removing XOAUTH2 keeps Authenticate from choosing OAuth, so it logs in with
                    // the configured user name and password.
                    client.AuthenticationMechanisms.Remove("XOAUTH2");
                    client.Authenticate(_emailConfig.UserName, _emailConfig.Password);
                    client.Send(mailMessage);
                }
                catch
                {
                    throw;
                }
                finally
                {
                    // Runs whether sending succeeded or threw; the true argument sends QUIT before
                    // closing.
                    client.Disconnect(true);
                    client.Dispose();
                }
            }
        }
    }
}
