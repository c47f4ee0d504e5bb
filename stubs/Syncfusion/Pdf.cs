// Replacement of the Syncfusion Essential PDF members that BridaZo.lib calls (Syncfusion is not
// served here). Only those members exist. The PDF work is handed to iTextSharp.LGPLv2.Core
// (loading, page edits, drawing, annotations, encryption, signing, verifying) and the text work to
// PdfPig (text extraction and search). Coordinates are Syncfusion's: points, origin at the page's
// top-left corner. Changes made through the object model are applied when the document is saved;
// a document that already holds a signature is saved as an incremental update. Each signature is
// its own field (a name already in use gets a numeric suffix), and each is applied in its own
// incremental pass. iText 4 has no AES-256, so a 256-bit AES request is written as AES-128.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;
using it = iTextSharp.text.pdf;
using itext = iTextSharp.text;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>The replacement needs no licence; the key is ignored.</summary>
        public static void RegisterLicense(string licenseKey) { }
    }
}

namespace Syncfusion.Pdf
{
    public enum PdfPageRotateAngle { RotateAngle0 = 0, RotateAngle90 = 1, RotateAngle180 = 2, RotateAngle270 = 3 }

    public abstract class PdfPageBase
    {
        // Where the page comes from: a page of a loaded file, or a blank page of BlankSize.
        internal byte[] SourceBytes;
        internal byte[] SourcePassword;
        internal int SourcePageNumber;
        internal SizeF BlankSize;
        internal int SourceRotation;
        internal SizeF SourceSize;
        private PdfGraphics graphics;
        private PdfLoadedAnnotationCollection annotations;

        public SizeF Size => SourceBytes == null ? BlankSize : SourceSize;

        public PdfPageRotateAngle Rotation => (PdfPageRotateAngle)((SourceRotation / 90) % 4);

        public PdfGraphics Graphics => graphics ?? (graphics = new PdfGraphics());

        public PdfLoadedAnnotationCollection Annotations => annotations ?? (annotations = new PdfLoadedAnnotationCollection());

        internal bool HasChanges => (graphics != null && graphics.HasOperations) || (annotations != null && annotations.Items.Count > 0);

        internal void Stamp(it.PdfStamper stamper, int pageNumber)
        {
            itext.Rectangle box = stamper.Reader.GetPageSize(pageNumber);
            if (graphics != null && graphics.HasOperations)
            {
                graphics.Replay(stamper.GetOverContent(pageNumber), box.Left, box.Top);
            }
            if (annotations != null)
            {
                foreach (PdfAnnotation annotation in annotations.Items)
                {
                    stamper.AddAnnotation(annotation.Create(stamper.Writer, box), pageNumber);
                }
            }
        }

        public string ExtractText()
        {
            if (SourceBytes == null)
            {
                return "";
            }
            using (var document = UglyToad.PdfPig.PdfDocument.Open(SourceBytes, PdfLoadedDocument.PigOptions(SourcePassword)))
            {
                return document.GetPage(SourcePageNumber).Text;
            }
        }
    }

    public class PdfLoadedPage : PdfPageBase { }

    public class PdfLoadedPageCollection : IEnumerable
    {
        internal readonly List<PdfPageBase> Items = new List<PdfPageBase>();
        internal bool StructureChanged;

        public int Count => Items.Count;

        public PdfPageBase this[int index] => Items[index];

        /// <summary>Inserts a blank page of the size of the page it displaces (or of the last page).</summary>
        public PdfPageBase Insert(int index)
        {
            PdfPageBase model = Items.Count == 0 ? null : Items[Math.Min(index, Items.Count - 1)];
            var page = new PdfLoadedPage { BlankSize = model?.Size ?? new SizeF(595, 842) };
            Items.Insert(index, page);
            StructureChanged = true;
            return page;
        }

        public PdfPageBase Add() => Insert(Items.Count);

        public void RemoveAt(int index)
        {
            Items.RemoveAt(index);
            StructureChanged = true;
        }

