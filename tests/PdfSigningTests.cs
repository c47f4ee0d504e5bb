using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using iTextSharp.text.pdf;
using Xunit;

namespace bridazo.Tests
{
    /// <summary>
    /// Signs with SDSigner using certificates from TestCert, then reads the result back with
    /// SDSigner's own validation and with iTextSharp directly.
    /// </summary>
    public class PdfSigningTests
    {
        /// <summary>
        /// Shared by every test: valid from yesterday for a year, so the validity check passes. The
        /// CN, O, ST and C parts are the values the appearance and details assertions expect.
        /// </summary>
        private static readonly TestCert Signer = TestCert.Issue("CN=Asha Rao, O=Rao Traders, ST=Goa, C=IN", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(1));
        private readonly SDSigner signer = new SDSigner();
        /// <summary>
        /// Four pages so that the odd, even, first-and-last and custom sets all differ. Only page
        /// two holds the search text used below.
        /// </summary>
        private readonly byte[] fourPages = TestPdf.Create("Invoice one", "Invoice two Approved by", "Invoice three", "Invoice four");

        /// <summary>
        /// Builds a new setting on each call, so a test can change it freely. The certificate
        /// defaults to the shared signer.
        /// </summary>
        internal static SignatureSetting Pfx(SignOnPageType mode, SignaturePositionType position = SignaturePositionType.BottomRight, TestCert cert = null) => new SignatureSetting
        {
            SignatureSource = SignatureSources.pfx,
            PfxDetails = new PfxDetail { CertificateFile = (cert ?? Signer).Pfx, CertificatePassword = TestCert.Password },
            PositionSettings = new PositionSetting { SignOnPage = mode, SignaturePosition = position },
            TextAppearenceSettings = new TextAppearenceSetting(),
        };

        /// <summary>
        /// An empty password reads unprotected files.
        /// </summary>
        private List<SignatureDetails> Details(byte[] pdf, string password = "") => signer.GetSignatureDetailsFromPdfDocument(pdf, password);

        private static void AssertValid(SignatureDetails sd)
        {
            // A null error list still yields a message, an empty one.
            Assert.True(sd.SignatureValidationInfo.IsSignatureValid, string.Join("; ", sd.SignatureValidationInfo.SignatureValidationErrors?.Select(e => e.Message) ?? new string[0]));
            Assert.Equal(SignatureStatusType.Valid, sd.SignatureValidationInfo.SignatureStatus);
        }

        /// <summary>The decoded content of the signature appearances on a page, nested forms included.</summary>
        internal static string AppearanceText(byte[] pdf, int page)
        {
            // Only widget annotations are read, through their normal appearance (/AP /N). A page
            // without /Annots gives an empty string.
            var reader = new PdfReader(pdf);
            var text = new StringBuilder();
            foreach (PdfObject item in reader.GetPageN(page).GetAsArray(PdfName.Annots)?.ArrayList ?? new List<PdfObject>())
            {
                var widget = (PdfDictionary)PdfReader.GetPdfObject(item);
                if (PdfName.Widget.Equals(widget.GetAsName(PdfName.Subtype)))
                    Collect(PdfReader.GetPdfObject(widget.GetAsDict(PdfName.Ap)?.Get(PdfName.N)), text);
            }
            return text.ToString();
        }

        private static void Collect(PdfObject obj, StringBuilder text)
        {
            // Anything but a stream adds nothing, including a missing /N or an /N that is a
            // dictionary of states.
            if (!(obj is PrStream stream)) return;
            // Stream bytes come back decoded, so content operators and string literals can be
            // searched as text.
            text.Append(Encoding.GetEncoding(1252).GetString(PdfReader.GetStreamBytes(stream)));
            PdfDictionary xobjects = stream.GetAsDict(PdfName.Resources)?.GetAsDict(PdfName.Xobject);
            // Recurses into the form XObjects a stream uses, so text drawn in nested forms is
            // collected too.
            foreach (PdfName key in xobjects?.Keys ?? new List<PdfName>())
                Collect(PdfReader.GetPdfObject(xobjects.Get(key)), text);
        }

