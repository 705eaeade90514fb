/*
 * Sends a BaseMailInfo through MailKit. convertMail builds a multipart message with the body
 * first, then attachments and recipients; Send connects, authenticates, sends and disconnects. The
 * constructor only stores the info, so nothing is validated until Send runs.
 */
using System.Collections.Generic;
using MailKit.Net.Smtp;
using MimeKit;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace ExlViewer
{
    public class MyEmail
    {
        private BaseMailInfo baseinfo;

        public MyEmail(BaseMailInfo info)
        {
            this.baseinfo = info;
        }

        /// <summary>
        /// The resulting multipart/mixed message has one text or HTML body part followed by one
        /// base64 part per attachment. MailboxAddress.Parse throws on a malformed address.
        /// </summary>
        private MimeMessage convertMail(BaseMailInfo info)
        {
            var message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(info.from));

            message.Subject = info.subject;

            var multiPart = new Multipart("mixed");

            // sendMailFromSmtp sets neither body nor isBodyHtml, so those keep whatever values
            // BaseMailInfo starts with.
            if (info.isBodyHtml == false)
            {
                var body = new TextPart(MimeKit.Text.TextFormat.Text)
                {
                    Text = info.body
                };
                multiPart.Add(body);
            }
            else
            {
                var body = new TextPart(MimeKit.Text.TextFormat.Html)
                {
                    Text = info.body
                };
                multiPart.Add(body);
            }

            foreach (string attachmentPath in info.attachments)
            {
                var attachment = new MimePart
                {
                    Content = new MimeContent(File.OpenRead(attachmentPath)),
                    ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                    ContentTransferEncoding = ContentEncoding.Base64,
                    FileName = Path.GetFileName(attachmentPath)
                };

                multiPart.Add(attachment);
            }
            message.Body = multiPart;
            foreach(string addr in info.to)
            {
                message.To.Add(MailboxAddress.Parse(addr));
            }

            foreach (string addr in info.cc)
            {
                message.Cc.Add(MailboxAddress.Parse(addr));
            }


            return message;
        }

        public void Send()
        {
            using (var client = new SmtpClient())
            {
                // The &= leaves only the UTF8 bit, if it was set, among the client's capability
                // flags before connecting.
                client.Capabilities &= SmtpCapabilities.UTF8;
                // As with Mail.ValidateServerCertificate, only certificates with no policy errors
                // are accepted.
                client.ServerCertificateValidationCallback = (s, c, h, e) => e == SslPolicyErrors.None;
                client.CheckCertificateRevocation = false;
                // TLS 1.0, 1.1 and 1.2 are added to whatever protocols the client allows by
                // default.
                client.SslProtocols |= SslProtocols.Tls;
                client.SslProtocols |= SslProtocols.Tls11;
                client.SslProtocols |= SslProtocols.Tls12;
                // Auto lets MailKit choose between implicit TLS and STARTTLS from the port and
                // what the server offers.
                client.Connect(baseinfo.host, baseinfo.port, MailKit.Security.SecureSocketOptions.Auto);
                // Dropping XOAUTH2 keeps MailKit from offering the password as an OAuth token.
                client.AuthenticationMechanisms.Remove("XOAUTH2");
                // Authentication runs even when no credentials were copied into baseinfo. Any
                // failure here propagates to SendMail, which then falls back to System.Net.Mail.
                client.Authenticate(baseinfo.user, baseinfo.password);
                // Disposing the message closes the attachments' files.
                using (var message = this.convertMail(baseinfo))
                {
                    client.Send(message);
                }
                client.Disconnect(true);
            }
        }
    }
}