        public void Remove(PdfPageBase page)
        {
            StructureChanged |= Items.Remove(page);
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class PdfLoadedAnnotationCollection
    {
        internal readonly List<PdfAnnotation> Items = new List<PdfAnnotation>();

        public int Add(PdfAnnotation annotation)
        {
            Items.Add(annotation);
            return Items.Count - 1;
        }
    }
}

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedDocument
    {
        private byte[] bytes;
        private byte[] password;
        private readonly PdfLoadedPageCollection pages = new PdfLoadedPageCollection();
        private PdfLoadedForm form;
        private readonly PdfSecurity security = new PdfSecurity();
        internal readonly List<PdfSignature> NewSignatures = new List<PdfSignature>();

        public PdfLoadedDocument(byte[] file) : this(file, "", false) { }

        public PdfLoadedDocument(byte[] file, string password) : this(file, password, false) { }

        public PdfLoadedDocument(byte[] file, bool openAndRepair) : this(file, "", openAndRepair) { }

        /// <summary>Loads the file; a damaged cross-reference table is rebuilt as it is read, and with openAndRepair the whole file is rewritten at once.</summary>
        public PdfLoadedDocument(byte[] file, string password, bool openAndRepair)
        {
            this.password = string.IsNullOrEmpty(password) ? null : System.Text.Encoding.UTF8.GetBytes(password);
            it.PdfReader reader = OpenReader(file, this.password);
            if (openAndRepair)
            {
                using (var ms = new MemoryStream())
                {
                    var stamper = new it.PdfStamper(reader, ms);
                    stamper.Close();
                    file = ms.ToArray();
                }
                reader = OpenReader(file, this.password);
            }
            bytes = file;
            bool encrypted = reader.IsEncrypted();
            if (encrypted)
            {
                // The document keeps its security when it is saved: its passwords (the user
                // password recovered with the owner password), permissions and algorithm.
                int mode = reader.GetCryptoMode() & 7;
                security.OwnerPassword = password;
                security.UserPassword = reader.IsOpenedWithFullPermissions ? System.Text.Encoding.UTF8.GetString(reader.ComputeUserPassword()) : password;
                security.Permissions = (PdfPermissionsFlags)reader.Permissions;
                security.Algorithm = mode == it.PdfWriter.ENCRYPTION_AES_128 ? PdfEncryptionAlgorithm.AES : PdfEncryptionAlgorithm.RC4;
                security.KeySize = mode == it.PdfWriter.STANDARD_ENCRYPTION_40 ? PdfEncryptionKeySize.Key40Bit : PdfEncryptionKeySize.Key128Bit;
            }
            for (int i = 1; i <= reader.NumberOfPages; i++)
            {
                itext.Rectangle size = reader.GetPageSize(i);
                pages.Items.Add(new PdfLoadedPage
                {
                    SourceBytes = file,
                    SourcePassword = this.password,
                    SourcePageNumber = i,
                    SourceRotation = reader.GetPageRotation(i),
                    SourceSize = new SizeF(size.Width, size.Height),
                });
            }
            it.AcroFields fields = reader.AcroFields;
            if (reader.Catalog.Get(it.PdfName.Acroform) != null || fields.Fields.Count > 0)
            {
                form = new PdfLoadedForm(this, reader);
            }
            reader.Close();
            security.Changed = encrypted;
        }

        private static it.PdfReader OpenReader(byte[] file, byte[] password)
        {
            return password == null ? new it.PdfReader(file) : new it.PdfReader(file, password);
        }

        internal static UglyToad.PdfPig.ParsingOptions PigOptions(byte[] password)
        {
            return new UglyToad.PdfPig.ParsingOptions { Password = password == null ? null : System.Text.Encoding.UTF8.GetString(password) };
        }

        public PdfLoadedPageCollection Pages => pages;

        public PdfLoadedForm Form => form;

        public PdfSecurity Security => security;

        public void CreateForm()
        {
            if (form == null)
            {
                form = new PdfLoadedForm(this, null);
            }
        }

        internal int PageIndex(PdfPageBase page) => pages.Items.IndexOf(page);

        /// <summary>Finds the text on every page, ignoring case; the bounds of each match by zero-based page index.</summary>
        public bool FindText(string text, out Dictionary<int, List<RectangleF>> matchRect)
        {
            matchRect = new Dictionary<int, List<RectangleF>>();
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            string[] wanted = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            using (var document = UglyToad.PdfPig.PdfDocument.Open(bytes, PigOptions(password)))
            {
                for (int p = 0; p < pages.Count; p++)
                {
                    PdfPageBase page = pages[p];
                    if (page.SourceBytes != bytes)
                    {
                        continue;
                    }
                    var pigPage = document.GetPage(page.SourcePageNumber);
                    var words = pigPage.GetWords().ToList();
                    var found = new List<RectangleF>();
                    for (int w = 0; w + wanted.Length <= words.Count; w++)
                    {
                        bool match = true;
                        for (int k = 0; k < wanted.Length && match; k++)
                        {
                            string word = words[w + k].Text;
                            match = k == wanted.Length - 1 && wanted.Length == 1
                                ? word.IndexOf(wanted[k], StringComparison.OrdinalIgnoreCase) >= 0
                                : string.Equals(word, wanted[k], StringComparison.OrdinalIgnoreCase);
                        }
                        if (match)
                        {
                            var first = words[w].BoundingBox;
                            var last = words[w + wanted.Length - 1].BoundingBox;
                            double top = Math.Max(first.Top, last.Top);
                            double bottom = Math.Min(first.Bottom, last.Bottom);
                            found.Add(new RectangleF((float)first.Left, (float)(pigPage.Height - top), (float)(last.Right - first.Left), (float)(top - bottom)));
                        }
                    }
                    if (found.Count > 0)
                    {
                        matchRect.Add(p, found);
                    }
                }
            }
            return matchRect.Count > 0;
        }

        /// <summary>Appends the pages startIndex..endIndex (zero-based) of another document.</summary>
        public void ImportPageRange(PdfLoadedDocument document, int startIndex, int endIndex)
        {
            for (int i = startIndex; i <= endIndex; i++)
            {
                PdfPageBase source = document.pages[i];
                pages.Items.Add(new PdfLoadedPage
                {
                    SourceBytes = source.SourceBytes,
                    SourcePassword = source.SourcePassword,
                    SourcePageNumber = source.SourcePageNumber,
                    SourceRotation = source.SourceRotation,
                    SourceSize = source.SourceSize,
                    BlankSize = source.BlankSize,
                });
            }
            pages.StructureChanged = true;
        }

        public void Save(Stream stream)
        {
            byte[] current = bytes;
            if (pages.StructureChanged)
            {
                current = RebuildPages();
            }
            bool stamp = security.Changed || NewSignatures.Count > 0 || pages.Items.Any(p => p.HasChanges);
            if (stamp)
            {
                // The first pass applies the page drawing, annotations, security and the first signature.
                current = Stamp(current, NewSignatures.FirstOrDefault(), true);
                if (security.Changed && !string.IsNullOrEmpty(security.OwnerPassword))
                {
                    password = System.Text.Encoding.UTF8.GetBytes(security.OwnerPassword);
                }
                foreach (PdfSignature signature in NewSignatures.Skip(1))
                {
                    current = Stamp(current, signature, false);
                }
            }
            stream.Write(current, 0, current.Length);
        }

        private byte[] RebuildPages()
        {
            var readers = new Dictionary<byte[], it.PdfReader>();
            using (var ms = new MemoryStream())
            {
                var document = new itext.Document();
                var copy = new it.PdfCopy(document, ms);
                document.Open();
                foreach (PdfPageBase page in pages.Items)
                {
                    if (page.SourceBytes == null)
                    {
                        copy.AddPage(new itext.Rectangle(page.BlankSize.Width, page.BlankSize.Height), 0);
                        continue;
                    }
                    if (!readers.TryGetValue(page.SourceBytes, out it.PdfReader reader))
                    {
                        reader = OpenReader(page.SourceBytes, page.SourcePassword);
                        readers.Add(page.SourceBytes, reader);
                    }
                    copy.AddPage(copy.GetImportedPage(reader, page.SourcePageNumber));
                }
                document.Close();
                foreach (it.PdfReader reader in readers.Values)
                {
                    reader.Close();
                }
                byte[] rebuilt = ms.ToArray();
                // The pages now come from the rebuilt file.
                for (int i = 0; i < pages.Count; i++)
                {
                    pages[i].SourceBytes = rebuilt;
                    pages[i].SourcePassword = null;
                    pages[i].SourcePageNumber = i + 1;
                }
                password = null;
                return rebuilt;
            }
        }

        private byte[] Stamp(byte[] file, PdfSignature signature, bool firstPass)
        {
            it.PdfReader reader = OpenReader(file, password);
            bool append = reader.AcroFields.GetSignatureNames().Count > 0;
            using (var ms = new MemoryStream())
            {
                it.PdfStamper stamper = signature != null
                    ? it.PdfStamper.CreateSignature(reader, ms, '\0', null, append)
                    : new it.PdfStamper(reader, ms, '\0', append);
                // Drawing stays in the page's unrotated coordinates, as its Size does.
                stamper.RotateContents = false;
                if (firstPass)
                {
                    if (security.Changed && !append)
                    {
                        security.Apply(stamper);
                    }
                    for (int i = 0; i < pages.Count; i++)
                    {
                        pages[i].Stamp(stamper, i + 1);
                    }
                }
                if (signature != null)
                {
                    signature.Apply(stamper, reader, PageIndex(signature.Page) + 1, append);
                }
                else
                {
                    stamper.Close();
                }
                reader.Close();
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Close does nothing in this stub, so the document stays usable and can still be saved
        /// afterwards. Syncfusion's Close releases the document.
        /// </summary>
        public void Close() { }

        /// <summary>
        /// The completely flag is ignored here. The document is left untouched either way, unlike
        /// Syncfusion, which disposes it.
        /// </summary>
        public void Close(bool completely) { }
    }

    public class PdfLoadedForm
    {
        private readonly PdfLoadedFormFieldCollection fields = new PdfLoadedFormFieldCollection();

        internal PdfLoadedForm(PdfLoadedDocument document, it.PdfReader reader)
        {
            if (reader == null)
            {
                return;
            }
            it.AcroFields acroFields = reader.AcroFields;
            foreach (KeyValuePair<string, it.AcroFields.Item> pair in acroFields.Fields)
            {
                if (acroFields.GetFieldType(pair.Key) != it.AcroFields.FIELD_TYPE_SIGNATURE)
                {
                    fields.Items.Add(new PdfLoadedField(document, reader, pair.Key, pair.Value));
                    continue;
                }
                var field = new PdfLoadedSignatureField(document, reader, pair.Key, pair.Value);
                it.PdfDictionary value = acroFields.GetSignatureDictionary(pair.Key);
                if (value != null)
                {
                    field.SignedSignature = PdfSignature.Read(reader, acroFields, pair.Key, value);
                    field.Validation = PdfSignatureValidationResult.Validate(reader, acroFields, pair.Key, field.SignedSignature);
                }
                fields.Items.Add(field);
            }
        }

        public PdfLoadedFormFieldCollection Fields => fields;

        public bool FieldAutoNaming { get; set; } = true;
    }

    public class PdfLoadedFormFieldCollection : IEnumerable
    {
        internal readonly List<PdfLoadedField> Items = new List<PdfLoadedField>();

        public int Count => Items.Count;

        public PdfLoadedField this[int index] => Items[index];

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class PdfLoadedField
    {
        private readonly PdfLoadedDocument document;
        private readonly int pageIndex;

        internal PdfLoadedField(PdfLoadedDocument document, it.PdfReader reader, string name, it.AcroFields.Item item)
        {
            this.document = document;
            Name = name;
            pageIndex = item.Size > 0 ? item.GetPage(0) - 1 : -1;
            it.PdfArray rect = item.Size > 0 ? item.GetWidget(0).GetAsArray(it.PdfName.Rect) : null;
            if (rect != null && pageIndex >= 0)
            {
                var r = new itext.Rectangle(((it.PdfNumber)it.PdfReader.GetPdfObject(rect[0])).FloatValue, ((it.PdfNumber)it.PdfReader.GetPdfObject(rect[1])).FloatValue,
                                            ((it.PdfNumber)it.PdfReader.GetPdfObject(rect[2])).FloatValue, ((it.PdfNumber)it.PdfReader.GetPdfObject(rect[3])).FloatValue);
                r.Normalize();
                itext.Rectangle box = reader.GetPageSize(pageIndex + 1);
                Bounds = new RectangleF(r.Left - box.Left, box.Top - r.Top, r.Width, r.Height);
            }
        }

        public string Name { get; }

        public PdfPageBase Page => pageIndex >= 0 && pageIndex < document.Pages.Count ? document.Pages[pageIndex] : null;

        public RectangleF Bounds { get; }
    }

    public class PdfLoadedSignatureField : PdfLoadedField
    {
        internal PdfSignature SignedSignature;
        internal PdfSignatureValidationResult Validation;

        internal PdfLoadedSignatureField(PdfLoadedDocument document, it.PdfReader reader, string name, it.AcroFields.Item item)
            : base(document, reader, name, item) { }

        /// <summary>The signature the field holds; null while it is empty. Setting it fills the field on save.</summary>
        public PdfSignature Signature
        {
            get => SignedSignature;
            set => SignedSignature = value;
        }

        public PdfSignatureValidationResult ValidateSignature() => Validation;

        public PdfSignatureValidationResult ValidateSignature(X509CertificateCollection rootCertificates)
        {
            return Validation?.WithRoots(rootCertificates);
        }
    }
}

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfFontFamily { Helvetica, Courier, TimesRoman, Symbol, ZapfDingbats }

    public class PdfColor
    {
        internal readonly Color Value;

        public PdfColor(Color color)
        {
            Value = color;
        }

        internal it.PdfArray ToArray() => new it.PdfArray(new[] { Value.R / 255f, Value.G / 255f, Value.B / 255f });
    }

    public abstract class PdfBrush
    {
        internal Color Color;
    }

    public class PdfSolidBrush : PdfBrush
    {
        public PdfSolidBrush(Color color)
        {
            Color = color;
        }
    }

    public abstract class PdfFont
    {
        internal it.BaseFont BaseFont;
        internal string ResourceName;

        public float Size { get; protected set; }

        internal float LineHeight => Size * 1.15f;

        /// <summary>The width of the widest line and the height of all lines.</summary>
        public SizeF MeasureString(string text)
        {
            string[] lines = (text ?? "").Replace("\r\n", "\n").Split('\n');
            return new SizeF(lines.Max(l => BaseFont.GetWidthPoint(l, Size)), lines.Length * LineHeight);
        }

        /// <summary>The text broken into lines no wider than width (words are kept whole where they fit).</summary>
        internal List<string> Wrap(string text, float width)
        {
            var result = new List<string>();
            foreach (string paragraph in (text ?? "").Replace("\r\n", "\n").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && BaseFont.GetWidthPoint(candidate, Size) > width)
                    {
                        result.Add(line);
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                }
                result.Add(line);
            }
            return result;
        }
    }

    public class PdfStandardFont : PdfFont
    {
        private static readonly string[] Names = { it.BaseFont.HELVETICA, it.BaseFont.COURIER, it.BaseFont.TIMES_ROMAN, it.BaseFont.SYMBOL, it.BaseFont.ZAPFDINGBATS };

        public PdfStandardFont(PdfFontFamily fontFamily, float size)
        {
            BaseFont = it.BaseFont.CreateFont(Names[(int)fontFamily], it.BaseFont.CP1252, false);
            ResourceName = new[] { "Helv", "Cour", "TiRo", "Symb", "ZaDb" }[(int)fontFamily];
            Size = size;
        }

        public PdfStandardFont(PdfStandardFont prototype, float size)
        {
            BaseFont = prototype.BaseFont;
            ResourceName = prototype.ResourceName;
            Size = size;
        }
    }

    public class PdfTrueTypeFont : PdfFont
    {
        /// <summary>The installed TrueType file of the font's family, embedded as Identity-H when unicode; Helvetica when none is installed.</summary>
        public PdfTrueTypeFont(Font prototype, bool unicode)
        {
            Size = prototype.SizeInPoints;
            string family = prototype.FontFamily.Name.Replace(" ", "");
            string file = Directory.Exists("/usr/share/fonts")
                ? Directory.GetFiles("/usr/share/fonts", "*.ttf", SearchOption.AllDirectories)
                           .Where(f => Path.GetFileNameWithoutExtension(f).Equals(family, StringComparison.OrdinalIgnoreCase)).FirstOrDefault()
                : null;
            BaseFont = file == null
                ? it.BaseFont.CreateFont(it.BaseFont.HELVETICA, it.BaseFont.CP1252, false)
                : it.BaseFont.CreateFont(file, unicode ? it.BaseFont.IDENTITY_H : it.BaseFont.CP1252, true);
            ResourceName = file == null ? "Helv" : family;
        }
    }

    public abstract class PdfImage
    {
        internal itext.Image Image;

        public int Width => (int)Image.Width;

        public int Height => (int)Image.Height;

        /// <summary>The size in points at the image's resolution (72 dpi, a point a pixel, when it has none).</summary>
        public SizeF PhysicalDimension
        {
            get
            {
                float dpiX = Image.DpiX > 0 ? Image.DpiX : 72, dpiY = Image.DpiY > 0 ? Image.DpiY : 72;
                return new SizeF(Image.Width * 72f / dpiX, Image.Height * 72f / dpiY);
            }
        }
    }

    public class PdfBitmap : PdfImage
    {
        public PdfBitmap(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                Image = itext.Image.GetInstance(ms.ToArray());
            }
        }
    }

