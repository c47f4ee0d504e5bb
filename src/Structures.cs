using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;


namespace bridazo
{
    /// <summary>
    /// API regsitration details.
    /// </summary>
    public class RegistrationDetails
    {
        /// <summary>
        /// Digital signature webservice userid. Potential Values: any numNumber >0
        /// </summary>
        [DefaultValue(0)]
        public long? CscId { get; set; }

        /// <summary>
        /// Digital signature webservice userid. 
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Digital signature webservice user's password. 
        /// </summary>
        public string UserPassword { get; set; }

        /// <summary>
        /// Digital signature webservice api base URL. 
        /// </summary>
        public string ApiBaseUrl { get; set; }

        /// <summary>
        /// Licence valid from date. 
        /// </summary>
        public DateTime LicValidFrom { get; set; }

        /// <summary>
        /// Encoded licence details. 
        /// </summary>
        public string EncLicDetail { get; set; }

        /// <summary>
        /// Licence information. 
        /// </summary>
        [NotMapped]
        public LicenseDetails LicenseDetail { set; get; }
    }

    /// <summary>
    /// API licence details.
    /// </summary>
    public class LicenseDetails
    {
        /// <summary>
        /// Product Name. 
        /// </summary>
        public string PN { get; set; }
        /// <summary>
        /// Exipry Date. 
        /// </summary>
        public DateTime Exp { get; set; }

        /// <summary>
        /// Licenced Offer. 
        /// </summary>
        public string LO { get; set; }

        /// <summary>
        /// Licence version. 
        /// </summary>
        public string Ver { get; set; }

        /// <summary>
        /// Features. 
        /// </summary>
        public string FE { get; set; }
        /// <summary>
        /// Multiuser application is licenced or not 
        /// </summary>
        public bool IsMultiuser { get; set; }

        /// <summary>
        /// Licence is blocked or not. 
        /// </summary>
        public bool IsLicenseBlocked { get; set; }

        /// <summary>
        /// Features. 
        /// </summary>
        public SDLicFeatures Features { get; set; }

        /// <summary>
        /// Licence features.
        /// </summary>
        public class SDLicFeatures
        {
            /// <summary>
            /// Number of signatures in single transaction. 
            /// </summary>
            public int NoOfSign { get; set; }

            /// <summary>
            /// Email password required or not. 
            /// </summary>
            public bool EmailPwd { get; set; }

            /// <summary>
            /// HSM signing is licenced or not 
            /// </summary>
            public bool HSM { get; set; }

            /// <summary>
            /// Remote connection 
            /// </summary>
            public bool Remote { get; set; }

            /// <summary>
            /// MT application is licenced or not 
            /// </summary>
            public bool MT { get; set; }

            /// <summary>
            /// Split PDF 
            /// </summary>
            public bool Split { get; set; }

            /// <summary>
            /// Merge PDF 
            /// </summary>
            public bool Merge { get; set; }

            /// <summary>
            /// SASP PDF 
            /// </summary>
            public bool SASP { get; set; }

            /// <summary>
            /// Linux FileSigner legacy mode required or not 
            /// </summary>
            public bool FileSigner { get; set; }

            /// <summary>
            /// If Linux FileSigner legacy mode is required then Is Token/pfx certificate allowed or only PKCS#11. 
            /// </summary>
            public bool TokPfx { get; set; }

            /// <summary>
            /// Barcode Printing 
            /// </summary>
            public bool Barcode { get; set; }

            /// <summary>
            /// FTP upload application 
            /// </summary>
            public bool FTP { get; set; }
        }
    }

    /// <summary>
    /// Structure holds receipt transaction records parameters.
    /// </summary>
    public class ApiTxnLogArgs
    {
        /// <summary>
        /// Transaction date.
        /// </summary>
        public DateTime TxnDateTime { set; get; }

        /// <summary>
        /// Transaction id.
        /// </summary>
        [Key]
        public string TxnID { set; get; }

        /// <summary>
        /// Transaction success or not.
        /// </summary>
        public bool IsSuccess { set; get; }

        /// <summary>
        /// Signing profie name.
        /// </summary>
        public string SigningProfile { set; get; }

        /// <summary>
        /// API Action.
        /// </summary>
        public string ApiAction { set; get; }

        /// <summary>
        /// API Title.
        /// </summary>
        public string ApiTitle { set; get; }

        /// <summary>
        /// Error Code.
        /// </summary>
        public string ErrCode { set; get; }

