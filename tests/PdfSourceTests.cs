using System;
using System.Linq;
using Xunit;

namespace bridazo.Tests
{
    /// <summary>SignPDFDocument with the USB token and the HSM as the signature source (the API source is in ApiTests).</summary>
    [Collection("USB token store")]
    public class PdfSourceTests
    {
        /// <summary>
        /// Signs a small PDF on its first page and checks the one signature read back: valid, by the
        /// signer, on page 1. A caller keeps one setting for many files, each signed by a new
        /// SDSigner: the second file is signed with the setting's cached certificate.
        /// </summary>
        internal static void AssertSignsFirstPage(SignatureSetting setting, string signedBy)
        {
            setting.PositionSettings = new PositionSetting { SignOnPage = SignOnPageType.FirstPage, SignaturePosition = SignaturePositionType.BottomRight };
            setting.TextAppearenceSettings = new TextAppearenceSetting();
            for (int file = 0; file < 2; file++)
            {
                var sdSigner = new SDSigner();
                TxnRespWithFile resp = sdSigner.SignPDFDocument(TestPdf.Create("Invoice one", "Invoice two"), setting);
                Assert.True(resp.IsSuccess, resp.TxnOutcome);
                SignatureDetails sd = Assert.Single(sdSigner.GetSignatureDetailsFromPdfDocument(resp.SignedFile, ""));
                Assert.Equal(1, sd.PageNo);
                Assert.Equal(signedBy, sd.SignedBy);
                Assert.True(sd.SignatureValidationInfo.IsSignatureValid, string.Join("; ", sd.SignatureValidationInfo.SignatureValidationErrors?.Select(e => e.Message) ?? new string[0]));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SignPDFDocument_UsbToken_ByThumbprintOrByName(bool byThumbprint)
        {
            using (var token = new UsbTokenStore("CN=Pdf Token Signer, O=BridaZo Test, C=IN"))
            {
                AssertSignsFirstPage(new SignatureSetting
                {
                    SignatureSource = SignatureSources.USBToken,
                    UsbTokenSetting = byThumbprint ? new USBToken { CertificateThumbprint = token.Cert.Certificate.Thumbprint } : new USBToken { SignatoryName = "Pdf Token Signer" },
                }, "Pdf Token Signer");
            }
        }
    }

    [Collection("HSM")]
    public class PdfHsmSourceTests
    {
        private readonly SoftHsm hsm;

        public PdfHsmSourceTests(SoftHsm hsm)
        {
            this.hsm = hsm;
        }

        [Fact]
        public void SignPDFDocument_Hsm_SignsWithTheTokensKey()
        {
            PdfSourceTests.AssertSignsFirstPage(new SignatureSetting { SignatureSource = SignatureSources.HSM, HsmSetting = hsm.Profile("pdf") }, "HSM Signer");
        }
    }
}