    /// <summary>Drawing in top-left coordinates, recorded and written into the page or appearance on save.</summary>
    public class PdfGraphics
    {
        private readonly List<Action<it.PdfContentByte>> operations = new List<Action<it.PdfContentByte>>();

        internal bool HasOperations => operations.Count > 0;

        internal void Replay(it.PdfContentByte cb, float left, float top)
        {
            cb.SaveState();
            cb.ConcatCtm(1, 0, 0, -1, left, top);
            foreach (var operation in operations)
            {
                operation(cb);
            }
            cb.RestoreState();
        }

        public void Save() => operations.Add(cb => cb.SaveState());

        public void Restore() => operations.Add(cb => cb.RestoreState());

        public void TranslateTransform(float offsetX, float offsetY) => operations.Add(cb => cb.ConcatCtm(1, 0, 0, 1, offsetX, offsetY));

        /// <summary>Rotates by angle degrees, clockwise as seen on the page.</summary>
        public void RotateTransform(float angle)
        {
            float cos = (float)Math.Cos(angle * Math.PI / 180), sin = (float)Math.Sin(angle * Math.PI / 180);
            operations.Add(cb => cb.ConcatCtm(cos, sin, -sin, cos, 0, 0));
        }

        public void SetTransparency(float alpha)
        {
            operations.Add(cb => cb.SetGState(new it.PdfGState { FillOpacity = alpha, StrokeOpacity = alpha }));
        }