        [Fact]
        public void SignsTheFirstPageWithAPfx_InTheDemoVersion()
        {
            TxnRespWithFile resp = signer.SignPDFDocument(fourPages, Pfx(SignOnPageType.FirstPage));
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            SignatureDetails sd = Assert.Single(Details(resp.SignedFile));
            AssertValid(sd);
            Assert.Equal(1, sd.PageNo);
            Assert.Equal("Asha Rao", sd.SignedBy);
            Assert.Equal("IN", sd.SubjectCountry);
            // Unlicensed: the demo text as reason and location.
            Assert.Equal("bridazo Demo", sd.Reason);
            Assert.Equal("bridazo Demo", sd.LocationInfo);
            // The parentheses are the PDF string literal delimiters around the drawn line.
            Assert.Contains("(Digitally signed by Asha Rao)", AppearanceText(resp.SignedFile, 1));
        }

        [Theory]
        [InlineData(SignOnPageType.LastPage, new[] { 4 })]
        [InlineData(SignOnPageType.AllPages, new[] { 1, 2, 3, 4 })]
        [InlineData(SignOnPageType.CustomPageNumber, new[] { 2, 3 })]
        [InlineData(SignOnPageType.OddPages, new[] { 1, 3 })]
        [InlineData(SignOnPageType.EvenPages, new[] { 2, 4 })]
        [InlineData(SignOnPageType.FirstAndLastPage, new[] { 1, 4 })]
        public void EachPageModeSignsItsPages(SignOnPageType mode, int[] pages)
        {
            SignatureSetting setting = Pfx(mode);
            // Set for every mode. The cases show that only CustomPageNumber reads it.
            setting.PositionSettings.CustomPageNos = "2,3";
            TxnRespWithFile resp = signer.SignPDFDocument(fourPages, setting);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            List<SignatureDetails> details = Details(resp.SignedFile);
            // Sorted because the order of the details list is not asserted.
            Assert.Equal(pages, details.Select(d => d.PageNo).OrderBy(p => p));
            Assert.All(details, AssertValid);
            Assert.All(pages, p => Assert.Contains("Asha Rao", AppearanceText(resp.SignedFile, p)));
        }

        [Fact]
        public void FirstAndLastPage_OnAOnePageDocument_SignsItOnce()
        {
            // On one page, first and last coincide and must give one signature, not two.
            TxnRespWithFile resp = signer.SignPDFDocument(TestPdf.Create("Invoice one"), Pfx(SignOnPageType.FirstAndLastPage));
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            AssertValid(Assert.Single(Details(resp.SignedFile)));
        }

        [Fact]
        public void TheProfileStampsTheQrCodeOnTheCustomPageNumbers()
        {
            var profile = new SigningProfileInfo
            {
                BarcodeSetting = new BarcodeSettings { BarcodeText = "INV-7", BarcodeOnPage = BarcodeOnPageType.CustomPageNumber, CustomPageNos = "2,4", X = 10, Y = 10 },
                profSignatureSetting = new List<SignatureSetting> { Pfx(SignOnPageType.FirstPage) },
            };
            TxnRespWithFile resp = signer.SignPDFDocument(profile, new SigningFileInfo { InputFile = fourPages });
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            var reader = new PdfReader(resp.SignedFile);
            // One digit per page, 1 when the page content paints an XObject ("name Do"). "0101"
            // means pages 2 and 4 got the code. Page 1 is signed, but its signature is an
            // annotation, not page content.
            Assert.Equal("0101", string.Concat(Enumerable.Range(1, 4).Select(p => System.Text.RegularExpressions.Regex.IsMatch(Encoding.ASCII.GetString(reader.GetPageContent(p)), "/\\S+ Do") ? 1 : 0)));
        }

