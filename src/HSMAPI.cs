/*
 * Provides the entry points for signing and certificate retrieval against a PKCS#11 token, each
 * returning a TxnResp whose TxnOutcome holds either the Base64 result or an error message. Sign,
 * SignIcegate and GetProfileCert first load the PKCS#11 library into the shared
 * PkcsUtils.ProtectPKCS11 field when it is null or disposed, then obtain a PKCSSession from
 * PkcsUtils.GetCSCProfileSession. Exceptions raised inside their work are caught and turned into
 * IsSuccess false with the message as outcome. The logout methods dispose token sessions, and
 * LogOutAllSessions also disposes the library, so the next signing call loads it again.
 */
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using System;

namespace bridazo
{
    public static class HSMAPI
    {
        /// <summary>
        /// Folder named CertChain under the application base directory; GetAllCertificates reads
        /// every .cer file from it, and the setter lets callers point elsewhere.
        /// </summary>
        public static string AllTrustCertChainPath { get; set; } = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CertChain");

        public static TxnResp Sign(HSMProfile hsmProf, byte[] HashToSign, string SessionId, string HashAlgorithm)
        {
            TxnResp resp = new TxnResp() { IsSuccess = true };
            try
            {
                // The library is loaded in multithreaded mode from PkcsUtils.ProtectPKCS11Lib;
                // checking IsDisposed as well as null lets a call after LogOutAllSessions load it
                // again.
                if (PkcsUtils.ProtectPKCS11 == null || PkcsUtils.IsDisposed(PkcsUtils.ProtectPKCS11))
                {
                    PkcsUtils.ProtectPKCS11 = new Pkcs11InteropFactories().Pkcs11LibraryFactory.LoadPkcs11Library(new Pkcs11InteropFactories(), PkcsUtils.ProtectPKCS11Lib, AppType.MultiThreaded);
                }
                PKCSSession PS = PkcsUtils.GetCSCProfileSession(hsmProf, SessionId);
                // A null or empty algorithm name falls back to PkcsUtils.strDefaultHashAlgo before
                // it is parsed.
                if (String.IsNullOrEmpty(HashAlgorithm))
                {
                    HashAlgorithm = PkcsUtils.strDefaultHashAlgo;
                }
                // The whole response is replaced by GetDetachedSign's, which can report failure
                // for an expired or not-yet-valid certificate without throwing; Enum.Parse is
                // case-sensitive here and throws for a name that is not a HashAlgorithm member,
                // which the general catch reports as text.
                resp = Pkcs7SignGen.GetDetachedSign(PS, HashToSign, hsmProf.ProfileName, (bridazo.HashAlgorithm)Enum.Parse(typeof(bridazo.HashAlgorithm)
                         , HashAlgorithm));
            }
            catch (Pkcs11Exception ex)
            {
                resp.IsSuccess = false;
                resp.TxnOutcome = ex.Message;
            }
            catch (ExceptionWithErrCode ex)
            {
                resp.IsSuccess = false;
                // The inner exception's message follows a dash; with no inner exception the text
                // ends in " - ".
                resp.TxnOutcome = ex.Message + " - " + ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                resp.IsSuccess = false;
                resp.TxnOutcome = ex.Message;
            }

            return resp;
        }

        public static TxnResp SignIcegate(HSMProfile hsmProf, byte[] DataToSign, string SessionId)
        {
            TxnResp resp = new TxnResp() { IsSuccess = true };
            try
            {
                if (PkcsUtils.ProtectPKCS11 == null || PkcsUtils.IsDisposed(PkcsUtils.ProtectPKCS11))
                {
                    PkcsUtils.ProtectPKCS11 = new Pkcs11InteropFactories().Pkcs11LibraryFactory.LoadPkcs11Library(new Pkcs11InteropFactories(), PkcsUtils.ProtectPKCS11Lib, AppType.MultiThreaded);
                }
                PKCSSession PS = PkcsUtils.GetCSCProfileSession(hsmProf, SessionId);

                // The data is hashed here with SHA-256, and that digest becomes the input of the
                // token's CKM_SHA1_RSA_PKCS mechanism, which hashes its input with SHA-1 and signs
                // with RSA PKCS#1 v1.5.
                byte[] HashToSign = CertUtils.ComputeDigest(CertUtils.GetHashGenerator(HashAlgorithm.SHA256), DataToSign);

                byte[] signature = null;
                using (IMechanism mechanism = PS.TokenSession.Factories.MechanismFactory.Create(CKM.CKM_SHA1_RSA_PKCS))
                {                    
                    signature = PS.TokenSession.Sign(mechanism, PS.PvtKeyHandle, HashToSign);
                }

                // The outcome is the raw RSA signature in Base64, not a PKCS#7 structure as Sign
                // returns.
                resp.TxnOutcome = Convert.ToBase64String(signature);

            }
            catch (Pkcs11Exception ex)
            {
                resp.IsSuccess = false;
                resp.TxnOutcome = ex.Message;
            }
            catch (ExceptionWithErrCode ex)
            {
                resp.IsSuccess = false;
                resp.TxnOutcome = ex.Message + " - " + ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                resp.IsSuccess = false;
                resp.TxnOutcome = ex.Message;
            }
            return resp;
        }

