using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using MimeKit;
using Org.BouncyCastle.OpenSsl;
using Xunit;

namespace bridazo.Tests
{
    /// <summary>
    /// Tests for Email's SMTP and Outlook sending. SMTP runs against aiosmtpd started on the
    /// loopback address. Outlook runs against the static Application.Accounts and
    /// Application.SentItems, which each Outlook test resets first.
    /// </summary>
    public class MailTests
    {
        /// <summary>
        /// The aiosmtpd handler gets this pair on its command line and accepts AUTH LOGIN only for
        /// it. Smtp() sends the same pair, so the two must stay in step.
        /// </summary>
        private const string User = "mailer", Password = "s3cret";

        // A Mailbox handler (Debian's python3-aiosmtpd) that also takes AUTH LOGIN for one user and password.
        private const string AuthMailbox = @"import base64
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

class AuthMailbox(Mailbox):
    def __init__(self, mail_dir, user, password):
        super().__init__(mail_dir)
        self.login = (user.encode(), password.encode())

    @classmethod
    def from_cli(cls, parser, *args):
        return cls(*args)

    async def auth_LOGIN(self, server, args):
        user = base64.b64decode(args[1]) if len(args) > 1 else await server.challenge_auth('Username:')
        password = await server.challenge_auth('Password:')
        return AuthResult(success=(user, password) == self.login, handled=False)
";

        /// <summary>
        /// Issued once and shared by every server and by the validation callback. Its validity
        /// starts a day back, so a clock slightly behind still finds it current.
        /// </summary>
        private static readonly Lazy<TestCert> ServerCert = new Lazy<TestCert>(() =>
            TestCert.Issue("CN=localhost", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(1)));

        /// <summary>
        /// ServicePointManager is process-wide, so this callback covers every TLS connection in the
        /// test process. It chains to any callback already set, so that one is not lost.
        /// </summary>
        static MailTests()
        {
            // The test server's certificate is not trusted here: accept exactly that one.
            var previous = ServicePointManager.ServerCertificateValidationCallback;
            // Accepts the server's certificate only by exact thumbprint. Any other certificate
            // goes to the previous callback, or, when there is none, passes only with no policy
            // errors.
            ServicePointManager.ServerCertificateValidationCallback = (s, c, chain, errors) =>
                c.GetCertHashString() == ServerCert.Value.Certificate.Thumbprint
                || (previous?.Invoke(s, c, chain, errors) ?? errors == System.Net.Security.SslPolicyErrors.None);
        }

        /// <summary>aiosmtpd on 127.0.0.1: plain, STARTTLS ("--tls") or implicit TLS ("--smtps").</summary>
        private sealed class SmtpServer : IDisposable
        {
            /// <summary>
            /// A fresh directory per server, so parallel tests never read each other's mailbox.
            /// </summary>
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N"));
            public int Port;
            private Process process;