        public void DrawImage(PdfImage image, float x, float y)
        {
            SizeF size = image.PhysicalDimension;
            operations.Add(cb => cb.AddImage(image.Image, size.Width, 0, 0, -size.Height, x, y + size.Height));
        }

        public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point)
        {
            DrawLines(s.Replace("\r\n", "\n").Split('\n').ToList(), font, brush, point.X, point.Y);
        }

        /// <summary>Draws the text wrapped into the rectangle's width, from its top.</summary>
        public void DrawString(string s, PdfFont font, PdfBrush brush, RectangleF layoutRectangle)
        {
            DrawLines(font.Wrap(s, layoutRectangle.Width), font, brush, layoutRectangle.X, layoutRectangle.Y);
        }

        private void DrawLines(List<string> lines, PdfFont font, PdfBrush brush, float x, float y)
        {
            operations.Add(cb =>
            {
                cb.BeginText();
                cb.SetFontAndSize(font.BaseFont, font.Size);
                cb.SetRgbColorFill(brush.Color.R, brush.Color.G, brush.Color.B);
                float baseline = y + font.BaseFont.GetAscentPoint("Xg", font.Size);
                foreach (string line in lines)
                {
                    cb.SetTextMatrix(1, 0, 0, -1, x, baseline);
                    cb.ShowText(line);
                    baseline += font.LineHeight;
                }
                cb.EndText();
            });
        }
    }

    public class PdfTemplate
    {
        public PdfGraphics Graphics { get; } = new PdfGraphics();
    }
}

namespace Syncfusion.Pdf.Interactive
{
    [Flags]
    public enum PdfAnnotationFlags { Default = 0, Invisible = 1, Hidden = 2, Print = 4, NoZoom = 8, NoRotate = 16, NoView = 32, ReadOnly = 64, Locked = 128, ToggleNoView = 256 }

