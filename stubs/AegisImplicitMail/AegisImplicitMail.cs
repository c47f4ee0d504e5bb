// Replacement of the AegisImplicitMail members that BridaZo.lib's Email calls (the package is not
// served). The messages stay System.Net.Mail ones; MimeMailer hands the SMTP work to MailKit:
// - SslMode.None is plain SMTP, Tls is STARTTLS (required), Ssl (or EnableImplicitSsl) is implicit
//   TLS, Auto is MailKit's choice (implicit TLS on port 465, otherwise STARTTLS when offered).
//   MimeMailer(host) leaves the port to MailKit: 465 for implicit TLS, 25 otherwise.
// - Credentials are used when the server offers AUTH: AuthenticationType.Base64 as AUTH LOGIN,
//   PlainText as AUTH PLAIN, UseDefualtCridentials as whatever mechanism MailKit picks.
// - SendMail sends on the calling thread and raises SendCompleted with the outcome (Error set on
//   any failure: connection, TLS, authentication, refused sender or recipients) before it returns.
// - Server certificates: one that validates is accepted; one that does not is left to
//   ServicePointManager.ServerCertificateValidationCallback when that is set (as System.Net.Mail's
//   SmtpClient does), else refused. The library sets no callback; a caller (or test) may.
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using MailKit.Security;

namespace AegisImplicitMail
{
    public enum SslMode { None, Ssl, Tls, Auto }

    public enum AuthenticationType { PlainText, Base64, UseDefualtCridentials }

    public class MimeMailAddress : MailAddress
    {
        public MimeMailAddress(string address) : base(address) { }
    }

    public class MimeAttachment : Attachment
    {
        public MimeAttachment(string fileName) : base(fileName) { }
    }

    public class MimeMailMessage : MailMessage { }

    public class MimeMailer
    {
        private readonly string host;
        private readonly int port;

        public MimeMailer(string host) : this(host, 0) { }
        public MimeMailer(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        public bool EnableImplicitSsl { get; set; }
        public ICredentialsByHost Credentials { get; set; }
        public SslMode SslType { get; set; }
        public AuthenticationType AuthenticationMode { get; set; }
        public event SendCompletedEventHandler SendCompleted;

        public void SendMail(MailMessage message)
        {
            Exception error = null;
            try
            {
                using (var client = new MailKit.Net.Smtp.SmtpClient())
                {
                    client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                        errors == SslPolicyErrors.None
                        || (ServicePointManager.ServerCertificateValidationCallback?.Invoke(sender, certificate, chain, errors) ?? false);
                    client.Connect(host, port, SocketOptions());
                    NetworkCredential credential = Credentials?.GetCredential(host, port, "");
                    if (credential != null && client.Capabilities.HasFlag(MailKit.Net.Smtp.SmtpCapabilities.Authentication))
                    {
                        switch (AuthenticationMode)
                        {
                            case AuthenticationType.Base64: client.Authenticate(new SaslMechanismLogin(credential)); break;
                            case AuthenticationType.PlainText: client.Authenticate(new SaslMechanismPlain(credential)); break;
                            default: client.Authenticate(credential); break;
                        }
                    }
                    client.Send(MimeKit.MimeMessage.CreateFromMailMessage(message));
                    client.Disconnect(true);
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            SendCompleted?.Invoke(this, new AsyncCompletedEventArgs(error, false, message));
        }

        private SecureSocketOptions SocketOptions()
        {
            if (EnableImplicitSsl || SslType == SslMode.Ssl) return SecureSocketOptions.SslOnConnect;
            switch (SslType)
            {
                case SslMode.Tls: return SecureSocketOptions.StartTls;
                case SslMode.Auto: return SecureSocketOptions.Auto;
                default: return SecureSocketOptions.None;
            }
        }
    }
}
