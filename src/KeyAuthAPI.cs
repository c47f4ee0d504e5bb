using RestSharp;
using System;
using System.Net;
using System.Threading.Tasks;

namespace bridazo
{
    /// <summary>
    /// Calls that read and set the one-time-password authorisation of HSM signing key labels.
    /// </summary>
    public static class KeyAuthAPI
    {
        /// <summary>
        /// Get Profile Key Label Authorization Status
        /// </summary>
        /// <param name="sessionInfo">Session Info Object</param>
        public static TxnRespWithObj<ProfKeyLabelAuthStatus> GetProfKeyLabelAuthStatus(APISession sessionInfo)
        {
            var IsSuccess = false;
            var result = "Error";
            ApiTxnLogArgs Args = null;
            ProfKeyLabelAuthStatus respObj = null;
            // If the session refuses to start a transaction, no request is sent, and the refusal
            // is logged and returned.
            TxnResp started = sessionInfo.StartAPITxn();
            if (!started.IsSuccess)
            {
                sessionInfo.LogAPITxn(APITools.SetAPITxnLogArgs(sessionInfo.TxnId[0], null, null, false, started.ErrorCode, started.TxnOutcome));
                return new TxnRespWithObj<ProfKeyLabelAuthStatus> { IsSuccess = false, TxnOutcome = started.TxnOutcome };
            }
            try
            {
                RestClient client = new RestClient(sessionInfo.BaseUrl + "/signer/CSCUtilsV1/GetProfKeyLabelAuthStatus");
                var proxy = WebRequest.DefaultWebProxy;
                // Uses the process-wide default proxy and sets its credentials to those of the
                // current Windows user. This changes the shared proxy object for every user of it.
                proxy.Credentials = CredentialCache.DefaultCredentials;
                client.Proxy = proxy;
                RestRequest request = new RestRequest(Method.GET);
                sessionInfo.AddApiHeaders(request);
                request.AddQueryParameter("ProfileName", sessionInfo.ProfileName);
                IRestResponse response = client.Execute(request);

                
                // No profile or action is passed, so the log record for this call has neither.
                Args = APITools.ScanAPIResponse(sessionInfo.TxnId[0], null, null, response);
                // On success OutcomeMsg is null, but it is replaced by "Success" once decoding
                // works.
                result = Args.OutcomeMsg;
                // Assignment, not comparison. IsSuccess takes the scan result and the branch runs
                // only on success.
                if (IsSuccess = Args.IsSuccess)
                {
                    try
                    {
                        respObj = Newtonsoft.Json.JsonConvert.DeserializeObject<ProfKeyLabelAuthStatus>(response.Content.ToString());
                        result = "Success";
                    }
                    catch
                    {
                        IsSuccess = false;
                        result = Properties.Resources.DecodingError;
                    }
                }
            }
            catch (Exception ex)
            {
                IsSuccess = false;
                result = ex.Message;
            }
            // Args is still null when the request threw, so LogAPITxn must accept null.
            sessionInfo.LogAPITxn(Args);
            return new TxnRespWithObj<ProfKeyLabelAuthStatus> { IsSuccess = IsSuccess, TxnOutcome = result, RespObj = respObj };
        }

        /// <summary>
        /// Generate Key Authorization OTP.
        /// </summary>
        /// <param name="sessionInfo">Session Info Object</param>
        /// <param name="KeyLabel">KeyLabel</param>
        public static async Task<TxnResp> GenKeyAuthOTPAsync(APISession sessionInfo, string KeyLabel)
        {
            var rslt = new TxnResp();
            ApiTxnLogArgs Args = null;
            TxnResp started = sessionInfo.StartAPITxn();
            if (!started.IsSuccess)
            {
                sessionInfo.LogAPITxn(APITools.SetAPITxnLogArgs(sessionInfo.TxnId[0], sessionInfo.ProfileName, "GenKeyAuthOTP", false, started.ErrorCode, started.TxnOutcome));
                return started;
            }
            try
            {
                RestClient client = new RestClient(sessionInfo.BaseUrl + "/signer/KeyAuthV1/GenKeyAuthOTP");
                var proxy = WebRequest.DefaultWebProxy;
                proxy.Credentials = CredentialCache.DefaultCredentials;
                client.Proxy = proxy;
                RestRequest request = new RestRequest(Method.GET);
                sessionInfo.AddApiHeaders(request);
                request.AddQueryParameter("KeyLabel", KeyLabel);
                request.AddQueryParameter("ClientAppProfName", sessionInfo.AppProfileName);
                // Runs synchronously despite the async signature, so the caller's thread blocks
                // until the reply arrives.
                IRestResponse response = client.Execute(request);

                
                Args = APITools.ScanAPIResponse(sessionInfo.TxnId[0], sessionInfo.ProfileName, "GenKeyAuthOTP", response);
                rslt.IsSuccess = Args.IsSuccess;
                rslt.TxnOutcome = Args.OutcomeMsg;
                // ErrCode is null on success and on any failure caught below.
                rslt.ErrorCode = Args.ErrCode;
            }
            catch (Exception ex)
            {
                rslt.IsSuccess = false;
                rslt.TxnOutcome = ex.Message;
            }
            sessionInfo.LogAPITxn(Args);
            return rslt;
        }

        /// <summary>
        /// Set Key Authorization OTP.
        /// </summary>
        /// <param name="sessionInfo">Session Info Object</param>
        /// <param name="KeyLabel">KeyLabel</param>
        /// <param name="OTP">Auth OTP</param>
        public static async Task<TxnResp> SetKeyAuthOTPAsync(APISession sessionInfo, string KeyLabel, string OTP)
        {
            var rslt = new TxnResp();
            ApiTxnLogArgs Args = null;
            TxnResp started = sessionInfo.StartAPITxn();
            if (!started.IsSuccess)
            {
                sessionInfo.LogAPITxn(APITools.SetAPITxnLogArgs(sessionInfo.TxnId[0], sessionInfo.ProfileName, "SetKeyAuthOTP", false, started.ErrorCode, started.TxnOutcome));
                return started;
            }
            try
            {
                RestClient client = new RestClient(sessionInfo.BaseUrl + "/signer/KeyAuthV1/SetKeyAuthOTP");
                var proxy = WebRequest.DefaultWebProxy;
                proxy.Credentials = CredentialCache.DefaultCredentials;
                client.Proxy = proxy;
                RestRequest request = new RestRequest(Method.POST);
                sessionInfo.AddApiHeaders(request);
                
                    var body = new ReqSetKeyAuthOTP()
                    {
                        ClientAppProfName = sessionInfo.AppProfileName,
                        KeyLabel = KeyLabel,
                        OTP = OTP
                    };
                // Serialised as JSON because AddApiHeaders has already set the request format.
                request.AddBody(body);                
                IRestResponse response = client.Execute(request);

                
                Args = APITools.ScanAPIResponse(sessionInfo.TxnId[0], sessionInfo.ProfileName, "SetKeyAuthOTP", response);
                rslt.IsSuccess = Args.IsSuccess;
                rslt.TxnOutcome = Args.OutcomeMsg;
                rslt.ErrorCode = Args.ErrCode;
            }
            catch (Exception ex)
            {
                rslt.IsSuccess = false;
                rslt.TxnOutcome = ex.Message;
            }
            // Logged whether or not the call succeeded. Args is null when an exception occurred
            // before the scan.
            sessionInfo.LogAPITxn(Args);
            return rslt;
        }
    }
}
