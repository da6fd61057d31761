/*
 * Sends UTF-8 email through an SmtpClient chosen at construction. It can be the Gmail preset on
 * port 587 with SSL, a given server and port, or a given server on port 25.
 */
namespace ALVITIA.Common.Mail
{
    using System.Linq;
    using System.Text;
    using System.Net.Mail;
    using System.Net;

    public class EmailHelper
    {

        private SmtpClient _smtp;
        /// <summary>
        /// Each read builds a new client.
        /// </summary>
        public static SmtpClient GoogleMail
        {
            get
            {
                return new SmtpClient
                {
                    Credentials = new NetworkCredential("<smtp-user>", "<smtp-password>"),
                    Port = 587,
                    Host = "smtp.gmail.com",
                    EnableSsl = true
                };
            }
        }

        public EmailHelper()
            :this(GoogleMail)
        {

        }
        public EmailHelper(string smtpServer,  int smtpPort)
            : this(new SmtpClient(smtpServer, smtpPort))
        {

        }
        public EmailHelper(string smtpServer)
            : this(smtpServer, 25)
        {

        }

        public EmailHelper(SmtpClient client)
        {
            _smtp = client;
        }


        /// <summary>
        /// Sender and recipient are the same address. The method returns false only on
        /// SmtpException; other exceptions, such as a FormatException from MailAddress for a
        /// malformed address, reach the caller.
        /// </summary>
        public bool Send(string address, string subject, string body)
        {
            MailAddress from = new MailAddress(address);
            MailAddress to = from;

            // The message is disposed when sending ends, whether it succeeds or fails.
            using (MailMessage mm = new MailMessage(from, to))
            {
                mm.Body = body;
                mm.BodyEncoding = UTF8Encoding.UTF8;
                mm.Subject = subject;
                mm.SubjectEncoding = UTF8Encoding.UTF8;

                try
                {
                    _smtp.Send(mm);
                }
                catch (SmtpException)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
