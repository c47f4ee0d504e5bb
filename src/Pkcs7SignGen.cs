/*
 * Builds detached PKCS#7 (CMS) SignedData signatures whose RSA operation runs on a PKCS#11 token,
 * assembling the ASN.1 with BouncyCastle. GetDetachedSign fetches the profile's signing
 * certificate and chain through GetProfileCertificates, refuses to sign outside the certificate's
 * validity period, and passes the supplied hash to GeneratePKCS7Signature. That method hands the
 * token signing step to BuildPKCS7Signature as a callback; the builder creates the signed
 * attributes, calls back to have them signed, and wraps everything into a DER-encoded ContentInfo.
 * Certificates are cached per profile name in PkcsUtils.dictCertPath, so the token and the chain
 * folder are read once per profile.
 */
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.X509;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using IssuerAndSerialNumber = Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using Time = Org.BouncyCastle.Asn1.Cms.Time;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace bridazo
{
    public static class Pkcs7SignGen
    {
        public static TxnResp GetDetachedSign(PKCSSession PS, byte[] dataHash, string ProfileName
            , HashAlgorithm hashAlgo)
        {
            TxnResp resp = new TxnResp() { IsSuccess = true };

            // This runs before the try, so a missing or duplicate certificate on the token throws
            // ExceptionWithErrCode out of this method rather than being placed in the response.
            ProfileCerts profileCerts = GetProfileCertificates(PS, ProfileName);
            X509Certificate cert = CertUtils.ToBouncyCastleObject(profileCerts.SigningCert);
            try
            {
                // Validity is checked against the current time; only the expired and not-yet-valid
                // cases are turned into a failed response, and any other exception propagates.
                cert.CheckValidity();
            }
            catch (CertificateExpiredException)
            {
                resp.IsSuccess = false;
                resp.TxnOutcome = "The certificate has expired.";
            }
            catch (CertificateNotYetValidException)
            {
                resp.IsSuccess = false;
                resp.TxnOutcome = "The certificate isn't valid yet.";
            }
            if (resp.IsSuccess)
            {
                // detached is true, so the output carries the signature and certificates but not
                // the hash as encapsulated content.
                byte[] sigData = GeneratePKCS7Signature(PS, dataHash, true, cert, profileCerts.CertPath, hashAlgo);
                resp.TxnOutcome = Convert.ToBase64String(sigData);                
            }
            return resp;
        }

        public static ProfileCerts GetProfileCertificates(PKCSSession PS, string ProfileName)
        {
            ProfileCerts p;
            // On a cache hit the stored certificates are returned without using PS, so the token
            // is read only on the first call for each profile name.
            if (!PkcsUtils.dictCertPath.TryGetValue(ProfileName, out p))
            {
                p = new ProfileCerts();
                p.SigningCert = GetSigningCertificate(PS);

                // The chain is built from the signing certificate together with the certificates
                // gathered from the chain folder by GetAllCertificates.
                p.CertPath = CertUtils.BuildCertPath(p.SigningCert, GetAllCertificates(), true);
                // Dictionary.Add throws on a duplicate key, so the guard keeps an already present
                // name from failing the call.
                if (!PkcsUtils.dictCertPath.ContainsKey(ProfileName))
                {
                    PkcsUtils.dictCertPath.Add(ProfileName, p);
                }
            }
            return p;
        }

        private static byte[] GetSigningCertificate(PKCSSession PS)
        {
            List<IObjectAttribute> attributes = new List<IObjectAttribute>();
            // The search template matches X.509 certificate objects and adds label and ID filters
            // only when they are non-empty; with both empty, every X.509 certificate on the token
            // matches.
            attributes.Add(PS.TokenSession.Factories.ObjectAttributeFactory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE));
            attributes.Add(PS.TokenSession.Factories.ObjectAttributeFactory.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509));

            if (!String.IsNullOrEmpty(PS.CertLabel))
                attributes.Add(PS.TokenSession.Factories.ObjectAttributeFactory.Create(CKA.CKA_LABEL, PS.CertLabel));
            if (!String.IsNullOrEmpty(PS.CertId))
                attributes.Add(PS.TokenSession.Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, PS.CertId));
            List<IObjectHandle> objects = PS.TokenSession.FindAllObjects(attributes);
            // Exactly one match is required; unset label or ID values appear blank in the message.
            if (objects.Count == 0)
                throw new ExceptionWithErrCode("XXX", String.Format("Certificate with label {0} and id {1} was not found", PS.CertLabel, PS.CertId));
            if (objects.Count > 1)
                throw new ExceptionWithErrCode("XXX", String.Format("More than one certificate with label {0} and id {1} was found", PS.CertLabel, PS.CertId));

            List<CKA> desiredAttributes = new List<CKA>();
            desiredAttributes.Add(CKA.CKA_VALUE);
            // CKA_VALUE of an X.509 certificate object holds its DER encoding, which is returned
            // as raw bytes.
            return PS.TokenSession.GetAttributeValue(objects[0], desiredAttributes)[0].GetValueAsByteArray();
        }

        private static List<byte[]> GetAllCertificates()
        {
            // Only .cer files are listed, and Directory.GetFiles throws DirectoryNotFoundException
            // if the folder does not exist.
            string[] certfiles = System.IO.Directory.GetFiles(HSMAPI.AllTrustCertChainPath, "*.cer");
            foreach (var f in certfiles)
            {                
                System.Security.Cryptography.X509Certificates.X509Certificate caCert = new System.Security.Cryptography.X509Certificates.X509Certificate(f);

                // The raw DER bytes of each file go into the shared PkcsUtils list, and that same
                // list is what the method returns.
                PkcsUtils.AllTrustChainCertificates.Add(caCert.GetRawCertData());
            }
            return PkcsUtils.AllTrustChainCertificates;
        }

        public static byte[] GeneratePKCS7Signature(PKCSSession PS, byte[] dataHash, bool detached, X509Certificate signingCertificate, ICollection<X509Certificate> certPath, HashAlgorithm hashAlgo)
        {
            return BuildPKCS7Signature(dataHash, detached, signingCertificate, certPath, hashAlgo, (signedAttrSet, digestAlgorithm) =>
            {
                // The callback hashes the DER encoding of the signed attribute set, not dataHash,
                // with the same algorithm; the signature in SignerInfo covers this digest.
                byte[] digestToSign = CertUtils.ComputeDigest(CertUtils.GetHashGenerator(hashAlgo), signedAttrSet.GetDerEncoded());

                // DigestInfo, its AlgorithmIdentifier with NULL parameters (PKCS#1 v1.5)
                byte[] digestInfoToSign = new DigestInfo(new AlgorithmIdentifier(digestAlgorithm.Algorithm, DerNull.Instance), digestToSign).GetDerEncoded();


                // Sign DigestInfo with token signing certificate
                byte[] signature = null;
                // CKM_RSA_PKCS applies only PKCS#1 v1.5 padding and RSA, so the DigestInfo with
                // the algorithm identifier must be built beforehand for verifiers to recognise the
                // hash.
                using (IMechanism mechanism = PS.TokenSession.Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS))
                {
                    signature = PS.TokenSession.Sign(mechanism, PS.PvtKeyHandle, digestInfoToSign);
                }
                return signature;
            });
        }

        /// <summary>
        /// A PKCS#7 SignedData over the hash, with content type, message digest and signing time as
        /// signed attributes and the certificate path; sign makes the RSA signature of the signed
        /// attributes (given with the digest algorithm).
        /// </summary>
        internal static byte[] BuildPKCS7Signature(byte[] dataHash, bool detached, X509Certificate signingCertificate, ICollection<X509Certificate> certPath, HashAlgorithm hashAlgo, Func<DerSet, AlgorithmIdentifier, byte[]> sign)
        {
            string HashOID;
            // The OID is looked up by the enum member's name; a name missing from dictDigestOID
            // leaves HashOID null.
            OID.dictDigestOID.TryGetValue(hashAlgo.ToString(), out HashOID);

            // digestAlgorithms
            Asn1EncodableVector digestAlgorithms = new Asn1EncodableVector();
            // Passing null parameters leaves the parameters field absent here, unlike the
            // DigestInfo built in the callback, which carries an explicit NULL.
            AlgorithmIdentifier digestAlgorithm = new AlgorithmIdentifier(new DerObjectIdentifier(HashOID), null);
            digestAlgorithms.Add(digestAlgorithm);

            // ContentInfo           
            ContentInfo contentInfo = new ContentInfo(PkcsObjectIdentifiers.Data, detached ? null : new DerOctetString(dataHash));

            // certificates                 
            Asn1EncodableVector certificates = new Asn1EncodableVector();
            // Each certificate in the path is re-encoded into the certificates set in its
            // iteration order; the signing certificate is included only if certPath contains it.
            foreach (X509Certificate cert in certPath)
            {
                certificates.Add(X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(cert.GetEncoded())));
            }

            // SignerInfo:            
            // signedAttributes
            Asn1EncodableVector signedAttributes = new Asn1EncodableVector();
            // Content Type signed attribute
            signedAttributes.Add(new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.Pkcs9AtContentType,
                new DerSet(PkcsObjectIdentifiers.Data)));
            // Message Digest signed attribute
            signedAttributes.Add(new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.Pkcs9AtMessageDigest,
                new DerSet(new DerOctetString(dataHash))));
            //Signing Time signed attribute
            signedAttributes.Add(new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.Pkcs9AtSigningTime, //indicates the time at which the signature was performed
                new DerSet(new Time(new DerUtcTime(DateTime.UtcNow)))));

            // The same DerSet is both hashed by the callback and stored in SignerInfo, so the
            // signed bytes match the encoded attributes; because signing time is DateTime.UtcNow,
            // two runs over the same hash give different output.
            DerSet signedAttrSet = new DerSet(signedAttributes);
            byte[] signature = sign(signedAttrSet, digestAlgorithm);

            // The signer is identified by the signing certificate's issuer and serial number, the
            // signature algorithm is declared as rsaEncryption without parameters, and unsigned
            // attributes are omitted.
            SignerInfo signerInfo = new SignerInfo(
                new SignerIdentifier(new IssuerAndSerialNumber(signingCertificate.IssuerDN, signingCertificate.SerialNumber)),
                digestAlgorithm,
                signedAttrSet,
                new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, null),
                new DerOctetString(signature),
                null);
            Asn1EncodableVector signerInfos = new Asn1EncodableVector();
            signerInfos.Add(signerInfo.ToAsn1Object());

            // CRLs are left out by passing null.
            SignedData signedData = new SignedData(
                new DerSet(digestAlgorithms),
                contentInfo,
                new BerSet(certificates),
                null,
                new DerSet(signerInfos));

            // SignedData is wrapped in a ContentInfo tagged signedData, and these DER bytes are
            // what GetDetachedSign encodes as Base64.
            return new ContentInfo(PkcsObjectIdentifiers.SignedData, signedData).GetDerEncoded();
        }

    }
}
