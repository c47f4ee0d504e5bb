using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Xunit;

namespace bridazo.Tests
{
    /// <summary>
    /// A SoftHSM2 token of the tests' own (under their own SOFTHSM2_CONF) holding a signing key
    /// and certificate, an expired certificate with its key, and two certificates under one label;
    /// the root certificate is in HSMAPI.AllTrustCertChainPath's default folder, CertChain beside
    /// the program.
    /// </summary>
    public class SoftHsm : IDisposable
    {
        public const string LibPath = "/usr/lib/softhsm/libsofthsm2.so";
        public const string TokenLabel = "BZTEST";
        public const string Pin = "1234";
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "bz-hsm-" + Guid.NewGuid().ToString("N"));
        public readonly TestCert Signer = TestCert.Issue("CN=HSM Signer, O=BridaZo Test, C=IN", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(1));
        public readonly TestCert Expired = TestCert.Issue("CN=HSM Expired, O=BridaZo Test, C=IN", DateTime.UtcNow.AddYears(-2), DateTime.UtcNow.AddYears(-1));

        public SoftHsm()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "tokens"));
            Directory.CreateDirectory(ChainDir);
            string conf = Path.Combine(Dir, "softhsm2.conf");
            File.WriteAllText(conf, "directories.tokendir = " + Path.Combine(Dir, "tokens") + "\nobjectstore.backend = file\nlog.level = ERROR\n");
            // Set before any tool or the library starts: the child processes inherit it, and
            // SoftHSM reads it when it initialises, so the token lands in this folder and nowhere
            // shared.
            Environment.SetEnvironmentVariable("SOFTHSM2_CONF", conf);

            Run("softhsm2-util", "--init-token --free --label " + TokenLabel + " --pin " + Pin + " --so-pin 5678");
            // The key goes in as DER PKCS#8 PrivateKeyInfo, which is what pkcs11-tool takes for a
            // privkey object.
            Write("privkey", "SIGNKEY", "01", PrivateKeyInfoFactory.CreatePrivateKeyInfo(Signer.Key.Private).GetEncoded());
            Write("cert", "SIGNCERT", "01", Signer.BcCertificate.GetEncoded());
            Write("privkey", "OLDKEY", "02", PrivateKeyInfoFactory.CreatePrivateKeyInfo(Expired.Key.Private).GetEncoded());
            Write("cert", "OLDCERT", "02", Expired.BcCertificate.GetEncoded());
            // Two certificates share label DUPCERT and id 03, so a lookup by label and id finds
            // more than one; Sign_ProfileErrors relies on it.
            Write("cert", "DUPCERT", "03", Signer.BcCertificate.GetEncoded());
            Write("cert", "DUPCERT", "03", Expired.BcCertificate.GetEncoded());
            // The root in CertChain is why a detached signature carries two certificates, signer
            // then root.
            File.WriteAllBytes(Path.Combine(ChainDir, "root.cer"), TestCert.Root.BcCertificate.GetEncoded());

            // Shared static setting; Sign_LibraryPathWithNoFile changes it and must put this value
            // back.
            PkcsUtils.HsmSetting.PKCS11LibPath = LibPath;
        }

        private static string ChainDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CertChain");

        /// <summary>A profile for the signing key and certificate; ids are the bytes of the text.</summary>
        public HSMProfile Profile(string name) => new HSMProfile
        {
            ProfileName = name, TokenLabel = TokenLabel, UserPin = Pin,
            KeyLabel = "SIGNKEY", KeyID = "01", CertLabel = "SIGNCERT", CertID = "01",
        };

        private void Write(string type, string label, string id, byte[] der)
        {
            string file = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".der");
            File.WriteAllBytes(file, der);
            // The id is the hex of the text's ASCII bytes, matching how a profile's KeyID and
            // CertID are read: "01" becomes 0x30 0x31, written as "3031".
            string hexId = BitConverter.ToString(Encoding.ASCII.GetBytes(id)).Replace("-", "");
            Run("pkcs11-tool", "--module " + LibPath + " --token-label " + TokenLabel + " --login --pin " + Pin
                + " --write-object " + file + " --type " + type + " --label " + label + " --id " + hexId);
            // The DER file is only needed for the write; key material is not left in the temp
            // folder.
            File.Delete(file);
        }

        private static void Run(string exe, string args)
        {
            var psi = new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = Process.Start(psi))
            {
                // Both streams go into the exception, so a failing tool shows its own message.
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new Exception(exe + " " + args + " failed: " + output);
            }
        }

        public void Dispose()
        {
            // Sessions are closed and the library unloaded before the token files it holds open
            // are deleted.
            HSMAPI.LogOutAllSessions();
            Directory.Delete(Dir, true);
            Directory.Delete(ChainDir, true);
        }
    }

    /// <summary>
    /// One SoftHSM for every test in the collection; xUnit runs a collection's tests one at a time,
    /// which the shared library setting and cached sessions need.
    /// </summary>
    [CollectionDefinition("HSM")]
    public class HsmCollection : ICollectionFixture<SoftHsm> { }

    [Collection("HSM")]
    public class HsmTests
    {
        private readonly SoftHsm hsm;
        private static readonly byte[] Data = Encoding.UTF8.GetBytes("{\"invoice\":\"INV-42\",\"amount\":1250}");

        public HsmTests(SoftHsm hsm)
        {
            this.hsm = hsm;
        }

        /// <summary>Checks a detached PKCS#7 over content: message digest, signature over the signed attributes, signer and the certificates carried.</summary>
        private void AssertDetachedSignature(string b64, byte[] content)
        {
            // Detached: the content is supplied here, not taken from the signature.
            var cms = new CmsSignedData(new CmsProcessableByteArray(content), Convert.FromBase64String(b64));
            SignerInformation signer = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
            // Checks the message digest attribute against the content and the signature with the
            // signer's public key.
            Assert.True(signer.Verify(hsm.Signer.BcCertificate));
            // As strict verifiers (OpenSSL, pdfsig) check it: the block recovered with the public key
            // is the DER DigestInfo of the signed attributes' digest, with NULL parameters.
            var rsa = new Org.BouncyCastle.Crypto.Encodings.Pkcs1Encoding(new Org.BouncyCastle.Crypto.Engines.RsaEngine());
            rsa.Init(false, hsm.Signer.BcCertificate.GetPublicKey());
            // Verify direction: the public key recovers the block and Pkcs1Encoding strips the
            // type 1 padding.
            byte[] block = rsa.ProcessBlock(signer.GetSignature(), 0, signer.GetSignature().Length);
            var digestInfo = new Org.BouncyCastle.Asn1.X509.DigestInfo(new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(
                Org.BouncyCastle.Asn1.Nist.NistObjectIdentifiers.IdSha256, Org.BouncyCastle.Asn1.DerNull.Instance), SHA256.Create().ComputeHash(signer.GetEncodedSignedAttributes()));
            Assert.Equal(digestInfo.GetDerEncoded(), block);
            var certs = cms.GetCertificates().EnumerateMatches(null).ToList();
            // Order matters: signer first, then the root from CertChain.
            Assert.Equal(new[] { hsm.Signer.BcCertificate, TestCert.Root.BcCertificate }, certs);
        }

        private void AssertIcegateSignature(string b64, byte[] content)
        {
            // SHA1withRSA over the SHA-256 digest of the content, as the pfx signer makes it.
            var verifier = SignerUtilities.GetSigner("SHA1withRSA");
            verifier.Init(false, hsm.Signer.BcCertificate.GetPublicKey());
            // The SHA-1 signature is over the 32-byte SHA-256 digest, not over the content itself.
            byte[] digest = SHA256.Create().ComputeHash(content);
            verifier.BlockUpdate(digest, 0, digest.Length);
            Assert.True(verifier.VerifySignature(Convert.FromBase64String(b64)));
        }

        private static SignatureSetting HsmSetting(HSMProfile profile) => new SignatureSetting { SignatureSource = SignatureSources.HSM, HsmSetting = profile };

        [Fact]
        public void Sign_DefaultAlgorithm_GivesDetachedPkcs7OverTheHash()
        {
            // Sign takes a digest, not the data; "" for the algorithm gives SHA-256, as the OID
            // check below shows.
            byte[] hash = SHA256.Create().ComputeHash(Data);
            TxnResp resp = HSMAPI.Sign(hsm.Profile("sign"), hash, "7", "");
            Assert.True(resp.IsSuccess, resp.TxnOutcome);

            var cms = new CmsSignedData(Convert.FromBase64String(resp.TxnOutcome));
            // Null content means the signature is detached.
            Assert.Null(cms.SignedContent);
            SignerInformation signer = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
            Assert.Equal("2.16.840.1.101.3.4.2.1", signer.DigestAlgorithmID.Algorithm.Id);
            var md = signer.SignedAttributes[Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.Pkcs9AtMessageDigest];
            // The attribute holds the hash exactly as passed, so Sign does not hash it again.
            Assert.Equal(hash, ((Org.BouncyCastle.Asn1.Asn1OctetString)md.AttrValues[0]).GetOctets());
            // Verifies against Data because the hash passed in is SHA-256 of Data.
            AssertDetachedSignature(resp.TxnOutcome, Data);
        }

        [Fact]
        public void SignIcegate_VerifiesAgainstTheCertificate()
        {
            TxnResp resp = HSMAPI.SignIcegate(hsm.Profile("icegate"), Data, "7");
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            AssertIcegateSignature(resp.TxnOutcome, Data);
        }

        [Fact]
        public void GetProfileCert_ReturnsTheTokensCertificate()
        {
            TxnResp resp = HSMAPI.GetProfileCert(hsm.Profile("cert"));
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            Assert.Equal(hsm.Signer.BcCertificate.GetEncoded(), Convert.FromBase64String(resp.TxnOutcome));
        }

        [Fact]
        public void LogOutSession_ClosesIt_AndTheSessionIdGetsANewOne()
        {
            HSMProfile profile = hsm.Profile("logout");
            Assert.True(HSMAPI.GetProfileCert(profile).IsSuccess);
            PKCSSession ps = PkcsUtils.GetCSCProfileSession(profile, "9");
            // The same profile and session id return the cached session, not a new one.
            Assert.Same(ps, PkcsUtils.GetCSCProfileSession(profile, "9"));

            Assert.True(HSMAPI.LogOutSession(ps).IsSuccess);
            // Logging out disposes the token session, so the old object cannot be used again.
            Assert.Throws<ObjectDisposedException>(() => ps.TokenSession.GetSessionInfo());

            // Same id "9": the closed session must not be handed back, and a fresh one signs.
            TxnResp resp = HSMAPI.Sign(profile, SHA256.Create().ComputeHash(Data), "9", "SHA256");
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            AssertDetachedSignature(resp.TxnOutcome, Data);
        }

        [Fact]
        public void LogOutAllSessions_UnloadsTheLibrary_AndTheNextCallsLoadItAgain()
        {
            HSMProfile profile = hsm.Profile("logoutall");
            Assert.True(HSMAPI.Sign(profile, SHA256.Create().ComputeHash(Data), "0", "").IsSuccess);

            Assert.True(HSMAPI.LogOutAllSessions().IsSuccess);
            // The library wrapper is disposed, not just the sessions closed.
            Assert.True(PkcsUtils.IsDisposed(PkcsUtils.ProtectPKCS11));

            // Each of these calls has to load the library again by itself.
            TxnResp cert = HSMAPI.GetProfileCert(profile);
            Assert.True(cert.IsSuccess, cert.TxnOutcome);
            TxnResp resp = HSMAPI.Sign(profile, SHA256.Create().ComputeHash(Data), "0", "");
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
        }

        [Fact]
        public void SignOtherFile_WithHsm_FillsTheTemplate()
        {
            TxnRespWithFile resp = new SDSigner().SignOtherFile(Data, HsmSetting(hsm.Profile("otherfile")), TemplateTypes.txt,
                "DATA=_#Data#_\nSIGN=_#SignedData#_\nCERT=_#Certificate#_");
            Assert.True(resp.IsSuccess, resp.TxnOutcome);

            // "." stops at a newline and the pattern is anchored, so each group is exactly one
            // template line.
            Match m = Regex.Match(Encoding.UTF8.GetString(resp.SignedFile), "^DATA=(.*)\nSIGN=(.*)\nCERT=(.*)$");
            Assert.True(m.Success);
            Assert.Equal(Data, Convert.FromBase64String(m.Groups[1].Value));
            AssertDetachedSignature(m.Groups[2].Value, Data);
            Assert.Equal(hsm.Signer.BcCertificate.GetEncoded(), Convert.FromBase64String(m.Groups[3].Value));
        }

        [Fact]
        public void SignIcegateFile_WithHsm_AppendsAVerifiableSignature()
        {
            byte[] input = Encoding.ASCII.GetBytes("<ICEGATE><BE>1234</BE></ICEGATE>");
            TxnRespWithFile resp = new SDSigner().SignIcegateFile(input, HsmSetting(hsm.Profile("icegatefile")), TemplateTypes.icegateTextOrXml, ContentToSignTypes.EntireFile);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);

            string output = Encoding.ASCII.GetString(resp.SignedFile);
            Assert.StartsWith("<ICEGATE><BE>1234</BE></ICEGATE>", output);
            // ContentToSignTypes.EntireFile: the signature covers the whole input as given.
            AssertIcegateSignature(Regex.Match(output, "<START-SIGNATURE>(.*)</START-SIGNATURE>").Groups[1].Value, input);
            Assert.Equal(hsm.Signer.BcCertificate.GetEncoded(),
                Convert.FromBase64String(Regex.Match(output, "<START-CERTIFICATE>(.*)</START-CERTIFICATE>").Groups[1].Value));
        }

        [Fact]
        public void Sign_ProfileErrors_AreReportedInTheOutcome()
        {
            byte[] hash = SHA256.Create().ComputeHash(Data);
            // Each key is both the text the outcome must contain and the case's label in a
            // failure.
            var cases = new Dictionary<string, Action<HSMProfile>>
            {
                { "CKR_PIN_INCORRECT", p => p.UserPin = "0000" },
                { "Token with label NOTOKEN", p => p.TokenLabel = "NOTOKEN" },
                { "Private key with label NOKEY and id 01 was not found", p => p.KeyLabel = "NOKEY" },
                { "Certificate with label NOCERT and id 01 was not found", p => p.CertLabel = "NOCERT" },
                { "More than one certificate with label DUPCERT and id 03 was found", p => { p.CertLabel = "DUPCERT"; p.CertID = "03"; } },
            };
            foreach (var c in cases)
            {
                // A profile name of its own for each case.
                HSMProfile profile = hsm.Profile("err-" + c.Key);
                c.Value(profile);
                TxnResp resp = HSMAPI.Sign(profile, hash, "0", "");
                Assert.False(resp.IsSuccess, c.Key);
                Assert.Contains(c.Key, resp.TxnOutcome);
            }
            // A wrong PIN is refused even while the token is logged in for another session.
            Assert.True(HSMAPI.Sign(hsm.Profile("err-ok"), hash, "0", "").IsSuccess);
            HSMProfile wrongPin = hsm.Profile("err-pin");
            wrongPin.UserPin = "0000";
            Assert.Contains("CKR_PIN_INCORRECT", HSMAPI.Sign(wrongPin, hash, "1", "").TxnOutcome);
        }

        [Fact]
        public void Sign_ExpiredCertificate_IsRefused()
        {
            HSMProfile profile = hsm.Profile("expired");
            profile.KeyLabel = "OLDKEY"; profile.KeyID = "02"; profile.CertLabel = "OLDCERT"; profile.CertID = "02";

            TxnResp resp = HSMAPI.Sign(profile, SHA256.Create().ComputeHash(Data), "0", "");
            Assert.False(resp.IsSuccess);
            // Refused with this exact text before any signing, whichever path is taken.
            Assert.Equal("The certificate has expired.", resp.TxnOutcome);

            TxnRespWithFile file = new SDSigner().SignOtherFile(Data, HsmSetting(profile), TemplateTypes.txt, "SIGN=_#SignedData#_");
            Assert.False(file.IsSuccess);
            Assert.Equal("The certificate has expired.", file.TxnOutcome);
        }

        [Fact]
        public void Sign_LibraryPathWithNoFile_IsReported()
        {
            // Unloads the library so the next call loads it again from the new path.
            HSMAPI.LogOutAllSessions();
            PkcsUtils.HsmSetting.PKCS11LibPath = Path.Combine(hsm.Dir, "missing-pkcs11.so");
            try
            {
                TxnResp resp = HSMAPI.Sign(hsm.Profile("nolib"), SHA256.Create().ComputeHash(Data), "0", "");
                Assert.False(resp.IsSuccess);
                Assert.Equal("PKCS#11 library " + PkcsUtils.HsmSetting.PKCS11LibPath + " was not found", resp.TxnOutcome);
                // The library property itself throws for a path with no file.
                Assert.Throws<PKCS11LibNotFoundException>(() => PkcsUtils.ProtectPKCS11Lib);
            }
            finally
            {
                // Restored even on failure, since later tests in the collection share this
                // setting.
                PkcsUtils.HsmSetting.PKCS11LibPath = SoftHsm.LibPath;
            }
        }
    }
}