        [Fact]
        public void CustomPositionsAndSearchTextPlaceTheSignature()
        {
            SignatureSetting setting = Pfx(SignOnPageType.CustomPageWithPosition, SignaturePositionType.CustomPosition);
            setting.PositionSettings.CustomPageNoWithPositionCollection = new List<PageWithSignaturePosition>
            {
                new PageWithSignaturePosition { PageNo = 3, x = 50, y = 100, width = 150, height = 60 },
            };
            TxnRespWithFile resp = signer.SignPDFDocument(fourPages, setting);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            Assert.Equal(3, Assert.Single(Details(resp.SignedFile)).PageNo);

            foreach (var position in new[] { SignaturePositionType.AboveSearchText, SignaturePositionType.BelowSearchText })
            {
                // The search text wins over FirstPage: the signature lands on page two, where the
                // text is.
                setting = Pfx(SignOnPageType.FirstPage, position);
                setting.PositionSettings.SearchText = "Approved by";
                resp = signer.SignPDFDocument(fourPages, setting);
                Assert.True(resp.IsSuccess, resp.TxnOutcome);
                Assert.Equal(2, Assert.Single(Details(resp.SignedFile)).PageNo);
            }

            // Reuses the setting from the last loop pass. Text found on no page gives CS1007.
            setting.PositionSettings.SearchText = "Rejected";
            resp = signer.SignPDFDocument(fourPages, setting);
            Assert.False(resp.IsSuccess);
            Assert.Equal(ErrorCodes.CS1007, resp.ErrorCode);
        }

        [Fact]
        public void WithTheExternalLibrary_EachSelectedPageIsSignedInTurnUnderTheDemoWatermark()
        {
            // The library takes this path when BridaZo.LibExt.dll and itextsharp.dll stand in the working directory.
            File.WriteAllText("BridaZo.LibExt.dll", "");
            File.WriteAllText("itextsharp.dll", "");
            // A new instance, made after the files exist, rather than the field built before them.
            SDSigner external = new SDSigner();
            // A text field whose name holds "Sign" is no signature field: the page gets a new one.
            byte[] withTextField;
            using (var ms = new MemoryStream())
            {
                var stamper = new PdfStamper(new PdfReader(fourPages), ms);
                // The field name contains "Sign" and sits on page 2, one of the pages the
                // even-pages mode signs.
                stamper.AddAnnotation(new TextField(stamper.Writer, new iTextSharp.text.Rectangle(100, 700, 300, 720), "SignerName").GetTextField(), 2);
                stamper.Close();
                withTextField = ms.ToArray();
            }
            string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            TxnRespWithFile resp = external.SignPDFDocument(withTextField, Pfx(SignOnPageType.EvenPages), OutputFilePath: output);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            // The returned bytes and the written file must match.
            Assert.Equal(resp.SignedFile, File.ReadAllBytes(output));
            File.Delete(output);
            List<SignatureDetails> details = Details(resp.SignedFile);
            Assert.Equal(new[] { 2, 4 }, details.Select(d => d.PageNo).OrderBy(p => p));
            Assert.All(details, AssertValid);
            // Texts is zero-based, so index 1 is page 2, a signed page.
            Assert.Contains("bridazo Demo", TestPdf.Texts(resp.SignedFile)[1]);
            File.Delete("BridaZo.LibExt.dll");
            File.Delete("itextsharp.dll");
        }

