using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using BridaZo.Stubs.SigningService;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using RestSharp;
using Xunit;

namespace bridazo.Tests
{
    /// <summary>The signing service calls and the API signature source, against the service stand-in.</summary>
    public class ApiTests : IDisposable
    {
        private const long CscId = 4242;
        /// <summary>
        /// StartTxnError is the outcome text when StartAPITxn refuses a call.
        /// </summary>
        private const string Password = "api-pass", Pin = "1234", StartTxnError = "Challan Not Generated";
        /// <summary>
        /// The validity runs from yesterday to a year ahead, so the current time falls inside it.
        /// </summary>
        private static readonly TestCert Signer = TestCert.Issue("CN=API Signer, O=BridaZo Test, C=IN", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddYears(1));
        private readonly SigningServiceStandIn service;

        public ApiTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            service = new SigningServiceStandIn(port, Signer.Key.Private, Signer.BcCertificate)
            {
                CscId = CscId, UserId = "apiuser", Password = Password, TokenPin = Pin, ApiBalance = 10
            };
            // Each profile maps to a key label; the key-auth tests use KEY-DOC.
            service.Profiles["DocSigner"] = "KEY-DOC";
            service.Profiles["Icegate"] = "KEY-ICE";
        }

        public void Dispose() => service.Dispose();

        /// <summary>A caller's session that overrides the audit callback.</summary>
        private class AuditedSession : APISession
        {
            public readonly List<ApiTxnLogArgs> Log = new List<ApiTxnLogArgs>();
            /// <summary>
            /// Collecting every record lets tests count calls and match TxnIds to requests.
            /// </summary>
            public override void LogAPITxn(ApiTxnLogArgs e) => Log.Add(e);
        }

        /// <summary>
        /// AppProfileName is sent as ClientAppProfName.
        /// </summary>
        private AuditedSession Session() => new AuditedSession
        {
            BaseUrl = service.BaseUrl, CscId = CscId, Password = Password,
            ProfileName = "DocSigner", TokenPin = Pin, AppProfileName = "App1"
        };

        private static byte[] Sha256(byte[] data) => SHA256.Create().ComputeHash(data);

        /// <summary>Checks a detached PKCS#7 signature of a SHA-256 digest, made by the service's key.</summary>
        private static void AssertDetachedSignature(byte[] pkcs7, byte[] digest)
        {
            // Keying the detached content by the SHA-256 OID makes CMS check the signature against
            // the given digest, not against the original data.
            var cms = new CmsSignedData(new Dictionary<string, byte[]> { [NistObjectIdentifiers.IdSha256.Id] = digest }, pkcs7);
            SignerInformation signer = cms.GetSignerInfos().GetSigners().Single();
            // Signed attributes are required because the digest is checked through them; a bare
            // signature over the digest would fail here.
            Assert.NotNull(signer.SignedAttributes);
            var cert = cms.GetCertificates().EnumerateMatches(signer.SignerID).Single();
            Assert.Equal(Signer.BcCertificate, cert);
            Assert.True(signer.Verify(cert));
        }

        /// <summary>Checks the ICEGATE signature: SHA1withRSA over the SHA-256 digest of the data.</summary>
        private static void AssertIcegateSignature(byte[] signature, byte[] data)
        {
            // ICEGATE signs the 32-byte SHA-256 digest with SHA1withRSA, so SHA-1 runs over the
            // digest, not over the data.
            var verifier = SignerUtilities.GetSigner("SHA1WITHRSA");
            verifier.Init(false, Signer.BcCertificate.GetPublicKey());
            byte[] digest = Sha256(data);
            verifier.BlockUpdate(digest, 0, digest.Length);
            Assert.True(verifier.VerifySignature(signature));
        }

        [Fact]
        public void GetSigingCertificate_ReturnsTheProfileCertificate()
        {
            var resp = SharedAPI.GetSigingCertificate(Session());
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            Assert.Equal(Signer.Certificate.Thumbprint, resp.RespObj.Thumbprint);
        }