        /// <summary>
        /// Description.
        /// </summary>
        public string OutcomeMsg { set; get; }

        /// <summary>
        /// Information 1.
        /// </summary>
        public string Info1 { set; get; }

        /// <summary>
        /// Information 2.
        /// </summary>
        public string Info2 { set; get; }

        /// <summary>
        /// Application user name.
        /// </summary>
        public string AppUserName { set; get; }

        /// <summary>
        /// Application name.
        /// </summary>
        public string ASPName { set; get; }
    }

    /// <summary>
    /// Holds digital signature validation result.
    /// </summary>
    public class SignatureValidationResult
    {
        /// <summary>
        /// Gets the certificates chain as a X509Certificate2Collection object.
        /// </summary>
        public X509Certificate2Collection Certificates { get; set; }

        /// <summary>
        /// Gets a value indicating whether the signature is standardized CMS or PKCS7.
        /// </summary>
        public CryptographicStandardType CryptographicStandard { get; set; }
        /// <summary>
        /// Gets the certificated PDF signature info.
        /// </summary>
        public bool IsCertificated { get; set; }

        /// <summary>
        /// Gets the value that indicates whether the PDF signature document is modified.
        /// </summary>
        public bool IsDocumentModified { get; set; }

        /// <summary>
        /// Gets the value that indicates whether the PDF signature is valid.
        /// </summary>
        public bool IsSignatureValid { get; set; }

        /// <summary>
        /// Gets the value that indicates certificate's revocation status.
        /// </summary>
        public RevocationDtls RevocationDetails { get; set; }

        /// <summary>
        /// Gets the signature algorithm's OID.
        /// </summary>
        public string SignatureAlgorithm { get; set; }

        /// <summary>
        /// Gets the signature field name.
        /// </summary>
        public string SignatureFieldName { get; set; }

        /// <summary>
        /// Gets the value that indicates the result after checking signature validity.
        /// </summary>
        public SignatureStatusType SignatureStatus { get; set; }

        /// <summary>
        /// Gets the value that indicates Time Stamp result.
        /// </summary>
        public TimeStampInfo TimeStampInformation { get; set; }

        /// <summary>
        /// Gets the validation errors details
        /// </summary>
        public List<Exception> SignatureValidationErrors { get; set; }

        /// <summary>
        /// Represents a Time Stamp's information.
        /// </summary>
        public class TimeStampInfo
        {
            /// <summary>
            /// Gets a value indicating whether it is valid or not at the time of validation.
            /// </summary>
            public bool IsValid { get; set; }

            /// <summary>
            /// Gets a value indicating the time when the Time Stamp was signed.
            /// </summary>
            public DateTime Time { get; set; }

            /// <summary>
            /// Gets a numeric string identifying the issuing policy of the Time Stamp.
            /// </summary>
            public string TimeStampPolicyId { get; set; }
        }

        /// <summary>
        /// Gets the signature revocation status.
        /// </summary>
        public class RevocationDtls
        {
            /// <summary>
            /// Gets the value that indicates the CRL status of the certificate.
            /// </summary>
            public bool IsRevokedCRL { get; set; }

            /// <summary>
            /// Gets the value that indicates the OCSP status of the certificate.
            /// </summary>
            public RevocationStatusTypes OcspRevocationStatus { get; set; }
        }
    }

    /// <summary>
    /// Holds Transaction Response from API
    /// </summary>
    public class TxnResp : EventArgs
    {
        /// <summary>
        /// Transaction success or failure info. Check Exception if IsSuccess == False
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error Code.
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Outcome message.
        /// </summary>
        public string TxnOutcome { get; set; }
    }

    /// <summary>
    /// Holds Account API balance details.
    /// </summary>
    public class CscApiBalance
    {
        /// <summary>
        /// Account API Balance.
        /// </summary>
        public double ApiBal { get; set; }

        /// <summary>
        /// API credit validity date.
        /// </summary>
        public DateTime ApiBalExpDt { get; set; }
    }

    /// <summary>
    /// HSM profile details.
    /// </summary>
    public class CSCHSMProfile
    {
        /// <summary>
        /// Profile Name.
        /// </summary>
        public string ProfileName { get; set; }

        /// <summary>
        /// Profile Active.
        /// </summary>
        public bool ProfileActive { get; set; }
    }