            /// <summary>
            /// tls is null, "--tls" or "--smtps". It prefixes the option names, so "--tls" yields
            /// "--tlscert &lt;Dir&gt;/cert.pem --tlskey &lt;Dir&gt;/key.pem ".
            /// </summary>
            public SmtpServer(string tls = null)
            {
                Directory.CreateDirectory(Dir);
                // The handler module goes into Dir. PYTHONPATH is set to Dir below, so "-c
                // authmailbox.AuthMailbox" can import it.
                File.WriteAllText(Path.Combine(Dir, "authmailbox.py"), AuthMailbox);
                string tlsArgs = "";
                if (tls != null)
                {
                    using (var w = new StreamWriter(Path.Combine(Dir, "cert.pem"))) new PemWriter(w).WriteObject(ServerCert.Value.BcCertificate);
                    using (var w = new StreamWriter(Path.Combine(Dir, "key.pem"))) new PemWriter(w).WriteObject(ServerCert.Value.Key.Private);
                    tlsArgs = $"{tls}cert {Dir}/cert.pem {tls}key {Dir}/key.pem ";
                }
                var random = new Random();
                // The probed port can be taken between the probe and the server's bind, so a few
                // fresh ports are tried.
                for (int attempt = 0; attempt < 5; attempt++)
                {
                    Port = FreePort(random); // below 32768: Email reads the port with Convert.ToInt16
                    var info = new ProcessStartInfo("/usr/bin/python3",
                        $"-m aiosmtpd -n -l 127.0.0.1:{Port} {tlsArgs}-c authmailbox.AuthMailbox {Dir}/box {User} {Password}")
                    { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
                    info.EnvironmentVariables["PYTHONPATH"] = Dir;
                    process = Process.Start(info);
                    // Both streams are redirected. Reading them asynchronously keeps a full pipe
                    // buffer from stalling the server.
                    process.BeginErrorReadLine();
                    process.BeginOutputReadLine();
                    if (WaitListening()) return;
                }
                throw new InvalidOperationException("aiosmtpd did not start");
            }

            /// <summary>
            /// Gives a port in 20000..31999, the upper bound of Next being exclusive. The listener
            /// only proves the port was free at that moment.
            /// </summary>
            public static int FreePort(Random random)
            {
                while (true)
                {
                    int port = random.Next(20000, 32000);
                    try
                    {
                        var listener = new TcpListener(IPAddress.Loopback, port);
                        listener.Start();
                        listener.Stop();
                        return port;
                    }
                    catch (SocketException) { }
                }
            }

            /// <summary>
            /// Polls every 100 ms for up to 30 s. Stops early if the process exits, for example
            /// when the port was taken, so the caller can retry on another port.
            /// </summary>
            private bool WaitListening()
            {
                var deadline = DateTime.UtcNow.AddSeconds(30);
                while (DateTime.UtcNow < deadline && !process.HasExited)
                {
                    try
                    {
                        // The connection only proves the server listens. It is closed at once.
                        using (var client = new TcpClient()) client.Connect(IPAddress.Loopback, Port);
                        return true;
                    }
                    catch (SocketException) { Thread.Sleep(100); }
                }
                return false;
            }

            /// <summary>
            /// The Mailbox handler writes a maildir, and delivered messages land in box/new. Before
            /// the first delivery the folder does not exist, which reads as nothing delivered.
            /// </summary>
            public List<MimeMessage> Delivered()
            {
                string box = Path.Combine(Dir, "box", "new");
                return Directory.Exists(box) ? Directory.GetFiles(box).Select(f => MimeMessage.Load(f)).ToList() : new List<MimeMessage>();
            }

            /// <summary>
            /// Waiting for the exit before deleting lets the process release its files in Dir.
            /// </summary>
            public void Dispose()
            {
                if (!process.HasExited) process.Kill();
                process.WaitForExit();
                Directory.Delete(Dir, true);
            }
        }

        private static SMTPInfo Smtp(int port, EmailEncryptedConnectionMode mode = EmailEncryptedConnectionMode.None) => new SMTPInfo
        {
            HostName = "127.0.0.1",
            SmtpOutPort = port.ToString(),
            UserName = User,
            SMTPUserPassword = Password,
            SenderEmailId = "sender@example.com",
            EncryptedConnectionType = mode,
        };

        /// <summary>
        /// Created inside the given directory, so deleting that directory removes it too.
        /// </summary>
        private static string Attachment(string dir)
        {
            string path = Path.Combine(dir, "note.txt");
            File.WriteAllText(path, "attached text");
            return path;
        }

        private static string Header(MimeMessage message, string name) => message.Headers[name];

