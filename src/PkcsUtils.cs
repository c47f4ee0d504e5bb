using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using System;
using System.Collections.Generic;
using System.IO;

namespace bridazo
{
    /// <summary>The loaded PKCS#11 library and the sessions open on it.</summary>
    public static class PkcsUtils
    {
        public static IPkcs11Library ProtectPKCS11 { get; set; }

        /// <summary>Where the token's PKCS#11 library is (PKCS11LibPath); set before the first HSM call.</summary>
        public static HSMSetting HsmSetting { get; set; } = new HSMSetting();

        public static string ProtectPKCS11Lib
        {
            get
            {
                string libPath = HsmSetting?.PKCS11LibPath;
                if (String.IsNullOrEmpty(libPath) || !File.Exists(libPath))
                {
                    throw new PKCS11LibNotFoundException(String.Format("PKCS#11 library {0} was not found", libPath));
                }
                return libPath;
            }
        }
        public static string strDefaultHashAlgo = "SHA256";
        public static Dictionary<string, PKCSSession> dictSession = new Dictionary<string, PKCSSession>();
        public static Dictionary<string, ProfileCerts> dictCertPath = new Dictionary<string, ProfileCerts>();
        public static List<byte[]> AllTrustChainCertificates = new List<byte[]>();

        /// <summary>Whether the library has been disposed (Pkcs11Interop 5 has no Disposed property).</summary>
        public static bool IsDisposed(IPkcs11Library library)
        {
            try
            {
                library.GetInfo();
                return false;
            }
            catch (ObjectDisposedException)
            {
                return true;
            }
        }

        /// <summary>
        /// A session logged in on the profile's token with its private key found. The session
        /// opened for a session id (and profile) is reused while it is open and logged in.
        /// </summary>
        public static PKCSSession GetCSCProfileSession(HSMProfile hsmProf, string SessionId)
        {
            string key = SessionId + "|" + hsmProf.ProfileName;
            PKCSSession PS;
            if (dictSession.TryGetValue(key, out PS))
            {
                if (IsLoggedIn(PS.TokenSession))
                {
                    return PS;
                }
                dictSession.Remove(key);
                try
                {
                    PS.TokenSession.Dispose();
                }
                catch
                {
                }
            }

            ISlot slot = null;
            foreach (ISlot s in ProtectPKCS11.GetSlotList(SlotsType.WithTokenPresent))
            {
                ITokenInfo tokenInfo = s.GetTokenInfo();
                if (tokenInfo.Label.Trim() == hsmProf.TokenLabel
                    && (String.IsNullOrEmpty(hsmProf.TokenSrNo) || tokenInfo.SerialNumber.Trim() == hsmProf.TokenSrNo))
                {
                    slot = s;
                    break;
                }
            }
            if (slot == null)
                throw new ExceptionWithErrCode("XXX", String.Format("Token with label {0} and serial number {1} was not found", hsmProf.TokenLabel, hsmProf.TokenSrNo));

            ISession session = slot.OpenSession(SessionType.ReadOnly);
            try
            {
                try
                {
                    session.Login(CKU.CKU_USER, hsmProf.UserPin);
                }
                catch (Pkcs11Exception ex) when (ex.RV == CKR.CKR_USER_ALREADY_LOGGED_IN)
                {
                    // The login is shared by the application's sessions on the token; log in
                    // again so this profile's PIN is checked too.
                    session.Logout();
                    session.Login(CKU.CKU_USER, hsmProf.UserPin);
                }

                List<IObjectAttribute> attributes = new List<IObjectAttribute>();
                attributes.Add(session.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY));
                if (!String.IsNullOrEmpty(hsmProf.KeyLabel))
                    attributes.Add(session.Factories.ObjectAttributeFactory.Create(CKA.CKA_LABEL, hsmProf.KeyLabel));
                if (!String.IsNullOrEmpty(hsmProf.KeyID))
                    attributes.Add(session.Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, hsmProf.KeyID));
                List<IObjectHandle> keys = session.FindAllObjects(attributes);
                if (keys.Count == 0)
                    throw new ExceptionWithErrCode("XXX", String.Format("Private key with label {0} and id {1} was not found", hsmProf.KeyLabel, hsmProf.KeyID));

                PS = new PKCSSession()
                {
                    TokenSession = session,
                    CertLabel = hsmProf.CertLabel,
                    CertId = hsmProf.CertID,
                    PvtKeyHandle = keys[0]
                };
            }
            catch
            {
                session.Dispose();
                throw;
            }
            dictSession[key] = PS;
            return PS;
        }

        private static bool IsLoggedIn(ISession session)
        {
            try
            {
                CKS state = session.GetSessionInfo().State;
                return state == CKS.CKS_RO_USER_FUNCTIONS || state == CKS.CKS_RW_USER_FUNCTIONS;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
