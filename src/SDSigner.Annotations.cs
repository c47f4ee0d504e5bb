/*
 * Stamps free-text annotations onto a PDF given as bytes and returns the changed PDF as bytes
 * inside a TxnRespWithFile. Each TextAnnotationSetting chooses a set of pages: first, last, all,
 * odd, even, first and last, or a comma-separated list. For each chosen page a fresh free-text
 * annotation is built from that setting's rectangle, font, colours, border, text, opacity, author,
 * subject, rotation and date, then added to the page. Every setting is applied to one loaded
 * document, which is saved once at the end, so later settings stack on pages that earlier settings
 * already annotated. Errors are not rethrown: the response reports them, and SignedFile still
 * holds the untouched input.
 */
using Newtonsoft.Json;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security;

namespace bridazo
{
    /// <summary>
    /// SDSigner
    /// </summary>
    public partial class SDSigner
    {
        /// <summary>
        /// Add Text Annotation To PDF as bytes
        /// </summary>
        /// <param name="InputFile">Byte array of PDF file to which annotations needs to be added.</param>
        /// <param name="annotationSettings">Annotation Settings List<TextAnnotationSetting></param>
        /// <returns>TxnRespWithFile</returns>
        public TxnRespWithFile AddTextAnnotationToPDF(byte[] InputFile, List<TextAnnotationSetting> annotationSettings)
        {
            // The response starts as a failure that carries the original bytes. Every early return
            // and every caught exception therefore hands the caller back the unmodified PDF, and
            // only the success path at the end replaces SignedFile.
            TxnRespWithFile response = new TxnRespWithFile() { IsSuccess = false, SignedFile = InputFile };

            try
            {
                // A null or empty list ends the call before the PDF is parsed, so the caller gets
                // the input back with this message and no ErrorCode.
                if (annotationSettings == null || annotationSettings.Count == 0)
                {
                    response.TxnOutcome = "Annotation Setting Not Provided.";
                    return response;
                }

                // All settings work on this single in-memory document. Nothing is written out
                // until every setting has been applied, so an exception part-way through the list
                // discards the annotations added so far.
                PdfLoadedDocument pdfLoadedDocument = new PdfLoadedDocument(InputFile);
                // Receives the saved document after the loop and is turned into the byte array
                // returned on success.
                MemoryStream outputFile = new MemoryStream();

                // Settings are applied in list order. Two settings that target the same page both
                // add their own annotation, and the later one is added after the earlier one in
                // the page's annotation list.
                foreach (var item in annotationSettings)
                {
                    PdfLoadedPage page = null;
                    PdfFreeTextAnnotation annotation = new PdfFreeTextAnnotation(new RectangleF(item.Rectangle_XPosition, item.Rectangle_YPosition, item.Rectangle_Width, item.Rectangle_Height));
                    

                    // Each case picks its target pages by zero-based index into Pages and then
                    // builds a new annotation per page. The same setting therefore never shares
                    // one annotation object between pages. A page type not listed here matches no
                    // case, so that setting adds nothing.
                    switch (item.AnnotationOnPageNo)
                    {
                        case AnnotationOnPageType.FirstPage:
                            {
                                // Index 0 is the first page. The page is fetched before the
                                // rotation logic below, which reads its width.
                                page = pdfLoadedDocument.Pages[0] as PdfLoadedPage;
                                annotation = new PdfFreeTextAnnotation(new RectangleF(item.Rectangle_XPosition, item.Rectangle_YPosition, item.Rectangle_Width, item.Rectangle_Height));
                                // The GUID suffix gives every annotation a distinct name, even
                                // when one setting places copies on many pages or the same call
                                // runs again on the same file.
                                annotation.Name = "SDAnnotation-" + Guid.NewGuid().ToString();
                                // ComplexScript and the font's Unicode flag both follow
                                // IsUnicodeText, so text shaping and font embedding are switched
                                // on together.
                                annotation.ComplexScript = item.IsUnicodeText;
                                annotation.TextMarkupColor = new PdfColor(item.Foreground);
                                // The font comes from the setting's font name and size, and the
                                // second argument marks the TrueType font as Unicode when
                                // IsUnicodeText is set.
                                annotation.Font = new PdfTrueTypeFont(new Font(item.TextFontName, item.TextFontSize), item.IsUnicodeText);
                                annotation.Color = new PdfColor(item.Background);
                                annotation.BorderColor = new PdfColor(item.BorderColor);
                                annotation.Border = new PdfAnnotationBorder(item.BorderWidth);
                                annotation.LineEndingStyle = PdfLineEndingStyle.None;
                                // Print makes the annotation appear when the page is printed.
                                // Locked keeps it from being moved or resized in a viewer, though
                                // its contents can still be edited.
                                annotation.AnnotationFlags = PdfAnnotationFlags.Print | PdfAnnotationFlags.Locked;
                                annotation.Text = item.AnnotationText;
                                annotation.Opacity = item.Opacity;
                                annotation.Author = item.AuthorName;
                                annotation.Subject = item.Subject;
                                // The appearance is generated here, after text, font, colours and
                                // border are set but before Rotate and ModifiedDate are assigned.
                                annotation.SetAppearance(true);
                                // With AutoRotate off, the caller's RotationAngle is used as given
                                // and the rectangle shape is ignored.
                                if (!item.AutoRotate)
                                {
                                    annotation.Rotate = item.RotationAngle;
                                }
                                else
                                {
                                    // AutoRotate only turns tall rectangles, those with height
                                    // greater than width. A square or wide rectangle gets 0
                                    // degrees. For example, width 200 and height 200 gives 0, and
                                    // width 20 and height 200 goes on to the position test.
                                    if (item.Rectangle_Height > item.Rectangle_Width)
                                    {
                                        // The rectangle's left edge is compared with half the page
                                        // width to choose the turn. On a page 612 wide the
                                        // midpoint is 306: X = 50 gives 90 degrees, and X = 560
                                        // gives 270 degrees. Only the left edge is used, so a tall
                                        // box whose left edge is just left of the midpoint still
                                        // gets 90.
                                        if (item.Rectangle_XPosition < page.Size.Width / 2)
                                        {
                                            annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle90;
                                        }
                                        else
                                        {
                                            annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle270;
                                        }
                                    }
                                    else
                                    {
                                        annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle0;
                                    }
                                }
                                // ModifiedDate is copied from the setting rather than taken from
                                // the clock, so the caller decides the date recorded on the
                                // annotation.
                                annotation.ModifiedDate = item.ModifiedDate;
                                annotation.Flatten = false;
                                // Adding to the page's collection is what puts the annotation into
                                // the document that is saved at the end.
                                page.Annotations.Add(annotation);
                                break;
                            }
                        // Same construction as the first-page case. Pages.Count - 1 is the last
                        // page, and in a one-page document that is the same page as the first.
                        case AnnotationOnPageType.LastPage:
                            {
                                annotation = new PdfFreeTextAnnotation(new RectangleF(item.Rectangle_XPosition, item.Rectangle_YPosition, item.Rectangle_Width, item.Rectangle_Height));
                                // The page is looked up after the annotation is created, but still
                                // before the rotation test that needs its width.
                                page = pdfLoadedDocument.Pages[pdfLoadedDocument.Pages.Count - 1] as PdfLoadedPage;
                                annotation.Name = "SDAnnotation-" + Guid.NewGuid().ToString();
                                annotation.ComplexScript = item.IsUnicodeText;
                                annotation.TextMarkupColor = new PdfColor(item.Foreground);
                                annotation.Font = new PdfTrueTypeFont(new Font(item.TextFontName, item.TextFontSize), item.IsUnicodeText);
                                annotation.Color = new PdfColor(item.Background);
                                annotation.BorderColor = new PdfColor(item.BorderColor);
                                annotation.Border = new PdfAnnotationBorder(item.BorderWidth);
                                annotation.LineEndingStyle = PdfLineEndingStyle.None;
                                annotation.AnnotationFlags = PdfAnnotationFlags.Print | PdfAnnotationFlags.Locked;
                                annotation.Text = item.AnnotationText;
                                annotation.Opacity = item.Opacity;
                                annotation.Author = item.AuthorName;
                                annotation.Subject = item.Subject;
                                annotation.SetAppearance(true);
                                if (!item.AutoRotate)
                                {
                                    annotation.Rotate = item.RotationAngle;
                                }
                                else
                                {
                                    if (item.Rectangle_Height > item.Rectangle_Width)
                                    {
                                        if (item.Rectangle_XPosition < page.Size.Width / 2)
                                        {
                                            annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle90;
                                        }
                                        else
                                        {
                                            annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle270;
                                        }
                                    }
                                    else
                                    {
                                        annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle0;
                                    }
                                }
                                annotation.ModifiedDate = item.ModifiedDate;
                                annotation.Flatten = false;
                                page.Annotations.Add(annotation);
                                break;
                            }
                        // One annotation is built per page, so a 10-page document gets 10 separate
                        // annotations, each with its own GUID name.
                        case AnnotationOnPageType.AllPages:
                            {
                                // Loops over every page by zero-based index. Each page's own width
                                // is used in the rotation test, so pages of different widths can
                                // get different auto-rotation for the same rectangle.
                                for (int i = 0; i < pdfLoadedDocument.Pages.Count; i++)
                                {
                                    annotation = new PdfFreeTextAnnotation(new RectangleF(item.Rectangle_XPosition, item.Rectangle_YPosition, item.Rectangle_Width, item.Rectangle_Height));
                                    page = pdfLoadedDocument.Pages[i] as PdfLoadedPage;
                                    annotation.Name = "SDAnnotation-" + Guid.NewGuid().ToString();
                                    annotation.ComplexScript = item.IsUnicodeText;
                                    annotation.TextMarkupColor = new PdfColor(item.Foreground);
                                    annotation.Font = new PdfTrueTypeFont(new Font(item.TextFontName, item.TextFontSize), item.IsUnicodeText);
                                    annotation.Color = new PdfColor(item.Background);
                                    annotation.BorderColor = new PdfColor(item.BorderColor);
                                    annotation.Border = new PdfAnnotationBorder(item.BorderWidth);
                                    annotation.LineEndingStyle = PdfLineEndingStyle.None;
                                    // Unlike the other cases, this one also sets ReadOnly, on top
                                    // of Print and Locked.
                                    annotation.AnnotationFlags = PdfAnnotationFlags.Print | PdfAnnotationFlags.ReadOnly | PdfAnnotationFlags.Locked;
                                    annotation.Text = item.AnnotationText;
                                    annotation.Opacity = item.Opacity;
                                    annotation.Author = item.AuthorName;
                                    annotation.Subject = item.Subject;
                                    annotation.SetAppearance(true);
                                    if (!item.AutoRotate)
                                    {
                                        annotation.Rotate = item.RotationAngle;
                                    }
                                    else
                                    {
                                        if (item.Rectangle_Height > item.Rectangle_Width)
                                        {
                                            if (item.Rectangle_XPosition < page.Size.Width / 2)
                                            {
                                                annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle90;
                                            }
                                            else
                                            {
                                                annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle270;
                                            }
                                        }
                                        else
                                        {
                                            annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle0;
                                        }
                                    }
                                    annotation.ModifiedDate = item.ModifiedDate;
                                    annotation.Flatten = false;
                                    page.Annotations.Add(annotation);
                                }
                                break;
                            }
                        // Pages are given as 1-based numbers in one comma-separated string, for
                        // example "1,3". That places annotations on indices 0 and 2.
                        case AnnotationOnPageType.CustomPageNumber:
                            {
                                // Only commas split the string. Convert.ToInt16 accepts
                                // surrounding spaces, so "1, 3" works, but an empty entry such as
                                // the one in "1,,3", or any other non-number, throws, and the
                                // generic catch reports it. A null CustomPageNos also throws at
                                // this call.
                                string[] customPages = item.CustomPageNos.Split(',');

                                for (int i = 0; i < customPages.Length; i++)
                                {
                                    annotation = new PdfFreeTextAnnotation(new RectangleF(item.Rectangle_XPosition, item.Rectangle_YPosition, item.Rectangle_Width, item.Rectangle_Height));
                                    // Subtracting 1 turns the page number into an index. A number
                                    // listed twice, as in "2,2", adds two annotations to page 2. A
                                    // 0, or a number above the page count, fails at this lookup,
                                    // and the whole call returns the original file.
                                    page = pdfLoadedDocument.Pages[Convert.ToInt16(customPages[i]) - 1] as PdfLoadedPage;
                                    annotation.Name = "SDAnnotation-" + Guid.NewGuid().ToString();
                                    annotation.ComplexScript = item.IsUnicodeText;
                                    annotation.TextMarkupColor = new PdfColor(item.Foreground);
                                    annotation.Font = new PdfTrueTypeFont(new Font(item.TextFontName, item.TextFontSize), item.IsUnicodeText);
                                    annotation.Color = new PdfColor(item.Background);
                                    annotation.BorderColor = new PdfColor(item.BorderColor);
                                    annotation.Border = new PdfAnnotationBorder(item.BorderWidth);
                                    annotation.LineEndingStyle = PdfLineEndingStyle.None;
                                    annotation.AnnotationFlags = PdfAnnotationFlags.Print | PdfAnnotationFlags.Locked;
                                    annotation.Text = item.AnnotationText;
                                    annotation.Opacity = item.Opacity;
                                    annotation.Author = item.AuthorName;
                                    annotation.Subject = item.Subject;
                                    // In this case, rotation and ModifiedDate are assigned before
                                    // SetAppearance is called below, the reverse of the order used
                                    // in the other cases.
                                    if (!item.AutoRotate)
                                    {
                                        annotation.Rotate = item.RotationAngle;
                                    }
                                    else
                                    {
                                        if (item.Rectangle_Height > item.Rectangle_Width)
                                        {
                                            if (item.Rectangle_XPosition < page.Size.Width / 2)
                                            {
                                                annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle90;
                                            }
                                            else
                                            {
                                                annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle270;
                                            }
                                        }
                                        else
                                        {
                                            annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle0;
                                        }
                                    }
                                    annotation.ModifiedDate = item.ModifiedDate;
                                    // The appearance is generated only after Rotate and
                                    // ModifiedDate have been set.
                                    annotation.SetAppearance(true);
                                    annotation.Flatten = false;
                                    page.Annotations.Add(annotation);
                                }

                                break;
                            }
                        // "Odd" means odd 1-based page numbers, which are the even zero-based
                        // indices.
                        case AnnotationOnPageType.OddPages:
                            {
                                // Starts at index 0 and steps by 2. A 5-page document gets indices
                                // 0, 2 and 4, that is pages 1, 3 and 5. A one-page document gets
                                // page 1 only.
                                for (int i = 0; i < pdfLoadedDocument.Pages.Count; i += 2)
                                {
                                    annotation = new PdfFreeTextAnnotation(new RectangleF(item.Rectangle_XPosition, item.Rectangle_YPosition, item.Rectangle_Width, item.Rectangle_Height));
                                    page = pdfLoadedDocument.Pages[i] as PdfLoadedPage;
                                    annotation.Name = "SDAnnotation-" + Guid.NewGuid().ToString();
                                    annotation.ComplexScript = item.IsUnicodeText;
                                    annotation.TextMarkupColor = new PdfColor(item.Foreground);
                                    annotation.Font = new PdfTrueTypeFont(new Font(item.TextFontName, item.TextFontSize), item.IsUnicodeText);
                                    annotation.Color = new PdfColor(item.Background);
                                    annotation.BorderColor = new PdfColor(item.BorderColor);
                                    annotation.Border = new PdfAnnotationBorder(item.BorderWidth);
                                    annotation.LineEndingStyle = PdfLineEndingStyle.None;
                                    annotation.AnnotationFlags = PdfAnnotationFlags.Print | PdfAnnotationFlags.Locked;
                                    annotation.Text = item.AnnotationText;
                                    annotation.Opacity = item.Opacity;
                                    annotation.Author = item.AuthorName;
                                    annotation.Subject = item.Subject;
                                    annotation.SetAppearance(true);
                                    if (!item.AutoRotate)
                                    {
                                        annotation.Rotate = item.RotationAngle;
                                    }
                                    else
                                    {
                                        if (item.Rectangle_Height > item.Rectangle_Width)
                                        {
                                            if (item.Rectangle_XPosition < page.Size.Width / 2)
                                            {
                                                annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle90;
                                            }
                                            else
                                            {
                                                annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle270;
                                            }
                                        }
                                        else
                                        {
                                            annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle0;
                                        }
                                    }
                                    annotation.ModifiedDate = item.ModifiedDate;
                                    annotation.Flatten = false;
                                    page.Annotations.Add(annotation);
                                }

                                break;
                            }
                        // "Even" means even 1-based page numbers, which are the odd zero-based
                        // indices.
                        case AnnotationOnPageType.EvenPages:
                            {
                                // A one-page document has no even page, so nothing is added for
                                // this setting.
                                if (pdfLoadedDocument.Pages.Count > 1)
                                {
                                    // Starts at index 1 and steps by 2. A 5-page document gets
                                    // indices 1 and 3, that is pages 2 and 4.
                                    for (int i = 1; i < pdfLoadedDocument.Pages.Count; i += 2)
                                    {
                                        annotation = new PdfFreeTextAnnotation(new RectangleF(item.Rectangle_XPosition, item.Rectangle_YPosition, item.Rectangle_Width, item.Rectangle_Height));

                                        page = pdfLoadedDocument.Pages[i] as PdfLoadedPage;
                                        annotation.Name = "SDAnnotation-" + Guid.NewGuid().ToString();
                                        annotation.ComplexScript = item.IsUnicodeText;
                                        annotation.TextMarkupColor = new PdfColor(item.Foreground);
                                        annotation.Font = new PdfTrueTypeFont(new Font(item.TextFontName, item.TextFontSize), item.IsUnicodeText);
                                        annotation.Color = new PdfColor(item.Background);
                                        annotation.BorderColor = new PdfColor(item.BorderColor);
                                        annotation.Border = new PdfAnnotationBorder(item.BorderWidth);
                                        annotation.LineEndingStyle = PdfLineEndingStyle.None;
                                        annotation.AnnotationFlags = PdfAnnotationFlags.Print | PdfAnnotationFlags.Locked;
                                        annotation.Text = item.AnnotationText;
                                        annotation.Opacity = item.Opacity;
                                        annotation.Author = item.AuthorName;
                                        annotation.Subject = item.Subject;
                                        annotation.SetAppearance(true);
                                        if (!item.AutoRotate)
                                        {
                                            annotation.Rotate = item.RotationAngle;
                                        }
                                        else
                                        {
                                            if (item.Rectangle_Height > item.Rectangle_Width)
                                            {
                                                if (item.Rectangle_XPosition < page.Size.Width / 2)
                                                {
                                                    annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle90;
                                                }
                                                else
                                                {
                                                    annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle270;
                                                }
                                            }
                                            else
                                            {
                                                annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle0;
                                            }
                                        }
                                        annotation.ModifiedDate = item.ModifiedDate;
                                        annotation.Flatten = false;
                                        page.Annotations.Add(annotation);
                                    }
                                }
                                break;
                            }
                        // The first page is always annotated. The last page is annotated in a
                        // second block, only when it is a different page.
                        case AnnotationOnPageType.FirstAndLastPage:
                            {
                                {
                                    // Index 0, the first page, built with the same settings as the
                                    // first-page case.
                                    page = pdfLoadedDocument.Pages[0] as PdfLoadedPage;
                                    annotation = new PdfFreeTextAnnotation(new RectangleF(item.Rectangle_XPosition, item.Rectangle_YPosition, item.Rectangle_Width, item.Rectangle_Height));
                                    annotation.Name = "SDAnnotation-" + Guid.NewGuid().ToString();
                                    annotation.ComplexScript = item.IsUnicodeText;
                                    annotation.TextMarkupColor = new PdfColor(item.Foreground);
                                    annotation.Font = new PdfTrueTypeFont(new Font(item.TextFontName, item.TextFontSize), item.IsUnicodeText);
                                    annotation.Color = new PdfColor(item.Background);
                                    annotation.BorderColor = new PdfColor(item.BorderColor);
                                    annotation.Border = new PdfAnnotationBorder(item.BorderWidth);
                                    annotation.LineEndingStyle = PdfLineEndingStyle.None;
                                    annotation.AnnotationFlags = PdfAnnotationFlags.Print | PdfAnnotationFlags.Locked;
                                    annotation.Text = item.AnnotationText;
                                    annotation.Opacity = item.Opacity;
                                    annotation.Author = item.AuthorName;
                                    annotation.Subject = item.Subject;
                                    annotation.SetAppearance(true);
                                    if (!item.AutoRotate)
                                    {
                                        annotation.Rotate = item.RotationAngle;
                                    }
                                    else
                                    {
                                        if (item.Rectangle_Height > item.Rectangle_Width)
                                        {
                                            if (item.Rectangle_XPosition < page.Size.Width / 2)
                                            {
                                                annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle90;
                                            }
                                            else
                                            {
                                                annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle270;
                                            }
                                        }
                                        else
                                        {
                                            annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle0;
                                        }
                                    }
                                    annotation.ModifiedDate = item.ModifiedDate;
                                    // This first-page annotation is added without Flatten being
                                    // set.
                                    page.Annotations.Add(annotation);
                                }
                                // The guard stops a one-page document from getting two identical
                                // annotations on its only page.
                                if (pdfLoadedDocument.Pages.Count > 1)
                                {
                                    // Pages.Count - 1 is the last page, which is distinct from
                                    // index 0 here because the count is at least 2.
                                    page = pdfLoadedDocument.Pages[pdfLoadedDocument.Pages.Count - 1] as PdfLoadedPage;
                                    annotation = new PdfFreeTextAnnotation(new RectangleF(item.Rectangle_XPosition, item.Rectangle_YPosition, item.Rectangle_Width, item.Rectangle_Height));
                                    annotation.Name = "SDAnnotation-" + Guid.NewGuid().ToString();
                                    annotation.ComplexScript = item.IsUnicodeText;
                                    annotation.TextMarkupColor = new PdfColor(item.Foreground);
                                    annotation.Font = new PdfTrueTypeFont(new Font(item.TextFontName, item.TextFontSize), item.IsUnicodeText);
                                    annotation.Color = new PdfColor(item.Background);
                                    annotation.BorderColor = new PdfColor(item.BorderColor);
                                    annotation.Border = new PdfAnnotationBorder(item.BorderWidth);
                                    annotation.LineEndingStyle = PdfLineEndingStyle.None;
                                    annotation.AnnotationFlags = PdfAnnotationFlags.Print | PdfAnnotationFlags.Locked;
                                    annotation.Text = item.AnnotationText;
                                    annotation.Opacity = item.Opacity;
                                    annotation.Author = item.AuthorName;
                                    annotation.Subject = item.Subject;
                                    annotation.SetAppearance(true);
                                    if (!item.AutoRotate)
                                    {
                                        annotation.Rotate = item.RotationAngle;
                                    }
                                    else
                                    {
                                        if (item.Rectangle_Height > item.Rectangle_Width)
                                        {
                                            if (item.Rectangle_XPosition < page.Size.Width / 2)
                                            {
                                                annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle90;
                                            }
                                            else
                                            {
                                                annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle270;
                                            }
                                        }
                                        else
                                        {
                                            annotation.Rotate = PdfAnnotationRotateAngle.RotateAngle0;
                                        }
                                    }
                                    annotation.ModifiedDate = item.ModifiedDate;
                                    annotation.Flatten = false;
                                    page.Annotations.Add(annotation);
                                }
                                break;
                            }
                    }
                }

                // The document is saved into the memory stream before it is closed. The order
                // matters, because the loaded document cannot be saved once it has been closed.
                pdfLoadedDocument.Save(outputFile);
                pdfLoadedDocument.Close();

                // ToArray copies the stream's whole contents into a new array, which is taken
                // before the stream is closed.
                byte[] bytes = outputFile.ToArray();
                outputFile.Close();

                // Only after a full save does the response switch to success and replace the input
                // bytes with the annotated PDF.
                response.IsSuccess = true;
                response.SignedFile = bytes;
            }
            catch (ExceptionWithErrCode errcode)
            {
                // The specific exception type is caught before the general one, so its ErrorCode
                // reaches the caller. Other failures leave ErrorCode unset.
                response.ErrorCode = errcode.ErrorCode;
                response.TxnOutcome = errcode.Message;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a bad page number, an unreadable PDF or a missing
                // page, is reduced to its message. IsSuccess stays false and the input bytes are
                // returned.
                response.TxnOutcome = ex.Message;
            }
            // This is the single exit for the main path and for both catch blocks. Only the
            // empty-settings check returns earlier.
            return response;
        }

    }
}
