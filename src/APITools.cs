using Newtonsoft.Json;
using RestSharp;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace bridazo
{
    /// <summary>
    /// <b>Note:</b> API consuming methods. To be used only in case of API is consumed with this library classes.
    /// </summary>
    public static class APITools
    {
        /// <summary>
        /// Scans the API REST response and returns as ApiTxnLogArgs structure used for cosuming audit log entries in database.
        /// </summary>
        /// <param name="TxnID">Transaction ID</param>
        /// <param name="SigningProfile">Signing profile name</param>
        /// <param name="response">API call response.</param>
        /// <param name="APIAction">API call action name</param>
        /// <returns>ApiTxnLogArgs structure used for cosuming audit log entries in database.</returns>
        public static ApiTxnLogArgs ScanAPIResponse(string TxnID, string SigningProfile, string APIAction, IRestResponse response)
        {
            // A non-200/202 status is a failure that only a body reporting a failure replaces.
            ApiTxnLogArgs rslt = null;
            int responseCode = (int)response.StatusCode;
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Accepted)
            {
                rslt = SetAPITxnLogArgs(TxnID, SigningProfile, APIAction, false, responseCode.ToString(), response.StatusDescription);
            }

            // Empty content is a connectivity failure.
            if (string.IsNullOrEmpty(response.Content))
            {
                return SetAPITxnLogArgs(TxnID, SigningProfile, APIAction, false, "", "Failed to get Response. Check connectivity or API settings.");
            }

            // Matches the exact text "\"Status_cd\":\"0\"" with no whitespace. A body containing a
            // space after the colon falls through to the later checks.
            if (response.Content.Contains("\"Status_cd\":\"0\""))
            {
                var apiSt = JsonConvert.DeserializeObject<RespErrPl>(response.Content);
                rslt = SetAPITxnLogArgs(TxnID, SigningProfile, APIAction, false, apiSt.Error_cd, apiSt.Message);
            }
            else if (response.Content.Contains("\"Status_cd\":\"1\""))
            {
                rslt = rslt ?? SetAPITxnLogArgs(TxnID, SigningProfile, APIAction, true);
            }
            else if (response.Content.Contains("isSuccess"))
            {
                // Bodies shaped like TxnResp are matched by the field name only, in any letter
                // case that Contains allows as written.
                var apiSt = JsonConvert.DeserializeObject<TxnResp>(response.Content);
                rslt = rslt != null && apiSt.IsSuccess ? rslt : SetAPITxnLogArgs(TxnID, SigningProfile, APIAction, apiSt.IsSuccess, "", apiSt.TxnOutcome);
            }
            // A body that matches nothing is treated as success, unless an earlier check failed.
            return rslt == null ? SetAPITxnLogArgs(TxnID, SigningProfile, APIAction, true) : rslt;
        }

        /// <summary>
        /// Set API Transaction Log Parameters.
        /// </summary>
        /// <param name="TxnID">Transaction ID</param>
        /// <param name="SigningProfile">Signing profile name</param>
        /// <param name="ApiAction">API Action</param>
        /// <param name="IsSuccess">Transaction success or failure.</param>
        /// <param name="ErrorCode">Error Code</param>
        /// <param name="ErrorMsg">Error Message</param>
        /// <returns>API Log Structure Class.</returns>
        public static ApiTxnLogArgs SetAPITxnLogArgs(string TxnID, string SigningProfile, string ApiAction, bool IsSuccess, string ErrorCode = "", string ErrorMsg = "")
        {
            var rslt = new ApiTxnLogArgs();
            rslt.TxnDateTime = DateTime.Now;
            rslt.TxnID = TxnID;
            rslt.SigningProfile = SigningProfile;
            rslt.IsSuccess = IsSuccess;
            rslt.ApiAction = ApiAction;
            // The error code and message are stored only on failure. Success records keep them
            // null.
            if (!IsSuccess)
            {
                rslt.ErrCode = ErrorCode;
                rslt.OutcomeMsg = ErrorMsg;
            }
            return rslt;
        }
    }
}
