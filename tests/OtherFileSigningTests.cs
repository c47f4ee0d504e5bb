using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Security;
using Xunit;

namespace bridazo.Tests
{
    /// <summary>SignOtherFile and SignIcegateFile with a pfx and with the USB token (the current user's store).</summary>
    [Collection("USB token store")]
    public class OtherFileSigningTests : IDisposable
    {
        /// <summary>
        /// CN of the token certificate. Tests pick it by this name as well as by thumbprint.
        /// </summary>
        private const string Signatory = "OtherFiles Token Signer";
        private static readonly byte[] Input = Encoding.UTF8.GetBytes("invoice 42: amount 1000.00 INR");
        private const string IcegateJson = "{\"headerField\":{\"senderID\":\"S1\",\"receiverID\":\"ICEGATE\",\"versionNo\":\"1.0\",\"indicator\":\"T\",\"messageID\":\"M7\",\"sequenceOrControlNumber\":5,\"date\":\"20240101\",\"time\":\"1200\",\"reportingEvent\":\"SAM\"},\"body\":[1,2,3]}";
        /// <summary>
        /// Static, so it is issued once and used by every test in the class.
        /// </summary>
        private static readonly TestCert PfxCert = TestCert.Issue("CN=OtherFiles Pfx Signer, O=BridaZo Test, C=IN", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(1));
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own store entry, released in
        /// Dispose.
        /// </summary>
        private readonly UsbTokenStore token = new UsbTokenStore("CN=" + Signatory + ", O=BridaZo Test, C=IN");

        public void Dispose() => token.Dispose();

        private static SignatureSetting Pfx() => new SignatureSetting
        {
            SignatureSource = SignatureSources.pfx,
            PfxDetails = new PfxDetail { CertificateFile = PfxCert.Pfx, CertificatePassword = TestCert.Password },
        };

        private static SignatureSetting Usb(string name = null, string thumbprint = null) => new SignatureSetting
        {
            SignatureSource = SignatureSources.USBToken,
            UsbTokenSetting = new USBToken { SignatoryName = name, CertificateThumbprint = thumbprint },
        };

        /// <summary>
        /// Verifies the signature with the certificate's public key. algorithm is a BouncyCastle
        /// signer name.
        /// </summary>
        private static void AssertSignature(TestCert cert, string algorithm, byte[] data, string b64)
        {
            var verifier = SignerUtilities.GetSigner(algorithm);
            verifier.Init(false, cert.Key.Public);
            verifier.BlockUpdate(data, 0, data.Length);
            Assert.True(verifier.VerifySignature(Convert.FromBase64String(b64)), "signature does not verify");
        }

        // The ICEGATE signature: RSA with SHA-1 over the SHA-256 of the content.
        private static void AssertIcegateSignature(TestCert cert, byte[] content, string b64)
        {
            using (var sha = SHA256.Create())
                AssertSignature(cert, "SHA1WITHRSA", sha.ComputeHash(content), b64);
        }

        /// <summary>Checks the output is the template with its tags filled: the data, its SHA-256 signature, the certificate.</summary>
        private static void AssertFilled(string template, TestCert cert, byte[] output)
        {
            // Regex.Escape also escapes '#', so "_#Data#_" becomes "_\#Data\#_", which is the form
            // replaced here. Each group stops at a quote, '<', ';' or whitespace. Those are the
            // delimiters of the json, xml and txt templates, and none occur in base64.
            string pattern = "^" + Regex.Escape(template).Replace("_\\#Data\\#_", "(?<d>[^\"<;\\s]*)")
                .Replace("_\\#SignedData\\#_", "(?<s>[^\"<;\\s]*)").Replace("_\\#Certificate\\#_", "(?<c>[^\"<;\\s]*)") + "$";
            Match m = Regex.Match(Encoding.UTF8.GetString(output), pattern);
            Assert.True(m.Success, Encoding.UTF8.GetString(output));
            Assert.Equal(Convert.ToBase64String(Input), m.Groups["d"].Value);
            Assert.Equal(Convert.ToBase64String(cert.Certificate.RawData), m.Groups["c"].Value);
            AssertSignature(cert, "SHA256WITHRSA", Input, m.Groups["s"].Value);
        }

