using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using System;
using System.Drawing;

namespace bridazo
{
    public partial class SDSigner
    {
        /// <summary>Draws the text across the middle of the page, diagonally and semi-transparent, in Helvetica of the given size.</summary>
        private void DrawTextWaterMark(PdfLoadedDocument ld, int pageIndex, string text, float fontSize)
        {
            throw new NotImplementedException();
        }

        /// <summary>The same font, made smaller until the text fits the rectangle.</summary>
        private PdfFont GetResizedFont(string text, RectangleF rect, PdfFont font)
        {
            throw new NotImplementedException();
        }

        /// <summary>The document opened with the repair option and saved again; null when it cannot be read.</summary>
        private byte[] GetRepairedPdfFile(byte[] InputFile)
        {
            throw new NotImplementedException();
        }

        /// <summary>PNG bytes of a QR code of the text.</summary>
        private byte[] GenerateBarCodeZXing(string text)
        {
            throw new NotImplementedException();
        }

        /// <summary>Signs each page that the SignOnPage mode selects in turn, each pass in append mode on the output of the one before.</summary>
        private TxnRespWithFile SignPDFExt(byte[] SourceFile, SignatureSetting signatureSetting, string SignatureFieldName, bool AppendMode, bool Certified,
                                           string AdminPasswordForSourcePDF, string AdminPasswordForOutputPDF, string UserPasswordForOutputPDF,
                                           string OutputFilePath, DocumentWatermark docWatermarkSetting)
        {
            throw new NotImplementedException();
        }
    }
}
