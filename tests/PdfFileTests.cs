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
        private readonly byte[] threePages = TestPdf.Create("Alpha page", "Bravo page", "Charlie page");

        [Fact]
        public void InsertAndAppendBlankPages()
        {
            TxnRespWithNoOfPages inserted = signer.InsertBlankPageInPDF(threePages, 2);
            Assert.True(inserted.IsSuccess, inserted.TxnOutcome);
            Assert.Equal(4, inserted.NoOfPages);
            Assert.Equal(new[] { "Alpha page", "", "Bravo page", "Charlie page" }, TestPdf.Texts(inserted.ResponseFile));

            TxnRespWithNoOfPages appended = signer.AppendToBlankPageInPDF(threePages);
            Assert.Equal(4, appended.NoOfPages);
            Assert.Equal("", TestPdf.Texts(appended.ResponseFile)[3]);
            Assert.Equal(595, TestPdf.Reader(appended.ResponseFile).GetPageSize(4).Width, 0);

            TxnRespWithNoOfPages zero = signer.InsertBlankPageInPDF(threePages, 0);
            Assert.False(zero.IsSuccess);
            Assert.Same(threePages, zero.ResponseFile);
        }

        [Fact]
        public void PageCountAndPageInfo()
        {
            Assert.Equal(3, signer.GetNoOfPagesInPDF(threePages));
            PDFPageInformation info = signer.GetPdfPageInfo(threePages, 2);
            Assert.Equal(595f, info.Width, 0);
            Assert.Equal(842f, info.Height, 0);
            Assert.Equal(new PointF(595, 842), new PointF((float)Math.Round(info.BottomRightPosition.X), (float)Math.Round(info.BottomRightPosition.Y)));
            Assert.Equal(new PointF(0, 0), info.TopLeftPosition);
        }

        [Fact]
        public void MergeAppendsTheSecondFilesPages_AndAFailedMergeHandsBackTheFirst()
        {
            byte[] merged = signer.MergePDFFile(threePages, TestPdf.Create("Delta page", "Echo page"));
            Assert.Equal(new[] { "Alpha page", "Bravo page", "Charlie page", "Delta page", "Echo page" }, TestPdf.Texts(merged));

            Assert.Same(threePages, signer.MergePDFFile(threePages, new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void ExtractByRangeAndByText()
        {
            byte[] five = TestPdf.Create("one", "two", "three", "four", "five");
            Assert.Equal(new[] { "three", "four" }, TestPdf.Texts(signer.ExtractPDFPage(five, 3, 4)));

            Assert.Equal(new[] { "Bravo page" }, TestPdf.Texts(signer.ExtractPDFPage(threePages, "BRAVO")));
            // No page holds the text: nothing can be saved, so the input comes back.
            Assert.Same(threePages, signer.ExtractPDFPage(threePages, "zulu"));
        }

        [Fact]
        public void WatermarkDrawsTheImageCentredAtLowOpacityAndTheText()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, threePages);
            byte[] png = Png(40, 20);
            byte[] result = signer.GetDocumentWithWatermark(path, new DocumentWatermark { DocWatermarkImage = png, WatermarkText = "CONFIDENTIAL", WatermarkFont = 30 });
            File.Delete(path);

            string[] texts = TestPdf.Texts(result);
            Assert.All(texts, t => Assert.Contains("CONFIDENTIAL", t));
            PdfReader reader = TestPdf.Reader(result);
            string content = System.Text.Encoding.ASCII.GetString(reader.GetPageContent(1));
            // A 40x20 image centred on the 595x842 page, drawn in top-left coordinates.
            Assert.Contains("40 0 0 -20 277.5 431 cm", content);
            var gstates = reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Extgstate);
            Assert.Contains(gstates.Keys.Select(k => gstates.GetAsDict(k).GetAsNumber(new PdfName("ca"))?.FloatValue), v => v == 0.2f);
        }

        private static byte[] Png(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
