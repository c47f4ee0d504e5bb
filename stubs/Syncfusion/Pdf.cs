// Replacement of the Syncfusion Essential PDF members that BridaZo.lib calls (Syncfusion is not
// served). Declarations only so far; the PDF work is handed to iTextSharp.LGPLv2.Core and PdfPig.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey) { }
    }
}

namespace Syncfusion.Pdf
{
    public enum PdfPageRotateAngle { RotateAngle0 = 0, RotateAngle90 = 1, RotateAngle180 = 2, RotateAngle270 = 3 }

    public abstract class PdfPageBase
    {
        public SizeF Size => throw new NotImplementedException();
        public PdfPageRotateAngle Rotation => throw new NotImplementedException();
        public PdfGraphics Graphics => throw new NotImplementedException();
        public PdfLoadedAnnotationCollection Annotations => throw new NotImplementedException();
        public string ExtractText() => throw new NotImplementedException();
    }

    public class PdfLoadedPage : PdfPageBase { }

    public class PdfLoadedPageCollection : IEnumerable
    {
        public int Count => throw new NotImplementedException();
        public PdfPageBase this[int index] => throw new NotImplementedException();
        public PdfPageBase Insert(int index) => throw new NotImplementedException();
        public PdfPageBase Add() => throw new NotImplementedException();
        public void RemoveAt(int index) => throw new NotImplementedException();
        public void Remove(PdfPageBase page) => throw new NotImplementedException();
        public IEnumerator GetEnumerator() => throw new NotImplementedException();
    }