        [Fact]
        public void GetApiBalance_ReportsTheAccountBalance()
        {
            var resp = SharedAPI.GetApiBalance(Session());
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            Assert.Equal(10, resp.RespObj.ApiBal);
            Assert.Equal(service.ApiBalanceExpiry, resp.RespObj.ApiBalExpDt);
        }

        [Fact]
        public void GetCertProfiles_ListsTheAccountProfiles()
        {
            var resp = SharedAPI.GetCertProfiles(Session());
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            // Sorting makes the check independent of the order the service lists profiles.
            Assert.Equal(new[] { "DocSigner", "Icegate" }, resp.lstRespObj.Select(p => p.ProfileName).OrderBy(n => n));
            Assert.All(resp.lstRespObj, p => Assert.True(p.ProfileActive));
        }

        [Fact]
        public void GetCscRegistration_ReturnsTheAccountDetails_AndRefusesAWrongPassword()
        {
            var resp = SharedAPI.GetCscRegistration(service.RegistrationUrl, "apiuser", Password, "SITE-1", "Pune");
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            Assert.Equal(CscId, resp.RespObj.CscId);
            Assert.Equal("apiuser", resp.RespObj.UserId);
            Assert.Equal(service.BaseUrl, resp.RespObj.ApiBaseUrl);
            var req = service.Requests.Single();
            Assert.Equal("SITE-1", req.Query["SiteKey"]);
            // Registration ids start with "RegRq" rather than the CscId form, since no CscId is
            // known yet.
            Assert.StartsWith("RegRq", req.Headers["TxnId"]);

            var refused = SharedAPI.GetCscRegistration(service.RegistrationUrl, "apiuser", "wrong", "SITE-1", "Pune");
            Assert.False(refused.IsSuccess);
            Assert.Null(refused.RespObj);
            Assert.Equal("Invalid UserId or Password.", refused.TxnOutcome);
        }

        [Fact]
        public void SignPdfUsingAPI_ReturnsADetachedPkcs7OfTheHash_AndLowersTheBalance()
        {
            byte[] hash = Sha256(Encoding.UTF8.GetBytes("pdf byte range"));
            var resp = SharedAPI.SignPdfUsingAPI(hash, Session(), 0, 3);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            AssertDetachedSignature(resp.Sign, hash);
            Assert.Equal(9, service.ApiBalance);
            // The last argument, 3 pages, is sent as the string "3".
            Assert.Equal("3", (string)JObject.Parse(service.Requests.Single().Body)["SizeOrPages"]);
        }

        [Fact]
        public void SignHashUsingAPI_ReturnsADetachedPkcs7OfTheHash_AndLowersTheBalance()
        {
            byte[] hash = Sha256(Encoding.UTF8.GetBytes("some data"));
            var resp = SharedAPI.SignHashUsingAPI(hash, Session(), 0, 0);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            AssertDetachedSignature(resp.Sign, hash);
            Assert.Equal(9, SharedAPI.GetApiBalance(Session()).RespObj.ApiBal);
        }

        [Fact]
        public void SignIcegateHashUsingAPI_ReturnsTheIcegateRsaSignature()
        {
            byte[] data = Encoding.ASCII.GetBytes("<ICEGATE>bill of entry</ICEGATE>");
            var session = Session();
            session.ProfileName = "Icegate";
            var resp = SharedAPI.SignIcegateHashUsingAPI(Sha256(data), session, 0, 0);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            AssertIcegateSignature(resp.Sign, data);
            Assert.Equal(9, service.ApiBalance);
        }

        [Fact]
        public void GetProfKeyLabelAuthStatus_ReportsTheProfileKeyLabel()
        {
            var resp = KeyAuthAPI.GetProfKeyLabelAuthStatus(Session());
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            Assert.Equal("KEY-DOC", resp.RespObj.KeyLabel);
            Assert.False(resp.RespObj.IsOTPRequired);
        }