        [Fact]
        public void TheAppearanceCarriesTheChosenLinesAndImages()
        {
            SignatureSetting setting = Pfx(SignOnPageType.FirstPage);
            TextAppearenceSetting text = setting.TextAppearenceSettings;
            text.ShowOrganizationAsPerCertificate = true;
            text.OrganizationPrefix = "Org: ";
            text.ShowStateAsPerCertificate = true;
            text.StatePrefix = "State: ";
            text.ShowCountry = true;
            text.CountryPrefix = "Country: ";
            text.ShowContact = true;
            text.Contact = "asha@example.in";
            text.ShowDesignation = true;
            text.Designation = "Director";
            // The CN is asserted below as its own literal, which holds only with it on its own
            // line.
            text.SignTextCNOnNewLine = true;
            setting.ImageSettings = new ImageSetting { CustomImage = Png(30, 30), CustomImagePosition = ImagePositionType.TopLeft, ImageAsSignatureWatermark = true };
            setting.SignPageImageSettings = new SignaturePageImageSetting { SignaturePageImage = Png(20, 20), AlignImageToLeftOfSignatureRectangle = true };
            TxnRespWithFile resp = signer.SignPDFDocument(fourPages, setting);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            AssertValid(Assert.Single(Details(resp.SignedFile)));
            string appearance = AppearanceText(resp.SignedFile, 1);
            // Director and the demo text are matched without parentheses, so they may share a
            // literal with other text.
            foreach (string line in new[] { "(Asha Rao)", "(Org: Rao Traders)", "(State: Goa)", "(Country: IN)", "Director", "bridazo Demo" })
                Assert.Contains(line, appearance);
            // The custom image is painted inside the appearance as an XObject.
            Assert.Contains("Do", appearance);
            // The page image is drawn on the page itself, left of the signature box.
            Assert.Contains("20 0 0 -20", Encoding.ASCII.GetString(new PdfReader(resp.SignedFile).GetPageContent(1)));

            // Every image position must still draw the 30 by 30 image when the text is switched
            // off.
            foreach (ImagePositionType position in Enum.GetValues(typeof(ImagePositionType)))
            {
                setting = Pfx(SignOnPageType.FirstPage);
                setting.DoNotDisplaySignatureText = true;
                setting.ImageSettings = new ImageSetting { CustomImage = Png(30, 30), CustomImagePosition = position };
                resp = signer.SignPDFDocument(fourPages, setting);
                Assert.True(resp.IsSuccess, position + ": " + resp.TxnOutcome);
                appearance = AppearanceText(resp.SignedFile, 1);
                Assert.DoesNotContain("Digitally signed", appearance);
                Assert.Contains("30 0 0 -30", appearance);
            }
        }

        [Fact]
        public void SigningIntoAnExistingEmptyField()
        {
            byte[] withField;
            using (var ms = new MemoryStream())
            {
                var stamper = new PdfStamper(new PdfReader(fourPages), ms);
                // The field is on page 3, a page the FirstPage mode would not pick.
                stamper.AddSignature("ApproverSign", 3, 100, 100, 300, 160);
                stamper.Close();
                withField = ms.ToArray();
            }
            SignatureSetting setting = Pfx(SignOnPageType.FirstPage);
            // Lower case still matches, and the details report the document's own spelling. The
            // field's page wins over FirstPage.
            setting.SignInExistingSignatureFieldName = "approversign";
            TxnRespWithFile resp = signer.SignPDFDocument(withField, setting);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            SignatureDetails sd = Assert.Single(Details(resp.SignedFile));
            Assert.Equal(3, sd.PageNo);
            Assert.Equal("ApproverSign", sd.SignatureFieldName);
            AssertValid(sd);

            setting.SignInExistingSignatureFieldName = "Missing";
            resp = signer.SignPDFDocument(withField, setting);
            Assert.Equal("Signature Field Missing not found in provided document", resp.TxnOutcome);
        }

        [Fact]
        public void RefusedBeforeSigning()
        {
            // Three bytes are not a PDF and fail with CS1001.
            TxnRespWithFile resp = signer.SignPDFDocument(new byte[] { 1, 2, 3 }, Pfx(SignOnPageType.FirstPage));
            Assert.Equal(ErrorCodes.CS1001, resp.ErrorCode);

            // Expired yesterday, so it is refused before any signing.
            TestCert expired = TestCert.Issue("CN=Old Signer", DateTime.UtcNow.AddYears(-2), DateTime.UtcNow.AddDays(-1));
            resp = signer.SignPDFDocument(fourPages, Pfx(SignOnPageType.FirstPage, cert: expired));
            Assert.False(resp.IsSuccess);
            Assert.Contains("Certificate Validity Expired", resp.TxnOutcome);

            resp = signer.SignPDFDocument(fourPages, Pfx(SignOnPageType.CustomPageNumber));
            Assert.Equal("Signature requested on Custom Page No. but Custom Page No. not given.", resp.TxnOutcome);
            SignatureSetting custom = Pfx(SignOnPageType.CustomPageNumber);
            // The first bad entry is named in the message.
            custom.PositionSettings.CustomPageNos = "2,x";
            Assert.Equal("Invalid Custom Page No. x", signer.SignPDFDocument(fourPages, custom).TxnOutcome);
            // A repeated page is signed once.
            custom.PositionSettings.CustomPageNos = "3,3";
            resp = signer.SignPDFDocument(fourPages, custom);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            Assert.Equal(3, Assert.Single(Details(resp.SignedFile)).PageNo);

            resp = signer.SignPDFDocument(TestPdf.Create("only page"), Pfx(SignOnPageType.EvenPages));
            Assert.Equal("Signature requested on EvenPage No but document is of only one page.", resp.TxnOutcome);
        }