    public enum PdfAnnotationRotateAngle { RotateAngle0 = 0, RotateAngle90 = 1, RotateAngle180 = 2, RotateAngle270 = 3 }

    public enum PdfLineEndingStyle { None, Square, Circle, Diamond, OpenArrow, ClosedArrow, Butt, ROpenArrow, RClosedArrow, Slash }

    public class PdfAnnotationBorder
    {
        internal readonly float Width;

        public PdfAnnotationBorder(float borderWidth)
        {
            Width = borderWidth;
        }
    }

    public abstract class PdfAnnotation
    {
        /// <summary>The annotation dictionary for a page whose box is given.</summary>
        internal abstract it.PdfAnnotation Create(it.PdfWriter writer, itext.Rectangle pageBox);
    }

    /// <summary>A /FreeText annotation with its appearance stream.</summary>
    public class PdfFreeTextAnnotation : PdfAnnotation
    {
        private readonly RectangleF bounds;
        private bool withAppearance;

        public PdfFreeTextAnnotation(RectangleF rectangle)
        {
            bounds = rectangle;
        }

        public string Name { get; set; }
        /// <summary>
        /// ComplexScript is stored but never read in this stub, and the text is drawn as given. In
        /// Syncfusion it turns on complex-script layout.
        /// </summary>
        public bool ComplexScript { get; set; }
        public PdfColor TextMarkupColor { get; set; }
        public PdfFont Font { get; set; }
        public PdfColor Color { get; set; }
        public PdfColor BorderColor { get; set; }
        public PdfAnnotationBorder Border { get; set; }
        public PdfLineEndingStyle LineEndingStyle { get; set; }
        public PdfAnnotationFlags AnnotationFlags { get; set; }
        public string Text { get; set; }
        public float Opacity { get; set; } = 1;
        public string Author { get; set; }
        public string Subject { get; set; }
        public PdfAnnotationRotateAngle Rotate { get; set; }
        public DateTime ModifiedDate { get; set; }
        /// <summary>
        /// Flatten is stored but never read here, so the annotation is always written as a live
        /// annotation. Syncfusion instead draws a flattened annotation into the page content when
        /// the document is saved.
        /// </summary>
        public bool Flatten { get; set; }

        public void SetAppearance(bool appearance)
        {
            withAppearance = appearance;
        }

        internal override it.PdfAnnotation Create(it.PdfWriter writer, itext.Rectangle pageBox)
        {
            var rect = new itext.Rectangle(pageBox.Left + bounds.X, pageBox.Top - bounds.Y - bounds.Height, pageBox.Left + bounds.Right, pageBox.Top - bounds.Y);
            PdfFont font = Font ?? new PdfStandardFont(PdfFontFamily.Helvetica, 10);
            Color text = TextMarkupColor?.Value ?? System.Drawing.Color.Black;
            float borderWidth = Border?.Width ?? 1;

            var annotation = new it.PdfAnnotation(writer, rect);
            annotation.Put(it.PdfName.Subtype, it.PdfName.Freetext);
            annotation.Put(it.PdfName.Contents, new it.PdfString(Text ?? "", it.PdfObject.TEXT_UNICODE));
            annotation.Put(it.PdfName.Nm, new it.PdfString(Name ?? ""));
            annotation.Put(it.PdfName.T, new it.PdfString(Author ?? "", it.PdfObject.TEXT_UNICODE));
            annotation.Put(new it.PdfName("Subj"), new it.PdfString(Subject ?? "", it.PdfObject.TEXT_UNICODE));
            annotation.Put(it.PdfName.M, new it.PdfDate(ModifiedDate));
            annotation.Put(it.PdfName.F, new it.PdfNumber((int)AnnotationFlags));
            annotation.Put(new it.PdfName("CA"), new it.PdfNumber(Opacity));
            annotation.Put(it.PdfName.Rotate, new it.PdfNumber((int)Rotate * 90));
            annotation.Put(it.PdfName.Da, new it.PdfString(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "/{0} {1} Tf {2} {3} {4} rg", font.ResourceName, font.Size, text.R / 255f, text.G / 255f, text.B / 255f)));
            if (Color != null)
            {
                annotation.Put(it.PdfName.C, Color.ToArray());
            }
            var border = new it.PdfDictionary();
            border.Put(it.PdfName.W, new it.PdfNumber(borderWidth));
            border.Put(it.PdfName.S, it.PdfName.S);
            annotation.Put(it.PdfName.Bs, border);
            annotation.Put(new it.PdfName("LE"), new it.PdfName(LineEndingStyle.ToString()));

            if (withAppearance)
            {
                // The appearance is drawn upright in a box turned by the annotation's angle, and its
                // matrix turns it back into the rectangle, so the text runs along the turned box.
                int cos = new[] { 1, 0, -1, 0 }[(int)Rotate], sin = new[] { 0, 1, 0, -1 }[(int)Rotate];
                float width = sin != 0 ? rect.Height : rect.Width, height = sin != 0 ? rect.Width : rect.Height;
                it.PdfAppearance appearance = it.PdfAppearance.CreateAppearance(writer, width, height);
                appearance.SetMatrix(cos, sin, -sin, cos, 0, 0);
                if (Opacity < 1)
                {
                    appearance.SetGState(new it.PdfGState { FillOpacity = Opacity, StrokeOpacity = Opacity });
                }
                if (Color != null)
                {
                    appearance.SetRgbColorFill(Color.Value.R, Color.Value.G, Color.Value.B);
                    appearance.Rectangle(0, 0, width, height);
                    appearance.Fill();
                }
                if (borderWidth > 0)
                {
                    Color stroke = BorderColor?.Value ?? System.Drawing.Color.Black;
                    appearance.SetRgbColorStroke(stroke.R, stroke.G, stroke.B);
                    appearance.SetLineWidth(borderWidth);
                    appearance.Rectangle(borderWidth / 2, borderWidth / 2, width - borderWidth, height - borderWidth);
                    appearance.Stroke();
                }
                appearance.BeginText();
                appearance.SetFontAndSize(font.BaseFont, font.Size);
                appearance.SetRgbColorFill(text.R, text.G, text.B);
                float baseline = height - borderWidth - font.BaseFont.GetAscentPoint("Xg", font.Size);
                foreach (string line in font.Wrap(Text ?? "", width - 2 * borderWidth - 2))
                {
                    appearance.SetTextMatrix(borderWidth + 1, baseline);
                    appearance.ShowText(line);
                    baseline -= font.LineHeight;
                }
                appearance.EndText();
                annotation.SetAppearance(it.PdfName.N, appearance);
            }
            return annotation;
        }
    }
}

