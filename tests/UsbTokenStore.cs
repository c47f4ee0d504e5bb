using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace bridazo.Tests
{
    /// <summary>
    /// A USB token for the tests: under Mono the current user's My store holds a TestCert
    /// certificate with its private key (Mono keeps the key apart, in a key container named for
    /// the hash of the certificate body). The test root is trusted for as long as any
    /// UsbTokenStore is open, so the certificate counts as valid now. Dispose takes it all out again.
    /// </summary>
    public sealed class UsbTokenStore : IDisposable
    {
        public readonly TestCert Cert;
        private readonly RSACryptoServiceProvider key;
        private static readonly object Gate = new object();
        private static int users;

        public UsbTokenStore(string subject, DateTime? notAfter = null)
        {
            lock (Gate)
            {
                if (users++ == 0)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(RootPath));
                    File.WriteAllText(RootPath, "-----BEGIN CERTIFICATE-----\n"
                        + Convert.ToBase64String(TestCert.Root.BcCertificate.GetEncoded(), Base64FormattingOptions.InsertLineBreaks)
                        + "\n-----END CERTIFICATE-----\n");
                }
            }
            // Mono hands a store certificate's key on to BoringSSL, which loses the private part of
            // some keys (about one in twenty): the store then shows no key, so another is issued.
            bool hasKey = false;
            while (!hasKey)
            {
                Cert = TestCert.Issue(subject, DateTime.UtcNow.AddDays(-2), notAfter ?? DateTime.UtcNow.AddYears(1));
                string container;
                using (var sha = SHA256.Create())
                    container = BitConverter.ToString(sha.ComputeHash(Cert.BcCertificate.GetTbsCertificate())).Replace("-", "");
                key = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = container });
                key.ImportParameters(((RSA)Cert.Certificate.PrivateKey).ExportParameters(true));
                key.PersistKeyInCsp = true;
                Open(StoreName.My, s => s.Add(new X509Certificate2(Cert.Certificate.RawData)));
                Open(StoreName.My, s =>
                {
                    X509Certificate2Collection found = s.Certificates.Find(X509FindType.FindByThumbprint, Cert.Certificate.Thumbprint, false);
                    hasKey = found.Count == 1 && found[0].HasPrivateKey;
                });
                if (!hasKey)
                    Remove();
            }
        }

        private void Remove()
        {
            Open(StoreName.My, s => s.Remove(new X509Certificate2(Cert.Certificate.RawData)));
            key.PersistKeyInCsp = false;
            key.Clear();
        }

        public void Dispose()
        {
            Remove();
            lock (Gate)
            {
                if (--users == 0)
                    File.Delete(RootPath);
            }
        }

        /// <summary>
        /// Mono checks a certificate's validity (X509Certificate2.Verify) against the trusted roots
        /// in ~/.config/.mono/new-certs/Trust, PEM files named by OpenSSL's subject name hash: the
        /// first four bytes (little-endian) of the SHA-1 of the name's canonical form, each RDN as a
        /// SET of its type and its value as a lower-case UTF8String with spaces collapsed.
        /// </summary>
        private static string RootPath
        {
            get
            {
                X509Name name = TestCert.Root.BcCertificate.SubjectDN;
                var canonical = new MemoryStream();
                for (int i = 0; i < name.GetOidList().Count; i++)
                {
                    string value = Regex.Replace(name.GetValueList()[i].Trim(), "\\s+", " ").ToLowerInvariant();
                    byte[] rdn = new DerSet((Asn1Encodable)new DerSequence(name.GetOidList()[i], new DerUtf8String(value))).GetDerEncoded();
                    canonical.Write(rdn, 0, rdn.Length);
                }
                byte[] md;
                using (var sha1 = SHA1.Create())
                    md = sha1.ComputeHash(canonical.ToArray());
                uint hash = md[0] | (uint)md[1] << 8 | (uint)md[2] << 16 | (uint)md[3] << 24;
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    ".mono", "new-certs", "Trust", hash.ToString("x8") + ".0");
            }
        }

        private static void Open(StoreName name, Action<X509Store> action)
        {
            var store = new X509Store(name, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            try { action(store); } finally { store.Close(); }
        }
    }
}