    public class PdfLoadedAnnotationCollection
    {
        public int Add(PdfAnnotation annotation) => throw new NotImplementedException();
    }
}

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedDocument
    {
        public PdfLoadedDocument(byte[] file) => throw new NotImplementedException();
        public PdfLoadedDocument(byte[] file, string password) => throw new NotImplementedException();
        public PdfLoadedDocument(byte[] file, bool openAndRepair) => throw new NotImplementedException();
        public PdfLoadedDocument(byte[] file, string password, bool openAndRepair) => throw new NotImplementedException();
        public PdfLoadedPageCollection Pages => throw new NotImplementedException();
        public PdfLoadedForm Form => throw new NotImplementedException();
        public PdfSecurity Security => throw new NotImplementedException();
        public void CreateForm() => throw new NotImplementedException();
        public bool FindText(string text, out Dictionary<int, List<RectangleF>> matchRect) => throw new NotImplementedException();
        public void ImportPageRange(PdfLoadedDocument document, int startIndex, int endIndex) => throw new NotImplementedException();
        public void Save(Stream stream) => throw new NotImplementedException();
        public void Close() { }
        public void Close(bool completely) { }
    }

    public class PdfLoadedForm
    {
        public PdfLoadedFormFieldCollection Fields => throw new NotImplementedException();
        public bool FieldAutoNaming { get; set; }
    }

    public class PdfLoadedFormFieldCollection : IEnumerable
    {
        public int Count => throw new NotImplementedException();
        public PdfLoadedField this[int index] => throw new NotImplementedException();
        public IEnumerator GetEnumerator() => throw new NotImplementedException();
    }

    public class PdfLoadedField
    {
        public string Name => throw new NotImplementedException();
        public PdfPageBase Page => throw new NotImplementedException();
        public RectangleF Bounds => throw new NotImplementedException();
    }

    public class PdfLoadedSignatureField : PdfLoadedField
    {
        public PdfSignature Signature { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public PdfSignatureValidationResult ValidateSignature() => throw new NotImplementedException();
        public PdfSignatureValidationResult ValidateSignature(X509CertificateCollection rootCertificates) => throw new NotImplementedException();
    }
}

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfFontFamily { Helvetica, Courier, TimesRoman, Symbol, ZapfDingbats }

    public class PdfColor
    {
        public PdfColor(Color color) { }
    }

    public abstract class PdfBrush { }

    public class PdfSolidBrush : PdfBrush
    {
        public PdfSolidBrush(Color color) { }
    }

    public abstract class PdfFont
    {
        public float Size => throw new NotImplementedException();
        public SizeF MeasureString(string text) => throw new NotImplementedException();
    }

    public class PdfStandardFont : PdfFont
    {
        public PdfStandardFont(PdfFontFamily fontFamily, float size) => throw new NotImplementedException();
    }

    public class PdfTrueTypeFont : PdfFont
    {
        public PdfTrueTypeFont(Font prototype, bool unicode) => throw new NotImplementedException();
    }

    public abstract class PdfImage
    {
        public int Width => throw new NotImplementedException();
        public int Height => throw new NotImplementedException();
        public SizeF PhysicalDimension => throw new NotImplementedException();
    }

    public class PdfBitmap : PdfImage
    {
        public PdfBitmap(Stream stream) => throw new NotImplementedException();
    }

    public class PdfGraphics
    {
        public void SetTransparency(float alpha) => throw new NotImplementedException();
        public void DrawImage(PdfImage image, float x, float y) => throw new NotImplementedException();
        public void DrawString(string s, PdfFont font, PdfBrush brush, RectangleF layoutRectangle) => throw new NotImplementedException();
    }

    public class PdfTemplate
    {
        public PdfGraphics Graphics => throw new NotImplementedException();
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
        public PdfAnnotationBorder(float borderWidth) { }
    }

    public abstract class PdfAnnotation { }

    public class PdfFreeTextAnnotation : PdfAnnotation
    {
        public PdfFreeTextAnnotation(RectangleF rectangle) => throw new NotImplementedException();
        public string Name { get; set; }
        public bool ComplexScript { get; set; }
        public PdfColor TextMarkupColor { get; set; }
        public PdfFont Font { get; set; }
        public PdfColor Color { get; set; }
        public PdfColor BorderColor { get; set; }
        public PdfAnnotationBorder Border { get; set; }
        public PdfLineEndingStyle LineEndingStyle { get; set; }
        public PdfAnnotationFlags AnnotationFlags { get; set; }
        public string Text { get; set; }
        public float Opacity { get; set; }
        public string Author { get; set; }
        public string Subject { get; set; }
        public PdfAnnotationRotateAngle Rotate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public bool Flatten { get; set; }
        public void SetAppearance(bool appearance) => throw new NotImplementedException();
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

    public class PdfSecurity
    {
        public string OwnerPassword { get; set; }
        public string UserPassword { get; set; }
        public PdfPermissionsFlags Permissions { get; set; }
        public PdfEncryptionKeySize KeySize { get; set; }
        public PdfEncryptionAlgorithm Algorithm { get; set; }
    }

    public class PdfCertificate
    {
        public PdfCertificate(Stream pfx, string password) => throw new NotImplementedException();
        public PdfCertificate(X509Certificate2 certificate) => throw new NotImplementedException();
        public string SubjectName => throw new NotImplementedException();
        public string IssuerName => throw new NotImplementedException();
        public DateTime ValidFrom => throw new NotImplementedException();
        public DateTime ValidTo => throw new NotImplementedException();
        public string GetValue(string key, PdfCertificateField field) => throw new NotImplementedException();
    }

    public class PdfSignatureEventArgs : EventArgs
    {
        public byte[] Data { get; internal set; }
        public byte[] SignedData { get; set; }
    }

    public delegate void PdfSignatureEventHandler(object sender, PdfSignatureEventArgs ars);

    public class PdfAppearance
    {
        public PdfTemplate Normal => throw new NotImplementedException();
    }

    public class PdfSignature
    {
        public PdfSignature(PdfLoadedDocument document, PdfPageBase page, PdfCertificate certificate, string signatureName) => throw new NotImplementedException();
        public PdfSignature(PdfLoadedDocument document, PdfPageBase page, PdfCertificate certificate, string signatureName, PdfLoadedSignatureField loadedField) => throw new NotImplementedException();
        public event PdfSignatureEventHandler ComputeHash;
        public RectangleF Bounds { get; set; }
        public PointF Location => Bounds.Location;
        public PdfAppearance Appearance => throw new NotImplementedException();
        public bool Certificated { get; set; }
        public PdfCertificationFlags DocumentPermissions { get; set; }
        public string Reason { get; set; }
        public string LocationInfo { get; set; }
        public string ContactInfo { get; set; }
        public bool EnableValidationAppearance { get; set; }
        public DateTime SignedDate => throw new NotImplementedException();
        public PdfCertificate Certificate => throw new NotImplementedException();
    }

    public class PdfSignatureValidationResult
    {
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
