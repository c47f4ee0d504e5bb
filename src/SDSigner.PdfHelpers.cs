using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace bridazo
{
    public partial class SDSigner
    {
        /// <summary>Draws the text across the middle of the page, diagonally and semi-transparent, in Helvetica of the given size.</summary>
        private void DrawTextWaterMark(PdfLoadedDocument ld, int pageIndex, string text, float fontSize)
        {
            PdfPageBase page = ld.Pages[pageIndex];
            PdfFont font = new PdfStandardFont(PdfFontFamily.Helvetica, fontSize);
            SizeF textSize = font.MeasureString(text);
            PdfGraphics graphics = page.Graphics;
            graphics.Save();
            graphics.SetTransparency(0.25f);
            graphics.TranslateTransform(page.Size.Width / 2, page.Size.Height / 2);
            graphics.RotateTransform(-45);
            graphics.DrawString(text, font, new PdfSolidBrush(Color.Gray), new PointF(-textSize.Width / 2, -textSize.Height / 2));
            graphics.Restore();
        }

        /// <summary>The same font, made smaller until the text fits the rectangle.</summary>
        private PdfFont GetResizedFont(string text, RectangleF rect, PdfFont font)
        {
            PdfFont resized = font;
            SizeF size = resized.MeasureString(text);
            while ((size.Width > rect.Width || size.Height > rect.Height) && resized.Size > 1)
            {
                resized = new PdfStandardFont((PdfStandardFont)font, resized.Size - 0.5f);
                size = resized.MeasureString(text);
            }
            return resized;
        }

        /// <summary>The document opened with the repair option and saved again; null when it cannot be read.</summary>
        private byte[] GetRepairedPdfFile(byte[] InputFile)
        {
            try
            {
                PdfLoadedDocument ld = new PdfLoadedDocument(InputFile, true);
                using (MemoryStream ms = new MemoryStream())
                {
                    ld.Save(ms);
                    ld.Close(true);
                    return ms.ToArray();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>PNG bytes of a QR code of the text.</summary>
        private byte[] GenerateBarCodeZXing(string text)
        {
            ZXing.BarcodeWriter writer = new ZXing.BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = new ZXing.Common.EncodingOptions { Width = 100, Height = 100, Margin = 1 }
            };
            using (Bitmap bitmap = writer.Write(text))
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>Signs each page that the SignOnPage mode selects in turn, each pass in append mode on the output of the one before.</summary>
        private TxnRespWithFile SignPDFExt(byte[] SourceFile, SignatureSetting signatureSetting, string SignatureFieldName, bool AppendMode, bool Certified,
                                           string AdminPasswordForSourcePDF, string AdminPasswordForOutputPDF, string UserPasswordForOutputPDF,
                                           string OutputFilePath, DocumentWatermark docWatermarkSetting)
        {
            PdfLoadedDocument ld = new PdfLoadedDocument(SourceFile, AdminPasswordForSourcePDF);
            int pageCount = ld.Pages.Count;
            ld.Close(true);

            List<int> pageNos;
            switch (signatureSetting.PositionSettings?.SignOnPage)
            {
                case SignOnPageType.CustomPageNumber:
                    string[] customPageNos = signatureSetting.PositionSettings.CustomPageNos.Split(',');
                    string invalidPageNo = customPageNos.FirstOrDefault(p => !short.TryParse(p, out _));
                    if (invalidPageNo != null)
                    {
                        return new TxnRespWithFile { IsSuccess = false, TxnOutcome = "Invalid Custom Page No. " + invalidPageNo, ErrorCode = "" };
                    }
                    pageNos = customPageNos.Select(p => Convert.ToInt32(p)).Distinct().ToList();
                    break;
                case SignOnPageType.OddPages:
                    pageNos = Enumerable.Range(1, pageCount).Where(p => p % 2 == 1).ToList();
                    break;
                case SignOnPageType.EvenPages:
                    pageNos = Enumerable.Range(1, pageCount).Where(p => p % 2 == 0).ToList();
                    break;
                default:
                    pageNos = Enumerable.Range(1, pageCount).ToList();
                    break;
            }

            TxnRespWithFile resp = null;
            byte[] file = SourceFile;
            string sourcePassword = AdminPasswordForSourcePDF;
            for (int i = 0; i < pageNos.Count; i++)
            {
                bool last = i == pageNos.Count - 1;
#pragma warning disable CS0618
                resp = SignPDF(file, pageNos[i], signatureSetting, SignatureFieldName, AppendMode, Certified && i == 0,
                               sourcePassword, AdminPasswordForOutputPDF, UserPasswordForOutputPDF,
                               last ? OutputFilePath : "", i == 0 ? docWatermarkSetting : null);
#pragma warning restore CS0618
                if (!resp.IsSuccess)
                {
                    return resp;
                }
                file = resp.SignedFile;
                if (!string.IsNullOrEmpty(AdminPasswordForOutputPDF) && !string.IsNullOrEmpty(UserPasswordForOutputPDF))
                {
                    sourcePassword = AdminPasswordForOutputPDF;
                }
            }
            return resp;
        }
    }
}