namespace Syncfusion.Pdf.Security
{
    [Flags]
    public enum PdfPermissionsFlags { Default = 0, Print = 4, EditContent = 8, CopyContent = 16, EditAnnotations = 32, FillFields = 256, AccessibilityCopyContent = 512, AssembleDocument = 1024, FullQualityPrint = 2048 }

    public enum PdfEncryptionKeySize { Key40Bit = 1, Key128Bit = 2, Key256Bit = 3 }

    public enum PdfEncryptionAlgorithm { RC4, AES }

    [Flags]
    public enum PdfCertificationFlags { ForbidChanges = 1, AllowFormFill = 2, AllowComments = 4, AllowPrinting = 8 }

    public enum PdfCertificateField { Subject, Issuer }

    public enum SignatureStatus { Unknown = 0, Valid = 1, Invalid = 2 }

    public enum CryptographicStandard { CMS = 0, CADES = 1 }

    public enum OcspRevocationStatus { None = 0, Good = 1, Unknown = 2, Revoked = 3 }

    /// <summary>Passwords and permissions, applied when the document is saved.</summary>
    public class PdfSecurity
    {
        private string ownerPassword, userPassword;
        private PdfPermissionsFlags permissions = PdfPermissionsFlags.Default;
        internal bool Changed;

        public string OwnerPassword { get => ownerPassword; set { ownerPassword = value; Changed = true; } }
        public string UserPassword { get => userPassword; set { userPassword = value; Changed = true; } }
        public PdfPermissionsFlags Permissions { get => permissions; set { permissions = value; Changed = true; } }
        public PdfEncryptionKeySize KeySize { get; set; } = PdfEncryptionKeySize.Key128Bit;
        public PdfEncryptionAlgorithm Algorithm { get; set; } = PdfEncryptionAlgorithm.RC4;

        internal void Apply(it.PdfStamper stamper)
        {
            if (string.IsNullOrEmpty(ownerPassword) && string.IsNullOrEmpty(userPassword))
            {
                return;
            }
            int type = Algorithm == PdfEncryptionAlgorithm.AES ? it.PdfWriter.ENCRYPTION_AES_128
                     : KeySize == PdfEncryptionKeySize.Key40Bit ? it.PdfWriter.STANDARD_ENCRYPTION_40 : it.PdfWriter.STANDARD_ENCRYPTION_128;
            stamper.SetEncryption(System.Text.Encoding.UTF8.GetBytes(userPassword ?? ""), System.Text.Encoding.UTF8.GetBytes(ownerPassword ?? ""), (int)permissions, type);
        }
    }

    public class PdfCertificate
    {
        internal readonly Org.BouncyCastle.X509.X509Certificate Certificate;
        internal readonly Org.BouncyCastle.X509.X509Certificate[] Chain;
        internal readonly AsymmetricKeyParameter PrivateKey;

        /// <summary>The certificate, its chain and its private key from a pfx.</summary>
        public PdfCertificate(Stream pfx, string password)
        {
            var store = new Pkcs12StoreBuilder().Build();
            store.Load(pfx, (password ?? "").ToCharArray());
            string alias = store.Aliases.Cast<string>().First(a => store.IsKeyEntry(a));
            PrivateKey = store.GetKey(alias).Key;
            Chain = store.GetCertificateChain(alias).Select(c => c.Certificate).ToArray();
            Certificate = Chain[0];
        }

        /// <summary>The certificate alone; the signature then comes from a ComputeHash handler.</summary>
        public PdfCertificate(X509Certificate2 certificate) : this(DotNetUtilities.FromX509Certificate(certificate)) { }

        internal PdfCertificate(Org.BouncyCastle.X509.X509Certificate certificate)
        {
            Certificate = certificate;
            Chain = new[] { certificate };
        }

        public string SubjectName => GetValue("CN", PdfCertificateField.Subject);
        public string IssuerName => GetValue("CN", PdfCertificateField.Issuer);
        public DateTime ValidFrom => Certificate.NotBefore.ToLocalTime();
        public DateTime ValidTo => Certificate.NotAfter.ToLocalTime();

        /// <summary>The value of an attribute (CN, O, C, ...) of the subject or issuer name; "" when absent.</summary>
        public string GetValue(string key, PdfCertificateField field)
        {
            var name = field == PdfCertificateField.Subject ? Certificate.SubjectDN : Certificate.IssuerDN;
            var oid = (Org.BouncyCastle.Asn1.DerObjectIdentifier)Org.BouncyCastle.Asn1.X509.X509Name.DefaultLookup[key.ToLowerInvariant()];
            var values = oid == null ? new List<string>() : name.GetValueList(oid);
            return values.Count > 0 ? values[0] : "";
        }
    }

    public class PdfSignatureEventArgs : EventArgs
    {
        public byte[] Data { get; internal set; }
        public byte[] SignedData { get; set; }
    }

    public delegate void PdfSignatureEventHandler(object sender, PdfSignatureEventArgs ars);

    public class PdfAppearance
    {
        public PdfTemplate Normal { get; } = new PdfTemplate();
    }

    public class PdfSignature
    {
        private const int ContentsSize = 16384;
        private readonly PdfCertificate certificate;
        private readonly string fieldName;
        private readonly PdfLoadedSignatureField loadedField;
        private DateTime signedDate;
        internal readonly PdfPageBase Page;

        public PdfSignature(PdfLoadedDocument document, PdfPageBase page, PdfCertificate certificate, string signatureName)
            : this(document, page, certificate, signatureName, null) { }

        public PdfSignature(PdfLoadedDocument document, PdfPageBase page, PdfCertificate certificate, string signatureName, PdfLoadedSignatureField loadedField)
        {
            Page = page;
            this.certificate = certificate;
            this.loadedField = loadedField;
            fieldName = loadedField?.Name ?? UniqueName(document, string.IsNullOrEmpty(signatureName) ? "Signature" : signatureName);
            document.NewSignatures.Add(this);
        }

