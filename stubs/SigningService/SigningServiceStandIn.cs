// Stand-in for the remote signing service that BridaZo.lib calls at APISession.BaseUrl + "/signer/..."
// and at the registration URL (the maker's server, which can't be had here). An HttpListener on
// 127.0.0.1 holding one test account and the key and certificate its caller gives; it answers the
// paths, methods, headers and JSON bodies the library's SharedAPI and KeyAuthAPI use, checks the
// account (CscId, Password headers), the profile and the token PIN, signs for real, lowers the
// balance for each signing and keeps each key label's OTP until SetKeyAuthOTP brings it back.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using IssuerAndSerialNumber = Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using Time = Org.BouncyCastle.Asn1.Cms.Time;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace BridaZo.Stubs.SigningService
{
    /// <summary>One request as the stand-in received it.</summary>
    public class ReceivedRequest
    {
        public string Method;
        public string Path;
        public NameValueCollection Headers;
        public NameValueCollection Query;
        public string Body;
    }

    public sealed class SigningServiceStandIn : IDisposable
    {
        public const string RegistrationPath = "/Registration/GetCscRegistration";

        // The test account.
        public long CscId { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string TokenPin { get; set; }
        /// <summary>Certificate profile name to the HSM key label it signs with.</summary>
        public Dictionary<string, string> Profiles { get; } = new Dictionary<string, string>();
        public double ApiBalance { get; set; }
        public DateTime ApiBalanceExpiry { get; set; } = DateTime.Today.AddYears(1);

        public string BaseUrl { get; }
        public string RegistrationUrl => BaseUrl + RegistrationPath;

        private readonly AsymmetricKeyParameter key;
        private readonly X509Certificate certificate;
        private readonly HttpListener listener = new HttpListener();
        private readonly Thread loop;
        private readonly object sync = new object();
        private readonly Dictionary<string, string> otps = new Dictionary<string, string>();
        private readonly List<ReceivedRequest> requests = new List<ReceivedRequest>();
        private readonly SecureRandom random = new SecureRandom();

        public SigningServiceStandIn(int port, AsymmetricKeyParameter privateKey, X509Certificate signingCertificate)
        {
            key = privateKey;
            certificate = signingCertificate;
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            loop = new Thread(Serve) { IsBackground = true };
            loop.Start();
        }

        /// <summary>Every request received so far, oldest first.</summary>
        public IList<ReceivedRequest> Requests { get { lock (sync) return requests.ToList(); } }

        /// <summary>The OTP generated for a key label and not yet brought back, or null.</summary>
        public string PendingOtp(string keyLabel)
        {
            lock (sync) return otps.TryGetValue(keyLabel, out var otp) ? otp : null;
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
            loop.Join(5000);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch { return; }
                int status = 200;
                string body;
                try { body = Handle(ctx.Request); }
                catch (Exception ex) { status = 500; body = ex.Message; }
                if (body == null) { status = 404; body = "Not Found"; }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        private string Handle(HttpListenerRequest http)
        {
            var req = new ReceivedRequest
            {
                Method = http.HttpMethod,
                Path = http.Url.AbsolutePath,
                Headers = new NameValueCollection(http.Headers),
                Query = new NameValueCollection(http.QueryString),
                Body = new StreamReader(http.InputStream, Encoding.UTF8).ReadToEnd()
            };
            lock (sync)
            {
                requests.Add(req);
                if (req.Method == "GET" && req.Path == RegistrationPath)
                    return Registration(req);
                if (!req.Path.StartsWith("/signer/"))
                    return null;
                if (req.Headers["CscId"] != CscId.ToString() || req.Headers["Password"] != Password)
                    return Refuse("E101", "Invalid CscId or Password.");

                JObject body = req.Method == "POST" && req.Body.Length > 0 ? JObject.Parse(req.Body) : new JObject();
                switch (req.Method + " " + req.Path)
                {
                    case "POST /signer/CertificateV1/GetProfileCert":
                        return CheckProfileAndPin(body) ?? Ok(new JObject { ["Certificate"] = Convert.ToBase64String(certificate.GetEncoded()) });
                    case "GET /signer/CSCUtilsV1/GetApiBalance":
                        return Ok(new JObject { ["ApiBal"] = ApiBalance, ["ApiBalExpDt"] = ApiBalanceExpiry });
                    case "GET /signer/CSCUtilsV1/GetCertProfiles":
                        return JsonConvert.SerializeObject(Profiles.Keys.Select(p => new { ProfileName = p, ProfileActive = true }));
                    case "GET /signer/CSCUtilsV1/GetProfKeyLabelAuthStatus":
                        if (!Profiles.TryGetValue(req.Query["ProfileName"] ?? "", out var label))
                            return Refuse("E103", "Unknown certificate profile.");
                        return Ok(new JObject { ["KeyLabel"] = label, ["IsOTPRequired"] = otps.ContainsKey(label) });
                    case "GET /signer/KeyAuthV1/GenKeyAuthOTP":
                        return GenKeyAuthOTP(req.Query["KeyLabel"]);
                    case "POST /signer/KeyAuthV1/SetKeyAuthOTP":
                        return SetKeyAuthOTP((string)body["KeyLabel"], (string)body["OTP"]);
                    case "POST /signer/CertificateV1/SignPdf":
                    case "POST /signer/CertificateV1/SignHash":
                    case "POST /signer/CertificateV1/SignIceGateHash":
                        return Sign(req.Path.Substring(req.Path.LastIndexOf('/') + 1), body);
                }
                return null;
            }
        }

        private string Registration(ReceivedRequest req)
        {
            if (req.Headers["UserId"] != UserId || req.Headers["Password"] != Password)
                return Refuse("E101", "Invalid UserId or Password.");
            if (string.IsNullOrEmpty(req.Query["SiteKey"]))
                return Refuse("E100", "SiteKey not provided.");
            var details = new JObject
            {
                ["CscId"] = CscId,
                ["UserId"] = UserId,
                ["UserPassword"] = Password,
                ["ApiBaseUrl"] = BaseUrl,
                ["LicValidFrom"] = DateTime.Today
            };
            return Ok(new JObject { ["Data"] = details.ToString(Formatting.None) });
        }

        private string GenKeyAuthOTP(string label)
        {
            if (label == null || !Profiles.ContainsValue(label))
                return Refuse("E106", "Unknown key label.");
            otps[label] = random.Next(100000, 1000000).ToString();
            return Ok(new JObject { ["Message"] = "OTP generated for " + label + "." });
        }

        private string SetKeyAuthOTP(string label, string otp)
        {
            if (label == null || !otps.TryGetValue(label, out var expected) || expected != otp)
                return Refuse("E105", "Invalid OTP for the key label.");
            otps.Remove(label);
            return Ok(new JObject { ["Message"] = "Key label authorised." });
        }

        private string Sign(string action, JObject req)
        {
            string refused = CheckProfileAndPin(req);
            if (refused != null)
                return refused;
            if (ApiBalance < 1)
                return Refuse("E104", "Insufficient API balance.");
            byte[] hash = Convert.FromBase64String((string)req["DataHash"] ?? "");
            byte[] signature;
            if (action == "SignIceGateHash")
            {
                // As HSMAPI.SignIcegate does: CKM_SHA1_RSA_PKCS over the posted SHA-256 digest.
                ISigner signer = SignerUtilities.GetSigner("SHA1WITHRSA");
                signer.Init(true, key);
                signer.BlockUpdate(hash, 0, hash.Length);
                signature = signer.GenerateSignature();
            }
            else
            {
                string algorithm = (string)req["HashAlgorithm"] ?? "";
                DerObjectIdentifier digestOid = DigestUtilities.GetObjectIdentifier(algorithm);
                if (digestOid == null || hash.Length != DigestUtilities.GetDigest(digestOid).GetDigestSize())
                    return Refuse("E107", "Invalid DataHash or HashAlgorithm.");
                signature = DetachedPkcs7(hash, algorithm, digestOid);
            }
            ApiBalance -= 1;
            return Ok(new JObject { ["Data"] = Convert.ToBase64String(signature) });
        }

        /// <summary>PKCS#7 SignedData without content, whose signed attributes carry the given digest.</summary>
        private byte[] DetachedPkcs7(byte[] hash, string algorithm, DerObjectIdentifier digestOid)
        {
            var digestAlg = new AlgorithmIdentifier(digestOid, DerNull.Instance);
            var attrs = new DerSet(new Asn1EncodableVector(
                new Attribute(PkcsObjectIdentifiers.Pkcs9AtContentType, new DerSet(PkcsObjectIdentifiers.Data)),
                new Attribute(PkcsObjectIdentifiers.Pkcs9AtSigningTime, new DerSet(new Time(DateTime.UtcNow))),
                new Attribute(PkcsObjectIdentifiers.Pkcs9AtMessageDigest, new DerSet(new DerOctetString(hash)))));
            ISigner signer = SignerUtilities.GetSigner(algorithm + "WITHRSA");
            signer.Init(true, key);
            byte[] der = attrs.GetDerEncoded();
            signer.BlockUpdate(der, 0, der.Length);
            var signerInfo = new SignerInfo(
                new SignerIdentifier(new IssuerAndSerialNumber(certificate.IssuerDN, certificate.SerialNumber)),
                digestAlg, attrs, new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance),
                new DerOctetString(signer.GenerateSignature()), null);
            var signedData = new SignedData(new DerSet(digestAlg), new ContentInfo(PkcsObjectIdentifiers.Data, null),
                new DerSet(certificate.CertificateStructure), null, new DerSet(signerInfo));
            return new ContentInfo(PkcsObjectIdentifiers.SignedData, signedData).GetDerEncoded();
        }

        private string CheckProfileAndPin(JObject req)
        {
            if (!Profiles.ContainsKey((string)req["CertProfileName"] ?? ""))
                return Refuse("E103", "Unknown certificate profile.");
            if ((string)req["TokenPin"] != TokenPin)
                return Refuse("E102", "Invalid token PIN.");
            return null;
        }

        private static string Ok(JObject body)
        {
            var ok = new JObject { ["Status_cd"] = "1" };
            ok.Merge(body);
            return ok.ToString(Formatting.None);
        }

        private static string Refuse(string code, string message) =>
            new JObject { ["Status_cd"] = "0", ["Error_cd"] = code, ["Message"] = message }.ToString(Formatting.None);
    }
}
