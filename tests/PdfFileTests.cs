using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using iTextSharp.text.pdf;
using Syncfusion.Pdf.Interactive;
using Xunit;

namespace bridazo.Tests
{
    public class PdfFileTests
    {
        private readonly SDSigner signer = new SDSigner();
        /// <summary>
        /// A field, so each test gets its own three-page file; some asserts compare by reference.
        /// </summary>
        private readonly byte[] threePages = TestPdf.Create("Alpha page", "Bravo page", "Charlie page");

        [Fact]
        public void InsertAndAppendBlankPages()
        {
            // Position 2 puts the blank page before the old page 2, so the blank becomes page 2.
            TxnRespWithNoOfPages inserted = signer.InsertBlankPageInPDF(threePages, 2);
            Assert.True(inserted.IsSuccess, inserted.TxnOutcome);
            Assert.Equal(4, inserted.NoOfPages);
            Assert.Equal(new[] { "Alpha page", "", "Bravo page", "Charlie page" }, TestPdf.Texts(inserted.ResponseFile));

            TxnRespWithNoOfPages appended = signer.AppendToBlankPageInPDF(threePages);
            Assert.Equal(4, appended.NoOfPages);
            Assert.Equal("", TestPdf.Texts(appended.ResponseFile)[3]);
            // The appended page is 595 pt wide, the same width as the source pages.
            Assert.Equal(595, TestPdf.Reader(appended.ResponseFile).GetPageSize(4).Width, 0);

            // Position 0 is refused, and the very input array is handed back.
            TxnRespWithNoOfPages zero = signer.InsertBlankPageInPDF(threePages, 0);
            Assert.False(zero.IsSuccess);
            Assert.Same(threePages, zero.ResponseFile);
        }

        [Fact]
        public void PageCountAndPageInfo()
        {
            Assert.Equal(3, signer.GetNoOfPagesInPDF(threePages));
            // Page numbers start at 1. Corners are in top-left coordinates: (0,0) and, after
            // rounding, (595,842).
            PDFPageInformation info = signer.GetPdfPageInfo(threePages, 2);
            Assert.Equal(595f, info.Width, 0);
            Assert.Equal(842f, info.Height, 0);
            Assert.Equal(new PointF(595, 842), new PointF((float)Math.Round(info.BottomRightPosition.X), (float)Math.Round(info.BottomRightPosition.Y)));
            Assert.Equal(new PointF(0, 0), info.TopLeftPosition);
        }

