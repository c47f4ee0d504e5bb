// Replacement of the AegisImplicitMail members that BridaZo.lib's Email calls (the package is not
// served). Declarations only so far.
using System;
using System.Net;
using System.Net.Mail;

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
        public MimeMailer(string host) => throw new NotImplementedException();
        public MimeMailer(string host, int port) => throw new NotImplementedException();
        public bool EnableImplicitSsl { get; set; }
        public ICredentialsByHost Credentials { get; set; }
        public SslMode SslType { get; set; }
        public AuthenticationType AuthenticationMode { get; set; }
        public event SendCompletedEventHandler SendCompleted;
        public void SendMail(MailMessage message) => throw new NotImplementedException();
    }
}