    /// <summary>
    /// Authorisation state of a signing key label, as returned by the profile key label status
    /// call.
    /// </summary>
    public class ProfKeyLabelAuthStatus
    {
        /// <summary>
        /// Key label the status applies to.
        /// </summary>
        public string KeyLabel { get; set; }
        /// <summary>
        /// Profile OTP Required.
        /// </summary>
        public bool IsOTPRequired { get; set; }
    }

    /// <summary>
    /// Generic result carrying a single deserialised response object together with the outcome and
    /// error code.
    /// </summary>
    public class TxnRespWithObj<T> : EventArgs
    {
        /// <summary>
        /// Transaction success or failure.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Outcome message.
        /// </summary>
        public string TxnOutcome { get; set; }

        /// <summary>
        /// Response Object.
        /// </summary>
        public T RespObj { get; set; }
        /// <summary>
        /// Error code
        /// </summary>
        public string ErrorCode { get; set; }
    }

    /// <summary>
    /// Generic result carrying a list of response objects. Unlike TxnRespWithObj, it has no error
    /// code.
    /// </summary>
    public class TxnRespWithListObj<T> : EventArgs
    {
        /// <summary>
        /// Transaction success or failure.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Outcome message.
        /// </summary>
        public string TxnOutcome { get; set; }

        /// <summary>
        /// Response Object.
        /// </summary>
        public List<T> lstRespObj { get; set; }
    }

    /// <summary>
    /// Holds signing Response from API
    /// </summary>
    public class TxnRespWithSign
    {
        /// <summary>
        /// Transaction success or failure info. Check Exception if IsSuccess == False
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error Code.
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Signature data.
        /// </summary>
        public byte[] Sign { get; set; }

        /// <summary>
        /// Outcome message.
        /// </summary>
        public string TxnOutcome { get; set; }
    }

    /// <summary>
    /// Holds Response From API
    /// </summary>
    public class TxnRespWithFile : EventArgs
    {
        /// <summary>
        /// Transaction success or failure info. Check Exception if IsSuccess == False
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error Code.
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Returned signed file byte data.
        /// </summary>
        public byte[] SignedFile { get; set; }

        /// <summary>
        /// Outcome message.
        /// </summary>
        public string TxnOutcome { get; set; }
    }

    /// <summary>
    /// Result carrying a returned file and the page count the service read from it.
    /// </summary>
    public class TxnRespWithNoOfPages : EventArgs
    {
        /// <summary>
        /// Transaction success or failure info. Check exception if "IsSuccess == False"
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error Code.
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Response file
        /// </summary>
        public byte[] ResponseFile { get; set; }

        /// <summary>
        /// Tx response message
        /// </summary>
        public string TxnOutcome { get; set; }

        /// <summary>
        /// Pages scanned, used in case of PDF and TIF formats
        /// </summary>
        public int NoOfPages { get; set; }
    }

    /// <summary>
    /// Request to get API response for READ and SIGN requests.
    /// </summary>
    public class PdfSignAPIReq
    {
        /// <summary>
        /// Data hash. 
        /// </summary>
        public string DataHash { get; set; }
        #region COMMON PARAMS FOR ALL API CALLS
        /// <summary>
        /// Client Application profile name. 
        /// </summary>
        public string AppProfileName { get; set; }
        /// <summary>
        /// HSM key label. 
        /// </summary>
        public string CertProfileName { get; set; }
        /// <summary>
        /// Crypto token User pin. 
        /// </summary>
        public string TokenPin { get; set; }
        /// <summary>
        /// Digital signature hash algorithm can be set SHA1/SHA256/SHA384/SHA512. 
        /// </summary>
        public string HashAlgorithm { get; set; }
        /// <summary>
        /// Size or number of pages. 
        /// </summary>
        public int SizeOrPages { get; set; }
        #endregion
    }

    /// <summary>
    /// Holds API Response
    /// </summary>
    public class ApiResp
    {
        /// <summary>
        /// API response status code.
        /// </summary>
        public string Status_cd { get; set; }

        /// <summary>
        /// API response data.
        /// </summary>
        public string Data { get; set; }
    }

    /// <summary>
    /// Holds API Response
    /// </summary>
    public class SigningCertResp
    {
        /// <summary>
        /// API response status code.
        /// </summary>
        public string Status_cd { get; set; }

        /// <summary>
        /// Base64Encoded Public Certificate.
        /// </summary>
        public string Certificate { get; set; }
    }