        private PdfSignature(PdfCertificate certificate, DateTime signedDate)
        {
            this.certificate = certificate;
            this.signedDate = signedDate;
        }

        private static string UniqueName(PdfLoadedDocument document, string name)
        {
            var taken = new HashSet<string>(document.NewSignatures.Select(s => s.fieldName));
            if (document.Form != null)
            {
                taken.UnionWith(document.Form.Fields.Items.Select(f => f.Name));
            }
            string unique = name;
            for (int i = 1; taken.Contains(unique); i++)
            {
                unique = name + "_" + i;
            }
            return unique;
        }

        public event PdfSignatureEventHandler ComputeHash;
        public RectangleF Bounds { get; set; }
        public PointF Location => Bounds.Location;
        public PdfAppearance Appearance { get; } = new PdfAppearance();
        public bool Certificated { get; set; }
        public PdfCertificationFlags DocumentPermissions { get; set; } = PdfCertificationFlags.ForbidChanges;
        public string Reason { get; set; }
        public string LocationInfo { get; set; }
        public string ContactInfo { get; set; }
        public bool EnableValidationAppearance { get; set; }
        public DateTime SignedDate => signedDate;
        public PdfCertificate Certificate => certificate;

        /// <summary>Signs the document being stamped: the byte range goes to the ComputeHash handler, or is signed with the certificate's key.</summary>
        internal void Apply(it.PdfStamper stamper, it.PdfReader reader, int pageNumber, bool append)
        {
            it.PdfSignatureAppearance sap = stamper.SignatureAppearance;
            signedDate = DateTime.Now;
            sap.SignDate = signedDate;
            sap.Reason = Reason;
            sap.Location = LocationInfo;
            sap.Contact = ContactInfo;
            sap.Acro6Layers = true;
            if (loadedField != null)
            {
                sap.SetVisibleSignature(fieldName);
            }
            else
            {
                itext.Rectangle box = reader.GetPageSize(pageNumber);
                sap.SetVisibleSignature(new itext.Rectangle(box.Left + Bounds.Left, box.Top - Bounds.Bottom, box.Left + Bounds.Right, box.Top - Bounds.Top), pageNumber, fieldName);
            }
            if (Certificated && !append)
            {
                sap.CertificationLevel = DocumentPermissions.HasFlag(PdfCertificationFlags.AllowComments) ? it.PdfSignatureAppearance.CERTIFIED_FORM_FILLING_AND_ANNOTATIONS
                    : DocumentPermissions.HasFlag(PdfCertificationFlags.AllowFormFill) ? it.PdfSignatureAppearance.CERTIFIED_FORM_FILLING
                    : it.PdfSignatureAppearance.CERTIFIED_NO_CHANGES_ALLOWED;
            }
            var dictionary = new it.PdfSignature(it.PdfName.AdobePpklite, it.PdfName.AdbePkcs7Detached);
            dictionary.Put(it.PdfName.M, new it.PdfDate(signedDate));
            // With no certificate (the signature comes from a ComputeHash handler) the signer is named by the PKCS#7 alone.
            if (certificate != null) dictionary.Put(it.PdfName.Name, new it.PdfString(certificate.SubjectName, it.PdfObject.TEXT_UNICODE));
            if (!string.IsNullOrEmpty(Reason)) dictionary.Put(it.PdfName.Reason, new it.PdfString(Reason, it.PdfObject.TEXT_UNICODE));
            if (!string.IsNullOrEmpty(LocationInfo)) dictionary.Put(it.PdfName.Location, new it.PdfString(LocationInfo, it.PdfObject.TEXT_UNICODE));
            if (!string.IsNullOrEmpty(ContactInfo)) dictionary.Put(it.PdfName.Contactinfo, new it.PdfString(ContactInfo, it.PdfObject.TEXT_UNICODE));
            sap.CryptoDictionary = dictionary;

            it.PdfTemplate layer = sap.GetLayer(2);
            Appearance.Normal.Graphics.Replay(layer, 0, layer.Height);

            var exclusions = new System.util.NullValueDictionary<it.PdfName, int>();
            exclusions[it.PdfName.Contents] = ContentsSize * 2 + 2;
            sap.PreClose(exclusions);

            byte[] data;
            using (var range = new MemoryStream())
            {
                // The range stream reports its end as -1, as Java streams do, so it is read by hand.
                Stream source = sap.RangeStream;
                byte[] buffer = new byte[8192];
                int n;
                while ((n = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    range.Write(buffer, 0, n);
                }
                data = range.ToArray();
            }
            var args = new PdfSignatureEventArgs { Data = data };
            if (ComputeHash != null)
            {
                ComputeHash(this, args);
            }
            else
            {
                args.SignedData = SignDetached(data);
            }
            byte[] contents = new byte[ContentsSize];
            Array.Copy(args.SignedData, contents, args.SignedData.Length);
            var update = new it.PdfDictionary();
            update.Put(it.PdfName.Contents, new it.PdfString(contents).SetHexWriting(true));
            sap.Close(update);
        }

        /// <summary>A PKCS#7 detached SHA-256 signature of the data with the certificate's private key.</summary>
        private byte[] SignDetached(byte[] data)
        {
            if (certificate.PrivateKey == null)
            {
                throw new InvalidOperationException("The certificate has no private key and no ComputeHash handler is attached.");
            }
            var generator = new CmsSignedDataGenerator();
            generator.AddSigner(certificate.PrivateKey, certificate.Certificate, CmsSignedGenerator.DigestSha256);
            generator.AddCertificates(Org.BouncyCastle.Utilities.Collections.CollectionUtilities.CreateStore(certificate.Chain));
            return generator.Generate(new CmsProcessableByteArray(data), false).GetEncoded();
        }

        internal static PdfSignature Read(it.PdfReader reader, it.AcroFields fields, string name, it.PdfDictionary value)
        {
            it.PdfPkcs7 pkcs7 = null;
            try
            {
                pkcs7 = fields.VerifySignature(name);
            }
            catch (Exception)
            {
            }
            var signature = new PdfSignature(pkcs7?.SigningCertificate == null ? null : new PdfCertificate(pkcs7.SigningCertificate),
                                             pkcs7?.SignDate.ToLocalTime() ?? DateTime.MinValue);
            signature.Reason = value.GetAsString(it.PdfName.Reason)?.ToUnicodeString() ?? "";
            signature.LocationInfo = value.GetAsString(it.PdfName.Location)?.ToUnicodeString() ?? "";
            signature.ContactInfo = value.GetAsString(it.PdfName.Contactinfo)?.ToUnicodeString() ?? "";
            signature.Certificated = IsCertification(reader, value);
            return signature;
        }

        /// <summary>Whether the catalog's /Perms /DocMDP names this signature dictionary.</summary>
        private static bool IsCertification(it.PdfReader reader, it.PdfDictionary value)
        {
            it.PdfDictionary perms = reader.Catalog.GetAsDict(it.PdfName.Perms);
            it.PdfObject docMdp = perms?.Get(it.PdfName.Docmdp);
            if (docMdp == null)
            {
                return false;
            }
            it.PdfDictionary certification = (it.PdfDictionary)it.PdfReader.GetPdfObject(docMdp);
            return certification == value || certification.GetAsString(it.PdfName.Contents)?.ToString() == value.GetAsString(it.PdfName.Contents)?.ToString();
        }
    }