        [Fact]
        public void MergeAppendsTheSecondFilesPages_AndAFailedMergeGivesNull()
        {
            byte[] merged = signer.MergePDFFile(threePages, TestPdf.Create("Delta page", "Echo page"));
            Assert.Equal(new[] { "Alpha page", "Bravo page", "Charlie page", "Delta page", "Echo page" }, TestPdf.Texts(merged));

            // An unreadable second file yields null rather than an exception.
            Assert.Null(signer.MergePDFFile(threePages, new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void ExtractByRangeAndByText()
        {
            byte[] five = TestPdf.Create("one", "two", "three", "four", "five");
            // The range is 1-based and inclusive: 3..4 gives "three" and "four".
            Assert.Equal(new[] { "three", "four" }, TestPdf.Texts(signer.ExtractPDFPage(five, 3, 4)));

            // The text match ignores case: "BRAVO" finds "Bravo page".
            Assert.Equal(new[] { "Bravo page" }, TestPdf.Texts(signer.ExtractPDFPage(threePages, "BRAVO")));
            // No page holds the text: nothing can be saved. A failed extract gives null.
            Assert.Null(signer.ExtractPDFPage(threePages, "zulu"));
            Assert.Null(signer.ExtractPDFPage(threePages, null));
            Assert.Null(signer.ExtractPDFPage(new byte[] { 1, 2, 3 }, 1, 2));
        }

        [Fact]
        public void WatermarkDrawsTheImageCentredAtLowOpacityAndTheText()
        {
            // The watermark call takes a path, so the bytes pass through a temp file deleted right
            // after.
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, threePages);
            byte[] png = Png(160, 80);
            byte[] result = signer.GetDocumentWithWatermark(path, new DocumentWatermark { DocWatermarkImage = png, WatermarkText = "CONFIDENTIAL", WatermarkFont = 30 });
            File.Delete(path);

            string[] texts = TestPdf.Texts(result);
            Assert.All(texts, t => Assert.Contains("CONFIDENTIAL", t));
            PdfReader reader = TestPdf.Reader(result);
            string content = System.Text.Encoding.ASCII.GetString(reader.GetPageContent(1));
            // The 160x80 px image at 96 dpi is 120x60 pt, centred on the 595x842 page, drawn in
            // top-left coordinates.
            Assert.Contains("120 0 0 -60 237.5 451 cm", content);
            var gstates = reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Extgstate);
            // Some graphics state on page 1 must set the fill opacity "ca" to 0.2.
            Assert.Contains(gstates.Keys.Select(k => gstates.GetAsDict(k).GetAsNumber(new PdfName("ca"))?.FloatValue), v => v == 0.2f);
        }

        [Fact]
        public void WatermarkOnARotatedPageIsCentred()
        {
            string path = Path.GetTempFileName();
            using (var ms = new MemoryStream())
            {
                var reader = TestPdf.Reader(TestPdf.Create("Landscape"));
                // The page is turned 90 degrees through /Rotate only. Its content stays unrotated.
                reader.GetPageN(1).Put(PdfName.Rotate, new PdfNumber(90));
                new PdfStamper(reader, ms).Close();
                File.WriteAllBytes(path, ms.ToArray());
            }
            byte[] result = signer.GetDocumentWithWatermark(path, new DocumentWatermark { DocWatermarkImage = Png(160, 80) });
            File.Delete(path);

            using (var document = UglyToad.PdfPig.PdfDocument.Open(result))
            {
                var page = document.GetPage(1);
                var bounds = page.GetImages().Single().Bounds;
                // PdfPig gives the page and the image as displayed.
                Assert.Equal((page.Width / 2, page.Height / 2), (Math.Round(bounds.Centroid.X, 2), Math.Round(bounds.Centroid.Y, 2)));
            }
        }

        /// <summary>
        /// CustomPageNos is "4, 2": out of order and with a space. In CustomPageNumber mode it must
        /// still select pages 2 and 4.
        /// </summary>
        private static TextAnnotationSetting Note(AnnotationOnPageType mode, float x = 50, float y = 100, float width = 200, float height = 40) => new TextAnnotationSetting
        {
            AnnotationOnPageNo = mode, CustomPageNos = "4, 2", AnnotationText = "Checked", AuthorName = "Asha Rao", Subject = "Review",
            Rectangle_XPosition = x, Rectangle_YPosition = y, Rectangle_Width = width, Rectangle_Height = height,
        };

        private static List<PdfDictionary> Annots(byte[] pdf, int page)
        {
            PdfArray annots = TestPdf.Reader(pdf).GetPageN(page).GetAsArray(PdfName.Annots);
            // A page without /Annots counts as having none.
            return Enumerable.Range(0, annots?.Size ?? 0).Select(i => annots.GetAsDict(i)).ToList();
        }

        [Fact]
        public void AddsAFreeTextAnnotationCarryingTheSettings()
        {
            TextAnnotationSetting note = Note(AnnotationOnPageType.FirstPage);
            note.Foreground = Color.Red; note.Background = Color.Yellow; note.BorderColor = Color.Blue;
            note.BorderWidth = 2; note.Opacity = 0.5f; note.TextFontSize = 12; note.ModifiedDate = new DateTime(2024, 5, 6, 7, 8, 9);
            TxnRespWithFile resp = signer.AddTextAnnotationToPDF(threePages, new List<TextAnnotationSetting> { note });
            Assert.True(resp.IsSuccess, resp.TxnOutcome);

            PdfDictionary a = Assert.Single(Annots(resp.SignedFile, 1));
            Assert.Empty(Annots(resp.SignedFile, 2));
            Assert.Equal(PdfName.Freetext, a.GetAsName(PdfName.Subtype));
            Assert.StartsWith("SDAnnotation-", a.GetAsString(PdfName.Nm).ToUnicodeString());
            Assert.Equal(new[] { "Checked", "Asha Rao", "Review" }, new[] { PdfName.Contents, PdfName.T, new PdfName("Subj") }.Select(n => a.GetAsString(n).ToUnicodeString()));
            // Font size 12 and the red foreground as "1 0 0 rg".
            Assert.EndsWith(" 12 Tf 1 0 0 rg", a.GetAsString(PdfName.Da).ToUnicodeString());
            // /C carries the yellow background as 1 1 0.
            Assert.Equal(new[] { 1f, 1f, 0f }, a.GetAsArray(PdfName.C).ArrayList.Select(n => ((PdfNumber)n).FloatValue));
            Assert.Equal(2f, a.GetAsDict(PdfName.Bs).GetAsNumber(PdfName.W).FloatValue);
            // 4 is the Print flag and 128 the Locked flag: 132 together.
            Assert.Equal(4 | 128, a.GetAsNumber(PdfName.F).IntValue);
            Assert.Equal(0.5f, a.GetAsNumber(new PdfName("CA")).FloatValue);
            Assert.Equal(0, a.GetAsNumber(PdfName.Rotate).IntValue);
            // PDF date form D:YYYYMMDDHHmmSS from ModifiedDate.
            Assert.StartsWith("D:20240506070809", a.GetAsString(PdfName.M).ToUnicodeString());
            Assert.True(a.GetAsDict(PdfName.Ap).Get(PdfName.N).IsIndirect());
            // 50,100 (top-left) 200x40 on the 595x842 page.
            Assert.Equal(new[] { 50f, 702f, 250f, 742f }, a.GetAsArray(PdfName.Rect).ArrayList.Select(n => ((PdfNumber)n).FloatValue));
        }

        [Fact]
        public void AnnotationsWithoutSettingsHandBackTheInput()
        {
            // Null and empty lists are both refused, and the very input array is handed back.
            foreach (List<TextAnnotationSetting> settings in new[] { null, new List<TextAnnotationSetting>() })
            {
                TxnRespWithFile resp = signer.AddTextAnnotationToPDF(threePages, settings);
                Assert.False(resp.IsSuccess);
                Assert.Equal("Annotation Setting Not Provided.", resp.TxnOutcome);
                Assert.Same(threePages, resp.SignedFile);
            }
        }

        [Theory]
        [InlineData(AnnotationOnPageType.FirstPage, "10000")]
        [InlineData(AnnotationOnPageType.LastPage, "00001")]
        [InlineData(AnnotationOnPageType.AllPages, "11111")]
        [InlineData(AnnotationOnPageType.CustomPageNumber, "01010")]
        [InlineData(AnnotationOnPageType.OddPages, "10101")]
        [InlineData(AnnotationOnPageType.EvenPages, "01010")]
        [InlineData(AnnotationOnPageType.FirstAndLastPage, "10001")]
        public void EachPageModeAnnotatesItsPages(AnnotationOnPageType mode, string perPage)
        {
            // ModifiedDate is left unset (DateTime.MinValue), as a caller may leave it.
            TxnRespWithFile resp = signer.AddTextAnnotationToPDF(TestPdf.Create("one", "two", "three", "four", "five"), new List<TextAnnotationSetting> { Note(mode) });
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            List<PdfDictionary>[] pages = Enumerable.Range(1, 5).Select(p => Annots(resp.SignedFile, p)).ToArray();
            Assert.Equal(perPage, string.Concat(pages.Select(p => p.Count)));
            Assert.All(pages.SelectMany(p => p), a => Assert.Equal("Checked", a.GetAsString(PdfName.Contents).ToUnicodeString()));
            // Every box prints and is locked.
            Assert.All(pages.SelectMany(p => p), a => Assert.Equal(4 | 128, a.GetAsNumber(PdfName.F).IntValue & (4 | 128)));
        }

        [Fact]
        public void AutoRotationTurnsTallBoxesByTheirHalfOfThePage_AndOffKeepsTheAngle()
        {
            TextAnnotationSetting fixedAngle = Note(AnnotationOnPageType.FirstPage, 20, 100, 30, 200);
            fixedAngle.AutoRotate = false;
            fixedAngle.RotationAngle = PdfAnnotationRotateAngle.RotateAngle180;
            // Two 30x200 boxes, one in each half of the 595-wide page, then a 60x30 box and the
            // fixed one. Expected angles: 90, 270, 0, and 180 kept from the setting.
            var settings = new List<TextAnnotationSetting>
            {
                Note(AnnotationOnPageType.FirstPage, 20, 100, 30, 200),
                Note(AnnotationOnPageType.FirstPage, 550, 100, 30, 200),
                Note(AnnotationOnPageType.FirstPage, 500, 100, 60, 30),
                fixedAngle,
            };
            TxnRespWithFile resp = signer.AddTextAnnotationToPDF(threePages, settings);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            List<PdfDictionary> annots = Annots(resp.SignedFile, 1);
            Assert.Equal(new[] { 90, 270, 0, 180 }, annots.Select(a => a.GetAsNumber(PdfName.Rotate).IntValue));
            // Each appearance is drawn in its box turned by its angle (the tall boxes' text runs
            // along their 200-point side), and its matrix turns it back into the box.
            var turned = new[] { (new[] { 0f, 1, -1, 0, 0, 0 }, 200f), (new[] { 0f, -1, 1, 0, 0, 0 }, 200f), (new[] { 1f, 0, 0, 1, 0, 0 }, 60f), (new[] { -1f, 0, 0, -1, 0, 0 }, 30f) };
            Assert.Equal(turned, annots.Select(a =>
            {
                var form = (PdfDictionary)PdfReader.GetPdfObject(a.GetAsDict(PdfName.Ap).Get(PdfName.N));
                var box = form.GetAsArray(PdfName.Bbox).ArrayList.Select(n => ((PdfNumber)n).FloatValue).ToArray();
                return (form.GetAsArray(PdfName.Matrix).ArrayList.Select(n => ((PdfNumber)n).FloatValue).ToArray(), box[2] - box[0]);
            }));
        }

        /// <summary>
        /// A PNG at 96 dpi, the usual kind: Mono's encoder writes no resolution, so a pHYs chunk
        /// of 3780 pixels a metre is put after the header chunk.
        /// </summary>
        private static byte[] Png(int width, int height)
        {
            byte[] png;
            using (var bitmap = new Bitmap(width, height))
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                png = ms.ToArray();
            }
            // Length 9, type "pHYs", 0x0EC4 = 3780 px/m on each axis, unit 1 (metre), then four
            // CRC bytes filled in below. 3780 * 0.0254 is about 96 dpi.
            byte[] chunk = { 0, 0, 0, 9, (byte)'p', (byte)'H', (byte)'Y', (byte)'s', 0, 0, 0x0E, 0xC4, 0, 0, 0x0E, 0xC4, 1, 0, 0, 0, 0 };
            // PNG's CRC-32 covers the chunk type and data, bytes 4..16: reflected polynomial
            // 0xEDB88320, start all ones, result inverted.
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 17; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            crc = ~crc;
            // The CRC is stored big-endian in bytes 17..20.
            for (int i = 0; i < 4; i++)
                chunk[17 + i] = (byte)(crc >> (24 - 8 * i));
            // The signature (8 bytes) and IHDR (25 bytes) come first.
            return png.Take(33).Concat(chunk).Concat(png.Skip(33)).ToArray();
        }
    }
}
