using Syncfusion.Pdf.Security;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace bridazo
{
    /// <summary>
    /// Settings that apply to a whole signing run. Per-signature settings are in
    /// profSignatureSetting.
    /// </summary>
    public class SigningProfileInfo
    {
        public bool CertifyDocument { get; set; }
        public bool AppendMode { get; set; }
        public bool AlwaysDoPasswordProtection { get; set; }
        public string AdminPasswordForPDFProtection { get; set; }
        public DocumentWatermark DocWatermarkSetting { get; set; }
        /// <summary>
        /// This is virtual so a derived profile can supply its own list.
        /// </summary>
        public virtual List<SignatureSetting> profSignatureSetting { get; set; }
        public int NoOfThread { get; set; }
        public bool AlwaysRepairPdfBeforeSigning { get; set; }
        public BarcodeSettings BarcodeSetting{ get; set; }
    }

    public class SigningFileInfo
    {
        public byte[] InputFile { get; set; }
        public string OutPutFile { get; set; }
        public string UserPasswordForProtection { get; set; }

    }

    public class DocumentWatermark
    {
        public string WatermarkText { get; set; }
        public float WatermarkFont { get; set; }
        /// <summary>
        /// Null means no image watermark is applied.
        /// </summary>
        public byte[] DocWatermarkImage { get; set; } = null;
    }

    /// <summary>
    /// This describes one signature: its key source, appearance and placement. Only the settings
    /// block matching SignatureSource is expected to be filled in.
    /// </summary>
    public class SignatureSetting
    {
        /// <summary>
        /// From where the signature source will be as per below options
        /// USBToken, PfxFile, CloudService
        /// </summary>
        public SignatureSources SignatureSource { get; set; }

        /// <summary>
        /// In case an existing signatiture field to sign, in that case this value is not empty 
        /// and the Pdf is having actual signature field in this name and this field is an Empty Signature field
        /// then signature will be placed on that place, else in case any other situation, signture will be place on first page mentining signature source
        /// </summary>
        public string SignInExistingSignatureFieldName { get; set; }
        /// <summary>
        /// The custom width and height apply only when this flag is true.
        /// </summary>
        public bool ApplyCustomSignatureSize { get; set; } = false;
        public float CustomSignatureWidth { get; set; }
        public float CustomSignatureHeight { get; set; }
        public bool DoNotDisplaySignatureText { get; set; } = false;

        public bool EnableValidationAppearance { get; set; } = true;

        public PositionSetting PositionSettings { get; set; }

        public ImageSetting ImageSettings { get; set; }

        public SignaturePageImageSetting SignPageImageSettings { get; set; }

        public TextAppearenceSetting TextAppearenceSettings { get; set; }

        public PfxDetail PfxDetails { get; set; }

        public USBToken UsbTokenSetting { get; set; }

        public APISession SigningApiSetting { get; set; }

        public HSMProfile HsmSetting { get; set; }

        /// <summary>
        /// These cache fields are filled by the library itself. They are not visible to callers
        /// outside the assembly.
        /// </summary>
        protected internal System.Security.Cryptography.X509Certificates.X509Certificate2 CacheCertificate { get; set; }
        protected internal CertificateDetails CacheCertDetails { get; set; }
        protected internal PdfCertificate CachePdfCertificate { get; set; }
    }

    public class BarcodeSettings
    {
        public string BarcodeText { get; set; }
        public BarcodeOnPageType BarcodeOnPage { get; set; }
        public string CustomPageNos { get; set; }
        /// <summary>
        /// The position defaults to the page origin. Width and height default to 0 and need to be
        /// set.
        /// </summary>
        public float X { get; set; } = 0;
        public float Y { get; set; } = 0;
        public float Width { get; set; }
        public float Height { get; set; }

    }
    public class SignaturePageImageSetting
    {
        /// <summary>
        /// Null means no separate signature-page image.
        /// </summary>
        public byte[] SignaturePageImage { get; set; } = null;
        public float X { get; set; } = 0;
        public float Y { get; set; } = 0;
        public bool AlignImageToLeftOfSignatureRectangle { get; set; } = false;
    }

    public class TextAppearenceSetting
    {

        //Organization
        public string OrganizationPrefix { get; set; }
        public bool ShowOrganizationAsPerCertificate { get; set; } = false;
        //State
        public string StatePrefix { get; set; }
        public bool ShowStateAsPerCertificate { get; set; } = false;
        //PostalCode
        public string PostalCodePrefix { get; set; }
        public bool ShowPostalCodeAsPerCertificate { get; set; } = false;
        //Country
        public string CountryPrefix { get; set; }
        /// <summary>
        /// Unlike the other flags, this is not suffixed with "AsPerCertificate", but it defaults to
        /// false in the same way.
        /// </summary>
        public bool ShowCountry { get; set; } = false;
        //Reason
        public string ReasonPrefix { get; set; }
        public string Reason { get; set; }
        /// <summary>
        /// This has no initializer, so it starts as false like the other flags.
        /// </summary>
        public bool ShowReason { get; set; }
        //Location
        public string LocationPrefix { get; set; }
        public string Location { get; set; }
        public bool ShowLocation { get; set; } = false;
        //ContactInfo
        public string ContactPrefix { get; set; }
        public string Contact { get; set; }
        public bool ShowContact { get; set; } = false;
        //Designation
        public string DesignationPrefix { get; set; }
        public string Designation { get; set; }
        public bool ShowDesignation { get; set; } = false;
        //SerialNumber
        public string SerialNoPrefix { get; set; }
        public bool ShowCertificateSerialNo { get; set; } = false;
        //CertificateID
        public string CertificateIDPrefix { get; set; }
        public bool ShowCertificateIDAsPerCertificate { get; set; } = false;

        /// <summary>
        /// In case true, then Signer Name (CN) will be written on new line
        /// </summary>
        public bool SignTextCNOnNewLine { get; set; } = false;
    }

    public class ImageSetting
    {
        public ImagePositionType CustomImagePosition { get; set; }
        /// <summary>
        /// Null means no custom image. The offsets position it inside the signature rectangle.
        /// </summary>
        public byte[] CustomImage { get; set; } = null;
        public float CustomImageOffsetRight { get; set; } = 0;
        public float CustomImageOffsetBottom { get; set; } = 0;
        public float CustomImageOffsetLeft { get; set; } = 0;
        public float CustomImageOffsetTop { get; set; } = 0;
        public bool ImageAsSignatureWatermark { get; set; } = false;
    }

    /// <summary>
    /// This is used only by CustomPageNoWithPositions. Each entry gives its own page and rectangle.
    /// </summary>
    public class PageWithSignaturePosition
    {
        public int PageNo { get; set; }
        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }
    }

    /// <summary>
    /// Placement rules. Which of these fields is read depends on SignOnPage.
    /// </summary>
    public class PositionSetting
    {
        /// <summary>
        /// Page or pages on which the signature is placed
        /// </summary>
        public SignOnPageType SignOnPage { get; set; }

        /// <summary>
        /// Choose one of the 4 options eg. 
        /// Signature Image Left and Text Right
        /// Signature Text Left and Image Right
        /// Signature Image Only
        /// Signature Text Only
        /// </summary>
        public SignaturePositionType SignaturePosition { get; set; }

        /// <summary>
        /// Exactly equal (Case sensitive) and it does not have to be unique
        /// Signature will  be placed at the end of search string. So in case search string is end of the line.
        /// Signature will placed on next line.
        /// No other search criteria like start with etc. is possible.
        /// This is mandatory for SignonPAge = "SearchText" option is chosen for signature placement
        /// </summary>
        public string SearchText { get; set; }

        /// <summary>
        /// This is mandatory for SignonPAge = "Custom" option is chosen for signature placement
        /// As of now you provide custom page list as 1 or 1,8,10 etc. etc. etc.
        /// </summary>
        public string CustomPageNos { get; set; }

        /// <summary>
        /// This List is mandatory for SignonPAge = "CustomPageNoWithPositions" option is chosen for signature placement
        /// This List specially provides signature positions, which is different on different page numbers
        /// In this case please specify that List with page numbers and their positions for the signature
        /// </summary>
        public List<PageWithSignaturePosition> CustomPageNoWithPositionCollection { get; set; }


        /// <summary>
        /// This ia offset from the right border for custom sign page position
        /// </summary>
        public float SignatureOffsetRight { get; set; }

        /// <summary>
        /// This is offset from bottom for custom sign page position (when Signature is at bottom of the page)
        /// </summary>
        public float SignatureOffsetBottom { get; set; }

        /// <summary>
        /// This is offset from left for custom sign page position (when signature is at left of the page)
        /// </summary>
        public float SignatureOffsetLeft{ get; set; }

        /// <summary>
        /// This is offset from top for custom sign page position (when Signature is at top)
        /// </summary>
        public float SignatureOffsetTop { get; set; }

        /// <summary>
        /// This is X position of the signature rectangle, relative to top position of any page 
        /// This position will be same at all the pages in case signature is to be specifed on more than 1 page.
        /// </summary>
        public float CustomPositionUpperX { get; set; }

        /// <summary>
        /// This is Y position of the signature rectangle, relative to top position of any page 
        /// This position will be same at all the pages in case signature is to be specifed on more than 1 page.
        /// </summary>
        public float CustomPositionUpperY { get; set; }

        /// <summary>
        /// This is width of the signature rectangle (which will be same for more than 1 pages case) 
        /// </summary>
        public float CustomPositionWidth { get; set; }

        /// <summary>
        /// This is height of the signature rectangle (which will be same for more than 1 pages case) 
        /// </summary>
        public float CustomPositionHeight { get; set; }

    }

    /// <summary>
    /// A certificate file and password. These are used when SignatureSource selects a PFX file.
    /// </summary>
    public class PfxDetail
    {
        public byte[] CertificateFile { get; set; }
        public string CertificatePassword { get; set; }
    }

    /// <summary>
    /// Selects a certificate by thumbprint, with a display name. These are used for USB token
    /// signing.
    /// </summary>
    public class USBToken
    {
        public string SignatoryName { get; set; }
        public string CertificateThumbprint { get; set; }
    }


    /// <summary>
    /// Subject fields taken from the signing certificate, used when the certificate's own values
    /// are shown in the text appearance.
    /// </summary>
    public class CertificateDetails
    {
        public string OrganizationName { get; set; }
        public string CertSubjectSerialNo { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string CID { get; set; }
        public string SignatoryName { get; set; }
    }

    /// <summary>
    /// Outgoing mail settings.
    /// </summary>
    public class SMTPInfo
    {
        public string HostName { get; set; }
        public string UserName { get; set; }
        public string SMTPUserPassword { get; set; }

        /// <summary>
        ///< UpTo 4 Digit , Use Only numbers 
        /// </summary>
        public string SmtpOutPort { get; set; }

        public EmailEncryptedConnectionMode EncryptedConnectionType { get; set; }
        public string SenderEmailId { get; set; }
    }
    /// <summary>
    /// A free-text annotation. It defaults to black 10-point Helvetica on a white background at
    /// full opacity.
    /// </summary>
    public class TextAnnotationSetting
    {
        public AnnotationOnPageType AnnotationOnPageNo { get; set; }
        public string CustomPageNos { get; set; }
        public float Rectangle_XPosition { get; set; } = 0;
        public float Rectangle_YPosition { get; set; } = 0;
        public float Rectangle_Width { get; set; }
        public float Rectangle_Height { get; set; }
        public Color Foreground { get; set; } = Color.Black;
        public string TextFontName { get; set; } = "Helvetica";
        public float TextFontSize { get; set; } = 10;
        public Color Background { get; set; } = Color.White;
        public Color BorderColor { get; set; } = Color.White;
        /// <summary>
        /// Opacity 1 is fully opaque.
        /// </summary>
        public float Opacity { get; set; } = 1;
        public float BorderWidth { get; set; }
        public string AnnotationText { get; set; }
        public bool IsUnicodeText { get; set; }
        public string AuthorName { get; set; }
        public string Subject { get; set; }
        public Syncfusion.Pdf.Interactive.PdfAnnotationRotateAngle RotationAngle { get; set; }
        /// <summary>
        /// Auto-rotate is on by default, so the annotation follows the page rotation unless turned
        /// off.
        /// </summary>
        public bool AutoRotate { get; set; } = true;
        /// <summary>
        /// This has no default, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime ModifiedDate { get; set; }
    }
    /// <summary>
    /// Page size and corner points, as read from a PDF page.
    /// </summary>
    public class PDFPageInformation
    {
        public float Width { get; set; }
        public float Height { get; set; }
        public PointF TopLeftPosition { get; set; }
        public PointF TopRightPosition { get; set; }
        public PointF BottomLeftPosition { get; set; }
        public PointF BottomRightPosition { get; set; }
    }
    /// <summary>
    /// Status, error code and message as returned by the service. It is serializable for transfer.
    /// </summary>
    [Serializable]
    public class RespErrPl
    {
        public string Status_cd { get; set; }
        public string Error_cd { get; set; }
        public string Message { get; set; }
    }
    [Serializable]
    public class RegDSC
    {
        public string data { get; set; }
        public string sign { get; set; }
    }
    [Serializable]
    internal class ReqGetOTP
    {
        public string app_key { get; set; }
        public string username { get; set; }
    }
    [Serializable]
    internal class RespGetOTP
    {
        public string status_cd { get; set; }
    }

    /// <summary>
    /// This is the request body for GetProfileCert. The PIN used is chosen by the caller's
    /// certificate-PIN-first rule.
    /// </summary>
    public class CertProfNameAndPin
    {
        public string CertProfileName { get; set; }
        public string TokenPin { get; set; }
    }

    public class SlotOrTokenInfoItem
    {
        public string SlotOrTokenLabel { get; set; }
        public string SlotOrTokenSerialNo { get; set; }
    }

    public class KeyInfoItem
    {
        public string KeyLabel { get; set; }
        public string KeyId { get; set; }
    }


    /// <summary>
    /// Pairs the PDF library's certificate with its subject and thumbprint for display or
    /// selection. The X509 form is internal to the assembly.
    /// </summary>
    public class PdfCertificateAndSubject
    {
        public PdfCertificate pdfCertificate {get; set;}
        public string CertificateSubject {get; set;}
        public string CertificateThumbprint { get; set; }
        protected internal System.Security.Cryptography.X509Certificates.X509Certificate2 x509Cert { get; set; }
    }
}