    public class PdfSignatureValidationResult
    {
        private Org.BouncyCastle.X509.X509Certificate[] chain;
        private bool signedBytesVerify;

        public X509Certificate2Collection Certificates { get; internal set; }
        public bool IsCertificated { get; internal set; }
        public bool IsDocumentModified { get; internal set; }
        public bool IsSignatureValid { get; internal set; }
        public RevocationResult RevocationResult { get; internal set; }
        public string SignatureAlgorithm { get; internal set; }
        public string SignatureName { get; internal set; }
        public SignatureStatus SignatureStatus { get; internal set; }
        public CryptographicStandard CryptographicStandard { get; internal set; }
        public TimeStampInformation TimeStampInformation { get; internal set; }
        public List<PdfSignatureValidationException> SignatureValidationErrors { get; internal set; }

        /// <summary>Verifies the PKCS#7 against the signed bytes, the coverage of the document and the signer's certificate validity.</summary>
        internal static PdfSignatureValidationResult Validate(it.PdfReader reader, it.AcroFields fields, string name, PdfSignature signature)
        {
            var result = new PdfSignatureValidationResult
            {
                SignatureName = name,
                IsCertificated = signature.Certificated,
                Certificates = new X509Certificate2Collection(),
                SignatureValidationErrors = new List<PdfSignatureValidationException>(),
                CryptographicStandard = CryptographicStandard.CMS,
            };
            try
            {
                it.PdfPkcs7 pkcs7 = fields.VerifySignature(name);
                result.chain = pkcs7.Certificates;
                foreach (var certificate in pkcs7.Certificates)
                {
                    result.Certificates.Add(new X509Certificate2(certificate.GetEncoded()));
                }
                result.SignatureAlgorithm = pkcs7.GetDigestAlgorithm();
                result.signedBytesVerify = pkcs7.Verify();
                if (!result.signedBytesVerify)
                {
                    result.SignatureValidationErrors.Add(new PdfSignatureValidationException("The signature does not match the signed bytes."));
                }
                // Modified: the signed bytes changed, or revisions were added after this signature.
                result.IsDocumentModified = !result.signedBytesVerify || !fields.SignatureCoversWholeDocument(name);
                if (!pkcs7.SigningCertificate.IsValid(pkcs7.SignDate.ToUniversalTime()))
                {
                    result.SignatureValidationErrors.Add(new PdfSignatureValidationException("The signer's certificate was not valid at the signing time."));
                }
            }
            catch (Exception ex)
            {
                result.SignatureValidationErrors.Add(new PdfSignatureValidationException(ex.Message));
            }
            result.Conclude();
            return result;
        }

        private void Conclude()
        {
            IsSignatureValid = signedBytesVerify && SignatureValidationErrors.Count == 0;
            SignatureStatus = IsSignatureValid ? SignatureStatus.Valid : SignatureStatus.Invalid;
        }

        /// <summary>The same result, also requiring that the signer's chain reaches one of the roots.</summary>
        internal PdfSignatureValidationResult WithRoots(X509CertificateCollection roots)
        {
            var result = (PdfSignatureValidationResult)MemberwiseClone();
            result.SignatureValidationErrors = new List<PdfSignatureValidationException>(SignatureValidationErrors);
            var anchors = roots.Cast<System.Security.Cryptography.X509Certificates.X509Certificate>()
                               .Select(r => new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(r.GetRawCertData())).ToList();
            if (chain == null || !ReachesRoot(chain[0], anchors))
            {
                result.SignatureValidationErrors.Add(new PdfSignatureValidationException("The certificate chain does not reach a trusted root."));
            }
            result.Conclude();
            return result;
        }

        private bool ReachesRoot(Org.BouncyCastle.X509.X509Certificate certificate, List<Org.BouncyCastle.X509.X509Certificate> anchors)
        {
            for (int depth = 0; certificate != null && depth <= chain.Length; depth++)
            {
                foreach (var anchor in anchors)
                {
                    if (anchor.SubjectDN.Equivalent(certificate.IssuerDN) && Verifies(certificate, anchor))
                    {
                        return true;
                    }
                }
                certificate = chain.FirstOrDefault(c => c.SubjectDN.Equivalent(certificate.IssuerDN) && !c.Equals(certificate) && Verifies(certificate, c));
            }
            return false;
        }

        private static bool Verifies(Org.BouncyCastle.X509.X509Certificate certificate, Org.BouncyCastle.X509.X509Certificate issuer)
        {
            try
            {
                certificate.Verify(issuer.GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class RevocationResult
    {
        public bool IsRevokedCRL { get; internal set; }
        public OcspRevocationStatus OcspRevocationStatus { get; internal set; }
    }

    public class TimeStampInformation
    {
        public bool IsValid { get; internal set; }
        public DateTime Time { get; internal set; }
        public string TimeStampPolicyId { get; internal set; }
    }

    public class PdfSignatureValidationException : Exception
    {
        public PdfSignatureValidationException(string message) : base(message) { }
    }
}
