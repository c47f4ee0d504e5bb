/*
 * Wraps the remote signing service's REST endpoints in static calls that each return a success
 * flag, an outcome message and, where there is one, a decoded result. The session-based methods
 * share one pattern: StartAPITxn reserves a thread slot, AddApiHeaders fills the request, the
 * request goes out through the system default proxy, APITools.ScanAPIResponse judges the raw
 * response, the JSON body is decoded only if that scan reports success, and LogAPITxn receives the
 * log record. GetCscRegistration and the two site-key checks take no session and build their own
 * transaction id from the current time. The three signing methods send the same request shape and
 * differ only in endpoint and, for one of them, the hash algorithm field.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace bridazo
{
    /// <summary>
    /// Keeps no fields; each call works from its arguments, the APISession passed in, the
    /// process-wide TLS setting and the shared default proxy.
    /// </summary>
    public static class SharedAPI
    {

        #region "GetSigingCertificate"
        /// <summary>
        /// For internal use only
        /// </summary>
        /// <param name="sessionInfo"></param>
        /// <returns></returns>
        public static TxnRespWithObj<X509Certificate2> GetSigingCertificate(APISession sessionInfo)
        {

            // Starts false so that every early return and exception path reports failure unless
            // both the response scan and the decode succeed.
            bool IsSuccess = false;
            // A null session returns at once, before StartAPITxn or LogAPITxn, because both need
            // the session.
            if (sessionInfo == null)
            {
                return new TxnRespWithObj<X509Certificate2>()
                {
                    IsSuccess = IsSuccess,
                    TxnOutcome = "Session Info not provided.",
                    RespObj = null
                };
            }
            string TxnOutcome = "Error";
            ApiTxnLogArgs apiTxnLogArgs = null;
            // Slot 0 is used because this call is not tied to a signing thread; the same index is
            // read back from TxnId for the scan and passed to AddApiHeaders.
            sessionInfo.StartAPITxn(0);
            X509Certificate2 profileCert = null;

            try
            {

                var client = new RestClient(sessionInfo.BaseUrl + "/signer/CertificateV1/GetProfileCert");
                var defaultWebProxy = WebRequest.DefaultWebProxy;
                // WebRequest.DefaultWebProxy hands back the shared process proxy object, so
                // setting its credentials here also affects other requests that use that proxy.
                defaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
                client.Proxy = defaultWebProxy;
                // POST because the profile name and PIN travel in the request body rather than in
                // the query string.
                var request = new RestRequest(Method.POST);
                sessionInfo.AddApiHeaders(request, 0);
                CertProfNameAndPin certProfNameAndPin = new CertProfNameAndPin();
                certProfNameAndPin.CertProfileName = sessionInfo.ProfileName;
                // A non-empty CertificatePin takes precedence; for example, with CertificatePin
                // empty and TokenPin set, the TokenPin is sent as TokenPin.
                if (string.IsNullOrEmpty(sessionInfo.CertificatePin))
                {
                    certProfNameAndPin.TokenPin = sessionInfo.TokenPin;
                }
                else
                {
                    certProfNameAndPin.TokenPin = sessionInfo.CertificatePin;
                }


                request.AddBody(certProfNameAndPin);
                var response = client.Execute(request);

                // The scan yields the outcome message, the success flag and the error code, and
                // the profile name and action "GetProfileCert" are carried into the logged entry.
                apiTxnLogArgs = APITools.ScanAPIResponse(sessionInfo.TxnId[0],
                                                                                            sessionInfo.ProfileName,
                                                                                            "GetProfileCert",
                                                                                            response);
                // The scan's message stands as the result unless decoding below replaces it with
                // "Success" or the decoding error.
                TxnOutcome = apiTxnLogArgs.OutcomeMsg;
                // The assignment inside the condition both stores the scan's verdict and tests it,
                // so a failed scan skips decoding and returns the scan's message with a null
                // certificate.
                if (IsSuccess = apiTxnLogArgs.IsSuccess)
                {
                    try
                    {
                        // Certificate holds base64 text; decoding it and building the
                        // X509Certificate2 from the bytes can each throw, and the inner catch
                        // turns either failure into the DecodingError resource text.
                        SigningCertResp signingCertResp = JsonConvert.DeserializeObject<SigningCertResp>(response.Content.ToString());

                        profileCert = new X509Certificate2(Convert.FromBase64String(signingCertResp.Certificate));
                        TxnOutcome = "Success";

                    }
                    catch
                    {
                        // profileCert is assigned only after the constructor returns, so on this
                        // path RespObj stays null while success is cleared.
                        IsSuccess = false;
                        TxnOutcome = Properties.Resources.DecodingError;
                    }
                }
            }
            catch (Exception ex)
            { IsSuccess = false; TxnOutcome = ex.Message; }
            // Logging happens after both the success and the failure paths, once the outcome is
            // settled and before the result is built.
            sessionInfo.LogAPITxn(apiTxnLogArgs);
            return new TxnRespWithObj<X509Certificate2>()
            {
                IsSuccess = IsSuccess,
                TxnOutcome = TxnOutcome,
                RespObj = profileCert
            };

        }

        #endregion


        /// <summary>
        /// Use to get remaining api balance
        /// </summary>
        /// <param name="sessionInfo"></param>
        /// <returns></returns>
        public static TxnRespWithObj<CscApiBalance> GetApiBalance(APISession sessionInfo)
        {

            bool IsSuccess = false;
            string TxnOutcome = "Error";
            ApiTxnLogArgs apiTxnLogArgs = null;
            CscApiBalance cscApiBalanceResp = null;
            // Uses slot 0 like GetSigingCertificate; the session is dereferenced here without a
            // prior check.
            sessionInfo.StartAPITxn(0);

            try
            {
                var client = new RestClient(sessionInfo.BaseUrl + "/signer/CSCUtilsV1/GetApiBalance");
                var defaultWebProxy = WebRequest.DefaultWebProxy;
                defaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
                client.Proxy = defaultWebProxy;
                // GET with no body; only the headers from AddApiHeaders identify the caller.
                var request = new RestRequest(Method.GET);
                sessionInfo.AddApiHeaders(request, 0);

                var response = client.Execute(request);

                // Null is passed for the profile and action names, so the logged entry carries only
                // the transaction id and response.
                apiTxnLogArgs = APITools.ScanAPIResponse(sessionInfo.TxnId[0],
                                                                            null,
                                                                            null,
                                                                            response);
                TxnOutcome = apiTxnLogArgs.OutcomeMsg;
                if (IsSuccess = apiTxnLogArgs.IsSuccess)
                {
                    try
                    {
                        // NullValueHandling.Ignore leaves a property at its default when the JSON
                        // value is null, and MissingMemberHandling.Ignore skips JSON members that
                        // have no matching property on CscApiBalance.
                        cscApiBalanceResp = JsonConvert.DeserializeObject<CscApiBalance>(response.Content.ToString(), new Newtonsoft.Json.JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore });
                        TxnOutcome = "Success";
                    }
                    catch (Exception ex)
                    {
                        // A body that cannot be decoded is reported with the same resource message
                        // the other session methods use, and the balance object stays null.
                        IsSuccess = false;
                        TxnOutcome = Properties.Resources.DecodingError;
                    }
                }
            }
            catch (Exception ex)
            { IsSuccess = false; TxnOutcome = ex.Message; }
            sessionInfo.LogAPITxn(apiTxnLogArgs);
            return new TxnRespWithObj<CscApiBalance>()
            {
                IsSuccess = IsSuccess,
                TxnOutcome = TxnOutcome,
                RespObj = cscApiBalanceResp
            };
        }

        /// <summary>
        /// Retrieve the certificate profiles available through the signing API
        /// </summary>
        /// <param name="sessionInfo"></param>
        /// <returns></returns>
        public static TxnRespWithListObj<CSCHSMProfile> GetCertProfiles(APISession sessionInfo)
        {

            bool IsSuccess = false;
            string TxnOutcome = "Error";
            ApiTxnLogArgs apiTxnLogArgs = null;


            List<CSCHSMProfile> profiles = null;
            sessionInfo.StartAPITxn(0);
            // Sets the process-wide protocol for later HTTPS connections to TLS 1.2 only,
            // replacing whatever protocols were enabled before.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                var client = new RestClient(sessionInfo.BaseUrl + "/signer/CSCUtilsV1/GetCertProfiles");
                var defaultWebProxy = WebRequest.DefaultWebProxy;
                defaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
                client.Proxy = defaultWebProxy;
                var request = new RestRequest(Method.GET);
                sessionInfo.AddApiHeaders(request, 0);


                // The proxy and headers must be in place before this call, since Execute sends
                // immediately.
                var response = client.Execute(request);

                apiTxnLogArgs = APITools.ScanAPIResponse(sessionInfo.TxnId[0],
                                                                            null,
                                                                            null,
                                                                            response);
                TxnOutcome = apiTxnLogArgs.OutcomeMsg;
                if (IsSuccess = apiTxnLogArgs.IsSuccess)
                {
                    try
                    {
                        // Expects a JSON array; an object or other shape throws here and is
                        // reported as a decoding error with lstRespObj left null.
                        profiles = JsonConvert.DeserializeObject<List<CSCHSMProfile>>(response.Content.ToString());
                        TxnOutcome = "Success";
                    }
                    catch
                    {
                        IsSuccess = false;
                        TxnOutcome = Properties.Resources.DecodingError;
                    }
                }
            }
            catch (Exception ex)
            { IsSuccess = false; TxnOutcome = ex.Message; }
            // Unlike the single-object calls, the result is returned in lstRespObj of a list
            // response type.
            sessionInfo.LogAPITxn(apiTxnLogArgs);
            return new TxnRespWithListObj<CSCHSMProfile>()
            {
                IsSuccess = IsSuccess,
                TxnOutcome = TxnOutcome,
                lstRespObj = profiles
            };
        }


        /// <summary>
        /// Internal use only
        /// </summary>
        /// <param name="Location"></param>
        /// <param name="SiteKey"></param>
        /// <returns></returns>
        public static TxnRespWithObj<RegistrationDetails> GetCscRegistration(string RegApiUrl, string UserId, string Password, string SiteKey, string Location)
        {
            bool IsSuccess = false;
            string TxnOutcome = "Error";
            RegistrationDetails RegistrationDetails = null;
            // No session exists here, so the id is built locally: "RegRq" followed by two-digit
            // day and month, the year without century from the "y" specifier (not zero-padded, so
            // the length can vary), then hours, minutes, seconds and milliseconds.
            string TxnId = "RegRq" + DateTime.Now.ToString("ddMMyHHmmssfff");
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                var client = new RestClient(RegApiUrl);
                var defaultWebProxy = WebRequest.DefaultWebProxy;
                defaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
                client.Proxy = defaultWebProxy;
                var request = new RestRequest(Method.GET);
                request.AddHeader("UserId", UserId);
                // A null password is sent as an empty header value rather than leaving the header
                // out.
                request.AddHeader("Password", Password ?? "");
                request.AddHeader("TxnId", TxnId);
                request.AddHeader("Content-Type", "application/json; charset=utf-8");
                request.RequestFormat = DataFormat.Json;
                // Location and SiteKey go in the query string, while the credentials and id go in
                // headers.
                request.AddQueryParameter("Location", Location);
                request.AddQueryParameter("SiteKey", SiteKey);

                IRestResponse response = client.Execute(request);
                // The locally built TxnId is passed to the scan with null profile and action, as
                // with the other session-free calls.
                ApiTxnLogArgs logArgs = APITools.ScanAPIResponse(TxnId, null, null, response);
                TxnOutcome = logArgs.OutcomeMsg;
                if (IsSuccess = logArgs.IsSuccess)
                {
                    try
                    {
                        // Two-level decode: the body is an ApiResp envelope whose Data string is
                        // itself JSON and is decoded again into RegistrationDetails; a failure at
                        // either level lands in the catch below.
                        ApiResp resp = JsonConvert.DeserializeObject<ApiResp>(response.Content.ToString());
                        RegistrationDetails = JsonConvert.DeserializeObject<RegistrationDetails>(resp.Data);

                        TxnOutcome = "Success";
                    }
                    catch
                    {
                        IsSuccess = false;
                        // This path reports a literal message instead of the DecodingError
                        // resource used by the session-based methods.
                        TxnOutcome = "Error decoding received data.";
                    }
                }
            }
            catch (Exception ex)
            { IsSuccess = false; TxnOutcome = ex.Message; }
            // No LogAPITxn call here because there is no session to log against; the outcome is
            // only returned.
            return new TxnRespWithObj<RegistrationDetails>() { IsSuccess = IsSuccess, TxnOutcome = TxnOutcome, RespObj = RegistrationDetails };
        }

        /// <summary>
        /// Use to check SiteKey
        /// </summary>
        /// <param name="Location"></param>
        /// <param name="SiteKey"></param>
        /// <returns></returns>
        public static string CheckSiteKey(string UserId, string Location, string SiteKey, string ImpVer)
        {

            // A fixed endpoint is used instead of a session base URL, so this check does not
            // depend on any configured session.
            string CscApiUrlV2 = "https://licensing.example/LicenseV1/CheckSiteKey";
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // Same timestamp scheme as GetCscRegistration, with the "SDL" prefix.
            string TxnId = "SDL" + DateTime.Now.ToString("ddMMyHHmmssfff");
            var client = new RestClient(CscApiUrlV2);
            var defaultWebProxy = WebRequest.DefaultWebProxy;
            defaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
            client.Proxy = defaultWebProxy;
            var request = new RestRequest(Method.GET);
            request.AddHeader("UserId", UserId);
            request.AddHeader("TxnId", TxnId);
            // The caller's ImpVer string is passed through as the AppVer header.
            request.AddHeader("AppVer", ImpVer);
            request.AddHeader("Content-Type", "application/json; charset=utf-8");
            request.RequestFormat = DataFormat.Json;
            request.AddQueryParameter("Location", Location);
            request.AddQueryParameter("SiteKey", SiteKey);
            // The machine name and the name of the assembly containing this code are sent so the
            // service sees which host and product is asking.
            request.AddQueryParameter("HostName", Environment.MachineName);
            request.AddQueryParameter("ProductName", System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);

            // There is no try block in this method, so anything thrown while sending or scanning
            // reaches the caller.
            IRestResponse response = client.Execute(request);
            ApiTxnLogArgs logArgs = APITools.ScanAPIResponse(TxnId, null, null, response);
            string TxnOutcome = logArgs.OutcomeMsg;
            // Only the scan's error code is returned; the caller gets neither the success flag nor
            // the outcome message.
            return logArgs.ErrCode;

        }

        /// <summary>
        /// Use to check SiteKey
        /// </summary>
        /// <param name="Location"></param>
        /// <param name="SiteKey"></param>
        /// <returns></returns>
        public static string CheckSiteKeyV2(string UserId, string Location, string SiteKey)
        {

            // Unlike CheckSiteKey, this version sends UserId as a query parameter, sets no proxy
            // and no TLS protocol, and swallows exceptions.
            string BaseUrl = "https://products.example/api";
            TxnResp txnResp = new TxnResp();
            string ErrorCode = "";
            // The "SDS" id is used only for the scan and is not sent with the request.
            string TxnId = "SDS" + DateTime.Now.ToString("ddMMyHHmmssfff");

            try
            {

                var client = new RestClient(BaseUrl + "/LicenseV2/CheckSiteKey");
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/json; charset=utf-8");
                request.RequestFormat = DataFormat.Json;

                request.AddQueryParameter("UserId", UserId);
                request.AddQueryParameter("Location", Location);
                request.AddQueryParameter("SiteKey", SiteKey);
                request.AddQueryParameter("ProductName", System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);
                request.AddQueryParameter("HostName", Environment.MachineName);

                IRestResponse response = client.Execute(request);

                ApiTxnLogArgs logArgs = APITools.ScanAPIResponse(TxnId, null, null, response);

                string TxnOutcome = logArgs.OutcomeMsg;
                // ErrorCode is copied from the scan only after the request completes without
                // throwing.
                ErrorCode = logArgs.ErrCode;

            }
            catch (Exception ex)
            {
            }
            // If anything threw, ErrorCode is still the value it was initialised with.
            return ErrorCode;

        }


        /// <summary>
        /// Sends the Base64 form of hashtosign to the SignPdf endpoint under the session's profile
        /// and returns the decoded signature bytes together with the outcome. ThreadId selects the
        /// session slot, so parallel callers each keep their own transaction id.
        /// </summary>
        public static TxnRespWithSign SignPdfUsingAPI(byte[] hashtosign, APISession apiSession, int ThreadId, int SizeOrPages)
        {

            bool IsSuccess = false;
            // One string serves as both the endpoint path segment and the action name written to
            // the log.
            string ApiAction = "SignPdf";
            // Default message for failure paths that never overwrite it.
            string TxnOutcome = "Error in " + ApiAction;
            ApiTxnLogArgs apiTxnLogArgs = null;
            // Starts as an empty instance; its Data is read only on success, after a real response
            // has replaced it.
            ApiResp apiResp = new ApiResp();

            // If the session cannot start a transaction for this slot, no HTTP request is made and
            // the log entry is built from the session's own error code and outcome.
            TxnResp txnResp = apiSession.StartAPITxn(ThreadId);
            if (!(IsSuccess = txnResp.IsSuccess))
            {
                apiTxnLogArgs = APITools.SetAPITxnLogArgs(apiSession.TxnId[ThreadId],
                                                                                    apiSession.ProfileName,
                                                                                    ApiAction,
                                                                                    IsSuccess,
                                                                                    txnResp.ErrorCode,
                                                                                    txnResp.TxnOutcome);
            }
            else
            {
                try
                {
                    var client = new RestClient(apiSession.BaseUrl + "/signer/CertificateV1/" + ApiAction);
                    var defaultWebProxy = WebRequest.DefaultWebProxy;
                    defaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
                    client.Proxy = defaultWebProxy;
                    var request = new RestRequest(Method.POST);
                    // Headers use the same ThreadId so they carry this slot's transaction id.
                    apiSession.AddApiHeaders(request, ThreadId);

                    PdfSignAPIReq _PdfSignAPIReq = new PdfSignAPIReq();
                    // The request labels the digest as SHA256, so the bytes passed in must be a
                    // SHA-256 hash computed by the caller.
                    _PdfSignAPIReq.DataHash = Convert.ToBase64String(hashtosign);
                    _PdfSignAPIReq.HashAlgorithm = "SHA256";
                    _PdfSignAPIReq.CertProfileName = apiSession.ProfileName;
                    // SizeOrPages is forwarded unchanged; this method does not interpret it.
                    _PdfSignAPIReq.SizeOrPages = SizeOrPages;
                    if (string.IsNullOrEmpty(apiSession.CertificatePin))
                    {
                        _PdfSignAPIReq.TokenPin = apiSession.TokenPin;
                    }
                    else
                    {
                        // Same PIN rule as GetSigingCertificate: a non-empty CertificatePin
                        // replaces TokenPin.
                        _PdfSignAPIReq.TokenPin = apiSession.CertificatePin;
                    }

                    _PdfSignAPIReq.AppProfileName = apiSession.AppProfileName;
                    request.AddBody(_PdfSignAPIReq);
                    var response = client.Execute(request);

                    apiTxnLogArgs = APITools.ScanAPIResponse(apiSession.TxnId[ThreadId],
                                                                                            apiSession.ProfileName,
                                                                                            ApiAction,
                                                                                            response);


                    // When the scan fails, its log args are kept as they are and carry the
                    // server's error code into the result.
                    if (IsSuccess = apiTxnLogArgs.IsSuccess)
                    {
                        try
                        {
                            // The envelope's Data field is expected to hold the Base64 signature
                            // that is decoded into bytes further down.
                            apiResp = JsonConvert.DeserializeObject<ApiResp>(response.Content.ToString());
                            TxnOutcome = "Success.";
                        }
                        catch
                        {
                            IsSuccess = false;
                            TxnOutcome = Properties.Resources.DecodingError;
                        }
                        // After a successful scan the log args are rebuilt with an empty error
                        // code and the local message, so a decoding failure is logged under this
                        // action.
                        apiTxnLogArgs = APITools.SetAPITxnLogArgs(apiSession.TxnId[ThreadId],
                                                                                                  apiSession.ProfileName,
                                                                                                  ApiAction,
                                                                                                  IsSuccess, "", TxnOutcome);

                    }
                }
                catch (Exception ex)
                {
                    IsSuccess = false; TxnOutcome = ex.Message;
                    // An exception still produces log args, so the log call and the result below
                    // can read ErrCode and OutcomeMsg.
                    apiTxnLogArgs = APITools.SetAPITxnLogArgs(apiSession.TxnId[ThreadId], apiSession.ProfileName, ApiAction, IsSuccess, "", TxnOutcome);
                }

            }

            // Runs once per call on every branch, after the log args have been settled.
            apiSession.LogAPITxn(apiTxnLogArgs);
            // ErrorCode and TxnOutcome are taken from the log args rather than from the local
            // TxnOutcome, which reaches the caller only through SetAPITxnLogArgs.
            var signResp = new TxnRespWithSign()
            {
                IsSuccess = IsSuccess,
                ErrorCode = apiTxnLogArgs.ErrCode,
                TxnOutcome = apiTxnLogArgs.OutcomeMsg
            };
            // Success here means the scan and the envelope decode both worked; the Base64 decode
            // of Data is outside any try and can still throw to the caller.
            if (IsSuccess)
            {
                signResp.Sign = Convert.FromBase64String(apiResp.Data);
            }
            return signResp;
        }
        /// <summary>
        /// Same flow and request as SignPdfUsingAPI, including the SHA256 label; only the action
        /// name and thus the endpoint differ.
        /// </summary>
        public static TxnRespWithSign SignHashUsingAPI(byte[] hashtosign, APISession apiSession, int ThreadId , int SizeOrPages)
        {

            bool IsSuccess = false;
            // Selects the SignHash endpoint and is the action name recorded in the log.
            string ApiAction = "SignHash";
            string TxnOutcome = "Error in " + ApiAction;
            ApiTxnLogArgs apiTxnLogArgs = null;
            ApiResp apiResp = new ApiResp();

            // On a failed transaction start no request is sent, and the session's error code and
            // outcome are logged and returned.
            TxnResp txnResp = apiSession.StartAPITxn(ThreadId);
            if (!(IsSuccess = txnResp.IsSuccess))
            {
                apiTxnLogArgs = APITools.SetAPITxnLogArgs(apiSession.TxnId[ThreadId],
                                                                                    apiSession.ProfileName,
                                                                                    ApiAction,
                                                                                    IsSuccess,
                                                                                    txnResp.ErrorCode,
                                                                                    txnResp.TxnOutcome);
            }
            else
            {
                try
                {
                    var client = new RestClient(apiSession.BaseUrl + "/signer/CertificateV1/" + ApiAction);
                    var defaultWebProxy = WebRequest.DefaultWebProxy;
                    defaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
                    client.Proxy = defaultWebProxy;
                    var request = new RestRequest(Method.POST);
                    apiSession.AddApiHeaders(request, ThreadId);

                    PdfSignAPIReq _PdfSignAPIReq = new PdfSignAPIReq();
                    _PdfSignAPIReq.DataHash = Convert.ToBase64String(hashtosign);
                    _PdfSignAPIReq.HashAlgorithm = "SHA256";
                    _PdfSignAPIReq.CertProfileName = apiSession.ProfileName;
                    _PdfSignAPIReq.SizeOrPages = SizeOrPages;
                    if (string.IsNullOrEmpty(apiSession.CertificatePin))
                    {
                        _PdfSignAPIReq.TokenPin = apiSession.TokenPin;
                    }
                    else
                    {
                        _PdfSignAPIReq.TokenPin = apiSession.CertificatePin;
                    }

                    _PdfSignAPIReq.AppProfileName = apiSession.AppProfileName;
                    request.AddBody(_PdfSignAPIReq);
                    var response = client.Execute(request);

                    apiTxnLogArgs = APITools.ScanAPIResponse(apiSession.TxnId[ThreadId],
                                                                                            apiSession.ProfileName,
                                                                                            ApiAction,
                                                                                            response);


                    // Failed scans keep the scanned log args; successful ones are replaced below
                    // after decoding.
                    if (IsSuccess = apiTxnLogArgs.IsSuccess)
                    {
                        try
                        {
                            apiResp = JsonConvert.DeserializeObject<ApiResp>(response.Content.ToString());
                            TxnOutcome = "Success.";
                        }
                        catch
                        {
                            IsSuccess = false;
                            TxnOutcome = Properties.Resources.DecodingError;
                        }
                        // Rebuilt with an empty error code, so a successful decode reports no
                        // error code to the caller.
                        apiTxnLogArgs = APITools.SetAPITxnLogArgs(apiSession.TxnId[ThreadId],
                                                                                                  apiSession.ProfileName,
                                                                                                  ApiAction,
                                                                                                  IsSuccess, "", TxnOutcome);

                    }
                }
                catch (Exception ex)
                {
                    IsSuccess = false; TxnOutcome = ex.Message;
                    apiTxnLogArgs = APITools.SetAPITxnLogArgs(apiSession.TxnId[ThreadId], apiSession.ProfileName, ApiAction, IsSuccess, "", TxnOutcome);
                }

            }

            apiSession.LogAPITxn(apiTxnLogArgs);
            var signResp = new TxnRespWithSign()
            {
                IsSuccess = IsSuccess,
                ErrorCode = apiTxnLogArgs.ErrCode,
                TxnOutcome = apiTxnLogArgs.OutcomeMsg
            };
            if (IsSuccess)
            {
                // Data is decoded only when IsSuccess still holds after the envelope decode.
                signResp.Sign = Convert.FromBase64String(apiResp.Data);
            }
            return signResp;
        }

        /// <summary>
        /// Same flow as SignHashUsingAPI but posted to the SignIceGateHash action, with a different
        /// hash algorithm field.
        /// </summary>
        public static TxnRespWithSign SignIcegateHashUsingAPI(byte[] hashtosign, APISession apiSession, int ThreadId, int SizeOrPages)
        {

            bool IsSuccess = false;
            // Names both the endpoint segment and the logged action for this variant.
            string ApiAction = "SignIceGateHash";
            string TxnOutcome = "Error in " + ApiAction;
            ApiTxnLogArgs apiTxnLogArgs = null;
            ApiResp apiResp = new ApiResp();


            TxnResp txnResp = apiSession.StartAPITxn(ThreadId);
            if (!(IsSuccess = txnResp.IsSuccess))
            {
                apiTxnLogArgs = APITools.SetAPITxnLogArgs(apiSession.TxnId[ThreadId],
                                                                                    apiSession.ProfileName,
                                                                                    ApiAction,
                                                                                    IsSuccess,
                                                                                    txnResp.ErrorCode,
                                                                                    txnResp.TxnOutcome);
            }
            else
            {
                try
                {
                    var client = new RestClient(apiSession.BaseUrl + "/signer/CertificateV1/" + ApiAction);
                    var defaultWebProxy = WebRequest.DefaultWebProxy;
                    defaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
                    client.Proxy = defaultWebProxy;
                    var request = new RestRequest(Method.POST);
                    apiSession.AddApiHeaders(request, ThreadId);

                    PdfSignAPIReq _PdfSignAPIReq = new PdfSignAPIReq();
                    _PdfSignAPIReq.DataHash = Convert.ToBase64String(hashtosign);
                    // This is the only signing method that sends an empty HashAlgorithm instead of
                    // "SHA256"; the rest of the request matches the other two.
                    _PdfSignAPIReq.HashAlgorithm = "";
                    _PdfSignAPIReq.CertProfileName = apiSession.ProfileName;
                    _PdfSignAPIReq.SizeOrPages = SizeOrPages;
                    if (string.IsNullOrEmpty(apiSession.CertificatePin))
                    {
                        _PdfSignAPIReq.TokenPin = apiSession.TokenPin;
                    }
                    else
                    {
                        _PdfSignAPIReq.TokenPin = apiSession.CertificatePin;
                    }

                    _PdfSignAPIReq.AppProfileName = apiSession.AppProfileName;
                    request.AddBody(_PdfSignAPIReq);
                    var response = client.Execute(request);

                    apiTxnLogArgs = APITools.ScanAPIResponse(apiSession.TxnId[ThreadId],
                                                                                            apiSession.ProfileName,
                                                                                            ApiAction,
                                                                                            response);


                    if (IsSuccess = apiTxnLogArgs.IsSuccess)
                    {
                        try
                        {
                            apiResp = JsonConvert.DeserializeObject<ApiResp>(response.Content.ToString());
                            TxnOutcome = "Success.";
                        }
                        catch
                        {
                            IsSuccess = false;
                            TxnOutcome = Properties.Resources.DecodingError;
                        }
                        // Overwrites the scanned log args after a successful scan, so the returned
                        // outcome reflects the decode step rather than the raw response.
                        apiTxnLogArgs = APITools.SetAPITxnLogArgs(apiSession.TxnId[ThreadId],
                                                                                                  apiSession.ProfileName,
                                                                                                  ApiAction,
                                                                                                  IsSuccess, "", TxnOutcome);

                    }
                }
                catch (Exception ex)
                {
                    IsSuccess = false; TxnOutcome = ex.Message;
                    apiTxnLogArgs = APITools.SetAPITxnLogArgs(apiSession.TxnId[ThreadId], apiSession.ProfileName, ApiAction, IsSuccess, "", TxnOutcome);
                }

            }

            // As in the other signing methods, logging happens before the response object is built
            // and the signature decoded.
            apiSession.LogAPITxn(apiTxnLogArgs);
            var signResp = new TxnRespWithSign()
            {
                IsSuccess = IsSuccess,
                ErrorCode = apiTxnLogArgs.ErrCode,
                TxnOutcome = apiTxnLogArgs.OutcomeMsg
            };
            if (IsSuccess)
            {
                // A Data value that is not valid Base64 throws here, outside the try blocks above.
                signResp.Sign = Convert.FromBase64String(apiResp.Data);
            }
            return signResp;
        }

    }

}
