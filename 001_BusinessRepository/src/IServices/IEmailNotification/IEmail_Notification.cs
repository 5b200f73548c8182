/*
 * Declares a synchronous SendEmail that takes one Message and returns nothing.
 */
using DataLayer.Models.Email;

namespace BusinessRepository.IServices.IEmailNotification
{
    public interface IEmail_Notification
    {
        void SendEmail(Message message);
    }
}