        [Fact]
        public void OutputPasswordsAreNeededToOpen()
        {
            // Without a password the output cannot be read. The user password reads text, and the
            // owner password is used for validation.
            TxnRespWithFile resp = signer.SignPDFDocument(fourPages, Pfx(SignOnPageType.FirstPage), AdminPasswordForOutputPDF: "owner1", UserPasswordForOutputPDF: "user1");
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            Assert.ThrowsAny<Exception>(() => TestPdf.Texts(resp.SignedFile));
            Assert.Contains("Invoice one", TestPdf.Texts(resp.SignedFile, "user1")[0]);
            AssertValid(Assert.Single(Details(resp.SignedFile, "owner1")));
        }

        [Fact]
        public void AProtectedSourceKeepsItsPasswordsAndPermissions()
        {
            byte[] source;
            using (var ms = new MemoryStream())
            {
                var stamper = new PdfStamper(new PdfReader(fourPages), ms);
                // AES-128 with printing as the only permission.
                stamper.SetEncryption(Encoding.UTF8.GetBytes("user3"), Encoding.UTF8.GetBytes("owner3"), PdfWriter.AllowPrinting, PdfWriter.ENCRYPTION_AES_128);
                stamper.Close();
                source = ms.ToArray();
            }
            // Only the source owner password is given. The output keeps the source's user
            // password, permissions and cipher.
            TxnRespWithFile resp = signer.SignPDFDocument(source, Pfx(SignOnPageType.FirstPage), AdminPasswordForSourcePDF: "owner3");
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            Assert.ThrowsAny<Exception>(() => TestPdf.Texts(resp.SignedFile));
            Assert.Contains("Invoice one", TestPdf.Texts(resp.SignedFile, "user3")[0]);
            var signed = new PdfReader(resp.SignedFile, Encoding.UTF8.GetBytes("owner3"));
            Assert.Equal(new PdfReader(source, Encoding.UTF8.GetBytes("owner3")).Permissions, signed.Permissions);
            // The mask keeps the encryption-type bits of the crypto mode and drops flags such as
            // unencrypted metadata.
            Assert.Equal(PdfWriter.ENCRYPTION_AES_128, signed.GetCryptoMode() & 7);
            AssertValid(Assert.Single(Details(resp.SignedFile, "owner3")));
        }

        [Fact]
        public void ValidationDetectsChangesAndChecksTheRoots()
        {
            byte[] signed = signer.SignPDFDocument(fourPages, Pfx(SignOnPageType.FirstPage)).SignedFile;
            var roots = new X509CertificateCollection { new X509Certificate(TestCert.Root.BcCertificate.GetEncoded()) };
            AssertValid(Assert.Single(signer.GetSignatureDetailsFromPdfDocument(signed, "", roots)));

            // Issued by the test root but not the root, so trusting it alone anchors no chain to
            // the signer.
            var otherRoot = new X509CertificateCollection { TestCert.Issue("CN=Other CA", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1)).Certificate };
            Assert.False(Assert.Single(signer.GetSignatureDetailsFromPdfDocument(signed, "", otherRoot)).SignatureValidationInfo.IsSignatureValid);

            // A byte inside the signed range changed: a letter of the producer's name.
            byte[] tampered = (byte[])signed.Clone();
            int at = Encoding.ASCII.GetString(tampered).IndexOf("/Producer", StringComparison.Ordinal);
            // Flipping the low bit changes one byte but keeps the length and every offset, so only
            // the digest check can catch it.
            tampered[at + 12] ^= 1;
            // No roots are passed here, so the result rests on the digest check.
            SignatureDetails sd = Assert.Single(signer.GetSignatureDetailsFromPdfDocument(tampered));
            Assert.False(sd.SignatureValidationInfo.IsSignatureValid);
            Assert.Equal(SignatureStatusType.Invalid, sd.SignatureValidationInfo.SignatureStatus);