        [Fact]
        public async System.Threading.Tasks.Task GenKeyAuthOTPAsync_MakesTheKeyLabelRequireAnOtp()
        {
            var session = Session();
            var resp = await KeyAuthAPI.GenKeyAuthOTPAsync(session, "KEY-DOC");
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            Assert.NotNull(service.PendingOtp("KEY-DOC"));
            Assert.True(KeyAuthAPI.GetProfKeyLabelAuthStatus(session).RespObj.IsOTPRequired);
            Assert.Equal("App1", service.Requests.First().Query["ClientAppProfName"]);
            // The TxnId is "0", then the CscId 4242, then 14 or 15 more digits; for example
            // "04242" followed by a 14-digit tail gives 19 characters.
            Assert.Matches(new Regex("^04242[0-9]{14,15}$"), service.Requests.First().Headers["TxnId"]);
            Assert.Equal(service.Requests.First().Headers["TxnId"], session.Log.First().TxnID);
        }

        [Fact]
        public async System.Threading.Tasks.Task SetKeyAuthOTPAsync_RefusesAWrongOtp_AndAuthorisesWithTheIssuedOne()
        {
            var session = Session();
            Assert.True((await KeyAuthAPI.GenKeyAuthOTPAsync(session, "KEY-DOC")).IsSuccess);
            string otp = service.PendingOtp("KEY-DOC");

            // This picks an OTP that always differs from the issued one, whichever value was
            // issued.
            var wrong = await KeyAuthAPI.SetKeyAuthOTPAsync(session, "KEY-DOC", otp == "000000" ? "111111" : "000000");
            Assert.False(wrong.IsSuccess);
            Assert.Equal("E105", wrong.ErrorCode);

            // A new session keeps its log apart, so Single() sees only the successful
            // authorisation.
            var fresh = Session();
            var ok = await KeyAuthAPI.SetKeyAuthOTPAsync(fresh, "KEY-DOC", otp);
            Assert.True(ok.IsSuccess, ok.TxnOutcome);
            Assert.Matches(new Regex("^04242[0-9]{14,15}$"), fresh.Log.Single().TxnID);
            // Without a password the call is refused before any request, so only three KeyAuthOTP
            // requests reach the service: generate, the wrong set, and the good set.
            fresh.Password = null;
            Assert.Equal(StartTxnError, (await KeyAuthAPI.SetKeyAuthOTPAsync(fresh, "KEY-DOC", otp)).TxnOutcome);
            Assert.Equal(3, service.Requests.Count(r => r.Path.EndsWith("KeyAuthOTP")));
            // After a successful set, the key label no longer asks for an OTP, even when read
            // through the first session.
            Assert.False(KeyAuthAPI.GetProfKeyLabelAuthStatus(session).RespObj.IsOTPRequired);
        }

        [Fact]
        public void ApiSession_SendsItsHeaders_RaisesStartingApiTxn_AndLogsOneRecordPerCall()
        {
            var session = Session();
            int started = 0;
            session.StartingApiTxn += (s, e) => started++;
            byte[] hash = Sha256(new byte[] { 1, 2, 3 });

            Assert.True(SharedAPI.GetApiBalance(session).IsSuccess);
            Assert.True(SharedAPI.SignHashUsingAPI(hash, session, 0, 0).IsSuccess);
            Assert.True(SharedAPI.SignHashUsingAPI(hash, session, 1, 0).IsSuccess);

            Assert.Equal(3, started);
            Assert.Equal(3, session.Log.Count);
            var reqs = service.Requests;
            Assert.All(reqs, r =>
            {
                Assert.Equal(CscId.ToString(), r.Headers["CscId"]);
                Assert.Equal(Password, r.Headers["Password"]);
                Assert.StartsWith("CSL", r.Headers["AppVer"]);
                Assert.Matches(new Regex("^04242[0-9]{14,15}$"), r.Headers["TxnId"]);
            });
            // The ThreadId header carries the index passed to each call: 0 for the balance call, 0
            // and 1 for the two signatures.
            Assert.Equal(new[] { "0", "0", "1" }, reqs.Select(r => r.Headers["ThreadId"]));
            // The loop starts at 1 because Log[0] is the balance call, which is not a SignHash
            // action.
            for (int i = 1; i < 3; i++)
            {
                Assert.Equal(reqs[i].Headers["TxnId"], session.Log[i].TxnID);
                Assert.Equal("SignHash", session.Log[i].ApiAction);
                Assert.Equal("DocSigner", session.Log[i].SigningProfile);
                Assert.True(session.Log[i].IsSuccess);
            }
        }

