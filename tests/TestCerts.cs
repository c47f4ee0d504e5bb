using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace bridazo.Tests
{
    /// <summary>Test certificates: a root CA and RSA signing certificates issued by it, as pfx files.</summary>
    public class TestCert
    {
        /// <summary>
        /// One password for every pfx made here.
        /// </summary>
        public const string Password = "test123";
        public byte[] Pfx;
        public X509Certificate2 Certificate;
        public AsymmetricCipherKeyPair Key;
        public Org.BouncyCastle.X509.X509Certificate BcCertificate;

        private static readonly SecureRandom Random = new SecureRandom();
        /// <summary>
        /// Lazy makes the root once per run, thread-safely. It is self-signed and valid from a year
        /// back to five years ahead, which spans the test certificates.
        /// </summary>
        private static readonly Lazy<TestCert> root = new Lazy<TestCert>(() => Create("CN=BridaZo Test Root CA, O=BridaZo Test, C=IN", DateTime.UtcNow.AddYears(-1), DateTime.UtcNow.AddYears(5), null));

        /// <summary>The root CA that issues every other test certificate (one for the whole run).</summary>
        public static TestCert Root => root.Value;

        /// <summary>A signing certificate issued by Root.</summary>
        public static TestCert Issue(string subject, DateTime notBefore, DateTime notAfter) => Create(subject, notBefore, notAfter, Root);

        /// <summary>
        /// A null issuer makes a self-signed CA. Otherwise the result is a leaf signed by the
        /// issuer's key.
        /// </summary>
        private static TestCert Create(string subject, DateTime notBefore, DateTime notAfter, TestCert issuer)
        {
            var gen = new RsaKeyPairGenerator();
            gen.Init(new KeyGenerationParameters(Random, 2048));
            AsymmetricCipherKeyPair key = gen.GenerateKeyPair();

            var certGen = new X509V3CertificateGenerator();
            // A random probable-prime serial, so certificates from the same issuer differ in
            // serial.
            certGen.SetSerialNumber(BigInteger.ProbablePrime(64, Random));
            certGen.SetSubjectDN(new X509Name(subject));
            certGen.SetIssuerDN(issuer == null ? new X509Name(subject) : issuer.BcCertificate.SubjectDN);
            certGen.SetNotBefore(notBefore);
            certGen.SetNotAfter(notAfter);
            certGen.SetPublicKey(key.Public);
            // Critical. It marks only the root as a CA.
            certGen.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(issuer == null));
            // The root may sign certificates and CRLs. Leaves are limited to signing and
            // non-repudiation.
            certGen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(issuer == null
                ? KeyUsage.KeyCertSign | KeyUsage.CrlSign
                : KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
            // With no issuer, the new key signs its own certificate, wrapped in a temporary
            // TestCert.
            var signer = new Asn1SignatureFactory("SHA256WITHRSA", (issuer ?? new TestCert { Key = key }).Key.Private, Random);
            Org.BouncyCastle.X509.X509Certificate bc = certGen.Generate(signer);

            var store = new Pkcs12StoreBuilder().Build();
            // Leaf first, then the issuer, so the pfx carries the chain up to the root.
            var chain = issuer == null
                ? new[] { new X509CertificateEntry(bc) }
                : new[] { new X509CertificateEntry(bc), new X509CertificateEntry(issuer.BcCertificate) };
            store.SetKeyEntry("key", new AsymmetricKeyEntry(key.Private), chain);
            byte[] pfx;
            using (var ms = new MemoryStream())
            {
                store.Save(ms, Password.ToCharArray(), Random);
                pfx = ms.ToArray();
            }
            return new TestCert
            {
                Pfx = pfx,
                Key = key,
                BcCertificate = bc,
                Certificate = new X509Certificate2(pfx, Password, X509KeyStorageFlags.Exportable),
            };
        }
    }
}