            // The older reader must still report the signer and the page.
            SignatureDetails old = Assert.Single(signer.GetSignatureDetailsFromPdfDocumentOld(signed));
            Assert.Equal("Asha Rao", old.SignedBy);
            Assert.Equal(1, old.PageNo);
        }

        [Fact]
        public async Task TheProfileSignsInTurn_CertifiesOnlyTheFirst_AndProtects()
        {
            string output = Path.GetTempFileName();
            var profile = new SigningProfileInfo
            {
                CertifyDocument = true,
                AppendMode = true,
                AlwaysRepairPdfBeforeSigning = true,
                AdminPasswordForPDFProtection = "owner2",
                DocWatermarkSetting = new DocumentWatermark { WatermarkText = "COPY", WatermarkFont = 40 },
                BarcodeSetting = new BarcodeSettings { BarcodeText = "INV-2026-0042", BarcodeOnPage = BarcodeOnPageType.AllPages, X = 10, Y = 10 },
                profSignatureSetting = new List<SignatureSetting> { Pfx(SignOnPageType.FirstPage), Pfx(SignOnPageType.LastPage) },
            };
            var file = new SigningFileInfo { InputFile = fourPages, OutPutFile = output, UserPasswordForProtection = "user2" };
            TxnRespWithFile resp = await signer.SignPDFDocumentAsync(profile, file);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            Assert.Equal(resp.SignedFile, File.ReadAllBytes(output));
            File.Delete(output);

            Assert.ThrowsAny<Exception>(() => TestPdf.Texts(resp.SignedFile));
            List<SignatureDetails> details = Details(resp.SignedFile, "owner2");
            // Names follow Sign, then the setting's 1-based index, then Page and the page: the
            // second setting signs page 4.
            Assert.Equal(new[] { "Sign1Page1", "Sign2Page4" }, details.Select(d => d.SignatureFieldName).OrderBy(n => n));
            Assert.All(details, AssertValid);
            // Only the first signature certifies the document. The second is an approval
            // signature.
            Assert.Equal(new[] { true, false }, details.OrderBy(d => d.SignatureFieldName).Select(d => d.Certificated));
            string[] texts = TestPdf.Texts(resp.SignedFile, "user2");
            // Read with the user password. Every page carries the watermark text.
            Assert.All(texts, t => Assert.Contains("COPY", t));
            // The QR code image on every page.
            var reader = new PdfReader(resp.SignedFile, Encoding.UTF8.GetBytes("owner2"));
            // The QR code image is painted on every page because of AllPages.
            for (int p = 1; p <= reader.NumberOfPages; p++)
                Assert.Contains("Do", Encoding.ASCII.GetString(reader.GetPageContent(p)));
        }

        private static byte[] Png(int width, int height)
        {
            // A blank image of the given pixel size. The size is what the drawing-matrix
            // assertions check.
            using (var bitmap = new Bitmap(width, height))
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return ms.ToArray();
            }
        }

        [Fact]
        public async Task PathAndAsyncForms_WriteTheOutputFile()
        {
            // GetTempFileName creates both files. The output is overwritten.
            string input = Path.GetTempFileName(), output = Path.GetTempFileName();
            File.WriteAllBytes(input, fourPages);
            TxnRespWithFile resp = await signer.SignPDFDocumentAsync(input, Pfx(SignOnPageType.FirstPage), OutputFilePath: output);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            Assert.Equal(resp.SignedFile, File.ReadAllBytes(output));
            AssertValid(Assert.Single(Details(File.ReadAllBytes(output))));
            // The byte-array form with no output path.
            resp = await signer.SignPDFDocumentAsync(fourPages, Pfx(SignOnPageType.LastPage));
            Assert.Equal(4, Assert.Single(Details(resp.SignedFile)).PageNo);
            File.Delete(input);
            File.Delete(output);
        }
    }
}