        [Fact]
        public void StartAPITxn_FromSeveralThreadsOfOneSession_GivesEachThreadIndexItsId()
        {
            // Three hundred rounds of 16 parallel starts on one session give a race in the
            // per-thread id store a chance to appear. A lost or overwritten id would fail the
            // pattern below.
            for (int round = 0; round < 300; round++)
            {
                var session = Session();
                System.Threading.Tasks.Parallel.For(0, 16, i => Assert.True(session.StartAPITxn(i).IsSuccess));
                for (int i = 0; i < 16; i++)
                {
                    var request = new RestRequest();
                    session.AddApiHeaders(request, i);
                    // AddApiHeaders reads the id that StartAPITxn stored for the same thread index
                    // i.
                    Assert.Matches(new Regex("^04242[0-9]{14,15}$"), (string)request.Parameters.Single(p => p.Name == "TxnId").Value);
                }
            }
        }

        [Fact]
        public void SignOtherFile_WithApiSource_FillsTheTemplateWithTheServiceSignature()
        {
            byte[] input = Encoding.UTF8.GetBytes("{\"invoice\":42}");
            var setting = new SignatureSetting { SignatureSource = SignatureSources.API, SigningApiSetting = Session() };
            var resp = new SDSigner().SignOtherFile(input, setting, TemplateTypes.json,
                "{\"data\":\"_#Data#_\",\"sign\":\"_#SignedData#_\",\"cert\":\"_#Certificate#_\"}");
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            var signed = JObject.Parse(Encoding.UTF8.GetString(resp.SignedFile));
            // Data holds the base64 input and cert the raw certificate. Sign holds a detached
            // PKCS#7 over the input's SHA-256.
            Assert.Equal(Convert.ToBase64String(input), (string)signed["data"]);
            Assert.Equal(Convert.ToBase64String(Signer.Certificate.RawData), (string)signed["cert"]);
            AssertDetachedSignature(Convert.FromBase64String((string)signed["sign"]), Sha256(input));
            Assert.Equal(9, service.ApiBalance);
        }

        [Fact]
        public void SignPDFDocument_WithApiSource_SignsTheFirstPage_AndLowersTheBalance()
        {
            PdfSourceTests.AssertSignsFirstPage(new SignatureSetting { SignatureSource = SignatureSources.API, SigningApiSetting = Session() }, "API Signer");
            // Signing a PDF through the API uses two units of balance, so it drops from 10 to 8.
            Assert.Equal(8, service.ApiBalance);
        }

        [Fact]
        public void SignPDFDocument_ThreadTwoOnAFreshSession_SendsThatThreadsTxnId_AndLogsEachCallWithItsTxnIdProfileAndAction()
        {
            var session = Session();
            var setting = new SignatureSetting { SignatureSource = SignatureSources.API, SigningApiSetting = session, TextAppearenceSettings = new TextAppearenceSetting(),
                PositionSettings = new PositionSetting { SignOnPage = SignOnPageType.FirstPage, SignaturePosition = SignaturePositionType.BottomRight } };
            TxnRespWithFile resp = new SDSigner(2).SignPDFDocument(TestPdf.Create("Invoice one"), setting);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);

