using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace bridazo.Tests
{
    public class PdfSigningTests
    {
        private static readonly TestCert Signer = TestCert.Issue("CN=Asha Rao, O=Rao Traders, ST=Goa, C=IN", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(1));
        private readonly SDSigner signer = new SDSigner();
        private readonly byte[] fourPages = TestPdf.Create("Invoice one", "Invoice two Approved by", "Invoice three", "Invoice four");

        internal static SignatureSetting Pfx(SignOnPageType mode, SignaturePositionType position = SignaturePositionType.BottomRight) => new SignatureSetting
        {
            SignatureSource = SignatureSources.pfx,
            PfxDetails = new PfxDetail { CertificateFile = Signer.Pfx, CertificatePassword = TestCert.Password },
            PositionSettings = new PositionSetting { SignOnPage = mode, SignaturePosition = position },
            TextAppearenceSettings = new TextAppearenceSetting(),
        };

        private List<SignatureDetails> Details(byte[] pdf, string password = "") => signer.GetSignatureDetailsFromPdfDocument(pdf, password);

        [Fact]
        public void SignsTheFirstPageWithAPfx_AndTheSignatureReadsBackValid()
        {
            TxnRespWithFile resp = signer.SignPDFDocument(fourPages, Pfx(SignOnPageType.FirstPage));
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            SignatureDetails sd = Assert.Single(Details(resp.SignedFile));
            Assert.Equal(1, sd.PageNo);
            Assert.Equal("Asha Rao", sd.SignedBy);
            Assert.True(sd.SignatureValidationInfo.IsSignatureValid, string.Join("; ", sd.SignatureValidationInfo.SignatureValidationErrors?.Select(e => e.Message) ?? new string[0]));
            Assert.Equal(SignatureStatusType.Valid, sd.SignatureValidationInfo.SignatureStatus);
        }
    }
}
