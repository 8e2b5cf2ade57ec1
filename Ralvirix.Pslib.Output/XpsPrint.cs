/*
 * Sends an XPS file to a printer by one of two strategies built on the shared XpsPrinter base. The
 * .NET strategy uses PrintQueue and XpsDocumentWriter, or hands the job to a RollUpDocument for
 * bound jobs. The Win32 strategy passes the job PrintTicket to XpsData.ChangeXpsFile and then
 * calls the native ntv_XpsDocPrint. The base class holds the per-job settings (file, full printer
 * name, ticket, merge flag, job-id callback) and helpers that reject the virtual writer driver,
 * fall back to the file name as job name, merge tickets and split "server\printer" names. Callers
 * fill these settings, then call Print; the job id goes back through NotifyJobIdDelegate, with -1
 * meaning none. Log separately writes an XML record and a raw PrintTicket copy named after the end
 * time, and XpsPrintException carries an XpsPrintExceptionCode for each failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Xps.Packaging;
using System.Windows.Documents;
using System.Windows.Xps.Serialization;
using System.Windows.Documents.Serialization;
using System.Printing;
using System.Windows.Xps;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Ralvirix.Pslib.Data;
using Ralvirix.Pslib.Util;
using Ralvirix.Pslib.Data.RollUpDocument;
using Ralvirix.Pslib.PrintUtil;

namespace Ralvirix.Pslib.Output
{
    /// <summary>
    /// 打印策略父类。
    /// </summary>
    public abstract class XpsPrinter : IXpsPrinter
    {
        /// <summary>
        /// XPS打印机虚拟打印机的驱动。
        /// 使用Windows API函数、驱动是RICOH XPS Writer UX的打印机
        /// 是RICOH XPS Writer UX。
        /// 使用Dot Net Framework API打印的情况下，驱动是System.Printing.Driver.Name
        /// 使用Dot Net Framework API打印时，驱动是System.Printing.Driver.Name。
        /// </summary>
        private static readonly string RIOCH_XPS_PRINTER_NAME = "RALVIRIX XPS Writer UX";

        /// <summary>
        /// 打印XPS文件
        /// </summary>
        public abstract void Print();

        /// <summary>
        /// 构造函数
        /// </summary>
        public XpsPrinter()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="xpsDocument">XPS文件名</param>
        /// <param name="printerName">目标打印机名称</param>
        /// <param name="printTicket">PrintTicket</param>
        /// <param name="merge">PrintTicket merge的标志</param>
        /// <param name="notifyJobIdDelegate">作业号返回用委托</param>
        public XpsPrinter(string xpsDocument, string printerName, PrintTicket printTicket, bool merge, NotifyJobIdDelegate notifyJobIdDelegate)
        {
            // Values are stored exactly as given; nothing is checked here, and each print method
            // does its own validation when it runs.
            this.FileName = xpsDocument;
            this.PrinterName = printerName;
            this.PrintTicket = printTicket;
            this.Merge = merge;
            this.NotifyJobIdDelegate = notifyJobIdDelegate;
        }

        /// <summary>
        /// 打印机名称
        /// </summary>
        public string PrinterName { get; set; }

        /// <summary>
        /// 目标文档的PrintTicket
        /// </summary>
        public PrintTicket PrintTicket { get; set; }

        /// <summary>
        /// XPS文件名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Job名称。如果该属性为空，那么取XPS文件名为Job名称。
        /// </summary>
        public string JobName { get; set; }

        /// <summary>
        /// PrintTicket merge的标志为true的情况下，合并用户自定义的PrintTicket和驱动中Printer自有的PrintTicket为一个PrintTicket并用于打印。
        /// 合并产生Conflict的情况下，PrintTicket的优先顺序为：用户自定义 -> 驱动中Printer自有 -> 系统默认。
        /// PrintTicket merge的标志为false的情况下，用户自定义的PrintTicket直接用于打印。
        /// 默认为false。
        /// </summary>
        public bool Merge { get; set; }

        /// <summary>
        /// 作业号
        /// </summary>
        public int JobId { get; set; }

        /// <summary>
        /// 作业号返回用委托。
        /// 使用时在外部定义委托，实现当获取到JobId之后执行的动作。
        /// 例如委托实现为在打印终了取得JobId，插入到效果日志，或保存以便后续使用。
        /// </summary>
        public NotifyJobIdDelegate NotifyJobIdDelegate { get; set; }

        /// <summary>
        /// 指定的打印机名称是否是一个有效的XPS打印机
        /// </summary>
        /// <param name="printerName">打印机名称</param>
        /// <returns>true：有效 false：无效</returns>
        public static bool IsValiedPrinter(string printerName)
        {
            // A null or empty name is rejected before any spooler lookup, and unlike the other
            // rejections it is not logged.
            if(string.IsNullOrEmpty(printerName))
            {
                return false;
            }

            // Filled through the Win32 spooler; of the whole structure only pDriverName is read
            // below.
            PRINTER_INFO_2 printerInfo;
            try
            {
                //使用 Windows API 来取得打印机信息。
                //使用通常的Dot Net Framework API无法获取到Windows部分Server版本的驱动信息。
                //使用Dot .Net Framewrok API取得的打印机驱动信息的错误包括：
                //  1.pDataType：null。
                //  2.pDescription：null。
                //  3.pDevMode：pDevMode.dmDeviceName = null，pDevMode.dmFormName = null，
                //              pDevMode.dmDriverExtra = 0。
                //  4.pName：总是正确的打印机名称，当打印机名称无效时，返回传入的字符串。
                //  5.pPortName：null。
                //使用 Windows API取得的打印机驱动信息却可以获取到正确的驱动信息。
                printerInfo = PrintSpoolerAPIAccessor.GetPrinterInfo(printerName);
            }
            catch(Exception ex)
            {
                // Any exception from the lookup is logged and turned into false, so callers see an
                // invalid printer instead of the exception.
                Logger.Error(ex.Message);
                return false;
            }

            //如果指定的打印机是XPS虚拟打印机，那么无法进行打印，返回false。
            if(RIOCH_XPS_PRINTER_NAME == printerInfo.pDriverName)
            {
                // The test is an exact, case-sensitive match of the driver name against
                // RIOCH_XPS_PRINTER_NAME. A printer using that virtual writer driver is refused
                // even though the spooler knows it.
                Logger.Error(string.Format("The target printer \"{0}\" is virtual printer. ", printerName));
                return false;
            }

            // Every other driver name is accepted; this method excludes one driver and does not
            // otherwise test what the printer can do.
            return true;
        }

        /// <summary>
        /// 校验指定的XPS文件名是否可用
        /// </summary>
        /// <param name="fileName">XPS文件名</param>
        /// <returns>true：可用 false：不可用</returns>
        protected bool IsValiedFile(string fileName)
        {
            //检查文件名是否为空
            if(string.IsNullOrEmpty(fileName))
            {
                Logger.Error(string.Format("FileName is null or empty."));
                return false;
            }

            //检查文件是否存在
            if(!File.Exists(fileName))
            {
                // File.Exists also returns false when the path is malformed or the caller may not
                // read it, so those cases end here too.
                Logger.Error(string.Format("File:\"{0}\" is not exist.", fileName));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns JobName unless it is null or empty, in which case FileName is used as it stands.
        /// For example, JobName "" with FileName "C:\in\a.xps" gives the job name "C:\in\a.xps",
        /// with the full path kept.
        /// </summary>
        protected string GetJobName()
        {
            if(string.IsNullOrEmpty(JobName))
            {
                return FileName;
            }

            return JobName;
        }

        /// <summary>
        /// With Merge false, PrintTicket is returned unchanged and may be null. With Merge true, a
        /// queue is opened on printServer, or on the local print server when printServer is null or
        /// empty, and the caller's ticket is merged with that queue's defaults.
        /// </summary>
        protected PrintTicket GetPrintTicket(string printerName, string printServer = null)
        {
            //Merge标志为true的情况下，合并使用者传入的PrintTicket和系统默认的PrintTicket。
            if(Merge)
            {
                PrintQueue printQueue;
                if(!string.IsNullOrEmpty(printServer))
                {
                    printQueue = new PrintQueue(new PrintServer(printServer), printerName);
                }
                else
                {
                    printQueue = new PrintQueue(new PrintServer(), printerName);
                }
                // The queue's UserPrintTicket is the base and PrintTicket is the delta, so a
                // setting present in both takes the caller's value. The merged ticket is then
                // validated for this printer, which can change values the device does not support.
                return printQueue.MergeAndValidatePrintTicket
                    (printQueue.UserPrintTicket, PrintTicket).ValidatedPrintTicket;
            }
            else
            {
                return PrintTicket;
            }
        }

        /// <summary>
        /// Splits at the last backslash. "\\srv\Office" gives server "\\srv" and printer "Office";
        /// "Office" alone gives a null server and printer "Office". Callers reach this only after
        /// IsValiedPrinter has already rejected null or empty names.
        /// </summary>
        protected void SplitPrinterName(string fullPrinterName, ref string printServerName, ref string printerName)
        {
            int index = fullPrinterName.LastIndexOf("\\");

            if(-1 != index)
            {
                printServerName = fullPrinterName.Substring(0, index);
                // Length - index - 1 is the number of characters after the backslash; a name
                // ending in a backslash yields an empty printer name.
                printerName = fullPrinterName.Substring(index + 1, fullPrinterName.Length - index -1);
            }
            else
            {
                printServerName = null;
                printerName = fullPrinterName;
            }
        }
    }

    /// <summary>
    /// Prints through WPF printing. Print picks the RollUpDocument path when RollUpDocument is set
    /// and the single-file XpsDocumentWriter path otherwise; PrintWithAddJob is a separate entry
    /// point that Print does not call. Dispose releases the queue kept by the XpsDocumentWriter
    /// path.
    /// </summary>
    public class XpsPrinterDotNet : XpsPrinter, IDisposable
    {
        /// <summary>
        /// Opened by PrintWithXpsDocumentWriter and kept in a field so that
        /// Print_WritingPrintTicketRequired can merge tickets against the same printer while Write
        /// runs; Dispose releases it.
        /// </summary>
        private PrintQueue _printQueue;
        /// <summary>
        /// Task设置。
        /// 在合并打印时有效。Task设置规则为：用户设置 > 重复 > XPS文件 > Profile情报。
        /// </summary>
        public PrintTicket JobPT { get; set; }

        /// <summary>
        /// RollUpDocument对象
        /// </summary>
        public RollUpDocument RollUpDocument { get; set; }

        /// <summary>
        /// 储存每一个页对应的PrintTicket信息。
        /// </summary>
        private List<PrintTicket> _pagePTList = new List<PrintTicket>();

        /// <summary>
        /// 构造函数
        /// </summary>
        public XpsPrinterDotNet()
            : base()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="xpsDocument">XPS文件名</param>
        /// <param name="printerName">目标打印机名称</param>
        /// <param name="printTicket">PrintTicket</param>
        /// <param name="merge">PrintTicket merge的标志</param>
        /// <param name="notifyJobIdDelegate">作业号返回用委托</param>
        public XpsPrinterDotNet(string xpsDocument, string printerName, PrintTicket printTicket, bool merge, NotifyJobIdDelegate notifyJobIdDelegate)
            : base(xpsDocument, printerName, printTicket, merge, notifyJobIdDelegate)
        {
        }

        /// <summary>
        /// 使用AddJob进行打印的方法只能设置JobName。
        /// </summary>
        public void PrintWithAddJob()
        {
            // Spools the file as is with PrintQueue.AddJob, so the job id is known right away,
            // unlike the XpsDocumentWriter paths.
            Logger.Debug("--Start--");

            //校验目标打印机是否存在，是否是有效的XPS打印机。
            if(!IsValiedPrinter(PrinterName))
            {
                Logger.Error(string.Format("The target printer \"{0}\" is virtual printer. Printing \"{1}\" will be canceled.",
                    PrinterName, JobName));
                // The callback gets -1 before the throw so that a caller waiting for a job id
                // learns that no job will exist.
                if(null != NotifyJobIdDelegate)
                {
                    NotifyJobIdDelegate.Invoke(-1);
                }
                throw new XpsPrintException(XpsPrintExceptionCode.InvaliedPrinter);
            }

            //分离打印机名称和打印服务器名称。
            string printServerName = null;
            string printerName = null;
            // The server part selects which PrintServer to open; a name without a backslash opens
            // the local server.
            SplitPrinterName(PrinterName, ref printServerName, ref printerName);

            PrintQueue printQueue;
            if(!string.IsNullOrEmpty(printServerName))
            {
                printQueue = new PrintQueue(new PrintServer(printServerName), printerName);
            }
            else
            {
                printQueue = new PrintQueue(new PrintServer(), printerName);
            }

            //如果指定了PrintTicket，那么设置PrintTicket。
            if(null != PrintTicket)
            {
                // The ticket is set only on this PrintQueue object and no Commit follows. The
                // Merge flag is not consulted on this path.
                printQueue.UserPrintTicket = PrintTicket;
            }

            string jobName = GetJobName();

            //打印XPS文件
            string fileName = FileName;

            //使用AddJob执行打印。
            bool CachedPrintJob = false;
            // The third argument is false, passed through the local CachedPrintJob. The file at
            // FileName is submitted without the existence check that the Win32 path performs.
            PrintSystemJobInfo job = printQueue.AddJob(jobName, fileName, CachedPrintJob);

            //打印终了后通知JobId。
            if(null != NotifyJobIdDelegate)
            {
                // JobIdentifier is the spooler's id of the job just added and is reported once
                // AddJob returns.
                NotifyJobIdDelegate.Invoke(job.JobIdentifier);
            }

            Logger.Debug("--End--");
        }

        /// <summary>
        /// 使用XpsDocumentWriter打印单个XPS文档。
        /// XpsDocumentWriter是一个XPS兼容打印机的“toolkit”，
        /// 它定义了诸如Write、WriteAsync等方法用于创建和发送打印作业到WPF打印子系统。
        /// </summary>
        public void PrintWithXpsDocumentWriter()
        {
            // Writes the first FixedDocument of the XPS file to the queue. PrintTicket, after
            // GetPrintTicket applies Merge, is used for the job, and page tickets are adjusted in
            // the WritingPrintTicketRequired handler.
            Logger.Debug("--Start--");

            //.Net Framework API已打印为由，通知JobId为-1。
            if(null != NotifyJobIdDelegate)
            {
                // -1 is sent up front because this path never learns a spooler job id, so the
                // callback receives -1 even when printing succeeds.
                NotifyJobIdDelegate.Invoke(-1);
            }

            //校验目标打印机是否存在，是否是有效的XPS打印机。
            if(!IsValiedPrinter(PrinterName))
            {
                Logger.Error(string.Format("The target printer \"{0}\" is virtual printer. Printing \"{1}\" will be canceled.",
                    PrinterName, JobName));
                throw new XpsPrintException(XpsPrintExceptionCode.InvaliedPrinter);
            }

            //分离打印机名称和打印服务器名称。
            string printServerName = null;
            string printerName = null;
            SplitPrinterName(PrinterName, ref printServerName, ref printerName);

            //初始化打印队列 PrintQueue
            if(!string.IsNullOrEmpty(printServerName))
            {
                // Stored in the field rather than a local because the event handler needs this
                // queue during xw.Write.
                _printQueue = new PrintQueue(new PrintServer(printServerName), printerName);
            }
            else
            {
                _printQueue = new PrintQueue(new PrintServer(), printerName);
            }

            // Any exception below, from opening the file, reading parts, the ticket merge or
            // Write, is logged and rethrown as PrintFailed. Only the message text goes to the log;
            // the original exception is not attached as the inner exception.
            try
            {
                // Opened read-only and disposed when the block ends, after the synchronous Write
                // has returned. Only References[0], the first document, is written, so a file with
                // no document reference ends in the catch.
                using(XpsDocument doc = new XpsDocument(FileName, FileAccess.Read))
                {
                    //创建 XpsDocumentWriter 对象，XpsDocumentWriter是用于在一个或更多消息队列上执行异步打印作业的抽象类，
                    //它定义了诸如Write、WriteAsync等方法用于创建和发送打印任务和取消长期运行的打印任务。
                    XpsDocumentWriter xw = PrintQueue.CreateXpsDocumentWriter(_printQueue);

                    //取得FixedDocument的DocumentReference。
                    DocumentReference matchingDocument = doc.GetFixedDocumentSequence().References[0];

                    //取得整个文档中第一个FixedDocument的内容。
                    FixedDocument binder = matchingDocument.GetDocument(false);

                    //设置JobName
                    string jobName = jobName = GetJobName();
                    // The job description set on CurrentJobSettings before Write is what the
                    // spooler shows as the job name of the job created by the writer.
                    _printQueue.CurrentJobSettings.Description = jobName;

                    //取得XPS文档阅读器，用于读取FixedDocuments或件实现这些接口的文件
                    //如果结构重新组织，那么这个方法很必要。
                    IXpsFixedDocumentSequenceReader _docSequenceReader = doc.FixedDocumentSequenceReader;

                    //步骤1：取得FixedDocument阅读器。
                    ReadOnlyCollection<IXpsFixedDocumentReader> _docReaders = _docSequenceReader.FixedDocuments;

                    //步骤2：取得各文档FixedPage阅读器。
                    //Page的循环Index==Page的PageNumber - 1 == Sequence - 1。
                    //PagePrintTicket不为空的页其Print Ticket内所包含的信息仅供参考。
                    ReadOnlyCollection<IXpsFixedPageReader> _pageReaders;

                    // The list is rebuilt on each call in page order across every document, and
                    // entries are null for pages without a ticket. The handler reads it by
                    // e.Sequence - 1, so sequence 1 maps to index 0. Because only the first
                    // document is written, its pages line up with the first entries.
                    _pagePTList.Clear();
                    foreach(IXpsFixedDocumentReader _docReader in _docReaders)
                    {
                        _pageReaders = _docReader.FixedPages;
                        foreach(IXpsFixedPageReader _pageReader in _pageReaders)
                        {
                            _pagePTList.Add(_pageReader.PrintTicket);
                        }
                    }

                    //当打印时没有提供合适的PrintTicket时，触发此事件。
                    xw.WritingPrintTicketRequired += new WritingPrintTicketRequiredEventHandler(Print_WritingPrintTicketRequired);

                    // Without a ticket, the document's own tickets are used and Merge has no
                    // effect. With a ticket, GetPrintTicket returns it merged with the queue
                    // defaults (Merge true) or as given (Merge false), and that result is passed
                    // to Write for the job.
                    if(null == PrintTicket)
                    {
                        //如果没有指定PrintTicket，就使用XPS文件中的PrintTicket打印始终作业。
                        //没有PrintTicket的情况下，不管指定了Merge与否，都输出XPS文件自己持有的 PrintTicket。
                        xw.Write(binder);
                    }
                    else
                    {
                        //如果指定的PrintTicket，则使用规则为：用户设置 > XPS文件 > Profile情报
                        PrintTicket mergedPT = GetPrintTicket(printerName, printServerName);

                        //使用XPS文件和Profile的 PrintTicket打印始终作业。
                        xw.Write(binder, mergedPT);
                    }
                }
            }
            catch(Exception ex)
            {
                // The same message is used for every failure in the block, so the log line above
                // is the only place the cause appears.
                Logger.Error(string.Format("Cannot access document file. {0}", ex.Message));
                throw new XpsPrintException("Cannot access document file.", XpsPrintExceptionCode.PrintFailed);
            }

            Logger.Debug("--End--");
        }

        /// <summary>
        /// 使用XpsDocumentWriter打印ROLLUP XPS文档。
        /// XpsDocumentWriter是一个XPS兼容打印机的“toolkit”，
        /// 它定义了诸如Write、WriteAsync等方法用于创建和发送打印作业到WPF打印子系统。
        /// </summary>
        public void PrintRollUpDocumentWithXpsDocumentWriter()
        {
            // Hands a bound (rolled-up) job to RollUpDocument, which prints it; FileName is only
            // used as a job-name fallback here.
            Logger.Debug("--Start--");

            //.Net Framework API已打印为由，通知JobId为-1。
            if(null != NotifyJobIdDelegate)
            {
                // -1 is sent before any check, for the same reason as in the single-file path: no
                // spooler id is obtained here.
                NotifyJobIdDelegate.Invoke(-1);
            }

            //校验目标打印机是否存在，是否是有效的XPS打印机。
            if(!string.IsNullOrEmpty(PrinterName))
            {
                // Unlike the other paths, an empty PrinterName is allowed; RollUpDocument then
                // keeps whatever printer it already has.
                if(!IsValiedPrinter(PrinterName))
                {
                    Logger.Error(string.Format("The target printer \"{0}\" is virtual printer. Printing \"{1}\" will be canceled.",
                        PrinterName, JobName));
                    throw new XpsPrintException(XpsPrintExceptionCode.InvaliedPrinter);
                }

                // Only a name that passed validation is copied into RollUpDocument.
                RollUpDocument.PrinterName = PrinterName;
            }

            //合并打印时，需要设置Job级Print Ticket。
            if(null != PrintTicket)
            {
                //规则设为Task设置 > 重复 > Profile情报
                RollUpDocument.PrintTicket = PrintTicket;
            }

            try
            {
                // PrintTicket is handed to RollUpDocument as given, so Merge is not applied on
                // this path; only the job name comes from GetJobName.
                string jobName = GetJobName();

                // Any exception from the rolled-up print is logged and rethrown as PrintFailed
                // with the same message text as the single-file path.
                RollUpDocument.Print(jobName);
            }
            catch(Exception ex)
            {
                Logger.Error(string.Format("Cannot access document file. {0}", ex.Message));
                throw new XpsPrintException("Cannot access document file.", XpsPrintExceptionCode.PrintFailed);
            }

            Logger.Debug("--End--");
        }

        /// <summary>
        /// Write打印过程需要进行PrintTicket配置时，触发该事件。
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">WritingPrintTicketRequiredEventArgs</param>
        private void Print_WritingPrintTicketRequired(object sender, WritingPrintTicketRequiredEventArgs e)
        {
            //如果当前处理事件是FixedDocumentSequence级PrintTicket，那么使用合成的PrintTicket
            if(PrintTicketLevel.FixedDocumentSequencePrintTicket == e.CurrentPrintTicketLevel)
            {
                // JobPT replaces the sequence-level ticket only when it is set; otherwise the
                // writer keeps the ticket it already had.
                if(JobPT != null && null != JobPT)
                {
                    e.CurrentPrintTicket = JobPT;
                }
            }
            //如果当前处理事件是FixedPage级PrintTicket，那么使用PagePrintTicket
            else if(PrintTicketLevel.FixedPagePrintTicket == e.CurrentPrintTicketLevel)
            {
                //页打印时，从0开始计数，需要-1。
                int pageIndex = e.Sequence - 1;

                // e.Sequence counts pages from 1, so it is shifted to a 0-based index. A sequence
                // larger than the list count throws ArgumentOutOfRangeException inside Write,
                // which ends in the caller's catch.
                PrintTicket pagePT = _pagePTList[pageIndex];

                // A page ticket is replaced only when both the page ticket and JobPT exist. JobPT
                // is the base and the page ticket is the delta, so page settings win over job
                // settings, and the result is validated against _printQueue. Document-level
                // requests match neither branch and are left as they are.
                if(null != pagePT && null != pagePT && null != JobPT && null != JobPT)
                {
                    //用于PrintTicket比较
                    //这里合并有效性验证后的Print Ticket仅供参考，
                    //这里设置时，不管是Merge还是Unmerge，都用Merge过的Ticket。
                    ValidationResult validateResult = _printQueue.MergeAndValidatePrintTicket(JobPT, pagePT);
                    e.CurrentPrintTicket = validateResult.ValidatedPrintTicket;
                }
            }
        }

        /// <summary>
        /// 打印XPS文件
        /// </summary>
        /// <returns>无</returns>
        public override void Print()
        {
            Logger.Debug("--Start--");

            // Mode is chosen only by whether RollUpDocument is set; PrinterName and PrintTicket
            // are not checked here.
            if(IsBindJobMode())
            {
                PrintRollUpDocumentWithXpsDocumentWriter();
            }
            else
            {
                PrintWithXpsDocumentWriter();
            }

            Logger.Debug("--End--");
        }

        /// <summary>
        /// 打印文档是否带订书的打印。
        /// Binding Job需要设置PrinterName、PrintTicket和RollUpDocument。
        /// </summary>
        /// <returns>true：是Bind文档打印false：不是Bind文档打印</returns>
        private bool IsBindJobMode()
        {
            // Having a non-null RollUpDocument is the whole test for bind mode.
            if(RollUpDocument == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Releases only _printQueue, which is the queue kept by PrintWithXpsDocumentWriter. The
        /// field is set to null, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if(null != _printQueue)
            {
                _printQueue.Dispose();
                _printQueue = null;
            }
        }
    }

    /// <summary>
    /// Prints through the native NativeXpsPrint.dll. It validates the printer and the file, passes
    /// any PrintTicket to XpsData.ChangeXpsFile, and then calls ntv_XpsDocPrint with the full
    /// printer name. Job ids are reported by the native side through the callback.
    /// </summary>
    public class XpsPrinterWin32 : XpsPrinter
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public XpsPrinterWin32()
            : base()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="xpsDocument">XPS文件名</param>
        /// <param name="printerName">目标打印机名称</param>
        /// <param name="printTicket">PrintTicket</param>
        /// <param name="merge">PrintTicket merge的标志</param>
        /// <param name="notifyJobIdDelegate">作业号返回用委托</param>
        public XpsPrinterWin32(string xpsDocument, string printerName, PrintTicket printTicket, bool merge, NotifyJobIdDelegate notifyJobIdDelegate)
            : base(xpsDocument, printerName, printTicket, merge, notifyJobIdDelegate)
        {
        }

        /// <summary>
        /// 打印XPS文件
        /// </summary>
        public override void Print()
        {
            //校验目标打印机是否存在，是否是有效的XPS打印机。
            if(!IsValiedPrinter(PrinterName))
            {
                Logger.Error(string.Format("The target printer \"{0}\" is invalied.Printing \"{1}\" will be canceled.",
                    PrinterName, JobName));
                // Unlike PrintWithAddJob, no -1 is sent to the callback before this throw.
                throw new XpsPrintException(XpsPrintExceptionCode.InvaliedPrinter);
            }

            //校验XPS文件是否有效
            if(!IsValiedFile(FileName))
            {
                Logger.Error(string.Format("FileName is is invalied.Printing \"{0}\" will be canceled.", FileName));
                // The file check runs only after the printer check has passed, so an invalid
                // printer is reported first even when the file is also missing.
                throw new XpsPrintException(XpsPrintExceptionCode.InvaliedFile);
            }

            //如果指定了PrintTicket，执行Merge和Unmerge操作，将该信息书写到XPS中适当的位置
            if(null != PrintTicket)
            {
                //分离打印机名称和打印服务器名称
                string printServerName = null;
                string printerName = null;
                // The split parts are used only for the ticket merge; the native print below
                // receives the unsplit PrinterName.
                SplitPrinterName(PrinterName, ref printServerName, ref printerName);

                // Yields PrintTicket merged with the queue defaults when Merge is true, or as
                // given otherwise. The result is then passed to XpsData.ChangeXpsFile along with
                // FileName, an empty page list and false.
                PrintTicket printTicketForXps = GetPrintTicket(printerName, printServerName);

                //执行对XPS文件的变更Unmerge时，在XPS中只能改全局的Global/Job的PrintTicket。
                //这是由于使用Win32 API执行Unmerge时，单纯的UserDefault与Xps中的Job的PrintTicket进行合并，
                //所以，实际效果是核心与Merge无区别（用户合并过最近的设置）。
                XpsData.ChangeXpsFile(FileName, new List<int>(), printTicketForXps, false);
            }

            // The job name is JobName, or FileName when JobName is empty.
            string jobName = GetJobName();

            //使用Win32 API执行打印。
            if(NativeXpsPrint.RESULT_OK != NativeXpsPrint.Print(PrinterName, jobName, FileName, NotifyJobIdDelegate))
            {
                // Any result other than RESULT_OK ends here. When the result is exactly
                // RESULT_FALSE, NativeXpsPrint has already sent -1 to the callback before this
                // throw.
                Logger.Error("Print failed.");
                throw new XpsPrintException(XpsPrintExceptionCode.PrintFailed);
            }
        }
    }

    /// <summary>
    /// Writes one record per print as two files named from EndTime: an XML serialization of
    /// PSLibLog, and a copy of the ticket stream with the _PT suffix. LogFilePath must be set
    /// before CreateLog, which builds the names first because both writes depend on them.
    /// </summary>
    public class Log
    {
        //日志文件名格式为YYYYMMDDHHMMSSMMM
        private static string LOG_FILENAME_FORMAT = "{0,0:D4}{1,0:D2}{2,0:D2}{3,0:D2}{4,0:D2}{5,0:D2}{6,0:D3}";
        /// <summary>
        /// Suffix added before the extension for the ticket file, so the two files share a
        /// time-based stem.
        /// </summary>
        private static string PT_FILENAME_SUFFIX = "_PT";
        private static string LOG_FILENAME_EXT = ".log";

        /// <summary>
        /// The MemoryStream is kept rather than copied and is closed by CreateLog, so it cannot be
        /// used afterwards. DocumentName and PrintTicket of the record are not set here.
        /// </summary>
        public Log(DateTime startTime, DateTime endTime, MemoryStream printTicket, string targetPrinter, int quantity)
        {
            ptStream = printTicket;

            pslibLog = new PSLibLog();
            pslibLog.StartTime = startTime;
            pslibLog.EndTime = endTime;
            pslibLog.TargetPrinter = targetPrinter;
            pslibLog.Quantity = quantity;
        }

        public void CreateLog()
        {
            // Must run first: both writes below use the names it builds.
            CreateFullLogFileName();

            CreatePrintTicketStream();

            SerializeData();
        }

        /// <summary>
        /// 出力PrintTicket信息。
        /// </summary>
        private void CreatePrintTicketStream()
        {
            // WriteTo copies the whole buffer of the MemoryStream. FileMode.Create truncates any
            // earlier file with the same name.
            ptStream.Seek(0, SeekOrigin.Begin);

            using(FileStream fs = new FileStream(FullPTFileName, FileMode.Create))
            {
                fs.Seek(0, SeekOrigin.Begin);
                ptStream.WriteTo(fs);
            }

            // After this Close, a second CreateLog fails at the Seek above with
            // ObjectDisposedException.
            ptStream.Close();
        }

        private void CreateFullLogFileName()
        {
            string logFileName = GetFileNameWithoutExtention();

            if(string.IsNullOrEmpty(logFileName))
            {
                return;
            }

            if(!string.IsNullOrEmpty(LogFilePath))
            {
                // A trailing backslash in LogFilePath results in a doubled separator; the path
                // itself is not checked.
                this.FullLogFileName = LogFilePath + "\\";
                this.FullPTFileName = LogFilePath + "\\";
            }

            // When LogFilePath is empty, both properties are still null, and string concatenation
            // treats null as empty. The names then become bare file names relative to the current
            // directory.
            this.FullLogFileName = this.FullLogFileName + logFileName + LOG_FILENAME_EXT;
            this.FullPTFileName = this.FullPTFileName + logFileName + PT_FILENAME_SUFFIX + LOG_FILENAME_EXT;
        }

        private string GetFileNameWithoutExtention()
        {
            DateTime dt;
            dt = pslibLog.EndTime;
            // Each part is zero-padded; for example, Hour 9, Minute 5, Second 0 and Millisecond 42
            // become "09", "05", "00" and "042". Two logs whose EndTime matches to the millisecond
            // get the same names, and the later one overwrites the earlier.
            string fileNameWithoutExtention = string.Format(LOG_FILENAME_FORMAT, dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
            return fileNameWithoutExtention;
        }

        private void SerializeData()
        {
            // Skips writing when the names were not built.
            if(pslibLog == null || string.IsNullOrEmpty(FullLogFileName))
                return;

            // The serializer works from PSLibLog's public read/write properties, so every property
            // of that class ends up in the XML.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(PSLibLog));

            using(FileStream fs = new FileStream(FullLogFileName, FileMode.Create))
            {
                xmlSerializer.Serialize(fs, pslibLog);
            }
        }

        /// <summary>
        /// 日志文件保存路径
        /// </summary>
        public string LogFilePath { get; set; }

        /// <summary>
        /// 完整日志文件名
        /// </summary>
        public string FullLogFileName { get; private set; }

        /// <summary>
        /// 完整PrintTicker文件名
        /// </summary>
        public string FullPTFileName { get; private set; }

        /// <summary>
        /// Filled by the constructor and read by the name builder and the serializer.
        /// </summary>
        private PSLibLog pslibLog { get; set; }

        /// <summary>
        /// The caller's ticket stream; CreatePrintTicketStream closes it.
        /// </summary>
        private MemoryStream ptStream { get; set; }
    }

    /// <summary>
    /// Plain data for the XML log. Log fills StartTime, EndTime, TargetPrinter and Quantity;
    /// EndTime also supplies the log file names.
    /// </summary>
    public class PSLibLog
    {
        /// <summary>
        /// 打印作业开始时间
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 打印作业终了时间
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 文档名称
        /// </summary>
        public string DocumentName { get; set; }

        /// <summary>
        /// 打印机名称
        /// </summary>
        public string TargetPrinter { get; set; }

        /// <summary>
        /// Print Ticket信息。
        /// 这个属性保存的是从目标打印机中读取到的最终信息。
        /// </summary>
        public PrintTicket PrintTicket { get; set; }

        /// <summary>
        /// 打印份数
        /// </summary>
        public int Quantity { get; set; }
    }

    /// <summary>
    /// Bridges a managed NotifyJobIdDelegate to the function pointer ntv_XpsDocPrint expects, and
    /// maps native failure to a -1 notification.
    /// </summary>
    internal class NativeXpsPrint
    {
        /// <summary>
        /// The success value compared against the native return code; the fields are static but not
        /// readonly.
        /// </summary>
        internal static int RESULT_OK = 1;
        internal static int RESULT_FALSE = 0;

        /// <summary>
        /// 对指定XPS文档执行打印。
        /// </summary>
        /// <param name="printerName">打印机全名</param>
        /// <param name="jobName">Job名称</param>
        /// <param name="xpsFileName">XPS文件名</param>
        /// <param name="notifyJobId">JobId通知</param>
        /// <returns>执行结果</returns>
        /// 使用Win32 API执行XPS文档。
        internal static int Print(string printerName, string jobName, string xpsFileName, NotifyJobIdDelegate notifyJobId)
        {
            // Stays RESULT_FALSE unless the native call returns something else.
            int result = RESULT_FALSE;

            //如果需要JobID返回，那么传入非NULL的委托
            GCHandle handle = new GCHandle();
            IntPtr callback = IntPtr.Zero;
            if(null != notifyJobId)
            {
                // The handle keeps the delegate reachable while native code may call it through
                // the pointer. It is freed once ntv_XpsDocPrint returns, so the pointer is only
                // usable during that call.
                handle = GCHandle.Alloc(notifyJobId);
                if (!handle.IsAllocated)
                {
                    Logger.Error("Alloc failed.Print will be canceled.");
                    if (null != notifyJobId)
                    {
                        notifyJobId.Invoke(-1);
                    }
                    // The print is abandoned before the native call, and -1 has already been sent.
                    return RESULT_FALSE;
                }
                callback = Marshal.GetFunctionPointerForDelegate(notifyJobId);
            }

            //执行打印。
            result = NativeMethods.ntv_XpsDocPrint(printerName, jobName, xpsFileName, callback);

            // With no delegate, the default GCHandle is not allocated, so nothing is freed.
            if(handle.IsAllocated)
            {
                handle.Free();
            }

            //如果DLL打印过程因为出现错误而终了的话，jobid的值就返回-1。
            if(RESULT_FALSE == result && null != notifyJobId)
            {
                // Only the exact RESULT_FALSE value triggers -1; any other non-OK value reaches
                // the caller without a notification.
                notifyJobId.Invoke(-1);
            }

            return result;
        }
    }

    /// <summary>
    /// XpsPrintException
    /// </summary>
    public class XpsPrintException : Exception
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public XpsPrintException()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">描述下错误的字符串</param>
        public XpsPrintException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">解释原因错误的字符串</param>
        /// <param name="inner">异常原因</param>
        public XpsPrintException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="code">错误码</param>
        public XpsPrintException(XpsPrintExceptionCode code)
        {
            // Only the code is set; Message keeps the default text of Exception.
            this.code = code;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">解释原因错误的字符串</param>
        /// <param name="code">错误码</param>
        public XpsPrintException(string message, XpsPrintExceptionCode code)
            : base(message)
        {
            // Used where both a readable message and the error category are needed, as in the
            // print failure paths above.
            this.code = code;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">描述下错误的字符串</param>
        /// <param name="inner">异常原因</param>
        /// <param name="code">错误码</param>
        public XpsPrintException(string message, Exception inner, XpsPrintExceptionCode code)
            : base(message, inner)
        {
            // Keeps the inner exception as well as the code.
            this.code = code;
        }

        /// <summary>
        /// 错误码
        /// </summary>
        public XpsPrintExceptionCode code { get; set; }
    }

    /// <summary>
    /// XpsPrintException包括的错误类型
    /// </summary>
    public enum XpsPrintExceptionCode
    {
        /// <summary>
        /// 指定的打印机无效
        /// </summary>
        InvaliedPrinter,

        /// <summary>
        /// 打印失败
        /// 参考eventLog排查问题
        /// </summary>
        PrintFailed,

        /// <summary>
        /// 指定的文件无效
        /// </summary>
        InvaliedFile,

        /// <summary>
        /// 指定的打印端口无效
        /// </summary>
        InvaliedPort,
    }

    /// <summary>
    /// P/Invoke declaration for the native print entry point. CharSet.Auto marshals the three
    /// strings as Unicode on Windows NT-based systems, and NativeXpsPrint.dll must be found by the
    /// normal DLL search order.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// 对指定XPS文档执行打印。
        /// </summary>
        /// <param name="printerName">打印机名称</param>
        /// <param name="jobName">Job名称</param>
        /// <param name="xpsFileName">XPS文件名</param>
        /// <param name="notifyJobId">JobId通知</param>
        /// <returns>执行结果</returns>
        [DllImport("NativeXpsPrint.dll", EntryPoint = "ntv_XpsDocPrint", CharSet = CharSet.Auto)]
        internal static extern int ntv_XpsDocPrint(string printerName, string jobName, string xpsFileName, IntPtr notifyJobId);
    }

    /// <summary>
    /// [Async]
    /// 作业开始打印之后立即返回调用者；
    /// 目标打印机也应该支持者相应；
    /// 发生错误时不会返回错误。
    /// 实际实现应该是打印时只调用AddJob方法，不进行其他操作。
    /// [Sync(NativeCode)]
    /// VisualStudio打印进度条会显示，一直到Caller判断发现jobId有效值后才终了；
    /// 如果失败则jobId=-1；
    /// 如果发生致命错误则需要到事件日志里去查找原因；
    /// NotSupported：打印机不支持则返回失败；
    /// 实际实现应该是打印非重复打印的XPS文档，可以正常获取到打印结果，
    /// 适合与打印界面交互使用。无法打印的XPS文档，终了时jobid=-1;
    /// [Sync(DotNetFramework)]
    /// VisualStudio打印进度条会显示，一直到Caller判断发现jobId有效值后才终了；
    /// 如果失败则jobId=-1；
    /// 如果发生致命错误则需要到事件日志里去查找原因；
    /// NotSupported：打印机不支持则返回失败；
    /// 实际实现应该是打印非重复打印或者重复打印的XPS文档，可以正常获取到打印结果，
    /// 适合与打印界面交互使用。无法打印的XPS文档，终了时jobid=-1;
    /// </summary>
    public delegate void NotifyJobIdDelegate(int jobId);

    /// <summary>
    /// 打印策略的接口
    /// </summary>
    public interface IXpsPrinter
    {
        /// <summary>
        /// 打印机名称
        /// </summary>
        string PrinterName { get; set; }

        /// <summary>
        /// 目标文档的PrintTicket
        /// </summary>
        PrintTicket PrintTicket { get; set; }

        /// <summary>
        /// XPS文件名
        /// </summary>
        string FileName { get; set; }

        /// <summary>
        /// Job名称。如果该属性为空，那么取XPS文件名为Job名称。
        /// </summary>
        string JobName { get; set; }

        /// <summary>
        /// PrintTicket merge的标志为true的情况下，合并用户自定义的PrintTicket和驱动中Printer自有的PrintTicket为一个PrintTicket并用于打印。
        /// 合并产生Conflict的情况下，PrintTicket的优先顺序为：用户自定义 -> 驱动中Printer自有 -> 系统默认。
        /// PrintTicket merge的标志为false的情况下，用户自定义的PrintTicket直接用于打印。
        /// 默认为false。
        /// </summary>
        bool Merge { get; set; }

        /// <summary>
        /// 作业号返回用委托。
        /// </summary>
        NotifyJobIdDelegate NotifyJobIdDelegate { get; set; }

        /// <summary>
        /// 打印机执行打印
        /// </summary>
        /// <returns>无</returns>
        void Print();
    }
}