            var reqs = service.Requests;
            // Only the second request carries the signer's thread index 2; the first goes on index
            // 0.
            Assert.Equal(new[] { "0", "2" }, reqs.Select(r => r.Headers["ThreadId"]));
            Assert.Matches(new Regex("^04242[0-9]{14,15}$"), reqs[1].Headers["TxnId"]);
            Assert.Equal(2, session.Log.Count);
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(reqs[i].Headers["TxnId"], session.Log[i].TxnID);
                Assert.Equal("DocSigner", session.Log[i].SigningProfile);
                // The logged action is the last segment of the request path.
                Assert.Equal(reqs[i].Path.Split('/').Last(), session.Log[i].ApiAction);
                Assert.True(session.Log[i].IsSuccess);
            }
        }

        [Fact]
        public void SignIcegateFile_WithApiSource_AppendsTheIcegateSignature()
        {
            byte[] input = Encoding.ASCII.GetBytes("<BE><No>1001</No></BE>");
            var session = Session();
            session.ProfileName = "Icegate";
            var setting = new SignatureSetting { SignatureSource = SignatureSources.API, SigningApiSetting = session };
            var resp = new SDSigner().SignIcegateFile(input, setting, TemplateTypes.icegateTextOrXml, ContentToSignTypes.EntireFile);
            Assert.True(resp.IsSuccess, resp.TxnOutcome);
            string text = Encoding.UTF8.GetString(resp.SignedFile);
            Assert.StartsWith("<BE><No>1001</No></BE>", text);
            // The signature is appended between the START-SIGNATURE tags, and the original content
            // stays at the front.
            var m = Regex.Match(text, "<START-SIGNATURE>(.*)</START-SIGNATURE>");
            AssertIcegateSignature(Convert.FromBase64String(m.Groups[1].Value), input);
            Assert.Contains("<START-CERTIFICATE>" + Convert.ToBase64String(Signer.Certificate.RawData) + "</START-CERTIFICATE>", text);
        }

        [Fact]
        public void Signing_WithWrongPasswordPinOrProfile_IsRefusedWithTheServiceCode()
        {
            byte[] hash = Sha256(new byte[] { 9 });
            var cases = new (Action<APISession> spoil, string code)[]
            {
                (s => s.Password = "wrong", "E101"),
                (s => s.TokenPin = "9999", "E102"),
                (s => s.ProfileName = "NoSuchProfile", "E103"),
            };
            foreach (var (spoil, code) in cases)
            {
                var session = Session();
                spoil(session);
                var resp = SharedAPI.SignHashUsingAPI(hash, session, 0, 0);
                Assert.False(resp.IsSuccess);
                Assert.Equal(code, resp.ErrorCode);
                Assert.Null(resp.Sign);
                // The failure is logged once, with the same service code.
                Assert.Equal(code, session.Log.Single().ErrCode);
            }
            // No profile is needed for a balance query; the wrong password alone causes the
            // refusal.
            var balance = SharedAPI.GetApiBalance(new AuditedSession { BaseUrl = service.BaseUrl, CscId = CscId, Password = "wrong" });
            Assert.False(balance.IsSuccess);
            Assert.Equal("Invalid CscId or Password.", balance.TxnOutcome);
            // Refused signatures do not charge the account, so the balance stays at its starting
            // 10.
            Assert.Equal(10, service.ApiBalance);
        }

        [Fact]
        public void Signing_WithMissingCredentials_IsRefusedBeforeAnyRequest()
        {
            byte[] hash = Sha256(new byte[] { 7 });
            // Each case leaves one credential missing: a null PIN, an empty profile, a null
            // password, or CscId 0. Each is caught before the transaction starts.
            var spoilers = new Action<APISession>[]
            {
                s => s.TokenPin = null,
                s => s.ProfileName = "",
                s => s.Password = null,
                s => s.CscId = 0,
            };
            foreach (var spoil in spoilers)
            {
                var session = Session();
                spoil(session);
                var resp = SharedAPI.SignPdfUsingAPI(hash, session, 0, 1);
                Assert.False(resp.IsSuccess);
                Assert.Equal(StartTxnError, resp.TxnOutcome);
                // A refused start still writes exactly one failed log record.
                Assert.False(session.Log.Single().IsSuccess);
            }
            Assert.Empty(service.Requests);
        }

        [Fact]
        public void Signing_CancelledFromStartingApiTxn_SendsNothing()
        {
            var session = Session();
            // The handler cancels during the start event. The outcome becomes "Cancelled: "
            // followed by the message.
            session.StartingApiTxn += (s, e) => { session.CancleApiTxn = true; session.CancelApiMsg = "stopped by user"; };
            var resp = SharedAPI.SignHashUsingAPI(Sha256(new byte[] { 5 }), session, 0, 0);
            Assert.False(resp.IsSuccess);
            Assert.Equal("Cancelled: stopped by user", resp.TxnOutcome);
            Assert.Empty(service.Requests);
            // A cancelled call is still logged once, even though nothing is sent.
            Assert.Single(session.Log);
        }

        [Fact]
        public void ScanAPIResponse_AppliesItsRulesInOrder()
        {
            ApiTxnLogArgs Scan(HttpStatusCode status, string content, string description = "OK") =>
                APITools.ScanAPIResponse("T1", "P1", "Act", new RestResponse { StatusCode = status, StatusDescription = description, Content = content });

            // A non-success HTTP status is checked first. The error code is the numeric status and
            // the message is the status description.
            var serverError = Scan(HttpStatusCode.InternalServerError, "oops", "Internal Server Error");
            Assert.False(serverError.IsSuccess);
            Assert.Equal("500", serverError.ErrCode);
            Assert.Equal("Internal Server Error", serverError.OutcomeMsg);

            // An empty body on 200 counts as a failure with the connectivity message.
            var empty = Scan(HttpStatusCode.OK, "");
            Assert.False(empty.IsSuccess);
            Assert.Equal("Failed to get Response. Check connectivity or API settings.", empty.OutcomeMsg);
            // Success-shaped bodies cannot override a 502, because the status is checked before
            // the body.
            foreach (string successBody in new[] { "{\"Status_cd\":\"1\"}", "{\"isSuccess\":true}" })
            {
                var badGateway = Scan(HttpStatusCode.BadGateway, successBody, "Bad Gateway");
                Assert.Equal((false, "502", "Bad Gateway"), (badGateway.IsSuccess, badGateway.ErrCode, badGateway.OutcomeMsg));
            }

            // When Status_cd is "0", the error code comes from Error_cd and the message from
            // Message.
            var refused = Scan(HttpStatusCode.OK, "{\"Status_cd\":\"0\",\"Error_cd\":\"E9\",\"Message\":\"No\"}");
            Assert.False(refused.IsSuccess);
            Assert.Equal(("E9", "No", "T1", "Act"), (refused.ErrCode, refused.OutcomeMsg, refused.TxnID, refused.ApiAction));

            var ok = Scan(HttpStatusCode.OK, "{\"Status_cd\":\"1\",\"Data\":\"x\"}");
            Assert.Equal((true, "T1", "P1", "Act"), (ok.IsSuccess, ok.TxnID, ok.SigningProfile, ok.ApiAction));

            // A 202 is not treated as an error status, so the body's isSuccess false decides the
            // result.
            var txnFail = Scan(HttpStatusCode.Accepted, "{\"isSuccess\":false,\"txnOutcome\":\"Denied\"}");
            Assert.False(txnFail.IsSuccess);
            Assert.Equal("Denied", txnFail.OutcomeMsg);
            Assert.True(Scan(HttpStatusCode.OK, "{\"isSuccess\":true}").IsSuccess);
            // A body that matches neither shape is treated as a success.
            var unmatched = Scan(HttpStatusCode.OK, "[]");
            Assert.Equal((true, "T1", "P1", "Act"), (unmatched.IsSuccess, unmatched.TxnID, unmatched.SigningProfile, unmatched.ApiAction));
        }
    }
}