        [Fact]
        public void SendEmailUsingSMTP_DeliversToToCcAndBcc_WithAttachment()
        {
            using (var server = new SmtpServer())
            {
                // To uses commas and CC uses semicolons; the test expects both separators to work.
                TxnResp resp = new Email().SendEmailUsingSMTP(Smtp(server.Port), "to1@example.com,to2@example.com", "Signed file", "Please find it attached.",
                    false, new List<string> { Attachment(server.Dir) }, "cc1@example.com;cc2@example.com", "bcc@example.com");

                Assert.True(resp.IsSuccess, resp.TxnOutcome);
                Assert.Equal("", resp.TxnOutcome);
                MimeMessage mail = Assert.Single(server.Delivered());
                // The Mailbox handler records the envelope sender and recipients as the X-MailFrom
                // and X-RcptTo headers.
                Assert.Equal("sender@example.com", Header(mail, "X-MailFrom"));
                Assert.Equal("to1@example.com, to2@example.com, cc1@example.com, cc2@example.com, bcc@example.com", Header(mail, "X-RcptTo"));
                Assert.Equal(new[] { "to1@example.com", "to2@example.com" }, mail.To.Mailboxes.Select(m => m.Address));
                Assert.Equal(new[] { "cc1@example.com", "cc2@example.com" }, mail.Cc.Mailboxes.Select(m => m.Address));
                // Bcc reaches the envelope (X-RcptTo above) but must not appear in the headers.
                Assert.Empty(mail.Bcc);
                Assert.Equal("Signed file", mail.Subject);
                Assert.Equal("Please find it attached.", mail.TextBody.Trim());
                var part = (MimePart)Assert.Single(mail.Attachments);
                Assert.Equal("note.txt", part.FileName);
                using (var ms = new MemoryStream())
                {
                    part.Content.DecodeTo(ms);
                    Assert.Equal("attached text", System.Text.Encoding.UTF8.GetString(ms.ToArray()));
                }
            }
        }

        [Theory]
        [InlineData(EmailEncryptedConnectionMode.None, null)]
        [InlineData(EmailEncryptedConnectionMode.TLS, "--tls")]     // the server requires STARTTLS before MAIL
        [InlineData(EmailEncryptedConnectionMode.SSL, "--smtps")]
        [InlineData(EmailEncryptedConnectionMode.Auto, "--tls")]
        public async System.Threading.Tasks.Task SendEmailUsingSMTPAsync_EachConnectionMode(EmailEncryptedConnectionMode mode, string tls)
        {
            using (var server = new SmtpServer(tls))
            {
                TxnResp resp = await new Email().SendEmailUsingSMTPAsync(Smtp(server.Port, mode), "to@example.com", "Mode " + mode, "body");

                Assert.True(resp.IsSuccess, resp.TxnOutcome);
                Assert.Equal("Mode " + mode, Assert.Single(server.Delivered()).Subject);
            }
        }

        [Fact]
        public void SendEmailUsingSMTP_InvalidAddressesReported_ValidOnesDelivered()
        {
            using (var server = new SmtpServer())
            {
                TxnResp resp = new Email().SendEmailUsingSMTP(Smtp(server.Port), "to@example.com;nobody@localhost", "s", "b",
                    EmailCC: "cc@example.com,not-an-address", EmailBCC: "bcc1@example.com;bcc2@example.com");

                Assert.True(resp.IsSuccess, resp.TxnOutcome);
                // Invalid addresses are listed in To-then-CC order, each followed by ';'. The send
                // still counts as a success.
                Assert.Equal("Email not send to Invalid Email :nobody@localhost;not-an-address;", resp.TxnOutcome);
                Assert.Equal("to@example.com, cc@example.com, bcc1@example.com, bcc2@example.com", Header(Assert.Single(server.Delivered()), "X-RcptTo"));
            }
        }

