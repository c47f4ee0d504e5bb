/*
 * Signs a PDF supplied as bytes and returns the saved result in a TxnRespWithFile, also writing it
 * to OutputFilePath when one is given. After checking the input, it may watermark the bytes and
 * then loads them, using the source admin password if one is supplied. It may also set passwords
 * on the output. If SignInExistingSignatureFieldName is set, it signs that field through
 * SignExistingSignatureField. Otherwise it builds a map from zero-based page index to the
 * rectangles for that page, or to null for the configured placement, and calls SignPDFPage once
 * per entry or rectangle on the same loaded document before one final save. AllPages,
 * CustomPageNumber, OddPages and EvenPages instead go wholly to SignPDFExt when
 * IsExternalLibraryPresent is true.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Security;

namespace bridazo
{
    public partial class SDSigner
    {
        /// <summary>
        /// This method is use for Signing a PDF File using Certificate installed on the system.
        /// - ONLY Signing certificates visible on the Digital ID Selection window of Adobe Acrobat Digital ID Selection will be visible in the Digital ID Selection
        /// </summary>
        /// <param name="SourceFile">Source PDF file in byte format</param>
        /// <param name="signatureSetting">Signature setting object as explained above in Structre: SignatureSetting</param>
        /// <param name="SignatureFieldName">Optional value: Provide unique name for Signature field. </param>
        /// <param name="AppendMode">
        /// Flag used to control how signature(s) are added to the document.
        /// Note: 
        /// - It is used for multiple signing over PDF document that has been already once signed partially or COMPLETELY.
        /// For completed signed document (with or without LTV), system will start new signing workflow by appeding new batch of signing information at the end of existing content (expandig the PDF size bigger)
        /// </param>
        /// <param name="Certified">Optional Falg: Document Certification : Default value false. 
        /// Note: 
        /// - It is relevant only for CERTn Signatures (Signature with Certification ) and required in at least first 
        /// signature to be flagged true. No change to other subsequent signatures.
        /// For completed signed document (with or withourt LTV), system will skip Certified change if provided true.
        /// See AdminPasswordForOutputPDF also.
        /// </param>
        /// <param name="AdminPasswordForSourcePDF">Optional Source File Admin Password: If the PDF document is password protected to disable printing, signing and other activities. There is provision of setting both Admin and User password. 
        /// For signing the available option is to provide the Admin password to allow signing.
        /// This password is not needed if the Source PDF file is not Password protected.
        /// </param>
        /// <param name="AdminPasswordForOutputPDF">Provide Admin Password: Two option : 
        /// 1. Reuse existing password of the source file when source file is password protected by providing : AdminPasswordForSourcePDF
        /// 2. Centrally provide Admin and User passwords using parameters : AdminPasswordForOutputPDF  AND UserPasswordForOutputPDF . 
        /// If signed PDF file need to be Certified check method SignPDFWithNoUINeedDigitalID
        /// This password is not to be used when Source file is password protected, to avoid single password for all Source Files.
        /// </param>
        /// <param name="UserPasswordForOutputPDF">If Admin password is provided, provide User password : If the PDF document need to be password protected to disable activities other than viewing., providetwo options as described in AdminPasswordForOutputPDF</param>
        /// <param name="OutputFilePath">If caller wants to save file locally, provide path here. This relates to Out File</param>
        /// <param name="docWatermarkSetting">Optional Argument :Document Watermark Setting if required to applied to the source file. Check object DocumentWatermark</param>
        /// <returns>Returns the TxnResp with details</returns>
        public TxnRespWithFile SignPDFDocument(byte[] SourceFile, SignatureSetting signatureSetting, string SignatureFieldName = "", bool AppendMode = false, bool Certified = false, string AdminPasswordForSourcePDF = "", string AdminPasswordForOutputPDF = "", string UserPasswordForOutputPDF = "", string OutputFilePath = "", DocumentWatermark docWatermarkSetting = null)
        {
            #region Sign Pdf with Given Signature Field Existing in Certificate
            // The response starts as a failure with empty strings. Early returns only fill in
            // TxnOutcome, and sometimes ErrorCode. IsSuccess becomes true only after a successful
            // save in either signing path.
            TxnRespWithFile resp = new TxnRespWithFile
            {
                IsSuccess = false,
                SignedFile = null,
                TxnOutcome = "",
                ErrorCode = ""
            };
            // This is the one-based page number passed to the signing calls. In the existing-field
            // path it stays 0 when the field's page is not matched in the page loop.
            int intPageNo = 0;

            // A null or zero-length array fails here, before any library call is made.
            if (SourceFile == null || SourceFile.Length == 0)
            {
                resp.TxnOutcome = "Source File not provided or empty.";
                return resp;
            }

            if (signatureSetting == null)
            {
                resp.TxnOutcome = "Signature Setting value not set.";
                return resp;
            }

            // The watermark is applied to the bytes before loading. The signed document, the
            // separate search copy and any SignPDFExt call therefore all work on the watermarked
            // content.
            if (docWatermarkSetting != null)
            {
                SourceFile = GetDocumentWithWatermark(SourceFile, docWatermarkSetting);
            }

            // Each key is a zero-based page index. Each value is a list of rectangles for that
            // page, or null, meaning SignPDFPage places the signature from the settings as they
            // stand. The signing loop walks this map in the dictionary's own order.
            Dictionary<int, List<RectangleF>> position = new Dictionary<int, List<RectangleF>>();
            PdfLoadedDocument document = null;
            try
            {
                // The password constructor is used only when a source admin password is given. A
                // wrong password or an unreadable file ends in the catch below and is reported as
                // CS1001 with the exception message.
                if (string.IsNullOrEmpty(AdminPasswordForSourcePDF))
                {
                    document = new PdfLoadedDocument(SourceFile);
                }
                else
                {
                    document = new PdfLoadedDocument(SourceFile, AdminPasswordForSourcePDF);
                }
            }
            catch (Exception ex)
            {
                resp.TxnOutcome = "Invalid Document for Signing : Error in Reading " + ex.Message;
                resp.ErrorCode = ErrorCodes.CS1001;
                return resp;
            }
            // SizeOrPages is a field of the class, not a local. It holds the page count used by
            // the page-selection branches and keeps that value after the call returns.
            SizeOrPages = document.Pages.Count;
            // Output passwords are set only when both are non-empty and the loaded document has
            // neither an owner nor a user password, so a protected source keeps its own passwords.
            // The output then allows printing, full-quality printing, content copying and
            // accessibility copying.
            if (!string.IsNullOrEmpty(AdminPasswordForOutputPDF) && !string.IsNullOrEmpty(UserPasswordForOutputPDF))
            {
                if (string.IsNullOrEmpty(document.Security.OwnerPassword) && string.IsNullOrEmpty(document.Security.UserPassword))
                {
                    document.Security.OwnerPassword = AdminPasswordForOutputPDF;
                    document.Security.UserPassword = UserPasswordForOutputPDF;
                    document.Security.Permissions = PdfPermissionsFlags.Print | PdfPermissionsFlags.CopyContent | PdfPermissionsFlags.AccessibilityCopyContent | PdfPermissionsFlags.FullQualityPrint;
                }
            }

            // The existing-field path returns at the end of this block in every case, so the
            // page-selection and position settings below are not used for it.
            if (!string.IsNullOrEmpty(signatureSetting.SignInExistingSignatureFieldName))
            {
                PdfLoadedSignatureField sfield = null;
                if (document.Form != null && document.Form.Fields != null)
                {
                    // Only signature fields are considered, and names are compared after ToUpper.
                    // For example, a setting of "sign1" matches a field named "SIGN1". The first
                    // match ends the loop. Because sfield is reset to null on each mismatch, a
                    // non-null value afterwards means a match was found.
                    for (int i = 0; i < document.Form.Fields.Count; i++)
                    {
                        sfield = document.Form.Fields[i] as PdfLoadedSignatureField;
                        if (sfield != null && sfield.Name.ToUpper() == signatureSetting.SignInExistingSignatureFieldName.ToUpper())
                        {
                            break;
                        }
                        else
                        {
                            sfield = null;
                        }
                    }
                }
                if (sfield == null)
                {
                    resp.TxnOutcome = string.Format("Signature Field {0} not found in provided document", signatureSetting.SignInExistingSignatureFieldName);
                    return resp;
                }

                // The field's page is found by comparing page objects. A field on the third page
                // gives intPageNo 3.
                for (int i = 0; i < document.Pages.Count; i++)
                {
                    PdfLoadedPage page = document.Pages[i] as PdfLoadedPage;
                    if (sfield.Page == page)
                    {
                        intPageNo = i + 1;
                        break;
                    }
                }
                using (MemoryStream ms = new MemoryStream())
                {
                    try
                    {
                        // The document is passed by ref, so the save and close below act on
                        // whatever reference SignExistingSignatureField leaves in it. A failure
                        // response from that call is returned with only its outcome text.
                        TxnResp txnResp = SignExistingSignatureField(ref document, intPageNo, signatureSetting, sfield, AppendMode, Certified);
                        if (!txnResp.IsSuccess)
                        {
                            resp.TxnOutcome = txnResp.TxnOutcome;
                            return resp;
                        }
                        // The document is saved to memory first. The bytes are returned whether or
                        // not they are also written to OutputFilePath, and a failure while writing
                        // the file is caught below and reported as a failure.
                        document.Save(ms);
                        byte[] bytes = ms.ToArray();
                        if (!string.IsNullOrEmpty(OutputFilePath))
                        {
                            File.WriteAllBytes(OutputFilePath, bytes);
                        }
                        document.Close(true);
                        resp.IsSuccess = true;
                        resp.SignedFile = bytes;
                    }
                    catch (ExceptionWithErrCode exc)
                    {
                        // An ExceptionWithErrCode from signing, saving or writing passes back both
                        // its error code and its message.
                        document?.Close(true);
                        resp.ErrorCode = exc.ErrorCode;
                        resp.TxnOutcome = exc.Message;
                    }
                    catch (Exception exc)
                    {
                        // Any other exception passes back only its message, and ErrorCode stays
                        // empty.
                        if (document != null)
                        {
                            document.Close(true);
                        }
                        if (ms != null)
                        {
                            ms.Close();
                        }
                        resp.TxnOutcome = exc.Message;
                    }
                }
                return resp;
            }

            //check required signature setting data for page number
            if(signatureSetting.PositionSettings?.CustomPageNos == null || signatureSetting.PositionSettings.CustomPageNos == "")
            {
                // CustomPageNumber needs a non-empty CustomPageNos. When PositionSettings is null,
                // the ?. comparisons are false everywhere, so the request falls through to the
                // final "Sign On Page No. not Provided" branch.
                if(signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.CustomPageNumber)
                {
                    resp.TxnOutcome = "Signature requested on Custom Page No. but Custom Page No. not given.";
                    return resp;
                }
            }
            // Even pages are zero-based indices 1, 3 and so on. On a one-page document that loop
            // would add nothing, so the request is rejected here instead.
            if (signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.EvenPages && SizeOrPages == 1)
            {
                resp.TxnOutcome = "Signature requested on EvenPage No but document is of only one page.";
                return resp;
            }

            // The caller's field name is used if given. Otherwise the name is "SDSigner" followed
            // by a new GUID. The signing loop uses this working name whenever more than one
            // signature is placed.
            string strWorkingFieldName = SignatureFieldName;
            if (string.IsNullOrEmpty(SignatureFieldName))
            {
                strWorkingFieldName = "SDSigner" + Guid.NewGuid().ToString();
            }
            // When placing relative to search text, the text is found in a second document loaded
            // from the same bytes and password. That copy is closed straight after the search, so
            // the search does not touch the document being signed.
            if (signatureSetting != null && ((signatureSetting.PositionSettings?.SignaturePosition == SignaturePositionType.AboveSearchText || signatureSetting.PositionSettings?.SignaturePosition == SignaturePositionType.BelowSearchText)))
            {
                Dictionary<int, List<RectangleF>> textCollectionBounds = new Dictionary<int, List<RectangleF>>();
                PdfLoadedDocument searchDocument;
                if (string.IsNullOrEmpty(AdminPasswordForSourcePDF))
                {
                    searchDocument = new PdfLoadedDocument(SourceFile);
                }
                else
                {
                    searchDocument = new PdfLoadedDocument(SourceFile, AdminPasswordForSourcePDF);
                }
                // FindText reports whether the text occurs and gives, per page index, the bounds
                // of each occurrence. If the text is not found, the call fails with CS1007.
                bool searchTextFound = searchDocument.FindText(signatureSetting?.PositionSettings?.SearchText, out textCollectionBounds);
                searchDocument.Close();
                if (!searchTextFound)
                {
                    resp.ErrorCode = ErrorCodes.CS1007;
                    resp.TxnOutcome = "Search Text not found in PDF document for Signature Position. ";
                    document.Close(true);
                    return resp;
                }
                // Only pages with at least one hit are kept in position. If any page has several
                // hits, or several pages have hits, FieldAutoNaming is turned off, creating the
                // form first when the document has none. The Syncfusion setting controls whether
                // added fields with a repeated name are renamed automatically.
                position = new Dictionary<int, List<RectangleF>>();
                foreach (KeyValuePair<int, List<RectangleF>> pair in textCollectionBounds)
                {
                    List<RectangleF> rectCollection = pair.Value;
                    if(rectCollection.Count > 0)
                    {
                        position.Add(pair.Key, pair.Value);
                    }
                    if (rectCollection.Count > 1)
                    {
                        if (document.Form == null)
                        {
                            document.CreateForm();
                        }

                        document.Form.FieldAutoNaming = false;
                    }
                }
                if(textCollectionBounds.Count > 1)
                {
                    if (document.Form == null)
                    {
                        document.CreateForm();
                    }

                    document.Form.FieldAutoNaming = false;
                }
            }
            else if (signatureSetting != null && signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.CustomPageWithPosition)
            {
                // CustomPageWithPosition needs at least one entry in
                // CustomPageNoWithPositionCollection. A null or empty collection fails before any
                // page is touched.
                if(signatureSetting?.PositionSettings?.CustomPageNoWithPositionCollection == null || signatureSetting.PositionSettings?.CustomPageNoWithPositionCollection.Count == 0)
                {
                    resp.TxnOutcome = "CustomPageNoWithPositionCollection not provided for SignOnPage as CustomPageWithPosition";
                    return resp;
                }
                // Page numbers are taken in order of first appearance, and each gets all of its
                // rectangles. For example, entries for pages 2, 5 and 2 give position {1: two
                // rectangles, 4: one rectangle}. Distinct keeps the Add below from meeting a
                // duplicate key.
                List<int> intPageCollection = signatureSetting?.PositionSettings?.CustomPageNoWithPositionCollection.Select(x => x.PageNo).Distinct().ToList();
                foreach (int intCustomPageNo in intPageCollection)
                {
                    List<RectangleF> rectCollection = new List<RectangleF>();
                    List<PageWithSignaturePosition> pageCollection = signatureSetting?.PositionSettings?.CustomPageNoWithPositionCollection.Where(x => x.PageNo == intCustomPageNo).ToList();
                    if (pageCollection != null)
                    {
                        foreach(PageWithSignaturePosition page in pageCollection)
                        {
                            rectCollection.Add(new RectangleF
                            {
                                X = page.x,
                                Y = page.y,
                                Width = page.width,
                                Height = page.height,
                            });
                        }

                        if(rectCollection.Count > 1)
                        {
                            if (document.Form == null)
                            {
                                document.CreateForm();
                            }

                            document.Form.FieldAutoNaming = false;
                        }
                    }
                    // Entry page numbers are one-based and are stored as zero-based keys.
                    position.Add(intCustomPageNo - 1, rectCollection);
                }
                if (intPageCollection.Count > 1)
                {
                    if (document.Form == null)
                    {
                        document.CreateForm();
                    }
                    document.Form.FieldAutoNaming = false;
                }
            }
            else if (signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.FirstPage)
            {
                // A null value means SignPDFPage uses the configured position on the first page.
                position.Add(0, null);
            }
            else if (signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.LastPage)
            {
                // The last page is index SizeOrPages - 1; for a 7-page document that is key 6.
                position.Add(SizeOrPages - 1, null);
            }
            else if (signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.AllPages)
            {
                if (IsExternalLibraryPresent)
                {
                    // When the external library is present, the whole request is passed to
                    // SignPDFExt with AppendMode forced to true, and its response is returned as
                    // is. SourceFile here already includes the
                    // watermark, if one was applied.
                    resp = SignPDFExt(
                        SourceFile: SourceFile,
                        signatureSetting: signatureSetting,
                        SignatureFieldName: strWorkingFieldName,
                        AppendMode: true,
                        Certified: Certified,
                        AdminPasswordForSourcePDF: AdminPasswordForSourcePDF,
                        AdminPasswordForOutputPDF: AdminPasswordForOutputPDF,
                        UserPasswordForOutputPDF: UserPasswordForOutputPDF,
                        OutputFilePath: OutputFilePath,
                        docWatermarkSetting: docWatermarkSetting);
                    document.Close(true);
                    return resp;
                }
                else
                {
                    // Without the external library, every page index from 0 to SizeOrPages - 1
                    // gets a null value and is signed with the configured position.
                    // FieldAutoNaming is turned off first.
                    if (document.Form == null)
                    {
                        document.CreateForm();
                    }
                    document.Form.FieldAutoNaming = false;
                    for (int i = 0; i < SizeOrPages; i++)
                    {
                        position.Add(i, null);
                    }
                }
            }
            else if (signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.CustomPageNumber)
            {
                if (IsExternalLibraryPresent)
                {
                    // As with AllPages, SignPDFExt gets the whole request with AppendMode true,
                    // and its response is returned unchanged.
                    resp = SignPDFExt(
                        SourceFile: SourceFile,
                        signatureSetting: signatureSetting,
                        SignatureFieldName: SignatureFieldName,
                        AppendMode: true,
                        Certified: Certified,
                        AdminPasswordForSourcePDF: AdminPasswordForSourcePDF,
                        AdminPasswordForOutputPDF: AdminPasswordForOutputPDF,
                        UserPasswordForOutputPDF: UserPasswordForOutputPDF,
                        OutputFilePath: OutputFilePath,
                        docWatermarkSetting: docWatermarkSetting);
                    document.Close(true);
                    return resp;
                }
                if (document.Form == null)
                {
                    document.CreateForm();
                }
                document.Form.FieldAutoNaming = false;
                // Entries are split on commas only. short.TryParse with its default number style
                // accepts surrounding spaces, so "1, 3" gives keys 0 and 2.
                string[] PageArray = signatureSetting.PositionSettings?.CustomPageNos.Split(new char[] { ',' });

                foreach (var pageString in PageArray)
                {
                    // A non-numeric entry stops the call with a failure response; a repeated page
                    // number is signed once.
                    short customPageNo;
                    if (!short.TryParse(pageString, out customPageNo))
                    {
                        resp.TxnOutcome = "Invalid Custom Page No. " + pageString;
                        document.Close(true);
                        return resp;
                    }
                    position[customPageNo - 1] = null;
                }
            }
            else if (signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.OddPages)
            {
                if (IsExternalLibraryPresent)
                {
                    resp = SignPDFExt(
                        SourceFile: SourceFile,
                        signatureSetting: signatureSetting,
                        SignatureFieldName: SignatureFieldName,
                        AppendMode: true,
                        Certified: Certified,
                        AdminPasswordForSourcePDF: AdminPasswordForSourcePDF,
                        AdminPasswordForOutputPDF: AdminPasswordForOutputPDF,
                        UserPasswordForOutputPDF: UserPasswordForOutputPDF,
                        OutputFilePath: OutputFilePath,
                        docWatermarkSetting: docWatermarkSetting);
                    document.Close(true);
                    return resp;
                }
                if (document.Form == null)
                {
                    document.CreateForm();
                }
                document.Form.FieldAutoNaming = false;
                // Odd pages are zero-based indices 0, 2, 4 and so on. A 5-page document gives keys
                // 0, 2 and 4, which are pages 1, 3 and 5.
                for (int i = 0; i < SizeOrPages; i += 2)
                {
                    position.Add(i, null);
                }
            }
            else if (signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.EvenPages)
            {
                if (IsExternalLibraryPresent)
                {
                    resp = SignPDFExt(
                        SourceFile: SourceFile,
                        signatureSetting: signatureSetting,
                        SignatureFieldName: SignatureFieldName,
                        AppendMode: true,
                        Certified: Certified,
                        AdminPasswordForSourcePDF: AdminPasswordForSourcePDF,
                        AdminPasswordForOutputPDF: AdminPasswordForOutputPDF,
                        UserPasswordForOutputPDF: UserPasswordForOutputPDF,
                        OutputFilePath: OutputFilePath,
                        docWatermarkSetting: docWatermarkSetting);
                    document.Close(true);
                    return resp;
                }
                if (document.Form == null)
                {
                    document.CreateForm();
                }
                document.Form.FieldAutoNaming = false;
                // Even pages start at index 1. A 4-page document gives keys 1 and 3, which are
                // pages 2 and 4.
                for (int i = 1; i < SizeOrPages; i += 2)
                {
                    position.Add(i, null);
                }
            }
            else if(signatureSetting.PositionSettings?.SignOnPage == SignOnPageType.FirstAndLastPage)
            {
                // On a one-page document the first page is the last page, and a second Add with
                // key 0 would throw. So the last page is added only when there are at least two
                // pages.
                if (document.Form == null)
                {
                    document.CreateForm();
                }
                document.Form.FieldAutoNaming = false;
                position.Add(0, null);
                if (SizeOrPages > 1)
                    position.Add(SizeOrPages - 1, null);
            }
            else
            {
                // Any other SignOnPage value, or missing PositionSettings, ends here with a
                // failure.
                resp.TxnOutcome = "Sign On Page No. not Provided";
                return resp;
            }
            // Every signature is added to the same loaded document, and the document is saved only
            // once, after all pages succeed. The output is therefore the result of the whole
            // sequence.
            using (var ms = new MemoryStream())
            {
                try
                {

                    foreach (KeyValuePair<int, List<RectangleF>> pair in position)
                    {
                        // The zero-based key is turned back into the one-based page number that
                        // SignPDFPage receives.
                        intPageNo = pair.Key + 1;
                        var bounds = pair.Value;
                        if (bounds != null && bounds.Count > 0)
                        {
                            // When more than one signature will be placed, across several pages or
                            // several rectangles, SignatureFieldName is replaced by the working
                            // name for the rest of the call. A single placement passes the
                            // caller's value as given.
                            if ((position.Count > 1) || (bounds.Count > 1))
                            {
                                SignatureFieldName = strWorkingFieldName;
                            }

                            // Each rectangle writes its values into the caller's
                            // signatureSetting.PositionSettings before SignPDFPage reads them.
                            // After the call, those properties still hold the values of the last
                            // rectangle processed.
                            foreach (var bound in bounds)
                            {
                                signatureSetting.PositionSettings.CustomPositionUpperX = bound.X;
                                // The vertical offset is 90 by default, or CustomSignatureHeight
                                // when ApplyCustomSignatureSize is set.
                                float signaturePositionY = 90;
                                if (signatureSetting.PositionSettings.SignOnPage == SignOnPageType.CustomPageWithPosition)
                                {
                                    // Only custom-position rectangles set the width and height.
                                    // Search-text placements keep the configured size and take
                                    // only the X and Y from the text bounds.
                                    signatureSetting.PositionSettings.CustomPositionWidth = bound.Width;
                                    signatureSetting.PositionSettings.CustomPositionHeight = bound.Height;
                                }
                                if (signatureSetting.ApplyCustomSignatureSize)
                                {
                                    signaturePositionY = signatureSetting.CustomSignatureHeight;
                                }

                                // Placement above the search text sets the upper Y to the text Y
                                // minus the offset plus 21. For example, Y = 500 gives 431 with
                                // the default 90, or 461 with a custom height of 60.
                                if (signatureSetting != null && signatureSetting.PositionSettings?.SignaturePosition == SignaturePositionType.AboveSearchText)
                                {
                                    signatureSetting.PositionSettings.CustomPositionUpperY = bound.Y - signaturePositionY + 21;
                                }
                                else
                                {
                                    // Placement below the search text puts the upper Y 9 units past
                                    // the text's Y. For example, Y = 500 gives 509. Custom-position
                                    // rectangles keep their own Y.
                                    signatureSetting.PositionSettings.CustomPositionUpperY = bound.Y + (signatureSetting.PositionSettings.SignOnPage == SignOnPageType.CustomPageWithPosition ? 0 : 9);
                                }

                                // One SignPDFPage call is made per rectangle. The first failure
                                // closes the document and returns that call's outcome text with no
                                // error code.
                                TxnResp txnResp = SignPDFPage(ref document, intPageNo, signatureSetting, SignatureFieldName, AppendMode, Certified);
                                if (!txnResp.IsSuccess)
                                {
                                    resp.TxnOutcome = txnResp.TxnOutcome;
                                    document.Close(true);
                                    return resp;
                                }
                            }
                        }
                        else
                        {
                            // A null or empty value means a single SignPDFPage call that uses the
                            // position already configured in the settings.
                            if (position.Count > 1)
                            {
                                SignatureFieldName = strWorkingFieldName;
                            }
                            TxnResp txnResp = SignPDFPage(ref document, intPageNo, signatureSetting, SignatureFieldName, AppendMode, Certified);
                            if (!txnResp.IsSuccess)
                            {
                                resp.TxnOutcome = txnResp.TxnOutcome;
                                document.Close(true);
                                return resp;
                            }
                        }
                    }
                    // This point is reached only after every page and rectangle in position was
                    // signed without a failure response.
                    document.Save(ms);
                    byte[] bytes = ms.ToArray();
                    if (!string.IsNullOrEmpty(OutputFilePath))
                    {
                        File.WriteAllBytes(OutputFilePath, bytes);
                    }
                    document.Close(true);
                    resp.IsSuccess = true;
                    resp.SignedFile = bytes;
                }
                catch (ExceptionWithErrCode exc)
                {
                    // For ExceptionWithErrCode the error code and message are both passed back.
                    document?.Close(true);
                    resp.ErrorCode = exc.ErrorCode;
                    resp.TxnOutcome = exc.Message;
                }
                catch (Exception exc)
                {
                    // Any other exception passes back only its message, and ErrorCode is left
                    // empty.
                    if (document != null)
                    {
                        document.Close(true);
                    }
                    if (ms != null)
                    {
                        ms.Close();
                    }
                    resp.TxnOutcome = exc.Message;
                }
                return resp;
            }
            #endregion
        }
    }
}