        [Theory]
        [InlineData(TemplateTypes.json, "{\"data\":\"_#Data#_\",\"sign\":\"_#SignedData#_\",\"cert\":\"_#Certificate#_\"}")]
        [InlineData(TemplateTypes.xml, "<signed><data>_#Data#_</data><sign>_#SignedData#_</sign><cert>_#Certificate#_</cert></signed>")]
        [InlineData(TemplateTypes.txt, "data=_#Data#_;sign=_#SignedData#_;cert=_#Certificate#_")]
        public void SignOtherFile_Pfx_FillsTemplateTags(TemplateTypes type, string template)
        {
            // GetTempFileName creates the file, so signing writes over an existing file. The file
            // must then hold the same bytes as SignedFile.
            string outFile = Path.GetTempFileName();
            try
            {
                TxnRespWithFile resp = new SDSigner().SignOtherFile(Input, Pfx(), type, template, outFile);
                Assert.True(resp.IsSuccess, resp.TxnOutcome);
                AssertFilled(template, PfxCert, resp.SignedFile);
                Assert.Equal(resp.SignedFile, File.ReadAllBytes(outFile));
            }
            finally { File.Delete(outFile); }
        }

        [Fact]
        public async Task SignOtherFileAsync_UsbTokenByThumbprint_SignsWithTheStoreCertificate()
        {
            string template = "{\"data\":\"_#Data#_\",\"sign\":\"_#SignedData#_\",\"cert\":\"_#Certificate#_\"}";
            TxnRespWithFile resp = await new SDSigner().SignOtherFileAsync(Input, Usb(thumbprint: token.Cert.Certificate.Thumbprint), TemplateTypes.json, template);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            AssertFilled(template, token.Cert, resp.SignedFile);
        }

        [Fact]
        public void SignOtherFile_UsbTokenBySignatoryName_TrailerTemplateFollowsTheData()
        {
            // The trailer has no _#Data#_ tag. The expected output is the input text, a newline,
            // then the filled trailer.
            string trailer = "_#SignedData#_;_#Certificate#_";
            TxnRespWithFile resp = new SDSigner().SignOtherFile(Input, Usb(name: Signatory), TemplateTypes.txt, trailer);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            string[] parts = Encoding.UTF8.GetString(resp.SignedFile).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            // Exactly one newline: the input holds none, and none is added after the trailer.
            Assert.Equal(2, parts.Length);
            Assert.Equal(Encoding.UTF8.GetString(Input), parts[0]);
            string[] tags = parts[1].Split(';');
            AssertSignature(token.Cert, "SHA256WITHRSA", Input, tags[0]);
            Assert.Equal(Convert.ToBase64String(token.Cert.Certificate.RawData), tags[1]);
        }

        [Fact]
        public void SignIcegateFile_JsonHeaderField_Pfx_AppendsDigSign()
        {
            // The file ends in a newline, as json files usually do.
            TxnRespWithFile resp = new SDSigner().SignIcegateFile(Encoding.ASCII.GetBytes(IcegateJson + "\r\n"), Pfx(), TemplateTypes.icegatejson, ContentToSignTypes.headerField);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            JObject json = JObject.Parse(Encoding.UTF8.GetString(resp.SignedFile));
            Assert.Equal(new JArray(1, 2, 3), json["body"]);
            // signerVersion is "BridaZo.lib " followed by the library assembly's version.
            Assert.Equal("BridaZo.lib " + typeof(SDSigner).Assembly.GetName().Version, (string)json["digSign"]["signerVersion"]);
            Assert.Equal(Convert.ToBase64String(PfxCert.Certificate.RawData), (string)json["digSign"]["startCertificate"]);
            // headerField: what is signed is the header re-serialized, indented, as the library models it.
            string signed = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<ICEGATEJson>(IcegateJson), Formatting.Indented);
            AssertIcegateSignature(PfxCert, Encoding.ASCII.GetBytes(signed), (string)json["digSign"]["startSignature"]);
        }