    /// <summary>
    /// JSON body posted when setting the OTP that authorises a key label.
    /// </summary>
    public class ReqSetKeyAuthOTP
    {
        /// <summary>
        /// One-time password received for the key.
        /// </summary>
        public string OTP { get; set; }
        /// <summary>
        /// Key label being authorised.
        /// </summary>
        public string KeyLabel { get; set; }
        /// <summary>
        /// Client application signing profile name, taken from the session's AppProfileName.
        /// </summary>
        public string ClientAppProfName { get; set; }
    }

    /// <summary>
    /// Holds Signature Info like PageNo, ValidTo, ValidFrom etc.
    /// </summary>
    public class SignatureDetails
    {
        /// <summary>
        /// Name of the signature field.
        /// </summary>
        public string SignatureFieldName { get; set; }

        /// <summary>
        /// Page Number of the signature field.
        /// </summary>
        public int PageNo { get; set; }

        /// <summary>
        /// Is Certificated Sign
        /// </summary>
        public bool Certificated { get; set; }

        /// <summary>
        /// Contact Info of Sign.
        /// </summary>
        public string ContactInfo { get; set; }

        /// <summary>
        /// Location Info of Sign.
        /// </summary>
        public string LocationInfo { get; set; }

        /// <summary>
        /// Reason.
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Sign Date.
        /// </summary>
        public DateTime SignedDate { get; set; }

        /// <summary>
        /// Signed by.
        /// </summary>
        public string SignedBy { get; set; }

        /// <summary>
        /// Subject Country.
        /// </summary>
        public string SubjectCountry { get; set; }

        /// <summary>
        /// Subject Organization.
        /// </summary>
        public string SubjectOrganization { get; set; }

        /// <summary>
        /// Issuer Name.
        /// </summary>
        public string IssuerName { get; set; }

        /// <summary>
        /// Issuer Organization.
        /// </summary>
        public string IssuerOrganization { get; set; }

        /// <summary>
        /// Issuer Country.
        /// </summary>
        public string IssuerCountry { get; set; }

        /// <summary>
        /// Valid From.
        /// </summary>
        public DateTime ValidFrom { get; set; }

        /// <summary>
        /// Valid To
        /// </summary>
        public DateTime ValidTo { get; set; }

        /// <summary>
        /// Signature Validity Result Info.
        /// </summary>
        public SignatureValidationResult SignatureValidationInfo { get; set; }
    }

    /// <summary>
    /// API connection session information. Used to all API calls.
    /// </summary>
    public class APISession
    {
        /// <summary>
        /// Base Url for API.
        /// </summary>
        public string BaseUrl { get; set; }

        /// <summary>
        /// The ID of the CSC account. 
        /// </summary>
        public long CscId { get; set; }

        /// <summary>
        /// The API password. 
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Client Application Signing Profile name. 
        /// </summary>
        public string AppProfileName { get; set; }

        /// <summary>
        /// Profile Name.
        /// </summary>
        public string ProfileName { get; set; }

        /// <summary>
        /// Token password.  All signing functions needs Password.
        /// </summary>
        public string TokenPin { get; set; }

        /// <summary>
        /// Certificate Pin: Obsolete, will be removed in the future, please use TokenPin property.
        /// </summary>
        [Obsolete("CertificatePin is deprecated, please use TokenPin instead.")]
        public string CertificatePin { get; set; }

        /// <summary>
        /// Multiuser:   Normal single user access mode   Persistent: Signing session will not get expired. This mode is allowed only in On-Prem instalation of SignDoc Cloud.   Ephemeral: Single use access token, which has short expiry ( for example 30mins) and use can will have use once to sign a single file. Some APIs can have calls by many singers with single access token
        /// </summary>
        public string AuthenticationMode { get; set; }

        /// <summary>
        /// Access token to invoke APIs.
        /// </summary>
        public string AuthToken { get; set; }

        /// <summary>
        /// Access token expiry time.
        /// </summary>
        public DateTime ExpiryTime { get; set; }

        /// <summary>
        /// Session encryption key.
        /// </summary>
        public string SEK { get; set; }

        /// <summary>
        /// Cancel API Transaction.
        /// This can be set on another thread.
        /// </summary>
        public bool CancleApiTxn { get; set; }
        /// <summary>
        /// Cancel Message.
        /// </summary>
        public string CancelApiMsg { get; set; }

        /// <summary>
        /// Triggers before starting an API call.
        /// </summary>
        public event EventHandler StartingApiTxn;

