using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using System.IO;
using System.Windows;
using System.Windows.Xps;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Printing;
using System.Linq;
using System.Xml;
using System.IO.Packaging;
using Ralvirix.Pslib.Util;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;

namespace Ralvirix.Pslib.Data
{
    /// <summary>
    /// The XpsData class is provided in order to import an oxps file and modify it.
    /// </summary>
    public class XpsData
    {
        private string TmpXpsFile;
        private XpsDataTextReader xpsDataTextReader;

        /// <summary>
        /// Initializes a new instance of the XpsData class.
        /// </summary>
        public XpsData()
        {
            Initalize();
        }

        /// <summary>
        /// Initializes a new instance of the XpsData class with the path of xps file.
        /// </summary>
        /// <param name="xpsFileName">The path of the xps file.</param>
        public XpsData(string xpsFileName)
        {
            Initalize();

            // Set after Initalize, which resets XpsFile to null.
            XpsFile = xpsFileName;
        }

        /// <summary>
        /// Finalizes an instance of the XpsData class.
        /// </summary>
        ~XpsData()
        {
            // Runs on the finalizer thread at a time chosen by the garbage collector, so the
            // backup file remains until then. A failed delete is only logged.
            if (!String.IsNullOrEmpty(BackupXpsFile))
            {
                try
                {
                    File.Delete(BackupXpsFile);
                }
                catch (Exception e)
                {
                    Logger.Debug(e.Message + String.Format("\n  Cannot delete backup file. file name[{0}]", BackupXpsFile));
                }
            }
        }

        private void Initalize()
        {
            XpsFile = null;
            BackupXpsFile = null;
            TmpXpsFile = null;
            IsIgnoreCase = false;
            xpsDataTextReader = new XpsDataTextReader();
        }

