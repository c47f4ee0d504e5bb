/*
 * Signs PDF bytes or files by loading them with Syncfusion, placing a signature field and saving,
 * while the signing certificate's private-key work is done through a hash event during save. The
 * profile-based SignPDFDocument first checks the input, repairs it if it is unreadable, and adds a
 * watermark, barcode and password protection. It then signs once per signature setting, feeding
 * each signed output into the next call. The file-path overloads read the file and pass its bytes
 * to the byte-array overload, and the async methods run the sync ones on the thread pool. The
 * private SignPDF stores the resolved certificate on the SignatureSetting and the source-specific
 * context on instance fields. The ComputeHash handlers read those fields while the document is
 * saved, so they must be set before Save.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;

namespace bridazo
{
    #region Async and sync
    public partial class SDSigner
    {
        #region Async

        /// <summary>
        /// PDF document signing with SD Signer API
        /// </summary>
        [Obsolete("SignPDFAsync is deprecated, please use SignPDFAsyncDocument instead.")]
        private async Task<TxnRespWithFile> SignPDFAsync(byte[] SourceFile, int PageNo, SignatureSetting signatureSetting, string SignatureFieldName = "",
                                            bool AppendMode = false, bool Certified = false,
                                            string AdminPasswordForSourcePDF = "", string AdminPasswordForOutputPDF = "", string UserPasswordForOutputPDF = "",
                                            string OutputFilePath = "",
                                            DocumentWatermark docWatermarkSetting = null)
        {
            // Runs the synchronous SignPDF on a thread-pool thread with Task.Run and awaits it, so
            // the caller's thread is not held while the document is loaded, the certificate is
            // fetched and the file is saved; the arguments are forwarded unchanged, defaults
            // included.
            return await Task.Run(() =>
            {
                return SignPDF(SourceFile, PageNo, signatureSetting, SignatureFieldName, AppendMode, Certified,
                                             AdminPasswordForSourcePDF, AdminPasswordForOutputPDF, UserPasswordForOutputPDF,
                                            OutputFilePath,
                                            docWatermarkSetting);
            });
        }

        /// <summary>
        /// PDF document signing with SD Signer API
        /// </summary>
        public async Task<TxnRespWithFile> SignPDFDocumentAsync(SigningProfileInfo signatureProfile, SigningFileInfo signingFileInfo)
        {
            // Same thread-pool wrapping for the profile-based path; the awaited value is exactly
            // what SignPDFDocument(SigningProfileInfo, SigningFileInfo) returns.
            return await Task.Run(() =>
            {
                return SignPDFDocument(signatureProfile, signingFileInfo);
            });
        }
        #endregion Async

        #region Sync
        /// <summary>
        /// PDF document signing with SD Signer API
        /// </summary>
        [Obsolete("SignPDF is deprecated, please use SignPDFDocument instead.")]
        private TxnRespWithFile SignPDF(byte[] SourceFile, int PageNo, SignatureSetting signatureSetting, string SignatureFieldName = "",
                                            bool AppendMode = false, bool Certified = false,
                                            string AdminPasswordForSourcePDF = "", string AdminPasswordForOutputPDF = "", string UserPasswordForOutputPDF = "",
                                            string OutputFilePath = "",
                                            DocumentWatermark docWatermarkSetting = null)
        {
            // Set only when an unsigned signature field already on the target page is reused; it
            // selects the PdfSignature constructor that fills that field and skips the whole
            // certification block further down.
            bool EmptySignatureFieldFound = false;

            // When the library is not licensed, any watermark the caller passed is discarded and
            // replaced by a text-only watermark (no image, font size 60, DemoText), so the
            // watermark step below always runs in that case.
            if (!IsLicenseVersionOfLibrary)
            {
                docWatermarkSetting = new DocumentWatermark();
                docWatermarkSetting.DocWatermarkImage = null;
                docWatermarkSetting.WatermarkFont = 60;
                docWatermarkSetting.WatermarkText = DemoText;

            }

            // The watermark is stamped into the raw bytes before the document is loaded for
            // signing, and PageNo is passed along with it.
            if (docWatermarkSetting != null)
            {
                SourceFile = GetDocumentWithWatermark(SourceFile, docWatermarkSetting, PageNo);
            }

            PdfLoadedDocument ldoc = null;
            PdfLoadedSignatureField loadedSignatureField = null;
            // The result starts as a failure; every early return hands back this object with
            // IsSuccess false and a reason in TxnOutcome, and only a completed save sets IsSuccess
            // true and fills SignedFile.
            TxnRespWithFile TxnRes = new TxnRespWithFile
            {
                IsSuccess = false,
                SignedFile = null,
                TxnOutcome = ""
            };

            //Set default Signature Name
            if (string.IsNullOrEmpty(SignatureFieldName))
            {
                // With no name given, the page number becomes the suffix, e.g. PageNo 3 gives
                // "SDSignature3"; the "SDSignature1"/"SDSignature2" checks in the certification
                // block compare against names of this form.
                SignatureFieldName = "SDSignature" + PageNo.ToString();
            }
            else
            {
                if (signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.FirstPage || signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.LastPage)
                {
                    // Only FirstPage and LastPage placements get the page suffix, e.g. "Sign1" on
                    // page 1 becomes "Sign1Page1", which matches the StartsWith("Sign1Page") tests
                    // in the certification block; other placements keep the caller's name as
                    // given.
                    SignatureFieldName = SignatureFieldName + "Page" + PageNo.ToString();
                }
            }

            PdfLoadedPage ldoc_page = null;
            // initializes output stream
            MemoryStream ms = new MemoryStream();
            try
            {
                try
                {
                    // The source password is used only when it is non-empty; any load failure is
                    // caught just below and reported as CS1001 together with the library's
                    // message.
                    if (!string.IsNullOrEmpty(AdminPasswordForSourcePDF))
                    {
                        ldoc = new PdfLoadedDocument(SourceFile, AdminPasswordForSourcePDF);
                    }
                    else
                    {
                        ldoc = new PdfLoadedDocument(SourceFile);
                    }

                    // For placements that can put fields on several pages, the form is created if
                    // the document has none and automatic field naming is switched off, so the
                    // names computed in this method are used as given.
                    if (signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.AllPages || signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.CustomPageNumber || signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.OddPages || signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.EvenPages || signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.FirstAndLastPage)
                    {
                        if (ldoc.Form == null)
                        {
                            ldoc.CreateForm();
                        }
                        ldoc.Form.FieldAutoNaming = false;
                    }
                    // Search-text positioning gets the same form setup, so a document without a
                    // form can still receive a field placed relative to found text.
                    if (signatureSetting.PositionSettings?.SignaturePosition == SignaturePositionType.AboveSearchText || signatureSetting.PositionSettings?.SignaturePosition == SignaturePositionType.BelowSearchText)
                    {
                        if (ldoc.Form == null)
                        {
                            ldoc.CreateForm();
                        }
                        ldoc.Form.FieldAutoNaming = false;
                    }
                }
                catch (Exception ex)
                {
                    TxnRes.TxnOutcome = "Invalid Document for Signing : Error in Reading " + ex.Message;
                    TxnRes.ErrorCode = ErrorCodes.CS1001;
                    return TxnRes;
                }

                // PageNo is 1-based, so page 1 maps to Pages[0]; if this lookup throws, the
                // general catch at the end reports the message.
                ldoc_page = ldoc.Pages[PageNo - 1] as PdfLoadedPage;
                if (ldoc.Form != null && ldoc.Form.Fields != null)
                {
                    // Scans existing form fields for a signature field on the target page whose
                    // name contains "Sign", so that the field is reused or avoided instead of a
                    // duplicate being added blindly.
                    foreach (PdfLoadedField ldf in ldoc.Form.Fields)
                    {
                        // Only a signature field on the current page whose name contains "Sign" is
                        // considered, and the loop stops at the first match, so a second such
                        // field on the same page is never examined.
                        if (ldf.Page == ldoc_page && ldf.Name.Contains("Sign") && ldf is PdfLoadedSignatureField)
                        {
                            loadedSignatureField = ldf as PdfLoadedSignatureField;
                            // A field counts as empty when it has no signature or its certificate
                            // subject is missing or empty; the null-conditional chain yields "" at
                            // the first null.
                            string oldsigName = loadedSignatureField?.Signature?.Certificate?.SubjectName ?? "";
                            if (loadedSignatureField.Signature == null || string.IsNullOrEmpty(oldsigName))
                            {
                                //Empty Signature field at the current page
                                SignatureFieldName = ldf.Name;
                                EmptySignatureFieldFound = true;
                            }
                            else
                            {
                                //Signature field is already signed: to avoid overwriting it, use a unique new name for the same field name
                                loadedSignatureField = null;
                                // If the planned name clashes with an already signed field, it
                                // becomes "SDSigner" plus a new GUID, so a separate field is
                                // created next to the signed one; a different planned name is
                                // kept.
                                if (SignatureFieldName == ldf.Name)
                                {
                                    SignatureFieldName = "SDSigner" + Guid.NewGuid().ToString();
                                }
                            }
                            break;
                        }
                    }
                }

                // Output passwords are applied only when both are supplied and the loaded document
                // has neither an owner nor a user password; this leaves existing protection
                // untouched. The permissions granted are print, copy, accessibility copy and
                // full-quality print.
                if (!string.IsNullOrEmpty(AdminPasswordForOutputPDF) && !string.IsNullOrEmpty(UserPasswordForOutputPDF))
                {
                    if (string.IsNullOrEmpty(ldoc.Security.OwnerPassword) && string.IsNullOrEmpty(ldoc.Security.UserPassword))
                    {
                        ldoc.Security.OwnerPassword = AdminPasswordForOutputPDF;
                        ldoc.Security.UserPassword = UserPasswordForOutputPDF;
                        ldoc.Security.Permissions = PdfPermissionsFlags.Print | PdfPermissionsFlags.CopyContent | PdfPermissionsFlags.AccessibilityCopyContent | PdfPermissionsFlags.FullQualityPrint;
                    }
                }

                string SignerIdentity = "";
                PdfSignature signature = null;
                // The certificate is resolved only when none is cached on the setting. Because
                // each branch stores its result back into signatureSetting, later calls with the
                // same setting object reuse it, for example one call per page, with no new lookup
                // and no new expiry check.
                if (signatureSetting.CacheCertificate == null)
                {
                    switch (signatureSetting.SignatureSource)
                    {
                        case SignatureSources.API:
                            try
                            {
                                // Fetches the certificate from the signing API configured in
                                // SigningApiSetting; an unsuccessful response passes its
                                // TxnOutcome straight through, and an exception is turned into a
                                // message by Logger.ErrorMsg.
                                TxnRespWithObj<X509Certificate2> GetSigingCertificateResp = SharedAPI.GetSigingCertificate(signatureSetting.SigningApiSetting);
                                if (GetSigingCertificateResp.IsSuccess)
                                {
                                    signatureSetting.CacheCertificate = GetSigingCertificateResp.RespObj;
                                }
                                else
                                {
                                    TxnRes.TxnOutcome = GetSigingCertificateResp.TxnOutcome;
                                    return TxnRes;
                                }
                            }
                            catch (Exception ex)
                            {
                                TxnRes.TxnOutcome = Logger.ErrorMsg(ex);
                                return TxnRes;
                            }
                            break;
                        case SignatureSources.HSM:
                            try
                            {
                                TxnResp hsmProfileCertResp = HSMAPI.GetProfileCert(signatureSetting.HsmSetting);
                                if (hsmProfileCertResp.IsSuccess)
                                {
                                    // On success the HSM response's TxnOutcome holds the
                                    // certificate as Base64, which is decoded into an
                                    // X509Certificate2; a decoding failure lands in the catch just
                                    // below.
                                    signatureSetting.CacheCertificate = new X509Certificate2(Convert.FromBase64String(hsmProfileCertResp.TxnOutcome));
                                }
                                else
                                {
                                    TxnRes.TxnOutcome = hsmProfileCertResp.TxnOutcome;
                                    return TxnRes;
                                }
                            }
                            catch (Exception ex)
                            {
                                TxnRes.TxnOutcome = Logger.ErrorMsg(ex);
                                return TxnRes;
                            }
                            break;
                        case SignatureSources.pfx:
                            // The two null checks give separate messages for missing pfx details
                            // and missing certificate bytes.
                            if (signatureSetting.PfxDetails == null)
                            {
                                TxnRes.TxnOutcome = "pfx certificate details not provided.";
                                return TxnRes;
                            }

                            if (signatureSetting.PfxDetails?.CertificateFile is null)
                            {
                                TxnRes.TxnOutcome = "pfx certificate not provided.";
                                return TxnRes;
                            }

                            // The pfx is loaded twice: as an X509Certificate2 for identity and
                            // expiry, and as a PdfCertificate that PdfSignature uses directly. In
                            // this method only the pfx branch sets CachePdfCertificate.
                            signatureSetting.CacheCertificate = new X509Certificate2(signatureSetting.PfxDetails.CertificateFile, signatureSetting.PfxDetails.CertificatePassword);
                            MemoryStream stream = new MemoryStream(signatureSetting.PfxDetails.CertificateFile);
                            signatureSetting.CachePdfCertificate = new PdfCertificate(stream, signatureSetting.PfxDetails.CertificatePassword);
                            stream.Close();
                            // Expiry is checked against local time and NotAfter; an expired pfx
                            // ends the call even though both certificates have already been cached
                            // on the setting.
                            if (DateTime.Now > signatureSetting.CacheCertificate.NotAfter)
                            {
                                TxnRes.TxnOutcome = "Certificate is not valid as per current time. Certificate Validity Expired as per current time";
                                return TxnRes;
                            }
                            break;

                        case SignatureSources.USBToken:
                            if (signatureSetting.CacheCertificate == null)
                            {
                                // The token certificate is chosen by signatory name and/or
                                // thumbprint, either of which may be null; if nothing is found,
                                // the null check after the switch reports it.
                                signatureSetting.CacheCertificate = SelectX509CertificateFromUSBToken(signatureSetting.UsbTokenSetting?.SignatoryName, signatureSetting.UsbTokenSetting?.CertificateThumbprint);
                            }
                            break;
                        case SignatureSources.ClientUSB:
                            // ClientUSB is rejected outright with a message pointing to USBToken.
                            TxnRes.TxnOutcome = "Signature Source ClientUSB is not supported in Library. You can use Signature Source as USBToken";
                            return TxnRes;
                    }
                }

                // Catches every way of ending up without a certificate, including a USB selection
                // that returned null and a source not handled by the switch.
                if (signatureSetting.CacheCertificate == null)
                {
                    TxnRes.TxnOutcome = "Signing Certificate not selected or not found or not accessible.";
                    return TxnRes;
                }
                // The simple name is the signer text shown in the appearance, and CacheCertDetails
                // holds the parsed subject fields that SetAppearence also receives.
                SignerIdentity = signatureSetting.CacheCertificate.GetNameInfo(X509NameType.SimpleName, false);
                signatureSetting.CacheCertDetails = CertificateInfo.GetCertDetails(signatureSetting?.CacheCertificate?.Subject);
                // Reusing an empty field passes loadedSignatureField so the signature fills it;
                // otherwise a new field named SignatureFieldName is added on ldoc_page. For
                // sources other than pfx, CachePdfCertificate is whatever the setting already
                // holds.
                if (EmptySignatureFieldFound)
                {
                    signature = new PdfSignature(ldoc, ldoc_page, signatureSetting.CachePdfCertificate, SignatureFieldName, loadedSignatureField);
                }
                else
                {
                    signature = new PdfSignature(ldoc, ldoc_page, signatureSetting.CachePdfCertificate, SignatureFieldName);
                }
                // Hooks the handler that signs the document hash during Save. The USB, API and HSM
                // context goes into instance fields that the handler reads, so these fields always
                // hold the values of the most recent call on this SDSigner. The pfx source
                // attaches no handler.
                switch (signatureSetting.SignatureSource)
                {
                    case SignatureSources.USBToken:
                        USBCert = signatureSetting.CacheCertificate;
                        // The thumbprint is stored in lower case, so the handler matches against a
                        // normalised value.
                        CertThumbprint = signatureSetting.CacheCertificate.Thumbprint.ToLower();
                        signature.ComputeHash += new PdfSignatureEventHandler(ComputePdfHashAndSignUsingPkcs7);
                        break;
                    case SignatureSources.API:
                        // The profile is stored on the instance so the handler can reach the
                        // signing service while the document is being saved.
                        apiProfileInfo = signatureSetting.SigningApiSetting;
                        signature.ComputeHash += new PdfSignatureEventHandler(ComputePdfHashAndSignUsingAPI);
                        break;
                    case SignatureSources.HSM:
                        hsmProfile = signatureSetting.HsmSetting;
                        signature.ComputeHash += new PdfSignatureEventHandler(ComputePdfHashAndSignUsingHSM);
                        break;
                }

                // Draws the visible signature widget; loadedSignatureField is non-null only when
                // an empty existing field is being reused.
                SetAppearence(signature, ldoc_page, signatureSetting, SignerIdentity, signatureSetting.CacheCertDetails, loadedSignatureField);//Set Signtaure Widget

                // Certification is considered only for a newly added field. Every branch sets the
                // same values, Certificated = Certified with form-fill and comment changes
                // allowed, and they differ only in which call counts as the first signature of the
                // placement.
                if (!EmptySignatureFieldFound)
                {

                    // In append mode, the first signature named "Sign1Page…" qualifies on the
                    // first page its placement covers: page 1 for AllPages, OddPages and
                    // FirstAndLastPage, and page 2 for EvenPages.
                    if (AppendMode && signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.AllPages && PageNo == 1 && SignatureFieldName.StartsWith("Sign1Page"))
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = PdfCertificationFlags.AllowFormFill | PdfCertificationFlags.AllowComments;
                    }
                    else if (AppendMode && signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.OddPages && PageNo == 1 && SignatureFieldName.StartsWith("Sign1Page"))
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = PdfCertificationFlags.AllowFormFill | PdfCertificationFlags.AllowComments;
                    }
                    else if (AppendMode && signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.EvenPages && PageNo == 2 && SignatureFieldName.StartsWith("Sign1Page"))
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = PdfCertificationFlags.AllowFormFill | PdfCertificationFlags.AllowComments;
                    }
                    else if (AppendMode && signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.FirstAndLastPage && PageNo == 1 && SignatureFieldName.StartsWith("Sign1Page"))
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = PdfCertificationFlags.AllowFormFill | PdfCertificationFlags.AllowComments;
                    }
                    else if (AppendMode && signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.CustomPageNumber && PageNo == Convert.ToInt16(signatureSetting?.PositionSettings?.CustomPageNos.Split(',')[0]) && SignatureFieldName.StartsWith("Sign1Page"))
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = PdfCertificationFlags.AllowFormFill | PdfCertificationFlags.AllowComments;
                    }
                    else if (AppendMode && SignatureFieldName.StartsWith("Sign1Page") && (signatureSetting?.PositionSettings?.SignOnPage == SignOnPageType.FirstPage || signatureSetting?.PositionSettings?.SignOnPage == SignOnPageType.LastPage))
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = PdfCertificationFlags.AllowFormFill | PdfCertificationFlags.AllowComments;
                    }
                    else if (AppendMode && SignatureFieldName == "SDSignature1" && Certified && signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.AllPages)
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = PdfCertificationFlags.AllowFormFill | PdfCertificationFlags.AllowComments;
                    }
                    else if (AppendMode && SignatureFieldName == "SDSignature1" && Certified && signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.OddPages && PageNo == 1)
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = PdfCertificationFlags.AllowFormFill | PdfCertificationFlags.AllowComments;
                    }
                    else if (AppendMode && SignatureFieldName == "SDSignature2" && Certified && signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.EvenPages && PageNo == 2)
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = PdfCertificationFlags.AllowFormFill | PdfCertificationFlags.AllowComments;
                    }
                    else if (AppendMode && signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.CustomPageNumber && SignatureFieldName == ("SDSignature" + Convert.ToInt16(signatureSetting?.PositionSettings?.CustomPageNos.Split(',')[0])).ToString() && Certified)
                    {
                        if (PageNo == Convert.ToInt16(signatureSetting?.PositionSettings?.CustomPageNos.Split(',')[0]))
                        {
                            signature.Certificated = Certified;
                            signature.DocumentPermissions = PdfCertificationFlags.AllowFormFill | PdfCertificationFlags.AllowComments;
                        }
                    }
                    else if (AppendMode && SignatureFieldName == "SDSignature1" && Certified && signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.FirstAndLastPage && PageNo == 1)
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = PdfCertificationFlags.AllowFormFill | PdfCertificationFlags.AllowComments;
                    }
                    else if (Certified && signatureSetting != null && (signatureSetting?.PositionSettings?.SignOnPage == SignOnPageType.FirstPage || signatureSetting?.PositionSettings?.SignOnPage == SignOnPageType.LastPage))
                    {
                        signature.Certificated = Certified;
                        signature.DocumentPermissions = PdfCertificationFlags.AllowFormFill | PdfCertificationFlags.AllowComments;
                    }
                }

                // Saving raises the ComputeHash handler attached above, so the external signing
                // through the USB token, API or HSM happens here; an ExceptionWithErrCode thrown
                // there is caught below with its code kept.
                ldoc.Save(ms);
                byte[] signed_file = ms.ToArray();
                // The signed bytes are also written to OutputFilePath when one is given; the same
                // bytes are returned in SignedFile either way.
                if (!string.IsNullOrEmpty(OutputFilePath))
                {
                    File.WriteAllBytes(OutputFilePath, signed_file);
                }
                ldoc.Close(true);
                TxnRes.IsSuccess = true;
                TxnRes.SignedFile = signed_file;
            }
            catch (ExceptionWithErrCode ex)
            {
                // Errors that carry their own code keep it in the result, together with the
                // exception message.
                ldoc?.Close(true);
                TxnRes.ErrorCode = ex.ErrorCode;
                TxnRes.TxnOutcome = ex.Message;
            }
            catch (Exception ex)
            {
                // Any other failure closes the document and stream if they exist and reports only
                // the message, leaving ErrorCode unset.
                if (ldoc != null)
                {
                    ldoc.Close(true);
                }

                if (ms != null)
                {
                    ms.Close();
                }

                TxnRes.TxnOutcome = ex.Message;
            }
            return TxnRes;
        }

        /// <summary>
        /// PDF document signing with SD Signer API
        /// </summary>
        public TxnRespWithFile SignPDFDocument(SigningProfileInfo signatureProfile, SigningFileInfo signingFileInfo)
        {
            // Profile-based signing: the input is checked and prepared once, then signed once per
            // entry in profSignatureSetting.
            TxnRespWithFile TxnRes = new TxnRespWithFile
            {
                IsSuccess = false,
                SignedFile = null,
                TxnOutcome = ""
            };


            // Both an empty settings list and missing input bytes end the call before any parsing,
            // with IsSuccess false.
            if (signatureProfile.profSignatureSetting == null || signatureProfile.profSignatureSetting.Count == 0)
            {
                TxnRes.TxnOutcome = "Signature Setting Not Provided.";
                return TxnRes;
            }

            if (signingFileInfo.InputFile == null || signingFileInfo.InputFile.Length == 0)
            {
                TxnRes.TxnOutcome = "Input File Not Provided.";
                return TxnRes;
            }


            try
            {
                Logger.Info("AlwaysRepairPdfBeforeSigning =" + signatureProfile.AlwaysRepairPdfBeforeSigning);
                // A repair before signing runs only when the profile asks for it and gswin32c.exe
                // exists in the current working directory; a null repair result ends the call with
                // CS1001.
                if (signatureProfile.AlwaysRepairPdfBeforeSigning && File.Exists("gswin32c.exe"))
                {
                    byte[] repairedFile = GetRepairedPdfFile(signingFileInfo.InputFile);
                    if (repairedFile != null)
                    {
                        Logger.Info("File Repaired Successfully");
                        signingFileInfo.InputFile = repairedFile;
                    }
                    else
                    {
                        TxnRes.TxnOutcome = "Invalid Document for Signing : Error in Reading ";
                        Logger.Info("File Not Repaired");
                        TxnRes.ErrorCode = ErrorCodes.CS1001;
                        return TxnRes;
                    }
                }

                //Validation file 
                PdfLoadedDocument pdoc = new PdfLoadedDocument(signingFileInfo.InputFile);
                // Loading and closing at once only checks that the bytes parse. Any failure here,
                // from the repair or the load, leads to the catch, which attempts a repair
                // regardless of the profile flag and parses again.
                pdoc.Close();
            }
            catch (Exception ex)
            {
                try
                {
                    // A null repair result returns CS1001 with the first error's message; a
                    // failure while repairing or re-parsing returns CS1001 with the second error's
                    // message.
                    byte[] repairedFile = GetRepairedPdfFile(signingFileInfo.InputFile);
                    if (repairedFile != null)
                    {
                        signingFileInfo.InputFile = repairedFile;
                    }
                    else
                    {
                        TxnRes.TxnOutcome = "Invalid Document for Signing : Error in Reading " + ex.Message;
                        TxnRes.ErrorCode = ErrorCodes.CS1001;
                        return TxnRes;
                    }
                    PdfLoadedDocument pdoc = new PdfLoadedDocument(signingFileInfo.InputFile);
                    pdoc.Close();
                }
                catch (Exception ex2)
                {
                    TxnRes.TxnOutcome = "Invalid Document for Signing : Error in Reading " + ex2.Message;
                    TxnRes.ErrorCode = ErrorCodes.CS1001;
                    return TxnRes;
                }
            }

            if (signatureProfile.DocWatermarkSetting != null)
            {
                // The watermark is applied only when it has an image or non-empty text; unlike
                // SignPDF, no page number is passed here.
                if (signatureProfile.DocWatermarkSetting.DocWatermarkImage != null || !string.IsNullOrEmpty(signatureProfile.DocWatermarkSetting.WatermarkText))
                {
                    signingFileInfo.InputFile = GetDocumentWithWatermark(signingFileInfo.InputFile, signatureProfile.DocWatermarkSetting);
                }
            }

            if (signatureProfile.BarcodeSetting != null && !string.IsNullOrEmpty(signatureProfile.BarcodeSetting.BarcodeText))
            {
                // After the barcode is added the file is repaired so later stamping and signing
                // land in the right place; a null repair result keeps the barcoded bytes.
                signingFileInfo.InputFile = GetDocumentWithBarcode(signingFileInfo.InputFile, signatureProfile.BarcodeSetting);
                // Adding a barcode is followed by a repair so that later stamping and signing
                // position correctly; a failed repair keeps the barcoded bytes.
                signingFileInfo.InputFile = GetRepairedPdfFile(signingFileInfo.InputFile) ?? signingFileInfo.InputFile; //If we add barocode in pdf it is required to repair the pdf so Stamping / Signing will get accurate
            }


            // Protection requires both the profile's admin password and the file's user password.
            // It uses 256-bit AES and grants print, copy, accessibility copy and full-quality
            // print.
            if (!string.IsNullOrEmpty(signatureProfile.AdminPasswordForPDFProtection) && !string.IsNullOrEmpty(signingFileInfo.UserPasswordForProtection))
            {
                PdfLoadedDocument getProtectedPdfloadedDocument = new PdfLoadedDocument(signingFileInfo.InputFile);

                PdfSecurity security = getProtectedPdfloadedDocument.Security;

                security.KeySize = PdfEncryptionKeySize.Key256Bit;

                //Set Encryption algorithm
                security.Algorithm = PdfEncryptionAlgorithm.AES;

                //Set user Password
                security.UserPassword = signingFileInfo.UserPasswordForProtection;

                //Set owner Password 
                security.OwnerPassword = signatureProfile.AdminPasswordForPDFProtection;

                //Set Permissions 
                security.Permissions = PdfPermissionsFlags.Print | PdfPermissionsFlags.CopyContent | PdfPermissionsFlags.AccessibilityCopyContent | PdfPermissionsFlags.FullQualityPrint;
                //Save document into stream 
                MemoryStream stream = new MemoryStream();
                getProtectedPdfloadedDocument.Save(stream);

                byte[] protectedData = stream.ToArray();
                getProtectedPdfloadedDocument.Close();

                stream.Close();
                // The encrypted bytes replace the input, so every signature below is added to the
                // protected file; this is why the admin password is passed both as the source
                // password and as the output password.
                signingFileInfo.InputFile = protectedData;

            }


            if (signatureProfile.profSignatureSetting.Count == 1)
            {
                // With one setting, the field name is left empty so the default naming applies,
                // and the output path is handed to the signing call as well as to the write at the
                // end.
                TxnRes = SignPDFDocument(signingFileInfo.InputFile, signatureProfile.profSignatureSetting[0], ""
                           , signatureProfile.AppendMode, signatureProfile.CertifyDocument,
                           signatureProfile.AdminPasswordForPDFProtection, signatureProfile.AdminPasswordForPDFProtection, signingFileInfo.UserPasswordForProtection,
                           signingFileInfo.OutPutFile);
            }
            else
            {
                // With several settings, the first call uses field "Sign1" and the profile's
                // certify flag; for example, three settings produce Sign1, Sign2 and Sign3.
                TxnRes = SignPDFDocument(signingFileInfo.InputFile, signatureProfile.profSignatureSetting[0], "Sign1"
                           , signatureProfile.AppendMode, signatureProfile.CertifyDocument,
                           signatureProfile.AdminPasswordForPDFProtection, signatureProfile.AdminPasswordForPDFProtection, signingFileInfo.UserPasswordForProtection);
                if (TxnRes.IsSuccess)
                {
                    for (int i = 1; i < signatureProfile.profSignatureSetting.Count; i++)
                    {
                        // Each further signature signs the previous call's output with
                        // certification off, so at most the first signature certifies; the first
                        // failure is returned at once with no file written.
                        byte[] InputFile = TxnRes.SignedFile;
                        TxnRes = SignPDFDocument(InputFile, signatureProfile.profSignatureSetting[i], string.Format("Sign{0}", (i + 1))
                        , signatureProfile.AppendMode, false,
                        signatureProfile.AdminPasswordForPDFProtection, signatureProfile.AdminPasswordForPDFProtection, signingFileInfo.UserPasswordForProtection);
                        if (!TxnRes.IsSuccess)
                        {
                            return TxnRes;
                        }
                    }
                }
            }

            // The output file is written only after overall success; a failed first signature
            // falls through here with IsSuccess false and writes nothing.
            if (TxnRes.IsSuccess && !string.IsNullOrEmpty(signingFileInfo.OutPutFile))
            {
                File.WriteAllBytes(signingFileInfo.OutPutFile, TxnRes.SignedFile);
            }
            return TxnRes;
        }

        #endregion Sync

        #region Async File Path

        /// <summary>
        /// PDF document signing with SD Signer API
        /// </summary>
        public async Task<TxnRespWithFile> SignPDFDocumentAsync(string SourceFilePath, SignatureSetting signatureSetting, string SignatureFieldName = "",
                                          bool AppendMode = false, bool Certified = false,
                                          string AdminPasswordForSourcePDF = "", string AdminPasswordForOutputPDF = "", string UserPasswordForOutputPDF = "",
                                          string OutputFilePath = "",
                                          DocumentWatermark docWatermarkSetting = null)
        {
            TxnRespWithFile TxnRes = new TxnRespWithFile
            {
                IsSuccess = false,
                SignedFile = null,
                TxnOutcome = ""
            };

            // The path is checked before any work is queued, so a null, empty or missing path
            // returns a failure result without starting a task.
            if (string.IsNullOrEmpty(SourceFilePath) || !File.Exists(SourceFilePath))
            {
                TxnRes.TxnOutcome = "Source File not provided or does not exist.";
                return TxnRes;
            }

            return await Task.Run(() =>
            {
                // Runs the file-path overload on the thread pool; it checks the path again and
                // then reads the bytes.
                return SignPDFDocument(SourceFilePath, signatureSetting, SignatureFieldName, AppendMode, Certified,
                                              AdminPasswordForSourcePDF, AdminPasswordForOutputPDF, UserPasswordForOutputPDF,
                                            OutputFilePath,
                                            docWatermarkSetting);
            });
        }
        #endregion Async File Path

        #region  Sync File Path
        /// <summary>
        /// PDF document signing with SD Signer API
        /// </summary>
        public TxnRespWithFile SignPDFDocument(string SourceFilePath, SignatureSetting signatureSetting, string SignatureFieldName = "",
                                            bool AppendMode = false, bool Certified = false,
                                            string AdminPasswordForSourcePDF = "", string AdminPasswordForOutputPDF = "", string UserPasswordForOutputPDF = "",
                                            string OutputFilePath = "",
                                            DocumentWatermark docWatermarkSetting = null)
        {
            TxnRespWithFile TxnRes = new TxnRespWithFile
            {
                IsSuccess = false,
                SignedFile = null,
                TxnOutcome = ""
            };

            // File.Exists is false for a missing or inaccessible path, so both cases give the same
            // message.
            if (string.IsNullOrEmpty(SourceFilePath) || !File.Exists(SourceFilePath))
            {
                TxnRes.TxnOutcome = "Source File not provided or does not exist.";
                return TxnRes;
            }

            // The whole file is read into memory and passed with every option unchanged to the
            // byte-array SignPDFDocument overload.
            return SignPDFDocument(File.ReadAllBytes(SourceFilePath), signatureSetting, SignatureFieldName, AppendMode, Certified,
                                             AdminPasswordForSourcePDF, AdminPasswordForOutputPDF, UserPasswordForOutputPDF,
                                            OutputFilePath,
                                            docWatermarkSetting);
        }
        #endregion  Sync File Path

        #region  Sync Byte Array
        /// <summary>
        /// PDF document signing with SD Signer API
        /// </summary>
        public async Task<TxnRespWithFile> SignPDFDocumentAsync(byte[] SourceFile, SignatureSetting signatureSetting, string SignatureFieldName = "",
                                            bool AppendMode = false, bool Certified = false,
                                            string AdminPasswordForSourcePDF = "", string AdminPasswordForOutputPDF = "", string UserPasswordForOutputPDF = "",
                                            string OutputFilePath = "",
                                            DocumentWatermark docWatermarkSetting = null)
        {
            // Runs the byte-array SignPDFDocument overload on a thread-pool thread and awaits its
            // result, with no checks of its own on SourceFile.
            return await Task.Run(() =>
            {
                return SignPDFDocument(SourceFile, signatureSetting, SignatureFieldName, AppendMode, Certified,
                                             AdminPasswordForSourcePDF, AdminPasswordForOutputPDF, UserPasswordForOutputPDF,
                                            OutputFilePath,
                                             docWatermarkSetting);
            });
        }
        #endregion  Sync Byte Array

    }
    #endregion Async and sync
}
