/*
 * Resolves the signing certificate for a profile's signature source (API, HSM, pfx file or USB
 * token) and produces base64 signatures over data, either locally with the certificate's RSA key
 * or remotely through HSMAPI or SharedAPI. For API and HSM sources, GetSigningCertificate must run
 * before the remote signing methods, because it stores apiProfileInfo or hsmProfile on the
 * instance and those methods read them together with _ThreadId. The local signing methods catch
 * signing errors, log them and return an empty string. The remote methods instead throw an
 * exception carrying the failure's outcome text.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace bridazo
{
    public partial class SDSigner
    {
        private static int MaxOtherthanPdfSigningAttempt = 3;
        private static string DemoText = "bridazo Demo";
        private static string OrgDataTag = "_#Data#_";
        private static string SignedDataTag = "_#SignedData#_";
        private static string CertificateChainTag = "_#Certificate#_";
        private static CSSLogger Logger = new CSSLogger(typeof(SDSigner));

        #region Common
        /// <summary>
        /// Starts with four codes; the setter is protected internal, so code in the assembly or
        /// derived types can replace the whole list.
        /// </summary>
        protected internal static System.Collections.Generic.List<string> LicViolationCodes { get; set; } = new System.Collections.Generic.List<string> { "K002", "K004", "K005", "K033" };
        /// <summary>
        /// Returns a response whose IsSuccess is true only when a non-null certificate was
        /// obtained; on failure, TxnOutcome holds the reason and RespObj stays null.
        /// </summary>
        private TxnRespWithObj<X509Certificate2> GetSigningCertificate(SignatureSetting profSignatureSetting)
        {
            // Starts in the failure shape, so every early return below reports failure with only
            // TxnOutcome filled in.
            TxnRespWithObj<X509Certificate2> txn = new TxnRespWithObj<X509Certificate2>
            {
                IsSuccess = false,
                ErrorCode = "",
                RespObj = null,
                TxnOutcome = ""
            };
            X509Certificate2 SigningCertificate = null;

            switch (profSignatureSetting.SignatureSource)
            {
                case SignatureSources.API:
                    // A cached certificate skips the remote call; a fetched one is not written
                    // back to CacheCertificate here, so each call without a cache fetches again.
                    SigningCertificate = profSignatureSetting.CacheCertificate;
                    if (SigningCertificate == null)
                    {
                        try
                        {
                            TxnRespWithObj<X509Certificate2> certRespAPI = SharedAPI.GetSigingCertificate(profSignatureSetting.SigningApiSetting);
                            if (certRespAPI.IsSuccess)
                            {
                                SigningCertificate = certRespAPI.RespObj;
                            }
                            else
                            {
                                txn.TxnOutcome = certRespAPI.TxnOutcome;
                                return txn;
                            }
                        }
                        catch (Exception ex)
                        {
                            txn.TxnOutcome = Logger.ErrorMsg(ex);
                            return txn;
                        }
                    }
                    // Set even on a cache hit, because SignDataUsingAPI and
                    // SignIcegateDataUsingAPI read apiProfileInfo.
                    apiProfileInfo = profSignatureSetting.SigningApiSetting;
                    break;
                case SignatureSources.HSM:
                    SigningCertificate = profSignatureSetting.CacheCertificate;
                    if (SigningCertificate == null)
                    {
                        try
                        {
                            TxnResp certRespHSM = HSMAPI.GetProfileCert(profSignatureSetting.HsmSetting);
                            if (certRespHSM.IsSuccess)
                            {
                                // On success, the HSM response carries the certificate as base64
                                // in TxnOutcome; a malformed value throws and is caught below.
                                SigningCertificate = new X509Certificate2(Convert.FromBase64String(certRespHSM.TxnOutcome));
                            }
                            else
                            {
                                txn.TxnOutcome = certRespHSM.TxnOutcome;
                                return txn;
                            }
                        }
                        catch (Exception ex)
                        {
                            txn.TxnOutcome = Logger.ErrorMsg(ex);
                            return txn;
                        }
                    }
                    // Stored for SignDataUsingHSM and SignIcegateDataUsingHSM.
                    hsmProfile = profSignatureSetting.HsmSetting;
                    break;
                case SignatureSources.pfx:
                    if (profSignatureSetting.PfxDetails == null)
                    {
                        txn.TxnOutcome = "pfx certificate details not provided.";
                        return txn;
                    }

                    if (profSignatureSetting.PfxDetails?.CertificateFile == null)
                    {
                        txn.TxnOutcome = "pfx certificate not provided.";
                        return txn;
                    }

                    // A wrong password or unreadable file throws here; nothing in this method
                    // catches it, so it reaches the caller.
                    SigningCertificate = new X509Certificate2(profSignatureSetting.PfxDetails.CertificateFile, profSignatureSetting.PfxDetails.CertificatePassword);
                    // NotAfter is expressed in local time, so it is compared with DateTime.Now
                    // rather than UTC.
                    if (DateTime.Now > SigningCertificate.NotAfter)
                    {
                        txn.TxnOutcome = "Certificate is not valid as per current time. Certificate Validity Expired as per current time";
                        return txn;
                    }

                    break;
                case SignatureSources.USBToken:
                    // Either argument may be null when UsbTokenSetting is null; a null result
                    // falls through to the generic failure message below.
                    SigningCertificate = SelectX509CertificateFromUSBToken(profSignatureSetting.UsbTokenSetting?.SignatoryName, profSignatureSetting.UsbTokenSetting?.CertificateThumbprint);
                    break;
                case SignatureSources.ClientUSB:
                    txn.TxnOutcome = "Signature Source ClientUSB is not supported in Library. You can use Signature Source as USBToken";
                    return txn;
            }

            if (SigningCertificate != null)
            {
                txn.IsSuccess = true;
                txn.RespObj = SigningCertificate;
            }
            else
            {
                // Also reached for any source value that matches no case, since SigningCertificate
                // then stays null.
                txn.TxnOutcome = "Signing Certificate not selected or not found or not accessible.";
                return txn;
            }

            return txn;
        }
        /// <summary>
        /// Encodes only the DER bytes of the signing certificate itself; no issuer certificates are
        /// added.
        /// </summary>
        private string GetCertificateChain(X509Certificate2 SigningCertificate)
        {
            return Convert.ToBase64String(SigningCertificate.RawData);
        }
        /// <summary>
        /// The data is hashed with SHA-256, and SignData then hashes that digest again with SHA-1
        /// before the RSA signature. The result is therefore a signature over SHA1(SHA256(data)).
        /// If the private key is not an RSACryptoServiceProvider, rsa is null and the resulting
        /// exception is logged, giving an empty string.
        /// </summary>
        private string SignedIcegateDataWithCertOrUSB(X509Certificate2 SigningCertificate, byte[] dataToSign)
        {
            string signature = "";
            try
            {
                RSACryptoServiceProvider rsa = SigningCertificate.PrivateKey as RSACryptoServiceProvider;
                SHA256Managed sha256obj = new SHA256Managed();
                byte[] sha256hash = sha256obj.ComputeHash(dataToSign);
                signature = Convert.ToBase64String(rsa.SignData(sha256hash, CryptoConfig.MapNameToOID("SHA1")));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return signature;
        }
        private string SignedDataWithCertOrUSB(X509Certificate2 SigningCertificate, byte[] dataToSign)
        {
            string signature = "";
            RSACryptoServiceProvider rsa = SigningCertificate.PrivateKey as RSACryptoServiceProvider;
            try
            {
                // SignData hashes the raw data with SHA-256 itself, unlike the Icegate variant,
                // which pre-hashes.
                signature = Convert.ToBase64String(rsa.SignData(dataToSign, CryptoConfig.MapNameToOID("SHA256")));
            }
            catch (Exception ex)
            {
                // Some key providers reject SHA-256 with an "Invalid algorithm" message, so the
                // same key container is reopened under the provider type and name that a new
                // RSACryptoServiceProvider uses by default, and signing is retried. An exception
                // from this retry is not caught and reaches the caller.
                if (ex.Message.Contains("Invalid algorithm"))
                {
                    CspKeyContainerInfo ci = new RSACryptoServiceProvider().CspKeyContainerInfo;
                    RSACryptoServiceProvider rsaSHA256USB = new RSACryptoServiceProvider(
                        new CspParameters
                        {
                            ProviderType = ci.ProviderType,
                            ProviderName = ci.ProviderName,
                            KeyContainerName = rsa.CspKeyContainerInfo.KeyContainerName
                        });
                    signature = Convert.ToBase64String(rsaSHA256USB.SignData(dataToSign, CryptoConfig.MapNameToOID("SHA256")));
                }
                else
                {
                    Logger.Error(ex);
                }
            }
            return signature;
        }
        /// <summary>
        /// Only the SHA-256 digest is sent to the HSM. hsmProfile must already be set by the HSM
        /// branch of GetSigningCertificate.
        /// </summary>
        private string SignDataUsingHSM(byte[] dataToSign)
        {
            byte[] hash = SHA256.Create().ComputeHash(dataToSign);
            var txn = HSMAPI.Sign(hsmProfile, hash, _ThreadId.ToString(), "");
            if (txn.IsSuccess)
            {
                return txn.TxnOutcome;
            }
            else
            {
                throw new Exception(txn.TxnOutcome);
            }
        }
        private string SignIcegateDataUsingHSM(byte[] dataToSign)
        {
            // Unlike SignDataUsingHSM, the raw data is sent unhashed.
            var txn = HSMAPI.SignIcegate(hsmProfile, dataToSign, _ThreadId.ToString());
            if (txn.IsSuccess)
            {
                return txn.TxnOutcome;
            }
            else
            {
                throw new Exception(txn.TxnOutcome);
            }
        }
        private string SignIcegateDataUsingAPI(byte[] dataToSign)
        {
            SHA256Managed sha256obj = new SHA256Managed();
            // The size argument is whole KiB by integer division: 1500 bytes gives 1, and 500
            // bytes gives 0.
            var txn = SharedAPI.SignIcegateHashUsingAPI(sha256obj.ComputeHash(dataToSign), apiProfileInfo, _ThreadId, dataToSign.Length / 1024);
            if (txn.IsSuccess)
            {
                return Convert.ToBase64String(txn.Sign);
            }
            else
            {
                throw new Exception(txn.TxnOutcome);
            }
        }
        private string SignDataUsingAPI(byte[] dataToSign)
        {
            byte[] dataHash = SHA256.Create().ComputeHash(dataToSign);
            // Sends the SHA-256 digest, not the data, plus its size in whole KiB. A failed
            // response becomes an exception with its outcome text.
            var txn = SharedAPI.SignHashUsingAPI(dataHash, apiProfileInfo, _ThreadId, dataToSign.Length / 1024);
            if (txn.IsSuccess)
            {
                return Convert.ToBase64String(txn.Sign);
            }
            else
            {
                throw new Exception(txn.TxnOutcome);
            }
        }
        #endregion Common
    }
}