        /// <summary>
        /// Copies an object of the type XpsData.
        /// </summary>
        /// <param name="xpsFile">The origin of the copy</param>
        /// <param name="deletePageIndexList">The pages to be deleted from the copy</param>
        /// <param name="jobPrintTicket">The PrintTicket object</param>
        /// <param name="isChangePagePT">The bool value of whether to modify the PagePT or not.</param>
        public static void ChangeXpsFile(string xpsFile, List<int> deletePageIndexList, PrintTicket jobPrintTicket,bool isChangePagePT)
        {
            Logger.Debug("ChangeXpsFile()-IN");
            if (String.IsNullOrEmpty(xpsFile))
            {
                Logger.Error("The path of xps file is null or empty.");
                return;
            }

            if (jobPrintTicket == null)
            {
                Logger.Debug("printTicket are null.");
                return;
            }

            // An empty path, a null ticket or any exception below is only logged. The caller gets
            // no signal that nothing or only part of the file was changed.
            try
            {
                // The package is opened ReadWrite and changed in place. Unlike the watermark and
                // overlay methods, no temporary copy is made.
                using (Package pcInput = Package.Open(xpsFile, FileMode.Open, FileAccess.ReadWrite))
                {
                    XpsDocument docInput = new XpsDocument(pcInput);

                    IXpsFixedDocumentSequenceReader fdSqReader = docInput.FixedDocumentSequenceReader;

                    ReplaceJobPt(pcInput, fdSqReader.Uri, jobPrintTicket);
                    // The job ticket is parsed once here and the same settings are applied to
                    // every page ticket.
                    using (WholePrintTicket wholeJobPt = new WholePrintTicket(jobPrintTicket.GetXmlStream()))
                    {
                        int totalPage = 0;
                        foreach (IXpsFixedDocumentReader fdReader in fdSqReader.FixedDocuments)
                        {
                            ReplaceJobPt(pcInput, fdReader.Uri, jobPrintTicket);
                            // && binds tighter than ||, so fixed pages are rewritten when the
                            // delete list is non-empty or isChangePagePT is set. Otherwise only
                            // the sequence and document tickets are replaced.
                            if (null != deletePageIndexList && 0 != deletePageIndexList.Count || isChangePagePT)
                            {
                                ChangeFixedPages(pcInput, fdReader, deletePageIndexList, totalPage, wholeJobPt, isChangePagePT);
                            }
                            // totalPage is the number of pages in earlier documents, so
                            // deletePageIndexList holds zero-based indexes across the whole
                            // sequence. For example, with documents of 3 and 4 pages, index 4 is
                            // the second page of the second document.
                            totalPage += fdReader.FixedPages.Count;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
            finally
            {
                Logger.Debug("ChangeXpsFile()-OUT");
            }
        }

        private static void ReplaceJobPt(Package pcInput, Uri uri, PrintTicket jobPrintTicket)
        {
            PackagePart fdPart = pcInput.GetPart(uri);
            // First() throws when a part has no print-ticket relationship. That exception ends the
            // loop over the remaining documents and is logged by the caller.
            PackageRelationship fdPtRelationship = fdPart.GetRelationshipsByType(@"http://schemas.microsoft.com/xps/2005/06/printticket").First();
            Uri fdPtUri = fdPtRelationship.TargetUri;
            Logger.Debug(fdPtUri.OriginalString);
            if (pcInput.PartExists(fdPtUri))
            {
                PackagePart fdPtPart = pcInput.GetPart(fdPtUri);
                using (WholePrintTicket wPt = new WholePrintTicket(fdPtPart.GetStream()))
                {
                    // The document or sequence ticket is overwritten only when it already carries
                    // an OutputColor setting. Tickets without one keep their content.
                    if (wPt.OutputColor.HasValue)
                    {
                        using (MemoryStream image = jobPrintTicket.GetXmlStream())
                        {
                            using (Stream stream = fdPtPart.GetStream())
                            {
                                image.WriteTo(stream);
                                // WriteTo writes from the start of the part stream. SetLength then
                                // cuts off bytes left over from the old ticket when the new one is
                                // shorter.
                                stream.SetLength(image.Length);
                            }
                        }
                    }
                }
            }
        }

        private static void ChangeFixedPages(Package pcInput, IXpsFixedDocumentReader fdReaderInput, List<int> deletePageIndexList, int totalPage, WholePrintTicket wholeJobPt,bool isChangePagePT)
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                memStream.Position = 0;
                // The XML declaration written by WriteStartDocument names the writer's UTF-16
                // encoding, so the bytes and the declaration agree.
                using (XmlTextWriter xwriter = new XmlTextWriter(memStream, System.Text.Encoding.Unicode))
                {
                    xwriter.WriteStartDocument();
                    // The FixedDocument markup is rebuilt from scratch and lists only the pages
                    // that are kept. Nothing else from the original FixedDocument part is carried
                    // over.
                    xwriter.WriteStartElement("FixedDocument", @"http://schemas.microsoft.com/xps/2005/06");

                    string prevPagePtUri = null;
                    for (int pageIndex = 0; pageIndex < fdReaderInput.FixedPages.Count; pageIndex++)
                    {
                        IXpsFixedPageReader fpReader = fdReaderInput.FixedPages[pageIndex];

                        if (isChangePagePT)
                        {
                            // The page ticket is replaced before the delete check, so pages that
                            // are about to be deleted still have their ticket rewritten.
                            // prevPagePtUri lets consecutive pages that share one ticket part skip
                            // a second rewrite.
                            prevPagePtUri = ReplacePagePt(pcInput, fpReader.Uri, prevPagePtUri, wholeJobPt);
                        }
                        if (deletePageIndexList != null && deletePageIndexList.Contains(pageIndex + totalPage))
                        {
                            // Only the page part itself is removed. Parts it refers to, such as
                            // its ticket, stay in the package.
                            pcInput.DeletePart(fpReader.Uri);
                        }
                        else
                        {
                            xwriter.WriteStartElement(@"PageContent");
                            xwriter.WriteAttributeString(@"Source", fpReader.Uri.ToString());
                            xwriter.WriteEndElement();
                        }
                    }
                    xwriter.WriteEndElement();
                    xwriter.WriteEndDocument();
                }

                byte[] img = memStream.ToArray();
                PackagePart writePart = pcInput.GetPart(fdReaderInput.Uri);
                // FileMode.Create truncates the part, so shorter markup leaves no trailing bytes
                // from the old content.
                using (Stream writeStream = writePart.GetStream(FileMode.Create))
                {
                    writeStream.Write(img, 0, img.Length);
                }
            }
        }

        private static string ReplacePagePt(Package pcInput, Uri uri, string prevPagePtUri, WholePrintTicket wholeJobPt)
        {
            string result = prevPagePtUri;
            PackagePart fpPart = pcInput.GetPart(uri);
            PackageRelationship fpPtRelationship = fpPart.GetRelationshipsByType(@"http://schemas.microsoft.com/xps/2005/06/printticket").First();
            Uri fpPtUri = fpPtRelationship.TargetUri;
            // A ticket is skipped only when it is the same URI as the previous page's. A ticket
            // shared by pages that are not adjacent is rewritten again with the same settings.
            if (fpPtUri != null && fpPtUri.OriginalString != prevPagePtUri)
            {
                if (pcInput.PartExists(fpPtUri))
                {
                    PackagePart fpPtPart = pcInput.GetPart(fpPtUri);
                    using (WholePrintTicket wPt = new WholePrintTicket(fpPtPart.GetStream()))
                    {
                        // A page ticket without PageMediaSize is left untouched and result is not
                        // updated. The next page with that URI therefore reads the ticket again.
                        if (wPt.PageMediaSize != null)
                        {
                            SetPagePrintTicket(wPt, wholeJobPt);
                            using (MemoryStream memStream = wPt.GetXmlStream())
                            {
                                using (Stream stream = fpPtPart.GetStream())
                                {
                                    memStream.WriteTo(stream);
                                    // Trims the part to the new ticket length so no tail of the
                                    // longer old ticket remains.
                                    stream.SetLength(memStream.Length);
                                }
                            }
                            result = fpPtUri.OriginalString;
                        }
                    }
                }
            }
            return result;
        }

        private static void SetPagePrintTicket(WholePrintTicket wholePagePt, WholePrintTicket wholeJobPt)
        {
            // OutputColor and PageMediaType are always copied, even when the job ticket holds no
            // value for them. The other three settings are copied only when present, into new
            // settings objects rather than the job's instances.
            wholePagePt.OutputColor = wholeJobPt.OutputColor;
            if (wholeJobPt.PagePrintPaperSize != null)
            {
                PagePrintPaperSizeSettings newPPPSSetting
                    = new PagePrintPaperSizeSettings(wholeJobPt.PagePrintPaperSize.PagePrintPaperSizeName
                        , wholeJobPt.PagePrintPaperSize.Width
                        , wholeJobPt.PagePrintPaperSize.Height);
                wholePagePt.PagePrintPaperSize = newPPPSSetting;
            }
            if (wholeJobPt.PageScaling != null)
            {
                PageScalingSettings newPageScaling = new PageScalingSettings();
                newPageScaling.Scaling = wholeJobPt.PageScaling.Scaling;
                newPageScaling.Scale = wholeJobPt.PageScaling.Scale;
                newPageScaling.ScaleWidth = wholeJobPt.PageScaling.ScaleWidth;
                newPageScaling.ScaleHeight = wholeJobPt.PageScaling.ScaleHeight;

                wholePagePt.PageScaling = newPageScaling;
            }

            if (wholeJobPt.PageResolutionSetting != null)
            {
                PageResolutionSettings newPageRes = new PageResolutionSettings();
                newPageRes.Resolution = wholeJobPt.PageResolutionSetting.Resolution;
                newPageRes.ResolutionX = wholeJobPt.PageResolutionSetting.ResolutionX;
                newPageRes.ResolutionY = wholeJobPt.PageResolutionSetting.ResolutionY;
                wholePagePt.PageResolutionSetting = newPageRes;
            }

            wholePagePt.PageMediaType = wholeJobPt.PageMediaType;
        }

        /// <summary>
        /// Gets the size of page from XPs file.
        /// </summary>
        /// <param name="xpsFileName">The path of Xps file.</param>
        /// <param name="pageIndex">The page index of printable document.</param>
        /// <returns>The page size.</returns>
        public static Size GetPageSize(string xpsFileName, int pageIndex)
        {
            XpsDocument doc = new XpsDocument(xpsFileName, FileAccess.Read);

            FixedDocumentSequence fixDoc = doc.GetFixedDocumentSequence();
            DocumentPaginator pager = fixDoc.DocumentPaginator;
            // pageIndex is one-based here: GetPage takes a zero-based index, so 1 means the first
            // page.
            DocumentPage page = pager.GetPage(pageIndex-1);
            Size size = page.Size;

            doc.Close();

            return size;
        }

        private static PrintTicket GetDocumentSequencePrintTicket(XpsDocument xpsDocument)
        {
            IXpsFixedDocumentSequenceReader docReader = xpsDocument.FixedDocumentSequenceReader;
            PrintTicket pt = docReader.PrintTicket;

            return pt;
        }

        /// <summary>
        /// Gets the printTicket from XPS file.
        /// </summary>
        /// <param name="xpsFileName">The file name of XPS file.</param>
        /// <returns>The PrintTicket object corresponding to the document.</returns>
        public static PrintTicket GetPrintTicket(string xpsFileName)
        {
            try
            {
                using (XpsDocument doc = new XpsDocument(xpsFileName, FileAccess.Read))
                {
                    PrintTicket pt = GetDocumentSequencePrintTicket(doc);

                    return pt;
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Cannot access document file. {0}", e.Message));
                // Any failure, such as a missing file or an unreadable package, is reported as
                // CannotAccessDocumentFile. The original exception is only logged.
                throw new XpsDataException("Cannot access document file.", XpsDataExceptionCode.CannotAccessDocumentFile);
            }
        }

        /// <summary>
        /// Gets the printTickets of all the pages from XPS file with the correct amount and order.
        /// </summary>
        /// <param name="xpsFileName">The file name of XPS file.</param>
        /// <returns>A list of PrintTicket objects corresponding to the pages.</returns>
        public static List<PrintTicket> GetPagePrintTickets(string xpsFileName)
        {
            List<PrintTicket> ptList = new List<PrintTicket>();

            try
            {
                using (XpsDocument doc = new XpsDocument(xpsFileName, FileAccess.Read))
                {
                    IXpsFixedDocumentSequenceReader docSeqReader = doc.FixedDocumentSequenceReader;
                    ReadOnlyCollection<IXpsFixedDocumentReader> docReaderList = docSeqReader.FixedDocuments;
                    foreach (IXpsFixedDocumentReader docReader in docReaderList)
                    {
                        ReadOnlyCollection<IXpsFixedPageReader> pageReaderList = docReader.FixedPages;
                        foreach (IXpsFixedPageReader pageReader in pageReaderList)
                        {
                            // Tickets are added in document order and then page order, so a list
                            // index matches the zero-based page index across the sequence.
                            ptList.Add(pageReader.PrintTicket);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Cannot access document file. {0}", e.Message));
                throw new XpsDataException("Cannot access document file.", XpsDataExceptionCode.CannotAccessDocumentFile);
            }

            return ptList;
        }

        private Visual CreateWatermark(double width, double height, string message)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                FormattedText formattedText = new FormattedText(message,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface("Times New Roman"),
                    144,
                    new SolidColorBrush(Color.FromScRgb(0.3f, 1, 0, 0)));

                double diagonalLength = Math.Sqrt(width * width + height * height);
                double halfWidth = width / 2;
                double halfHeight = height / 2;
                double cosθ = height / diagonalLength;
                double sinθ = width / diagonalLength;
                // θ is measured from the vertical: cosθ is height/diagonal and sinθ is
                // width/diagonal. The matrix turns the text along the top-left to bottom-right
                // diagonal, and the translation keeps the page centre fixed. For a 300 x 400 page
                // the diagonal is 500, sinθ 0.6 and cosθ 0.8. That gives translateX 150*0.4 +
                // 200*0.8 = 220 and translateY 200*0.4 - 150*0.8 = -40, so the centre (150, 200)
                // maps to itself.
                double translateX = halfWidth * (1 - sinθ) + halfHeight * cosθ;
                double translateY = halfHeight * (1 - sinθ) - halfWidth * cosθ;
                Transform transform = new MatrixTransform(sinθ, cosθ, -cosθ, sinθ, translateX, translateY);

                dc.PushTransform(transform);

                // The text is centred on the page before the transform applies, so the rotation
                // about the centre leaves it centred.
                double left = (width - formattedText.Width) / 2;
                double top = (height - formattedText.Height) / 2;

                dc.DrawText(formattedText, new Point(left, top));

                dc.Pop();
            }
            return drawingVisual;
        }

        private RichTextBox CreateWatermark2(double width, double height, string message)
        {
            RichTextBox watermarkBox = new RichTextBox();
            // The box width is 46 units per character at font size 144; for example, a
            // 10-character message gives 460. The height equals the font size.
            watermarkBox.Width = (float)(message.Length * 46);
            watermarkBox.Height = 144;

            FlowDocument flowDocument = new FlowDocument(new Paragraph(new Run(message)));
            watermarkBox.Document = flowDocument;

            watermarkBox.FontFamily = new FontFamily("Times New Roman");
            watermarkBox.FontSize = 144;
            watermarkBox.LayoutTransform = new RotateTransform(45, width / 2, height / 2);

            return watermarkBox;
        }

        /// <summary>
        /// Add a watermark to the XpsFile property.
        /// </summary>
        /// <param name="watermarkText">The message of the watermark.</param>
        /// <param name="pageIndex">The page index to add a watermark.</param>
        public void AddWatermark(string watermarkText, int pageIndex)
        {
            CreateTmpFileName();
            using (XpsDocument oldDoc = new XpsDocument(XpsFile, FileAccess.Read))
            {
                FixedDocumentSequence oldFixedDocumentSequence = oldDoc.GetFixedDocumentSequence();
                using (XpsDocument newDoc = new XpsDocument(TmpXpsFile, FileAccess.Write))
                {
                    XpsDocumentWriter xpsWrite = XpsDocument.CreateXpsDocumentWriter(newDoc);

                    // index starts at 1, so pageIndex is one-based and 0 means every page. It
                    // counts across all documents, and the "(n)" appended to the text is that page
                    // number.
                    int index = 1;
                    foreach (DocumentReference doc in oldFixedDocumentSequence.References)
                    {
                        FixedDocument oldDoc2 = doc.GetDocument(false);
                        foreach (PageContent content in oldDoc2.Pages)
                        {
                            FixedPage page = content.GetPageRoot(false);
                            // This transparent 100 x 100 canvas is added to every page, whether or
                            // not the page gets a watermark.
                            Canvas canvas = new Canvas();
                            canvas.Width = 100;
                            canvas.Height = 100;
                            canvas.Background = Brushes.Transparent;
                            page.Children.Add(canvas);

                            double width = page.Width;
                            double height = page.Height;

                            if (pageIndex == 0 || pageIndex == index)
                            {
                                page.Children.Add(CreateWatermark2(width, height, watermarkText + "(" + index + ")"));
                            }
                            index++;
                        }
                        xpsWrite.Write(oldDoc2);
                    }
                }
            }
            // ReplaceFile runs after both documents are closed, so the temporary package is
            // complete and the original is no longer open when it is overwritten.
            ReplaceFile();
        }

        private Visual CreateOverlay(string imageFile, Rect rect)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                using (Stream imgStream = new FileStream(imageFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    JpegBitmapDecoder decorder = new JpegBitmapDecoder(imgStream,
                        BitmapCreateOptions.PreservePixelFormat,
                        BitmapCacheOption.Default);

                    BitmapSource bms = decorder.Frames[0];

                    dc.DrawImage(bms, rect);
                }
            }
            return drawingVisual;
        }

        private Image CreateOverlay2(string imageFile, Rect rect)
        {
            // Only rect.Left and rect.Top are used, as a margin from the page's top-left corner.
            // With Stretch.None the image is drawn at its own size.
            Image image = new Image();

            image.Stretch = Stretch.None;
            image.HorizontalAlignment = HorizontalAlignment.Left;
            image.VerticalAlignment = VerticalAlignment.Top;
            image.Margin = new Thickness(rect.Left, rect.Top, 0, 0);

            string imagePath = Path.GetFullPath(imageFile);
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri(imagePath);
            bitmapImage.EndInit();
            image.Source = bitmapImage;

            return image;
        }

        /// <summary>
        /// Overlay the specified image to page.
        /// </summary>
        /// <param name="overlayFile">The jpeg to overlay</param>
        /// <param name="page">The page to overlay.</param>
        /// <param name="point">The start position of overlay.</param>
        public void Overlay(string overlayFile, int page, Point point)
        {
            Overlay(overlayFile, new int?(page), point);
        }

        /// <summary>
        /// Overlay the specified image to page.
        /// </summary>
        /// <param name="overlayFile">The jpeg to overlay</param>
        /// <param name="page">The page to overlay. If set null, all pages are overlaid.</param>
        /// <param name="point">The start position of overlay.</param>
        public void Overlay(string overlayFile, int? page, Point point)
        {
            Size size = GetImageSize(overlayFile);

            Overlay(overlayFile, page, point, size);
        }

        /// <summary>
        /// Overlay the specified image to page.
        /// </summary>
        /// <param name="overlayFile">The jpeg to overlay</param>
        /// <param name="pageIndex">The page to overlay.</param>
        /// <param name="point">The start position of overlay.</param>
        /// <param name="size">The size of overlay.</param>
        public void Overlay(string overlayFile, int pageIndex, Point point, Size size)
        {
            Overlay(overlayFile, new int?(pageIndex), point, size);
        }

        /// <summary>
        /// Overlay the specified image to page.
        /// </summary>
        /// <param name="overlayFile">The jpeg to overlay</param>
        /// <param name="pageIndex">The page to overlay. If set null, all pages are overlaid.</param>
        /// <param name="point">The start position of overlay.</param>
        /// <param name="size">The size of overlay.</param>
        public void Overlay(string overlayFile, int? pageIndex, Point point, Size size)
        {
            CreateTmpFileName();
            using (XpsDocument oldDoc = new XpsDocument(XpsFile, FileAccess.Read))
            {
                FixedDocumentSequence oldFixedDocumentSequence = oldDoc.GetFixedDocumentSequence();
                using (XpsDocument newDoc = new XpsDocument(TmpXpsFile, FileAccess.ReadWrite))
                {
                    XpsDocumentWriter xpsWrite = XpsDocument.CreateXpsDocumentWriter(newDoc);

                    // index is zero-based across all documents, unlike AddWatermark, and a null
                    // pageIndex overlays every page.
                    int index = 0;
                    foreach (DocumentReference doc in oldFixedDocumentSequence.References)
                    {
                        FixedDocument oldDoc2 = doc.GetDocument(true);
                        foreach (PageContent content in oldDoc2.Pages)
                        {
                            FixedPage page = content.GetPageRoot(true);

                            double pageWidth = page.Width;
                            double pageHeight = page.Height;
                            Size pageSize = new Size(pageWidth, pageHeight);

                            if (pageIndex != null && pageIndex != index)
                            {
                                index++;
                                continue;
                            }

                            Rect rect = new Rect(point, size);
                            page.Children.Add(CreateOverlay2(overlayFile, rect));

                            // Measure and Arrange at the page size lay out the added image, so its
                            // margin position is applied before the page is written.
                            page.Measure(pageSize);
                            page.Arrange(new Rect(new Point(), pageSize));
                            index++;
                        }
                        xpsWrite.Write(oldDoc2);
                    }
                }
            }
            ReplaceFile();
        }

        /// <summary>
        /// Overlay the contents of the dictionary to any pages.
        /// </summary>
        /// <param name="overlayData">The dictionary in which the file name of an image to overlay and the page are set with value and key individually.</param>
        /// <param name="point">The start position of overlay.</param>
        /// <param name="size">The size of image.</param>
        public void Overlay(Dictionary<int, string> overlayData, Point point, Size? size)
        {
            CreateTmpFileName();
            using (XpsDocument oldDoc = new XpsDocument(XpsFile, FileAccess.Read))
            {
                FixedDocumentSequence oldFixedDocumentSequence = oldDoc.GetFixedDocumentSequence();
                using (XpsDocument newDoc = new XpsDocument(TmpXpsFile, FileAccess.ReadWrite))
                {
                    XpsDocumentWriter xpsWrite = XpsDocument.CreateXpsDocumentWriter(newDoc);

                    int index = 0;
                    foreach (DocumentReference doc in oldFixedDocumentSequence.References)
                    {
                        FixedDocument oldDoc2 = doc.GetDocument(true);
                        foreach (PageContent content in oldDoc2.Pages)
                        {
                            FixedPage page = content.GetPageRoot(true);

                            double pageWidth = page.Width;
                            double pageHeight = page.Height;
                            Size pageSize = new Size(pageWidth, pageHeight);

                            // Keys are zero-based page indexes across all documents. Pages without
                            // a key are written unchanged.
                            if (overlayData.ContainsKey(index))
                            {
                                string imageFile = overlayData[index];
                                if (size == null)
                                {
                                    // The size parameter itself is assigned, so the first matched
                                    // image's size is reused for every later page.
                                    size = GetImageSize(imageFile);
                                }
                                Rect rect = new Rect(point, size.Value);
                                page.Children.Add(CreateOverlay2(imageFile, rect));
                                page.Measure(pageSize);
                                page.Arrange(new Rect(new Point(), pageSize));
                            }
                            index++;
                        }
                        xpsWrite.Write(oldDoc2);
                    }
                }
            }
            ReplaceFile();
        }

        private void PrepareFile()
        {
            CreateTmpFileName();
        }

        private void ReplaceFile()
        {
            // The backup name appends "_back" after the extension, e.g. "a.xps" becomes
            // "a.xps_back". It stays on disk until the finalizer deletes it.
            BackupXpsFile = XpsFile + "_back";
            File.Copy(XpsFile, BackupXpsFile, true);
            replaceFile(TmpXpsFile, XpsFile, BackupXpsFile);
            File.Delete(TmpXpsFile);
            // Clearing the name makes the next edit pick a new temporary file.
            TmpXpsFile = null;
        }

        private void replaceFile(string sourceFileName, string destinationFileName, string destinationBackupFileName)
        {
            if (!String.IsNullOrEmpty(destinationBackupFileName))
            {
                File.Copy(destinationFileName, destinationBackupFileName, true);
            }

            File.Copy(sourceFileName, destinationFileName, true);
        }

        private string GetBackupFileName(string fileName)
        {
            string ret = AddSuffixToFileName(fileName, "_org");
            return ret;
        }

        private void CreateTmpFileName()
        {
            // An existing temporary name is reused. It is cleared only by ReplaceFile, so after an
            // edit throws, the next edit uses the same name.
            if (!String.IsNullOrEmpty(TmpXpsFile))
            {
                return;
            }

            string newFileName = AddSuffixToFileName(XpsFile, "_new");

            int count = 1;
            while (true)
            {
                if (!File.Exists(newFileName))
                {
                    break;
                }

                newFileName = AddSuffixToFileName(XpsFile, "_new" + count);
                count++;
            }

            TmpXpsFile = newFileName;
        }

        private Size GetImageSize(string imageFilePath)
        {
            // Width and Height are in pixels, not scaled by the image's DPI.
            System.Drawing.Bitmap image = new System.Drawing.Bitmap(imageFilePath);
            Size size = new Size(image.Width, image.Height);

            return size;
        }

        private string AddSuffixToFileName(string file, string suffix)
        {
            string directory = Path.GetDirectoryName(file);
            directory += @"\";

            // For example, "C:\docs\a.xps" with "_new" gives "C:\docs\a_new.xps". The loop above
            // then tries "a_new1.xps", "a_new2.xps" and so on until a name does not exist.
            string newFileName = directory + Path.GetFileNameWithoutExtension(file) + suffix + Path.GetExtension(file);

            return newFileName;
        }

        /// <summary>
        /// Gets strings of all the pages recorded on the XPS file.
        /// </summary>
        /// <returns>Text data in the XPS.</returns>
        public string GetText()
        {
            string ret;
            // With a file set, text is read from the file on every call. Otherwise it comes from
            // the cache filled by AddPage.
            if (IsXpsFileSet())
            {
                using (XpsDocument doc = new XpsDocument(XpsFile, FileAccess.Read))
                {
                    ret = xpsDataTextReader.GetText(doc, null, null);
                }
            }
            else
            {
                // Cached page texts are joined with no separator.
                string textData = "";
                foreach (string text in xpsDataTextReader.TextCaches)
                {
                    textData += text;
                }
                return textData;
            }
            return ret;
        }

        /// <summary>
        /// Gets strings of the page recorded on the XPS file.
        /// </summary>
        /// <param name="pageIndex">The page to be gotten.</param>
        /// <returns>Text data in the specified page in the XPS.</returns>
        public string GetText(int pageIndex)
        {

            string ret;
            if (IsXpsFileSet())
            {
                using (XpsDocument doc = new XpsDocument(XpsFile, FileAccess.Read))
                {
                    ret = xpsDataTextReader.GetText(doc,null,pageIndex);
                }
            }
            else
            {
                // CompletedTextCachePageIndex acts as the count of finished pages; a value of 3
                // allows pages 0 to 2.
                if (pageIndex >= xpsDataTextReader.CompletedTextCachePageIndex)
                {
                    Logger.Debug(string.Format("The {0}th page index data have not been created yet.", pageIndex));
                    throw new XpsDataException(string.Format("The {0}th page index data have not been created yet.",pageIndex)
                    , XpsDataExceptionCode.InsufficientPageFiles);
                }
                return xpsDataTextReader.TextCaches[pageIndex];
            }
            return ret;
        }

        /// <summary>
        /// Search the specified text in text recorded on the XPS file.
        /// </summary>
        /// <param name="keyword">The text to be searched.</param>
        /// <returns>A bool value which indicates the result.</returns>
        public bool SearchText(string keyword)
        {
            return SearchText(keyword, null, null);
        }

        /// <summary>
        /// Search the specified text in text recorded on the XPS file.
        /// </summary>
        /// <param name="keyword">The text to be searched.</param>
        /// <param name="pageIndex">The page to be searched.</param>
        /// <returns>A bool value which indicates the result.</returns>
        public bool SearchText(string keyword, int pageIndex)
        {
            // Passing documentIndex 0 with a page index routes the cache path to the single-page
            // branch.
            return SearchText(keyword, 0, pageIndex);
        }

        /// <summary>
        /// Search the specified text in text recorded on the XPS file.
        /// </summary>
        /// <param name="keyword">The text to be searched.</param>
        /// <param name="pageIndex">The page to be searched.</param>
        /// <returns>A bool value which indicates the result.</returns>
        public bool SearchText(string keyword, int? pageIndex)
        {
            return SearchText(keyword, 0, pageIndex);
        }

        /// <summary>
        /// Search the specified text in the specified document and page in the XPS file.
        /// </summary>
        /// <param name="keyword">The text to be searched.</param>
        /// <param name="documentIndex">The document to be searched. </param>
        /// <param name="pageIndex">The page to be searched.</param>
        /// <returns>A bool value which indicates the result.</returns>
        public bool SearchText(string keyword, int? documentIndex, int? pageIndex)
        {
            Logger.Debug("SearchText called");
            if (IsXpsFileSet())
            {
                string text = "";
                using (XpsDocument doc = new XpsDocument(XpsFile, FileAccess.Read))
                {
                    Logger.Debug("Create XpsDocument");
                    text = xpsDataTextReader.GetText(doc, documentIndex, pageIndex);
                    Logger.Debug(text);
                }
                if (IsIgnoreCase)
                {
                    // Both sides are upper-cased with the invariant culture for a case-insensitive
                    // match. Contains then compares ordinally.
                    text = text.ToUpperInvariant();
                    keyword = keyword.ToUpperInvariant();
                }
                if (text.Contains(keyword))
                {
                    return true;
                }
                return false;
            }
            else
            {
                // Without a file, giving neither index searches every cached page and giving both
                // searches one page. Giving only one of them returns false without searching.
                if (!documentIndex.HasValue && !pageIndex.HasValue)
                {
                    var textData = xpsDataTextReader.TextCaches;
                    foreach (var text in textData)
                    {
                        string compareString = text;
                        if (IsIgnoreCase)
                        {
                            compareString = compareString.ToUpperInvariant();
                            keyword = keyword.ToUpperInvariant();
                        }
                        if (compareString.Contains(keyword))
                        {
                            return true;
                        }
                    }
                    return false;
                }
                else if (documentIndex.HasValue && pageIndex.HasValue)
                {
                    // documentIndex is only checked against the cache count. The lookup itself
                    // uses pageIndex alone.
                    if (documentIndex > xpsDataTextReader.TextCaches.Count)
                    {
                        Logger.Debug("There is no cache data.");
                        throw new XpsDataException("There is no cache data.",
                        XpsDataExceptionCode.InsufficientPageFiles);
                    }

                    var textData = xpsDataTextReader.TextCaches;

                    if (pageIndex >= textData.Count)
                    {
                        Logger.Debug("There is no cache data.");
                        throw new XpsDataException("There is no cache data.",
                        XpsDataExceptionCode.InsufficientPageFiles);
                    }

                    var text = textData[pageIndex.Value];
                    string compareText = text;
                    if (IsIgnoreCase)
                    {
                        compareText = compareText.ToUpperInvariant();
                        keyword = keyword.ToUpperInvariant();
                    }
                    if (compareText.Contains(keyword))
                    {
                        Logger.Debug(string.Format("Keyword \"{0}\" was found.", keyword));
                        return true;
                    }
                    Logger.Debug(string.Format("Keyword \"{0}\" was not found.", keyword));
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Get the total page count of the specified XPS file.
        /// </summary>
        /// <param name="xpsFile">The path of the XPS file.</param>
        /// <returns>The total page count of the XPS file.</returns>
        public static int? GetTotalPageCount(string xpsFile)
        {
            int pageCount = 0;
            try
            {
                using (XpsDocument doc = new XpsDocument(xpsFile, FileAccess.Read))
                {
                    IXpsFixedDocumentSequenceReader docSeqReader = doc.FixedDocumentSequenceReader;
                    ReadOnlyCollection<IXpsFixedDocumentReader> docReaderList = docSeqReader.FixedDocuments;
                    foreach (IXpsFixedDocumentReader docReader in docReaderList)
                    {
                        pageCount += docReader.FixedPages.Count;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Debug(e.Message);
                // Any failure is reported as InsufficientPageFiles. On the shown paths the result
                // is never null.
                throw new XpsDataException(XpsDataExceptionCode.InsufficientPageFiles);
            }

            return pageCount;
        }

        /// <summary>
        /// Gets the amount of the page cached.
        /// </summary>
        /// <returns>The amount cached</returns>
        public int GetCachePageCount()
        {
            return xpsDataTextReader.CompletedTextCachePageIndex;
        }

        /// <summary>
        /// Gets the total page count of the designated XPS file.
        /// </summary>
        /// <param name="xpsFile">The XPS file from which to get property.</param>
        /// <returns>The total page count.</returns>
        public static int GetDocumentProperty(string xpsFile)
        {
            DocumentProperty docProperty = new DocumentProperty();
            int pageCount = 0;
            // Counts pages the same way as GetTotalPageCount, but exceptions reach the caller
            // unwrapped.
            using (XpsDocument doc = new XpsDocument(xpsFile, FileAccess.Read))
            {
                IXpsFixedDocumentSequenceReader docSeqReader = doc.FixedDocumentSequenceReader;
                ReadOnlyCollection<IXpsFixedDocumentReader> docReaderList = docSeqReader.FixedDocuments;
                foreach (IXpsFixedDocumentReader docReader in docReaderList)
                {
                    pageCount += docReader.FixedPages.Count;
                }
            }

            return pageCount;
        }

        /// <summary>
        /// Appoints the page in the xps file to cache.
        /// </summary>
        /// <param name="pageXml">The page xml.</param>
        /// <param name="pageIndex">The page index which indicates what amount the page is.</param>
        public void AddPage(string pageXml,int pageIndex)
        {
            PageInfo info=new PageInfo(pageXml,pageIndex);
            // The page is parsed on the thread pool and this returns at once. Work items may run
            // concurrently and finish in any order, so the cache can lag behind the pages added.
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(xpsDataTextReader.WaitData),info);
        }

        private bool IsXpsFileSet()
        {
            if (String.IsNullOrEmpty(XpsFile))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets or sets the path of the xps file to use.
        /// </summary>
        /// <value>The xps file to be used.</value>
        public string XpsFile { get; set; }

        /// <summary>
        /// Gets or sets the path of the xps file which was backed up before changing.
        /// </summary>
        /// <value>The xps file which is the backup file.</value>
        public string BackupXpsFile { get; set; }

        /// <summary>
        /// Gets or sets whether to divide characters to two with space.
        /// </summary>
        /// <value>A Boolean which indicates whether to divide characters</value>
        public bool IsDivideWords
        {
            get
            {
                return xpsDataTextReader.IsDivideWords;
            }
            set
            {
                xpsDataTextReader.IsDivideWords = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to trimmed space.
        /// </summary>
        /// <value>A Boolean which indicates whether to trim.</value>
        public bool IsTrimSpace
        {
            get
            {
                return xpsDataTextReader.IsTrimSpace;
            }
            set
            {
                xpsDataTextReader.IsTrimSpace = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to search ignoring case.
        /// </summary>
        /// <value>A Boolean which indicates whether to ignore case.</value>
        public bool IsIgnoreCase { get; set; }

        /// <summary>
        /// Gets or sets whether to search ignoring the specified character.
        /// </summary>
        /// <value>A Boolean which indicates whether to ignore space.</value>
        public bool IsIgnoreSpace
        {
            get
            {
                return xpsDataTextReader.IsIgnoreSpace;
            }
            set
            {
                xpsDataTextReader.IsIgnoreSpace = value;
            }
        }
    }
}