        [Fact]
        public async Task SignIcegateFileAsync_JsonEntireFile_UsbToken_SignsTheWholeInput()
        {
            byte[] input = Encoding.ASCII.GetBytes(IcegateJson);
            // EntireFile: the signature covers the raw input bytes, with no re-serialization.
            TxnRespWithFile resp = await new SDSigner().SignIcegateFileAsync(input, Usb(thumbprint: token.Cert.Certificate.Thumbprint), TemplateTypes.icegatejson, ContentToSignTypes.EntireFile);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            JObject json = JObject.Parse(Encoding.UTF8.GetString(resp.SignedFile));
            // The original fields stay alongside the added digSign.
            Assert.Equal("S1", (string)json["headerField"]["senderID"]);
            AssertIcegateSignature(token.Cert, input, (string)json["digSign"]["startSignature"]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SignIcegateFile_TextOrXml_AppendsSignatureCertificateAndVersion(bool usb)
        {
            byte[] input = Encoding.ASCII.GetBytes("<msg><id>7</id></msg>");
            TestCert cert = usb ? token.Cert : PfxCert;
            TxnRespWithFile resp = new SDSigner().SignIcegateFile(input, usb ? Usb(name: Signatory) : Pfx(), TemplateTypes.icegateTextOrXml, ContentToSignTypes.EntireFile);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            string nl = Regex.Escape(Environment.NewLine);
            // Three lines follow the input unchanged, each after Environment.NewLine: the
            // signature, the certificate, the signer version.
            Match m = Regex.Match(Encoding.UTF8.GetString(resp.SignedFile), "^<msg><id>7</id></msg>" + nl + "<START-SIGNATURE>(?<s>.+)</START-SIGNATURE>" + nl
                + "<START-CERTIFICATE>(?<c>.+)</START-CERTIFICATE>" + nl + "<SIGNER-VERSION>BridaZo\\.lib [0-9.]+</SIGNER-VERSION>$");
            Assert.True(m.Success, Encoding.UTF8.GetString(resp.SignedFile));
            Assert.Equal(Convert.ToBase64String(cert.Certificate.RawData), m.Groups["c"].Value);
            AssertIcegateSignature(cert, input, m.Groups["s"].Value);
        }

        [Fact]
        public void DemoVersion_FourthNonPdfSigningOnOneSignerIsRefused()
        {
            // The allowance belongs to one SDSigner instance and is shared by SignOtherFile and
            // SignIcegateFile.
            var signer = new SDSigner();
            const string demo = "Maximum 3 files can be signed in Demo Version of Library.";
            // A failed signing does not use up the allowance.
            Assert.False(signer.SignOtherFile(Input, Usb(thumbprint: "00"), TemplateTypes.txt, "_#SignedData#_").IsSuccess);
            // Three successes across both methods use up the allowance. The fourth call to either
            // method is refused.
            Assert.True(signer.SignOtherFile(Input, Pfx(), TemplateTypes.txt, "_#SignedData#_").IsSuccess);
            Assert.True(signer.SignIcegateFile(Input, Pfx(), TemplateTypes.icegateTextOrXml, ContentToSignTypes.EntireFile).IsSuccess);
            Assert.True(signer.SignOtherFile(Input, Pfx(), TemplateTypes.xml, "<s>_#SignedData#_</s>").IsSuccess);
            Assert.Equal(demo, signer.SignOtherFile(Input, Pfx(), TemplateTypes.txt, "_#SignedData#_").TxnOutcome);
            Assert.Equal(demo, signer.SignIcegateFile(Input, Pfx(), TemplateTypes.icegateTextOrXml, ContentToSignTypes.EntireFile).TxnOutcome);
            // A new instance starts with its own allowance.
            Assert.True(new SDSigner().SignOtherFile(Input, Pfx(), TemplateTypes.txt, "_#SignedData#_").IsSuccess);
        }

        [Fact]
        public void ClientUsbSource_IsRefused()
        {
            // ClientUSB is refused by both methods with the same message.
            var setting = new SignatureSetting { SignatureSource = SignatureSources.ClientUSB };
            const string refused = "Signature Source ClientUSB is not supported in Library. You can use Signature Source as USBToken";
            TxnRespWithFile other = new SDSigner().SignOtherFile(Input, setting, TemplateTypes.txt, "_#SignedData#_");
            TxnRespWithFile icegate = new SDSigner().SignIcegateFile(Input, setting, TemplateTypes.icegateTextOrXml, ContentToSignTypes.EntireFile);
            Assert.False(other.IsSuccess);
            Assert.Equal(refused, other.TxnOutcome);
            Assert.False(icegate.IsSuccess);
            Assert.Equal(refused, icegate.TxnOutcome);
        }

        [Fact]
        public void UsbToken_NoMatchingValidCertificate_IsReported()
        {
            const string notFound = "Signing Certificate not selected or not found or not accessible.";
            using (var expired = new UsbTokenStore("CN=OtherFiles Expired Signer", DateTime.UtcNow.AddDays(-1)))
            {
                // An expired certificate in the store is not chosen by its thumbprint.
                Assert.Equal(notFound, new SDSigner().SignOtherFile(Input, Usb(thumbprint: expired.Cert.Certificate.Thumbprint), TemplateTypes.txt, "_#SignedData#_").TxnOutcome);
                // Selecting by name also skips the expired certificate.
                Assert.Equal(notFound, new SDSigner().SignIcegateFile(Input, Usb(name: "OtherFiles Expired Signer"), TemplateTypes.icegateTextOrXml, ContentToSignTypes.EntireFile).TxnOutcome);
            }
            // No certificate in the store carries this name.
            Assert.Equal(notFound, new SDSigner().SignOtherFile(Input, Usb(name: "Nobody In The Store"), TemplateTypes.txt, "_#SignedData#_").TxnOutcome);
        }
    }
}
