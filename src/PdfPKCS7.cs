using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using System;
using System.Security.Cryptography.X509Certificates;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using IssuerAndSerialNumber = Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;
using Time = Org.BouncyCastle.Asn1.Cms.Time;

namespace bridazo
{
    /// <summary>PKCS#7 signatures made with a certificate's own private key.</summary>
    public static class PdfPKCS7
    {
        /// <summary>
        /// A PKCS#7 SignedData over the given hash, with content type, message digest and signing
        /// time as signed attributes, signed (RSA PKCS#1) with the certificate's private key; the
        /// signing certificate is carried in the certificates set.
        /// </summary>
        public static byte[] GeneratePKCS7Signature(byte[] hash, bool detached, X509Certificate2 cert, HashAlgorithm algo)
        {
            string HashOID;
            OID.dictDigestOID.TryGetValue(algo.ToString(), out HashOID);

            // digestAlgorithms
            AlgorithmIdentifier digestIdentifier = new AlgorithmIdentifier(new DerObjectIdentifier(HashOID), null);
            Asn1EncodableVector digestAlgorithms = new Asn1EncodableVector();
            digestAlgorithms.Add(digestIdentifier);

            // ContentInfo
            ContentInfo contentInfo = new ContentInfo(PkcsObjectIdentifiers.Data, detached ? null : new DerOctetString(hash));

            // certificates
            X509CertificateStructure certStructure = X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(cert.RawData));
            Asn1EncodableVector certificates = new Asn1EncodableVector();
            certificates.Add(certStructure);

            // signedAttributes: content type, message digest, signing time
            Asn1EncodableVector signedAttributes = new Asn1EncodableVector();
            signedAttributes.Add(new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.Pkcs9AtContentType,
                new DerSet(PkcsObjectIdentifiers.Data)));
            signedAttributes.Add(new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.Pkcs9AtMessageDigest,
                new DerSet(new DerOctetString(hash))));
            signedAttributes.Add(new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.Pkcs9AtSigningTime,
                new DerSet(new Time(new DerUtcTime(DateTime.UtcNow)))));
            DerSet signedAttrSet = new DerSet(signedAttributes);

            // Sign the digest of the signed attributes with the certificate's private key
            System.Security.Cryptography.HashAlgorithmName hashName = new System.Security.Cryptography.HashAlgorithmName(algo.ToString());
            byte[] signature = cert.GetRSAPrivateKey().SignData(signedAttrSet.GetDerEncoded(), hashName, System.Security.Cryptography.RSASignaturePadding.Pkcs1);

            SignerInfo signerInfo = new SignerInfo(
                new SignerIdentifier(new IssuerAndSerialNumber(certStructure.Issuer, certStructure.SerialNumber)),
                digestIdentifier,
                signedAttrSet,
                new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, null),
                new DerOctetString(signature),
                null);
            Asn1EncodableVector signerInfos = new Asn1EncodableVector();
            signerInfos.Add(signerInfo.ToAsn1Object());

            SignedData signedData = new SignedData(
                new DerSet(digestAlgorithms),
                contentInfo,
                new BerSet(certificates),
                null,
                new DerSet(signerInfos));

            return new ContentInfo(PkcsObjectIdentifiers.SignedData, signedData).GetDerEncoded();
        }
    }
}
