using System;
using System.IO;
using System.Net.Mail;

namespace EmailUtilsMy
{
    /// <summary>
    /// Sends one message with one attachment through the SMTP server that DestinationEmailInfo
    /// names, without login or TLS. Failures are thrown to the caller.
    /// </summary>
    public static class EmailSenderMy
    {
        public const int SEND_TIMEOUT_MS = 30000;

        public static void sendEmail(DestinationEmailInfo destinationEmailInfo, string subject, string body, FileInfo attachmentFI)
        {
            using (SmtpClient client = new SmtpClient(destinationEmailInfo.SmtpHost, destinationEmailInfo.SmtpPort))
            using (MailMessage mail = new MailMessage(destinationEmailInfo.From, destinationEmailInfo.To, subject, body))
            {
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                client.Timeout = SEND_TIMEOUT_MS;
                mail.Attachments.Add(new Attachment(attachmentFI.FullName));
                client.Send(mail);
            }
        }
    }
}
