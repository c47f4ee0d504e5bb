using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace bridazo.Tests
{
    /// <summary>Makes small PDFs with known text, and reads PDFs back.</summary>
    public static class TestPdf
    {
        /// <summary>An A4 PDF with one page for each text, the text written near the top.</summary>
        public static byte[] Create(params string[] pageTexts)
        {
            using (var ms = new MemoryStream())
            {
                var document = new Document(PageSize.A4);
                PdfWriter.GetInstance(document, ms);
                document.Open();
                for (int i = 0; i < pageTexts.Length; i++)
                {
                    if (i > 0) document.NewPage();
                    document.Add(new Paragraph(pageTexts[i]));
                }
                document.Close();
                return ms.ToArray();
            }
        }

        public static string[] Texts(byte[] pdf, string password = null)
        {
            var options = new UglyToad.PdfPig.ParsingOptions { Password = password };
            using (var document = UglyToad.PdfPig.PdfDocument.Open(pdf, options))
            {
                return document.GetPages().Select(p => p.Text).ToArray();
            }
        }

        public static PdfReader Reader(byte[] pdf) => new PdfReader(pdf);
    }
}