        public static TxnResp GetProfileCert(HSMProfile hsmProf)
        {
            TxnResp resp = new TxnResp() { IsSuccess = true };
            try
            {
                if (PkcsUtils.ProtectPKCS11 == null || PkcsUtils.IsDisposed(PkcsUtils.ProtectPKCS11))
                {
                    PkcsUtils.ProtectPKCS11 = new Pkcs11InteropFactories().Pkcs11LibraryFactory.LoadPkcs11Library(new Pkcs11InteropFactories(), PkcsUtils.ProtectPKCS11Lib, AppType.MultiThreaded);
                }
                // Session id "0" is used for the lookup; the signing certificate comes from the
                // per-profile cache when present, so the token is read only on the first call for
                // a profile.
                PKCSSession PS = PkcsUtils.GetCSCProfileSession(hsmProf, "0");
                byte[] signingCert = Pkcs7SignGen.GetProfileCertificates(PS, hsmProf.ProfileName).SigningCert;

                resp.TxnOutcome = Convert.ToBase64String(signingCert);

            }
            catch (Pkcs11Exception ex)
            {
                resp.IsSuccess = false;
                resp.TxnOutcome = ex.Message;
            }
            catch (ExceptionWithErrCode ex)
            {
                resp.IsSuccess = false;
                resp.TxnOutcome = ex.Message + " - " + ex.InnerException?.Message;
            }
            catch (Exception ex)
            {
                resp.IsSuccess = false;
                resp.TxnOutcome = ex.Message;
            }
            return resp;
        }

        public static TxnResp LogOutAllSessions()
        {
            TxnResp resp = new TxnResp() { IsSuccess = true };
            try
            {
                if (PkcsUtils.ProtectPKCS11 != null)
                {
                    // Each cached session is logged out and disposed; logout errors are swallowed
                    // so disposal still runs, but an exception from Dispose leaves the loop and
                    // skips disposing the library.
                    foreach (var s in PkcsUtils.dictSession)
                    {
                        PKCSSession PS = s.Value;
                        try
                        {
                            PS.TokenSession.Logout();
                        }
                        catch
                        {
                        }
                        PS.TokenSession.Dispose();
                    }
                    // Disposing the library makes the next Sign, SignIcegate or GetProfileCert
                    // call load it again through their null/IsDisposed check.
                    PkcsUtils.ProtectPKCS11.Dispose();
                }
            }
            catch (Pkcs11Exception ex)
            {
                resp.IsSuccess = false;
                resp.TxnOutcome = ex.Message;
            }
            catch (Exception ex)
            {
                resp.IsSuccess = false;
                resp.TxnOutcome = ex.Message;
            }

            return resp;
        }

        public static TxnResp LogOutSession(PKCSSession PS)
        {
            TxnResp resp = new TxnResp() { IsSuccess = true };
            try
            {
                // Nothing happens unless the library has been loaded; a null PS then fails at
                // Dispose and is reported through the general catch.
                if (PkcsUtils.ProtectPKCS11 != null)
                {
                    try
                    {
                        PS.TokenSession.Logout();
                    }
                    catch
                    {
                    }
                    PS.TokenSession.Dispose();
                }
            }
            catch (Pkcs11Exception ex)
            {
                resp.IsSuccess = false;
                resp.TxnOutcome = ex.Message;
            }                        
            catch (Exception ex)
            {
                resp.IsSuccess = false;
                resp.TxnOutcome = ex.Message;
            }
            return resp;
        }
    }
}