        #region Session Info APIs
        /// <summary>
        /// Create a CA session object
        /// </summary>
        /// <param name="ThreadId">Thread ID for the session.</param>
        /// <param name="IsCallFromLicAPI"></param>
        /// <returns>Transaction response class</returns>
        public TxnResp StartAPITxn(int ThreadId = 0, bool IsCallFromLicAPI = false)
        {
            // Raised on every call, before the transaction id is made and before any check, so a
            // handler that sets CancleApiTxn or changes credentials here still affects this call's
            // outcome. The event args passed are null.
            if (StartingApiTxn != null)
                StartingApiTxn(this, null);

            // One id slot per thread index: missing slots up to ThreadId are filled first, and
            // the new id goes into slot ThreadId. Threads of one session share the list, so it
            // is changed under its lock.
            lock (TxnId)
            {
                while (TxnId.Count < ThreadId + 1)
                    TxnId.Add("");
                TxnId[ThreadId] = $"{CscId.ToString("D5")}{DateTime.Now.ToString("ddMMyHHmmssfff")}";
            }

            // The id is replaced even when the checks below fail, so a failed or cancelled start
            // still moves the slot to a new id. The id is the CSC id padded to at least five
            // digits, followed by local time down to milliseconds. For example, CscId 42 gives
            // "00042" followed by the time digits.
            var rslt = new TxnResp() { IsSuccess = true };
            // Account id, password and base URL are required for every call, including licence
            // calls.
            if (CscId == 0 || string.IsNullOrEmpty(this.Password) || string.IsNullOrEmpty(this.BaseUrl))
            {
                rslt.IsSuccess = false;
                rslt.TxnOutcome = Properties.Resources.StartTxnError;
            }
            else
            {
                // Outside licence calls a pin and a profile name are also required. Either the
                // obsolete CertificatePin or TokenPin is enough.
                if (!IsCallFromLicAPI && ((string.IsNullOrEmpty(this.CertificatePin) && string.IsNullOrEmpty(this.TokenPin)) || string.IsNullOrEmpty(this.ProfileName)))
                {
                    rslt.IsSuccess = false;
                    rslt.TxnOutcome = Properties.Resources.StartTxnError;
                }
                else
                {
                    // Cancellation is checked only after every credential check has passed. A
                    // missing credential is reported ahead of a pending cancel.
                    if (CancleApiTxn)
                    {
                        rslt.IsSuccess = false;
                        rslt.TxnOutcome = "Cancelled: " + this.CancelApiMsg;
                    }
                }
            }
            return rslt;
        }

        /// <summary>
        /// Add creadentials in HTTP request header
        /// </summary>
        /// <param name="request">Request object.</param>
        /// <param name="ThreadId">Thread ID for current session.</param>
        public virtual void AddApiHeaders(RestRequest request, int ThreadId = 0)
        {
            // Pads the missing slots up to ThreadId with an empty id, so a request built without
            // StartAPITxn still carries a TxnId header.
            lock (TxnId)
                while (TxnId.Count < ThreadId + 1)
                    TxnId.Add("");

            // AppVer is added only if the request has no parameter of that name, so a caller's own
            // version header is kept. The value is "CSL" followed by this assembly's version.
            if (request.Parameters.FirstOrDefault(x => x.Name == "AppVer") == null)
                request.AddHeader("AppVer", $"CSL{Assembly.GetExecutingAssembly().GetName().Version.ToString()}");
            request.AddHeader("CscId", this.CscId.ToString());
            // A null password is sent as an empty header value.
            request.AddHeader("Password", this.Password ?? "");
            request.AddHeader("TxnId", this.TxnId[ThreadId]);
            request.AddHeader("ThreadId", ThreadId.ToString());
            // Sets JSON explicitly so that request bodies added afterwards with AddBody are
            // serialised as JSON.
            request.AddHeader("Content-Type", "application/json; charset=utf-8");
            request.RequestFormat = DataFormat.Json;
        }

        /// <summary>
        /// Call back delegate function, to allow API Transaction logging. 
        /// </summary>
        /// <param name="e">Audit log structure.</param>
        public virtual void LogAPITxn(ApiTxnLogArgs e)
        {

        }

        /// <summary>
        /// Api Transaction ID.
        /// </summary>
        protected internal List<string> TxnId { get; set; } = new List<string>();
        #endregion
    }
}
