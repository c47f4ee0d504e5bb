/*
 * Prepares Syncfusion PDF signatures on single pages and fetches the signing certificate they
 * need. SignPDFPage and SignExistingSignatureField each get a certificate for the SignatureSetting
 * and build a PdfSignature. If the source is API, HSM or USB token, they attach a ComputeHash
 * handler and set its appearance. SignPDFPage picks or names the field itself and chooses
 * certification through a long chain of page and name rules. The certificate is cached on the
 * SignatureSetting, so later calls with the same setting skip the lookup. Each handler reads
 * instance fields (USBCert, apiProfileInfo, hsmProfile) that must be set before the library raises
 * ComputeHash.
 */
namespace bridazo
{
    using RestSharp;
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Syncfusion.Pdf;
    using Syncfusion.Pdf.Interactive;
    using Syncfusion.Pdf.Parsing;
    using Syncfusion.Pdf.Security;
    using Syncfusion.Pdf.Graphics;

    public partial class SDSigner
    {
        /// <summary>
        /// This function receives PDFPageNumber (Integer), as document page number is integer value. 
        /// This filter the certificate if Signature on PDF Page in Signature Setting.
        /// </summary>
        private TxnResp SignPDFPage(ref PdfLoadedDocument doc, int PageNo, SignatureSetting signatureSetting, string SignatureFieldName = "", bool AppendMode = false, bool Certified = false)
        {
            // The response starts as a failure, and every early return carries only a TxnOutcome
            // message; IsSuccess is set to true only at the very end, once the signature object is
            // fully prepared.
            TxnResp txnResp = new TxnResp() { IsSuccess = false };

            // Create a new PDF loaded signature field.
            bool EmptySignatureFieldFound = false;
            PdfLoadedSignatureField signField = null;
            // With no caller name the field name comes from the page number, for example page 3
            // gives "SDSignature3"; the certification chain below checks these default names such
            // as "SDSignature1".
            if (string.IsNullOrEmpty(SignatureFieldName))
            {
                SignatureFieldName = "SDSignature" + PageNo.ToString();
            }
            else
            {
                // For FirstPage and LastPage the caller's name gets a page suffix, so "Sign1" on
                // page 5 becomes "Sign1Page5"; this is what lets the StartsWith("Sign1Page")
                // checks later match.
                if (signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.FirstPage
                    || signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.LastPage)
                {
                    SignatureFieldName = SignatureFieldName + "Page" + PageNo.ToString();
                }
            }

            // PageNo is 1-based and must lie between 1 and the page count, since it is turned into
            // a zero-based index here.
            PdfLoadedPage page = doc.Pages[PageNo - 1] as PdfLoadedPage;

            // Only the first signature field found on the target page is examined, because every
            // branch inside the match ends the loop. If that field is unsigned, it is reused and
            // EmptySignatureFieldFound is set. If it is already signed and has the same name as the
            // new signature, a new GUID-based name is used so the two names do not clash.
            if (doc.Form != null && doc.Form.Fields != null)
            {
                for (int i = 0; i < doc.Form.Fields.Count; i++)
                {
                    // The as cast leaves signField null for form fields that are not signature
                    // fields, so they are skipped; resetting to null after each miss means
                    // signField is only relied on when EmptySignatureFieldFound is true.
                    signField = doc.Form.Fields[i] as PdfLoadedSignatureField;
                    if (signField != null && signField.Page == page)
                    {
                        // certSubject falls back to "" when the signature or certificate is
                        // missing, so a field that has a signature object but no certificate
                        // subject is treated as empty and reused.
                        string certSubject = signField.Signature?.Certificate?.SubjectName ?? "";
                        if (signField.Signature == null || string.IsNullOrEmpty(certSubject))
                        {
                            SignatureFieldName = signField.Name;
                            EmptySignatureFieldFound = true;
                            break;
                        }
                        else
                        {
                            if (SignatureFieldName == signField.Name)
                            {
                                // The replacement name is "SDSigner" followed by a fresh GUID, so
                                // it cannot equal the existing field's name or the default
                                // "SDSignature" names.
                                SignatureFieldName = "SDSigner" + Guid.NewGuid().ToString();
                                break;
                            }
                        }
                        // An already signed field with a different name is left alone. signField
                        // is cleared so that a new field with the current name is created on the
                        // same page.
                        signField = null;
                        break;
                    }
                    signField = null;
                }
            }

            string SignatoryName = "";
            PdfSignature signature = null;
            // The switch only runs when no certificate is cached yet, so on the second and later
            // pages signed with the same SignatureSetting the lookup, network calls and pfx
            // loading are skipped.
            if (signatureSetting.CacheCertificate == null)
            {
                switch (signatureSetting.SignatureSource)
                {
                    case SignatureSources.API:
                        try
                        {
                            //Session
                            TxnRespWithObj<X509Certificate2> profileCertResp = SharedAPI.GetSigingCertificate(signatureSetting.SigningApiSetting);
                            // A failed lookup hands the API's own outcome message back to the
                            // caller unchanged.
                            if (profileCertResp.IsSuccess)
                            {
                                signatureSetting.CacheCertificate = profileCertResp.RespObj;
                            }
                            else
                            {
                                txnResp.TxnOutcome = profileCertResp.TxnOutcome;
                                return txnResp;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception from the API call is turned into a logged error
                            // message and a failed response rather than being thrown to the
                            // caller.
                            txnResp.TxnOutcome = Logger.ErrorMsg(ex);
                            return txnResp;
                        }
                        break;

                    case SignatureSources.HSM:
                        try
                        {
                            TxnResp profileCertResp = HSMAPI.GetProfileCert(signatureSetting.HsmSetting);
                            if (profileCertResp.IsSuccess)
                            {
                                // The HSM returns the certificate as base64 text in TxnOutcome,
                                // which is decoded into bytes before the X509Certificate2 is
                                // built; text that is not valid base64 throws and is caught below.
                                Byte[] signCert = System.Convert.FromBase64String(profileCertResp.TxnOutcome);
                                signatureSetting.CacheCertificate = new X509Certificate2(signCert);
                            }
                            else
                            {
                                txnResp.TxnOutcome = profileCertResp.TxnOutcome;
                                return txnResp;
                            }
                        }
                        catch (Exception ex)
                        {
                            txnResp.TxnOutcome = Logger.ErrorMsg(ex);
                            return txnResp;
                        }
                        break;

                    case SignatureSources.pfx:

                        // Both checks stop before the constructor below, which needs the pfx
                        // bytes.
                        if (signatureSetting.PfxDetails == null)
                        {
                            txnResp.TxnOutcome = "pfx certificate details not provided.";
                            return txnResp;
                        }
                        if (signatureSetting.PfxDetails?.CertificateFile == null)
                        {
                            txnResp.TxnOutcome = "pfx certificate not provided.";
                            return txnResp;
                        }

                        // The pfx is loaded twice: X509Certificate2 supplies the name, subject and
                        // expiry, while PdfCertificate is the object Syncfusion signs with. The
                        // memory stream is only needed while the PdfCertificate is built, so it is
                        // closed straight after.
                        signatureSetting.CacheCertificate = new X509Certificate2(signatureSetting.PfxDetails.CertificateFile, signatureSetting.PfxDetails.CertificatePassword);
                        MemoryStream tempPfxStream = new MemoryStream(signatureSetting.PfxDetails.CertificateFile);
                        signatureSetting.CachePdfCertificate = new PdfCertificate(tempPfxStream, signatureSetting.PfxDetails.CertificatePassword);
                        tempPfxStream.Close();

                        // NotAfter is compared against local time. Of the sources in this switch,
                        // only the pfx case checks expiry before signing.
                        if (System.DateTime.Now > signatureSetting.CacheCertificate.NotAfter)
                        {
                            txnResp.TxnOutcome = "Certificate is not valid as per current time. Certificate Validity Expired as per current time";
                            return txnResp;
                        }

                        break;

                    case SignatureSources.USBToken:
                        if (signatureSetting.CacheCertificate == null)
                        {
                            // Looks the certificate up by thumbprint if one is given, otherwise by
                            // signatory name, otherwise through a picker dialog; any of these can
                            // yield null, which the check below reports.
                            signatureSetting.CacheCertificate = SelectX509CertificateFromUSBToken(signatureSetting.UsbTokenSetting?.SignatoryName, signatureSetting.UsbTokenSetting?.CertificateThumbprint);
                        }
                        break;

                    case SignatureSources.ClientUSB:
                        // ClientUSB is refused outright with a message pointing to USBToken.
                        txnResp.TxnOutcome = "Signature Source ClientUSB is not supported in Library. You can use Signature Source as USBToken";
                        return txnResp;
                }
            }


            // This single check covers every source that left the cache empty: a USB lookup that
            // found nothing, a cancelled picker, or a SignatureSource value that no case handles.
            if (signatureSetting.CacheCertificate == null)
            {
                txnResp.TxnOutcome = "Signing Certificate not selected or not found or not accessible.";
                return txnResp;
            }
            else
            {
                //Cache CacheCertificate Subject
                SignatoryName = signatureSetting.CacheCertificate.GetNameInfo(X509NameType.SimpleName, false);
                // The parsed subject details are stored on the setting so SetAppearence can draw
                // them.
                signatureSetting.CacheCertDetails = CertificateInfo.GetCertDetails(signatureSetting?.CacheCertificate?.Subject);
                // When EmptySignatureFieldFound is set, the signature fills the existing unsigned
                // field instead of creating a new field.
                if (EmptySignatureFieldFound) // If there is already exist signature field available in document
                {
                    // Passing signField fills the existing unsigned field in place instead of
                    // adding a new field with the same name.
                    signature = new PdfSignature(doc, page, signatureSetting.CachePdfCertificate, SignatureFieldName, signField);
                }
                else
                    signature = new PdfSignature(doc, page, signatureSetting.CachePdfCertificate, SignatureFieldName);
                // The pfx source has no case here. No handler is attached, so signing rests on the
                // CachePdfCertificate passed to the constructor.
                switch (signatureSetting.SignatureSource)
                {
                    case SignatureSources.USBToken:
                        // These instance fields hold one value at a time, and the handler reads
                        // them when ComputeHash is raised, so they must still match this signature
                        // at that point. The lower-cased thumbprint matches the form used by
                        // SelectCertificateFromUSBToken.
                        CertThumbprint = signatureSetting.CacheCertificate.Thumbprint.ToLower();
                        USBCert = signatureSetting.CacheCertificate;
                        signature.ComputeHash += new PdfSignatureEventHandler(ComputePdfHashAndSignUsingPkcs7);
                        break;

                    case SignatureSources.API:
                        apiProfileInfo = signatureSetting.SigningApiSetting;
                        signature.ComputeHash += new PdfSignatureEventHandler(ComputePdfHashAndSignUsingAPI);
                        break;

                    case SignatureSources.HSM:
                        hsmProfile = signatureSetting.HsmSetting;
                        signature.ComputeHash += new PdfSignatureEventHandler(ComputePdfHashAndSignUsingHSM);
                        break;
                }


                #region Signature Appearance

                // For a reused field the field's own object is passed so the appearance is drawn
                // onto it; a new field gets null.
                if (EmptySignatureFieldFound)
                {
                    this.SetAppearence(signature, page, signatureSetting, SignatoryName, signatureSetting.CacheCertDetails, signField);
                }
                else
                    this.SetAppearence(signature, page, signatureSetting, SignatoryName, signatureSetting.CacheCertDetails, null);

                #endregion Signature Appearance


                // Certification is only considered for newly created fields; a reused empty field
                // never becomes a certifying signature in this method.
                if (!EmptySignatureFieldFound)
                {
                    // In this else-if chain only the first matching branch runs, and every branch
                    // sets the same values: Certificated takes the Certified argument and
                    // permissions become ForbidChanges, AllowPrinting and AllowFormFill. For
                    // example, with AppendMode true, Certified false, AllPages, page 1 and the
                    // name "Sign1Page1", Certificated stays false but the permissions are still
                    // set.
                    if (AppendMode &&
                    signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.AllPages
                    && PageNo == 1 && SignatureFieldName.StartsWith("Sign1Page"))
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                        PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                    }
                    else if (AppendMode & Certified &&
                    signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.AllPages
                    && PageNo == 1)
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                        PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                    }
                    else if (AppendMode &&
                    signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.OddPages
                    && PageNo == 1 && SignatureFieldName.StartsWith("Sign1Page"))
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                        PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                    }
                    else if (AppendMode & Certified &&
                    signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.OddPages
                    && PageNo == 1)
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                        PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                    }
                    else if (AppendMode &&
                    signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.EvenPages
                    && PageNo == 2 && SignatureFieldName.StartsWith("Sign1Page"))
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                        PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                    }
                    else if (AppendMode & Certified &&
                    signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.EvenPages
                    && PageNo == 2)
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                        PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                    }
                    else if (AppendMode &&
                    signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.FirstAndLastPage
                    && PageNo == 1 && SignatureFieldName.StartsWith("Sign1Page"))
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                        PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                    }
                    else if (AppendMode & Certified &&
                    signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.FirstAndLastPage
                    && PageNo == 1)
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                        PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                    }
                    else if (AppendMode &&
                    signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.CustomPageNumber
                    && PageNo == Convert.ToInt16(signatureSetting?.PositionSettings?.CustomPageNos.Split(',')[0]) && SignatureFieldName.StartsWith("Sign1Page"))
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                        PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                    }
                    else if (AppendMode & Certified &&
                    signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.CustomPageNumber
                    && PageNo == Convert.ToInt16(signatureSetting?.PositionSettings?.CustomPageNos.Split(',')[0]))
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                        PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                    }
                    else if (AppendMode && SignatureFieldName.StartsWith("Sign1Page") &&
                    signatureSetting != null && (signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.FirstPage
                    || signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.LastPage))
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                        PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                    }
                    else if (AppendMode && SignatureFieldName == "SDSignature1" && Certified &&
                    signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.AllPages)
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                        PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                    }
                    else if (AppendMode && SignatureFieldName == "SDSignature1" && Certified &&
                    signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.OddPages
                    && PageNo == 1)
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                        PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                    }
                    else if (AppendMode && SignatureFieldName == "SDSignature2" && Certified &&
                    signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.EvenPages
                    && PageNo == 2)
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                        PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                    }
                    else if (AppendMode && signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.CustomPageNumber &&
                    SignatureFieldName == "SDSignature" + Convert.ToInt16(signatureSetting?.PositionSettings?.CustomPageNos.Split(',')[0]).ToString() && Certified)
                    {
                        if (PageNo == Convert.ToInt16(signatureSetting?.PositionSettings?.CustomPageNos.Split(',')[0]))
                        {
                            signature.Certificated = Certified;
                            signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                            PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                        }
                    }
                    else if (AppendMode && Certified &&
                    signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.CustomPageWithPosition)
                    {
                        // Uses the PageNo of the first entry in the collection, so the collection
                        // must hold at least one entry. As above, a page mismatch inside this
                        // entered branch leaves the signature uncertified.
                        if (PageNo == Convert.ToInt16(signatureSetting?.PositionSettings?.CustomPageNoWithPositionCollection[0].PageNo))
                        {
                            signature.Certificated = Certified;
                            signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                            PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                        }
                    }
                    else if (AppendMode && SignatureFieldName == "SDSignature1" && Certified &&
                    signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.FirstAndLastPage
                    && PageNo == 1)
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                        PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                    }
                    else if (Certified &&
                    signatureSetting != null && (signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.FirstPage
                    || signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.LastPage))
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                        PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                    }
                }
            }

            // Success here means only that the signature is prepared; for API, HSM and USB sources
            // the hash is signed later by the attached handler, and its failures surface as
            // exceptions at that time.
            txnResp.IsSuccess = true;
            return txnResp;
        }

        /// <summary>
        /// Signs a field the caller has already chosen, keeping the field's own name. Certificate
        /// lookup and handler setup are the same as in SignPDFPage, but certification is simpler:
        /// Certified alone sets Certificated, and AppendMode alone sets the permissions.
        /// </summary>
        private TxnResp SignExistingSignatureField(
            ref PdfLoadedDocument doc,
            int PageNo,
            SignatureSetting signatureSetting,
            PdfLoadedSignatureField pdfLoadedSignatureField,
            bool AppendMode = false,
            bool Certified = false)
        {
            TxnResp txnResp = new TxnResp() { IsSuccess = false };
            // PageNo is 1-based. The caller supplies the page that holds pdfLoadedSignatureField;
            // the code does not compare it with the field's own page.
            PdfLoadedPage page = doc.Pages[PageNo - 1] as PdfLoadedPage;

            var SignatoryName = "";
            PdfSignature signature = null;
            // As in SignPDFPage, a cached certificate skips the lookup.
            if (signatureSetting.CacheCertificate == null)
            {
                switch (signatureSetting.SignatureSource)
                {
                    case SignatureSources.API:
                        try
                        {
                            //Session
                            TxnRespWithObj<X509Certificate2> profileCertResp = SharedAPI.GetSigingCertificate(signatureSetting.SigningApiSetting);
                            if (profileCertResp.IsSuccess)
                            {
                                signatureSetting.CacheCertificate = profileCertResp.RespObj;
                            }
                            else
                            {
                                txnResp.TxnOutcome = profileCertResp.TxnOutcome;
                                return txnResp;
                            }
                        }
                        catch (Exception ex)
                        {
                            txnResp.TxnOutcome = Logger.ErrorMsg(ex);
                            return txnResp;
                        }
                        // Each source ends with either a cached certificate or an early failed
                        // response, exactly as in SignPDFPage.
                        break;

                    case SignatureSources.HSM:
                        try
                        {
                            TxnResp profileCertResp = HSMAPI.GetProfileCert(signatureSetting.HsmSetting);
                            if (profileCertResp.IsSuccess)
                            {
                                // The HSM certificate arrives as base64 in TxnOutcome and is
                                // decoded before building the X509Certificate2.
                                Byte[] signCert = System.Convert.FromBase64String(profileCertResp.TxnOutcome);
                                signatureSetting.CacheCertificate = new X509Certificate2(signCert);
                            }
                            else
                            {
                                txnResp.TxnOutcome = profileCertResp.TxnOutcome;
                                return txnResp;
                            }
                        }
                        catch (Exception ex)
                        {
                            txnResp.TxnOutcome = Logger.ErrorMsg(ex);
                            return txnResp;
                        }
                        break;

                    case SignatureSources.pfx:

                        if (signatureSetting.PfxDetails == null)
                        {
                            txnResp.TxnOutcome = "pfx certificate details not provided.";
                            return txnResp;
                        }
                        if (signatureSetting.PfxDetails?.CertificateFile == null)
                        {
                            txnResp.TxnOutcome = "pfx certificate not provided.";
                            return txnResp;
                        }

                        // Builds both forms of the pfx certificate, closes the temporary stream,
                        // then rejects an expired certificate.
                        signatureSetting.CacheCertificate = new X509Certificate2(signatureSetting.PfxDetails.CertificateFile, signatureSetting.PfxDetails.CertificatePassword);
                        MemoryStream tempPfxStream = new MemoryStream(signatureSetting.PfxDetails.CertificateFile);
                        signatureSetting.CachePdfCertificate = new PdfCertificate(tempPfxStream, signatureSetting.PfxDetails.CertificatePassword);
                        tempPfxStream.Close();

                        if (System.DateTime.Now > signatureSetting.CacheCertificate.NotAfter)
                        {
                            txnResp.TxnOutcome = "Certificate is not valid as per current time. Certificate Validity Expired as per current time";
                            return txnResp;
                        }

                        break;

                    case SignatureSources.USBToken:
                        if (signatureSetting.CacheCertificate == null)
                        {
                            // Thumbprint first, then signatory name, then the picker dialog, all
                            // through SelectX509CertificateFromUSBToken.
                            signatureSetting.CacheCertificate = SelectX509CertificateFromUSBToken(signatureSetting.UsbTokenSetting?.SignatoryName, signatureSetting.UsbTokenSetting?.CertificateThumbprint);
                        }
                        break;

                    case SignatureSources.ClientUSB:
                        txnResp.TxnOutcome = "Signature Source ClientUSB is not supported in Library. You can use Signature Source as USBToken";
                        return txnResp;
                }
            }


            if (signatureSetting.CacheCertificate == null)
            {
                txnResp.TxnOutcome = "Signing Certificate not selected or not found or not accessible.";
                return txnResp;
            }
            else
            {
                //Cache CacheCertificate Subject
                SignatoryName = signatureSetting.CacheCertificate.GetNameInfo(X509NameType.SimpleName, false);
                // Stores the subject details for SetAppearence, as SignPDFPage does.
                signatureSetting.CacheCertDetails = CertificateInfo.GetCertDetails(signatureSetting?.CacheCertificate?.Subject);

                //existing signature from pdf document
                signature = new PdfSignature(doc, page, signatureSetting.CachePdfCertificate, pdfLoadedSignatureField.Name, pdfLoadedSignatureField);
                // pfx again has no handler; the instance fields set in each case must still hold
                // these values when ComputeHash is raised.
                switch (signatureSetting.SignatureSource)
                {
                    case SignatureSources.USBToken:
                        CertThumbprint = signatureSetting.CacheCertificate.Thumbprint.ToLower();
                        USBCert = signatureSetting.CacheCertificate;
                        signature.ComputeHash += new PdfSignatureEventHandler(ComputePdfHashAndSignUsingPkcs7);
                        break;

                    case SignatureSources.API:
                        apiProfileInfo = signatureSetting.SigningApiSetting;
                        signature.ComputeHash += new PdfSignatureEventHandler(ComputePdfHashAndSignUsingAPI);
                        break;

                    case SignatureSources.HSM:
                        hsmProfile = signatureSetting.HsmSetting;
                        signature.ComputeHash += new PdfSignatureEventHandler(ComputePdfHashAndSignUsingHSM);
                        break;
                }


                #region Signature Appearance
                // The existing field is always passed, so the appearance is drawn onto that field.
                this.SetAppearence(signature, page, signatureSetting, SignatoryName, signatureSetting.CacheCertDetails, pdfLoadedSignatureField);
                #endregion Signature Appearance


                // Certified and AppendMode act independently here: Certified true with AppendMode
                // false certifies without setting the permission flags.
                if (Certified)
                {
                    signature.Certificated = Certified;
                }

                if (AppendMode)
                {
                    signature.DocumentPermissions = (PdfCertificationFlags.ForbidChanges |
                    PdfCertificationFlags.AllowPrinting | PdfCertificationFlags.AllowFormFill);
                }
            }


            txnResp.IsSuccess = true;
            return txnResp;
        }

        // PKCS7 signing with signed attributes.
        private void ComputePdfHashAndSignUsingPkcs7(object sender, PdfSignatureEventArgs args)
        {
            // Compute SHA256 hash of the data.
            byte[] byteData = args.Data;
            // The library hands over the document bytes to be signed in args.Data; they are hashed
            // with SHA-256 and the hash is passed on, so HashAlgorithm.SHA256 below must match
            // this digest.
            byte[] hash = SHA256.Create().ComputeHash(byteData);

            // USBCert is set only by the USBToken branches above, so this handler depends on one
            // of them having run first on this instance.
            if (USBCert != null)
            {
                args.SignedData = PdfPKCS7.GeneratePKCS7Signature(hash, true, USBCert, HashAlgorithm.SHA256);
            }
            else
            {
                // The exception escapes the event handler and reaches whatever made the library
                // raise ComputeHash.
                throw new Exception("Error : Certificate Not Found. Make sure Certificate Thumbprint given in Signature Setting.");
            }
        }

        private void ComputePdfHashAndSignUsingAPI(object sender, PdfSignatureEventArgs args)
        {
            // Compute SHA256 hash of the data.
            byte[] byteData = args.Data;
            // Only the SHA-256 hash leaves the process; the API gets the signing profile, the
            // thread id and SizeOrPages alongside it.
            byte[] hash = SHA256.Create().ComputeHash(byteData);

            var respApi = SharedAPI.SignPdfUsingAPI(hash, apiProfileInfo, _ThreadId, SizeOrPages);
            if (respApi.IsSuccess)
            {
                // The API's returned bytes go unchanged into SignedData.
                args.SignedData = respApi.Sign;
            }
            else
            {
                // A failed API response is thrown with its outcome message, which aborts the
                // signing in progress.
                throw new Exception(respApi.TxnOutcome);
            }
        }

        private void ComputePdfHashAndSignUsingHSM(object sender, PdfSignatureEventArgs args)
        {
            // Compute SHA256 hash of the data.
            byte[] byteData = args.Data;
            byte[] hash = SHA256.Create().ComputeHash(byteData);
            // hsmProfile must have been set by an HSM branch above before this handler runs; the
            // thread id is passed as a string.
            TxnResp hsmResp = HSMAPI.Sign(hsmProfile, hash, _ThreadId.ToString(), "");
            if (hsmResp.IsSuccess)
            {
                // The HSM returns the signature as base64 text in TxnOutcome, which is decoded
                // into SignedData; invalid base64 throws from here.
                args.SignedData = System.Convert.FromBase64String(hsmResp.TxnOutcome);
            }
            else
            {
                throw new Exception(hsmResp.TxnOutcome);
            }
        }

        /// <summary>
        /// Searches the current user's personal store. A thumbprint, when given, wins outright: if
        /// no certificate matches it, the result is null with no fallback to the name or the
        /// picker. The true argument to Find keeps only certificates that pass validation.
        /// </summary>
        private X509Certificate2 SelectX509CertificateFromUSBToken(string SignatoryName, string CertificateThumbprint = "")
        {

            Logger.Trace("SelectCertificateFromUSBToken : Start : Reading Certificate from X509Store");
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection cert;
            X509Certificate2 x509Certificate = null;
            if (!string.IsNullOrEmpty(CertificateThumbprint))
            {
                cert = store.Certificates.Find(X509FindType.FindByThumbprint, CertificateThumbprint, true);
                if (cert.Count > 0)
                    x509Certificate = cert[0];
            }
            else if (x509Certificate == null)
            {

                // Without a thumbprint, the candidates are valid certificates whose key usage
                // includes digital signature.
                cert = store.Certificates.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, true);

                //Filtering certificates with private key
                X509Certificate2Collection certCollection = new X509Certificate2Collection();
                X509Certificate2Enumerator enumerator = cert.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    X509Certificate2 x509cert = enumerator.Current;

                    // Reading PrivateKey can throw for some keys. Such a certificate is logged and
                    // left out, so the picker and name search only see certificates whose key
                    // could be read.
                    if (x509cert.HasPrivateKey)
                    {
                        try
                        {
                            System.Security.Cryptography.RSA X509HasPrivateKey = x509cert.PrivateKey as System.Security.Cryptography.RSA;

                            certCollection.Add(x509cert);
                        }
                        catch (Exception ex)
                        {
                            Logger.Trace("Error at finding cert.HasPrivateKey ");
                            Logger.Error(ex);
                        }
                    }
                }

                //certCollection
                // Select certificate to sign
                if (!string.IsNullOrEmpty(SignatoryName))
                {
                    for (int i = 0; i < certCollection.Count; i++)
                    {
                        string subject = certCollection[i].Subject.ToString();
                        if (subject.Contains("CN=" + SignatoryName))
                        {
                            x509Certificate = certCollection[i];
                            break;
                        }
                    }
                }
                else if (x509Certificate == null)
                {
                    // With neither thumbprint nor name, the Windows certificate picker is shown
                    // with single selection; if it is cancelled, Count is 0 and the method returns
                    // null.
                    X509Certificate2Collection certSelected = X509Certificate2UI.SelectFromCollection(certCollection, "Select Signature", "Select Signing Certificate", X509SelectionFlag.SingleSelection);
                    if (certSelected.Count > 0)
                    {
                        x509Certificate = certSelected[0];
                    }
                }
            }

            return x509Certificate;

        }

        /// <summary>
        /// Uses the same thumbprint, name or picker lookup as SelectX509CertificateFromUSBToken,
        /// but wraps the result with a PdfCertificate, the subject and a lower-cased thumbprint. It
        /// returns null both when no certificate is chosen and when building the PdfCertificate
        /// fails.
        /// </summary>
        PdfCertificateAndSubject SelectCertificateFromUSBToken(string SignatoryName, string CertificateThumbprint = "")
        {
            // The defaults give empty strings rather than null for subject and thumbprint until a
            // certificate is found.
            PdfCertificateAndSubject pdfCertificate = new PdfCertificateAndSubject() { pdfCertificate = null, CertificateSubject = "", CertificateThumbprint = "" };

            Logger.Trace("SelectCertificateFromUSBToken : Start : Reading Certificate from X509Store");
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection cert;
            X509Certificate2 x509Certificate = null;
            if (!string.IsNullOrEmpty(CertificateThumbprint))
            {
                cert = store.Certificates.Find(X509FindType.FindByThumbprint, CertificateThumbprint, true);
                if (cert.Count > 0)
                    x509Certificate = cert[0];
            }
            else if (x509Certificate == null)
            {

                cert = store.Certificates.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, true);

                //Filtering certificates with private key
                X509Certificate2Collection certCollection = new X509Certificate2Collection();
                X509Certificate2Enumerator enumerator = cert.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    X509Certificate2 x509cert = enumerator.Current;

                    if (x509cert.HasPrivateKey)
                    {
                        try
                        {
                            System.Security.Cryptography.RSA X509HasPrivateKey = x509cert.PrivateKey as System.Security.Cryptography.RSA;

                            certCollection.Add(x509cert);
                        }
                        catch (Exception ex)
                        {
                            Logger.Trace("Error at finding cert.HasPrivateKey ");
                            Logger.Error(ex);
                        }
                    }
                }

                //certCollection
                // Select certificate to sign
                if (!string.IsNullOrEmpty(SignatoryName))
                {
                    for (int i = 0; i < certCollection.Count; i++)
                    {
                        string subject = certCollection[i].Subject.ToString();
                        if (subject.Contains("CN=" + SignatoryName))
                        {
                            x509Certificate = certCollection[i];
                            break;
                        }
                    }
                }
                else if (x509Certificate == null)
                {
                    // Same picker as above; cancelling leaves x509Certificate null and the method
                    // returns null below.
                    X509Certificate2Collection certSelected = X509Certificate2UI.SelectFromCollection(certCollection, "Select Signature", "Select Sign Message", X509SelectionFlag.SingleSelection);
                    if (certSelected.Count > 0)
                    {
                        x509Certificate = certSelected[0];
                    }
                }
            }
            // Returning null here instead of the prepared wrapper lets callers tell "nothing
            // chosen" apart from a filled result.
            if (x509Certificate == null)
            {
                return null;
            }
            // Create certificate from X509Store
            try
            {
                // Building the PdfCertificate from the store certificate can throw; the catch
                // below logs it and the method returns null.
                pdfCertificate.pdfCertificate = new PdfCertificate(x509Certificate);
                pdfCertificate.CertificateSubject = x509Certificate.Subject;
                // The thumbprint is lower-cased, the same form the signing paths store in
                // CertThumbprint.
                pdfCertificate.CertificateThumbprint = x509Certificate.Thumbprint.ToLower();
                pdfCertificate.x509Cert = x509Certificate;

                Logger.Trace("SelectCertificateFromUSBToken : End : Reading Certificate from X509Store");
            }
            catch (Exception ex)
            {
                Logger.Trace("Error at PdfCertificate.FindBySubject ");
                // Setting the wrapper to null makes a failed conversion look like "no certificate"
                // to the caller, while the exception is only logged.
                pdfCertificate = null;
                Logger.Error(ex);
            }

            return pdfCertificate;


        }
    }
}