        [Fact]
        public void MissingFields_RefusedBeforeSending()
        {
            var email = new Email();
            // Port 1 has no server, so each refusal must happen before any connection. Each call
            // changes one field of an otherwise valid setup, so the message pins down which check
            // fired.
            void Refused(string outcome, Action<SMTPInfo> change, string to = "to@example.com")
            {
                SMTPInfo info = Smtp(1);
                change(info);
                TxnResp resp = email.SendEmailUsingSMTP(info, to, "s", "b");
                Assert.False(resp.IsSuccess);
                Assert.Equal(outcome, resp.TxnOutcome);
            }
            Refused("Sender Email Id not Provided in SMTPInfo", i => i.SenderEmailId = "");
            Refused("EmailTo i.e. Receipient Email ID not provided.", i => { }, to: "");
            Refused("SMTP Host Name not provided.", i => i.HostName = null);
            Refused("SMTP UserName not provided.", i => i.UserName = "");
            Refused("SMTP User Password not provided.", i => i.SMTPUserPassword = "");
            // A sender without a dotted domain is refused, as the recipient nobody@localhost is
            // dropped elsewhere.
            Refused("Sender Email Id i.e. sender@localhost is invalid", i => i.SenderEmailId = "sender@localhost");

            Assert.Equal("Sender Email Id not Provided.", email.SendEmailUsingOutlook("", "to@example.com", "s", "b").TxnOutcome);
            Assert.Equal("EmailTo i.e. Receipient Email ID not provided.", email.SendEmailUsingOutlook("me@example.com", null, "s", "b").TxnOutcome);
        }

        [Fact]
        public void SendEmailUsingSMTP_ServerNotAnswering_Fails()
        {
            // The port was free when probed and is released again, so the connection is expected
            // to fail. The outcome must carry some error text.
            int port = SmtpServer.FreePort(new Random()); // nothing listens there

            TxnResp resp = new Email().SendEmailUsingSMTP(Smtp(port), "to@example.com", "s", "b");

            Assert.False(resp.IsSuccess);
            Assert.NotEqual("", resp.TxnOutcome);
        }

        [Fact]
        public void SendEmailUsingOutlook_FillsAndSendsFromMatchingAccount()
        {
            Application.Accounts.Clear();
            Application.Accounts.Add(new Account { SmtpAddress = "other@example.com" });
            // Differs from the sender only in case. The test expects this account, Accounts[1], to
            // be chosen.
            Application.Accounts.Add(new Account { SmtpAddress = "Me@Example.com" });
            Application.SentItems.Clear();
            string dir = Path.Combine(Path.GetTempPath(), "outlook-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                TxnResp resp = new Email().SendEmailUsingOutlook("me@example.com", "to1@example.com,bad;to2@example.com", "Signed file", "See attached.",
                    new List<string> { Attachment(dir) }, "cc@example.com", "bcc@example.com");

                Assert.True(resp.IsSuccess, resp.TxnOutcome);
                Assert.Equal("Email Not send to Invalid Ids :bad;", resp.TxnOutcome);
                MailItem item = Assert.Single(Application.SentItems);
                // Valid recipients are joined with ';', each followed by one, and "bad" is left
                // out.
                Assert.Equal("to1@example.com;to2@example.com;", item.To);
                Assert.Equal("cc@example.com;", item.CC);
                Assert.Equal("bcc@example.com;", item.BCC);
                Assert.Equal("Signed file", item.Subject);
                Assert.Equal("See attached.", item.Body);
                Assert.Same(Application.Accounts[1], item.SendUsingAccount);
                Assert.Equal("me@example.com", item.Sender.Address);
                var attachment = Assert.Single(item.Attachments);
                Assert.Equal("note.txt", attachment.DisplayName);
                Assert.Equal("attached text", System.Text.Encoding.UTF8.GetString(attachment.Content));
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public async System.Threading.Tasks.Task SendEmailUsingOutlookAsync_NoAccountMatchingSender_SendsFromDefault()
        {
            Application.Accounts.Clear();
            Application.Accounts.Add(new Account { SmtpAddress = "other@example.com" });
            Application.SentItems.Clear();

            TxnResp resp = await new Email().SendEmailUsingOutlookAsync("me@example.com", "to@example.com", "s", "b");

            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            MailItem item = Assert.Single(Application.SentItems);
            // With no matching account, the first account sends and no Sender is set.
            Assert.Same(Application.Accounts[0], item.SendUsingAccount);
            Assert.Null(item.Sender);
        }
    }
}
