using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using Ralvirix.ClientPortal.Workflow;
using Ralvirix.PrintDialogParts.Strings;
using Ralvirix.Pslib.Data.HeaderFooter;
using Ralvirix.Pslib.Data.RollUpDocument;
using Ralvirix.Pslib.PrintUtil;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;
using Ralvirix.Pslib.Util;
using Ralvirix.Pslib.Util.WebClient;
using Border = Ralvirix.Pslib.Ptpc.RalvirixFeature.Border;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// Base window of the print dialogs (PreviewDialog, EasyPrintDialog): printer and device status,
    /// print settings, header and footer, eco display, easy settings, and the chosen ticket on Print.
    /// </summary>
    public abstract class PrintDialogBase : Window, IDisposable
    {
        #region Constants

        /// <summary>Polling interval of the device status [msec]</summary>
        private const int MONITOR_INTERVAL = 5000;

        /// <summary>Time a balloon message is shown [msec]</summary>
        private const int BALLOON_DURATION = 5000;

        /// <summary>Levels of the economy display</summary>
        private const int ECONOMY_LEVELS = 5;

        /// <summary>Header and footer defaults: font size [pt] and distance from the paper edge [mm]</summary>
        private const double DEFAULT_FONT_SIZE = 10;
        private const double DEFAULT_MARGIN = 10;

        /// <summary>Copies when the printer tells no maximum</summary>
        private const int DEFAULT_MAX_COPIES = 999;

        /// <summary>Files of the easy settings under the user data folder</summary>
        private const string EASY_SETTING_FILE = "{0}\\EasySetting.xml";
        /// <summary>
        /// {0} is the user data folder and {1} the Id of the easy setting. For example, Id 3 gives
        /// "EasySettingPrintTicket\\3_PrintTicket.xml" under it.
        /// </summary>
        private const string EASY_SETTING_PRINT_TICKET_FILE = "{0}\\EasySettingPrintTicket\\{1}_PrintTicket.xml";

        /// <summary>Images under Resources</summary>
        private const string IMAGE_INFO = "Info.png";
        private const string IMAGE_ALERT = "Alert.png";
        private const string IMAGE_ECO = "Eco.png";
        private const string IMAGE_ECONOMY_ON = "EconomyOn.png";
        private const string IMAGE_ECONOMY_OFF = "EconomyOff.png";
        /// <summary>
        /// {0} is the PrinterStatus value, such as "Status_Offline.png".
        /// </summary>
        private const string IMAGE_STATUS = "Status_{0}.png";
        /// <summary>
        /// {0} is the option's BackgroundImage and {1} the suffix each dialog passes in.
        /// </summary>
        private const string IMAGE_BACKGROUND = "Background_{0}{1}.png";
        private const string IMAGE_ICON_COLOR = "USER_ICON_COLOR.PNG";
        private const string IMAGE_ICON_MONO_COLOR = "USER_ICON_2C.PNG";
        private const string IMAGE_ICON_MONO = "USER_ICON_BW.PNG";

        #endregion

        #region Fields used by the dialogs

        /// <summary>Disposed</summary>
        protected bool _disposed;

        /// <summary>The window has been rendered</summary>
        protected volatile bool _loaded;

        /// <summary>The job has ended</summary>
        protected volatile bool _endJob;

        /// <summary>The printer supports the Ralvirix feature PrintTicket</summary>
        protected bool _isRalvirixPTPC;

        /// <summary>The printer has a basic driver (no Ralvirix features)</summary>
        protected bool _isBasicDriver;

        /// <summary>Header and footer settings changed, the preview is to be redrawn</summary>
        protected bool _updateHeaderFooter;

        /// <summary>Help file of the dialog</summary>
        protected string _helpFilePath;

        /// <summary>Job</summary>
        protected JobInfo _jobInfo;

        /// <summary>Job settings chosen in the dialog</summary>
        protected WholePrintTicket _wholePt;

        /// <summary>PrintTicket of each received page</summary>
        protected List<WholePrintTicket> _pagePtList = new List<WholePrintTicket>();

        #endregion

        #region Private fields

        /// <summary>
        /// This is null when the capabilities could not be read. It is disposed here on printer
        /// change and on Dispose.
        /// </summary>
        private WholePrintCapabilities _wholePc;
        private bool _isPcException;
        private JobEventHandler _jobEventHandler;
        private PrintDialogOption _option;

        /// <summary>Controls are being set from the ticket: their change handlers do nothing</summary>
        private bool _updating;

        /// <summary>
        /// The position in this list equals the printer's position in the list box and its Index.
        /// </summary>
        private List<PrinterItem> _printerItems = new List<PrinterItem>();
        private List<PrinterMonitorCtrl> _monitorCtrls = new List<PrinterMonitorCtrl>();
        private System.Windows.Forms.ToolTip _balloon;

        /// <summary>
        /// Set on mouse down and cleared when the drag starts.
        /// </summary>
        private EasySettingListBoxItem _dragItem;
        private Point _dragStartPoint;

        private ImageSource _imageInfo;
        private ImageSource _imageAlert;
        private ImageSource _imageEco;
        private ImageSource _imageEconomyOn;
        private ImageSource _imageEconomyOff;

        private ComboBox _comboBoxPrinter;
        private Hyperlink _hyperlinkDeviceStatus;
        private Image _infoDeviceStatus;
        private ListBox _easySettingListBox;
        private TextBox _textBoxCopies;
        private RepeatButton _repeatDown;
        private Slider _sliderCopies;
        private System.Windows.Forms.Label _dummyCopies;
        private Image _infoCopies;
        private ComboBox _comboBoxColor;
        private Image _infoColor;
        private Image _alertColor;
        private Image _ecoColor;
        private ComboBox _comboBoxLayout;
        private System.Windows.Forms.Label _dummyLayout;
        private Image _infoLayout;
        private Image _alertLayout;
        private Image _ecoLayout;
        private ComboBox _comboBoxPageOrder;
        private CheckBox _checkBoxDrawBorder;
        private ComboBox _comboBoxDuplex;
        private System.Windows.Forms.Label _dummyDuplex;
        private Image _infoDuplex;
        private Image _alertDuplex;
        private Image _ecoDuplex;
        private ComboBox _comboBoxStaple;
        private System.Windows.Forms.Label _dummyStaple;
        private Image _infoStaple;
        private Image _alertStaple;
        private CheckBox _checkBoxPagePrint;
        private ComboBox _comboBoxPagePrint;
        private CheckBox _checkBoxDatePrint;
        private ComboBox _comboBoxDatePrint;
        private CheckBox _checkBoxCharPrint;
        private ComboBox _comboBoxCharPrint;
        private Image[] _imageEconomyA;
        private Image[] _imageEconomyB;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="isRalvirixPTPC">the printer supports the Ralvirix feature PrintTicket</param>
        /// <param name="wholePc">capabilities of the first printer (null if they could not be read)</param>
        /// <param name="isPcException">reading the capabilities failed</param>
        protected PrintDialogBase(bool isRalvirixPTPC, WholePrintCapabilities wholePc, bool isPcException)
        {
            _isRalvirixPTPC = isRalvirixPTPC;
            // A basic driver is any printer without the Ralvirix feature PrintTicket. This is
            // worked out again on each printer change.
            _isBasicDriver = !isRalvirixPTPC;
            _wholePc = wholePc;
            _isPcException = isPcException;
            EasySettingList = new List<EasySetting>();
            EasySettingListBoxItemList = new ObservableCollection<EasySettingListBoxItem>();

            // The first render sets _loaded and handles a job that ended before it.
            ContentRendered += OnContentRendered;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Key of ExtentionInfoCollection the chosen PrintTicket is put under (the one the Print action reads)
        /// </summary>
        public string PrintTicketKey
        {
            // The key follows _isRalvirixPTPC, which changes with the printer chosen and again on
            // Print.
            get { return _isRalvirixPTPC ? ExtentionInfoConsts.RALVIRIX_PRINT_TICKET : ExtentionInfoConsts.PUBLIC_PRINT_TICKET; }
        }

        /// <summary>
        /// Registered easy settings
        /// </summary>
        public List<EasySetting> EasySettingList { get; private set; }

        /// <summary>
        /// Items of the easy setting list, in display order
        /// </summary>
        public ObservableCollection<EasySettingListBoxItem> EasySettingListBoxItemList { get; private set; }

        /// <summary>
        /// List of the easy settings
        /// </summary>
        public ListBox EasySettingListBox
        {
            get { return _easySettingListBox; }
        }

        /// <summary>
        /// The window has been closed
        /// </summary>
        protected new bool Closed { get; private set; }

        /// <summary>
        /// Header and footer settings of the job
        /// </summary>
        private HeaderFooterProperties HeaderFooter
        {
            // The header and footer are read from the job on every access, so they always follow
            // the job's RollUpDocument.
            get { return ((RollUpDocument)_jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.ROLL_UP_DOCUMENT]).HeaderFooterProperties; }
        }

        /// <summary>
        /// Printer chosen in the list
        /// </summary>
        private PrinterItem SelectedPrinter
        {
            // The Tag of each printer item is the PrinterItem set in InitializePrinters.
            get { return (PrinterItem)((ComboBoxItem)_comboBoxPrinter.SelectedItem).Tag; }
        }

        #endregion

        #region Initialize and dispose

        /// <summary>
        /// Initializes the dialog for the job
        /// </summary>
        /// <param name="jobEventHandler">notifies added pages, the job end and the cancel</param>
        /// <param name="printDialogOption">option of the action</param>
        /// <param name="jobInfo">job</param>
        public abstract void Initialize(JobEventHandler jobEventHandler, PrintDialogOption printDialogOption, JobInfo jobInfo);

        /// <summary>
        /// Takes the controls of the dialog and fills them from the job, the printers and the easy settings
        /// </summary>
        protected void InitializeMembers(JobEventHandler jobEventHandler, PrintDialogOption printDialogOption, JobInfo jobInfo,
            TextBox textBoxDocument, ComboBox comboBoxPrinter, Button buttonDetailSetting,
            Hyperlink hyperlinkDeviceStatus, Image infoDeviceStatus,
            ListBox easySettingListBox,
            Label labelCopies, TextBox textBoxCopies,
            RepeatButton repeatUp, RepeatButton repeatDown, Slider sliderCopies, System.Windows.Forms.Label dummyCopies, Image infoCopies,
            Label labelColor, ComboBox comboBoxColor, Image infoColor,
            Image alertColor, Image ecoColor,
            Label labelLayout, ComboBox comboBoxLayout, System.Windows.Forms.Label dummyLayout,
            Image infoLayout, Image alertLayout, Image ecoLayout,
            Label labelPageOrder, ComboBox comboBoxPageOrder, CheckBox checkBoxDrawBorder,
            Label labelDuplex, ComboBox comboBoxDuplex, System.Windows.Forms.Label dummyDuplex,
            Image infoDuplex, Image alertDuplex, Image ecoDuplex,
            Label labelStaple, ComboBox comboBoxStaple, System.Windows.Forms.Label dummyStaple,
            Image infoStaple, Image alertStaple,
            CheckBox checkBoxPagePrint, ComboBox comboBoxPagePrint,
            CheckBox checkBoxDatePrint, ComboBox comboBoxDatePrint,
            CheckBox checkBoxCharPrint, ComboBox comboBoxCharPrint,
            Button buttonDetail,
            TextBlock textEconomy, Image[] imageEconomyA,
            Image[] imageEconomyB,
            Grid[] areas,
            string backgroundSuffix)
        {
            Logger.Debug("InitializeMembers-IN");

            _comboBoxPrinter = comboBoxPrinter;
            _hyperlinkDeviceStatus = hyperlinkDeviceStatus;
            _infoDeviceStatus = infoDeviceStatus;
            _easySettingListBox = easySettingListBox;
            _textBoxCopies = textBoxCopies;
            _repeatDown = repeatDown;
            _sliderCopies = sliderCopies;
            _dummyCopies = dummyCopies;
            _infoCopies = infoCopies;
            _comboBoxColor = comboBoxColor;
            _infoColor = infoColor;
            _alertColor = alertColor;
            _ecoColor = ecoColor;
            _comboBoxLayout = comboBoxLayout;
            _dummyLayout = dummyLayout;
            _infoLayout = infoLayout;
            _alertLayout = alertLayout;
            _ecoLayout = ecoLayout;
            _comboBoxPageOrder = comboBoxPageOrder;
            _checkBoxDrawBorder = checkBoxDrawBorder;
            _comboBoxDuplex = comboBoxDuplex;
            _dummyDuplex = dummyDuplex;
            _infoDuplex = infoDuplex;
            _alertDuplex = alertDuplex;
            _ecoDuplex = ecoDuplex;
            _comboBoxStaple = comboBoxStaple;
            _dummyStaple = dummyStaple;
            _infoStaple = infoStaple;
            _alertStaple = alertStaple;
            _checkBoxPagePrint = checkBoxPagePrint;
            _comboBoxPagePrint = comboBoxPagePrint;
            _checkBoxDatePrint = checkBoxDatePrint;
            _comboBoxDatePrint = comboBoxDatePrint;
            _checkBoxCharPrint = checkBoxCharPrint;
            _comboBoxCharPrint = comboBoxCharPrint;
            _imageEconomyA = imageEconomyA;
            _imageEconomyB = imageEconomyB;

            _jobEventHandler = jobEventHandler;
            _option = printDialogOption;
            _jobInfo = jobInfo;
            _jobEventHandler.PageAddedEvent += OnAddPage;
            _jobEventHandler.JobEndEvent += OnEndJob;
            _jobEventHandler.JobCancelEvent += OnCancelJob;

            // texts
            labelCopies.Content = StrResources.StrCopies;
            labelColor.Content = StrResources.StrColorMode;
            labelLayout.Content = StrResources.StrLayout;
            labelPageOrder.Content = StrResources.StrPageOrder;
            labelDuplex.Content = StrResources.StrDuplex;
            labelStaple.Content = StrResources.StrStaple;
            _checkBoxDrawBorder.Content = StrResources.StrDrawBorder;
            _checkBoxPagePrint.Content = StrResources.StrPagePrint;
            _checkBoxDatePrint.Content = StrResources.StrDatePrint;
            _checkBoxCharPrint.Content = StrResources.StrCharPrint;
            buttonDetailSetting.Content = StrResources.StrDetailSetting;
            buttonDetail.Content = StrResources.StrHeaderFooterDetail;
            textEconomy.Text = StrResources.StrEconomy;
            textBoxDocument.Text = jobInfo.DocumentName;

            // images
            _imageInfo = LoadImage(IMAGE_INFO);
            _imageAlert = LoadImage(IMAGE_ALERT);
            _imageEco = LoadImage(IMAGE_ECO);
            _imageEconomyOn = LoadImage(IMAGE_ECONOMY_ON);
            _imageEconomyOff = LoadImage(IMAGE_ECONOMY_OFF);
            // One frozen brush is shared by all areas. Freeze makes it read-only so it can be
            // shared.
            ImageBrush background = new ImageBrush(LoadImage(string.Format(IMAGE_BACKGROUND, _option.BackgroundImage, backgroundSuffix)));
            background.Stretch = Stretch.UniformToFill;
            background.Freeze();
            foreach (Grid area in areas)
            {
                area.Background = background;
            }
            // A WinForms balloon is used, anchored on the hidden WinForms labels passed in as
            // dummies.
            _balloon = new System.Windows.Forms.ToolTip();
            _balloon.IsBalloon = true;

            // copies
            TextBoxBehaviors.SetIsNumeric(_textBoxCopies, true);
            TextBoxBehaviors.SetIsFocusSelect(_textBoxCopies, true);
            _textBoxCopies.TextChanged += OnTextChangedCopies;
            _textBoxCopies.LostFocus += OnLostFocusCopies;
            _sliderCopies.ValueChanged += OnValueChangedCopies;
            // The slider holds the valid copies range. Typed values are checked against its
            // Minimum and Maximum.
            _sliderCopies.Minimum = 1;
            _sliderCopies.SmallChange = 1;
            _sliderCopies.TickFrequency = 1;
            // Snapping keeps the value whole, so the int casts of Value are exact.
            _sliderCopies.IsSnapToTickEnabled = true;

            // header and footer
            HeaderFooterProperties hf = HeaderFooter;
            // The document name and the date are set on every open, even when the settings came
            // with the job.
            hf.Text.DocumentName = jobInfo.DocumentName;
            hf.Date.DateTime = DateTime.Now;
            // An empty font name is taken as a header and footer never set up, so all defaults are
            // applied together.
            if (string.IsNullOrEmpty(hf.FontName))
            {
                hf.FontName = SystemFonts.MessageFontFamily.Source;
                hf.FontSize = DEFAULT_FONT_SIZE;
                hf.Margin = DEFAULT_MARGIN;
                hf.PageNumber.StartPageNumber = 1;
                hf.PageNumber.Position = Position.BottomCenter;
                hf.Date.Position = Position.TopRight;
                hf.Text.Position = Position.TopLeft;
            }
            // Each of the three lists offers every Position value.
            Position[] positions = (Position[])Enum.GetValues(typeof(Position));
            FillComboBox(_comboBoxPagePrint, positions, "StrPosition_");
            FillComboBox(_comboBoxDatePrint, positions, "StrPosition_");
            FillComboBox(_comboBoxCharPrint, positions, "StrPosition_");

            // printers
            InitializePrinters();

            // job settings
            PrintTicket printTicket = JobInfoUtil.GetPrintTicket(jobInfo, PrintTicketKey);
            if (printTicket == null)
            {
                Logger.Info("The job has no PrintTicket: the printer defaults are used.");
                printTicket = new PrintTicket();
            }
            // The job ticket is merged for the first printer. This needs the printer list filled
            // above, because SelectedPrinter is read.
            ReplaceWholePrintTicket(printTicket.GetXmlStream());
            FillCapabilities();

            // easy settings
            LoadEasySettings();

            // This fills the controls only. The call from OnContentRendered passes true for both
            // flags. This base version reads neither flag; overrides may.
            UpdateDialogByPrintTicket(false, false);

            Logger.Debug("InitializeMembers-OUT");
        }

        /// <summary>
        /// Stops the device status monitors and releases the job, the tickets and the images
        /// </summary>
        public virtual void Dispose()
        {
            // Dispose may be called more than once. Only the first call releases anything.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            Logger.Debug("Dispose-IN");

            // Stop every monitor first. Otherwise the joins below would wait for each printer one
            // after another.
            foreach (PrinterMonitorCtrl ctrl in _monitorCtrls)
            {
                ctrl.StopEvent.Set();
            }
            foreach (PrinterMonitorCtrl ctrl in _monitorCtrls)
            {
                // Every thread was signalled before any join, so the waits overlap. A thread still
                // inside GetPrinterStatus after MONITOR_INTERVAL is left running as a background
                // thread. Its event is not closed, because that thread may still call WaitOne on
                // it.
                if (ctrl.Thread.Join(MONITOR_INTERVAL))
                {
                    ctrl.StopEvent.Close();
                }
            }
            _monitorCtrls.Clear();

            if (_jobEventHandler != null)
            {
                _jobEventHandler.PageAddedEvent -= OnAddPage;
                _jobEventHandler.JobEndEvent -= OnEndJob;
                _jobEventHandler.JobCancelEvent -= OnCancelJob;
            }
            if (_textBoxCopies != null)
            {
                _textBoxCopies.TextChanged -= OnTextChangedCopies;
                _textBoxCopies.LostFocus -= OnLostFocusCopies;
                _sliderCopies.ValueChanged -= OnValueChangedCopies;
            }
            if (_balloon != null)
            {
                _balloon.Dispose();
            }
            if (_easySettingListBox != null)
            {
                _easySettingListBox.ItemsSource = null;
            }
            // The items are cleared after the list box lets go of them.
            EasySettingListBoxItemList.Clear();

            if (_wholePc != null)
            {
                _wholePc.Dispose();
                _wholePc = null;
            }
            if (_wholePt != null)
            {
                _wholePt.Dispose();
            }
            // The same lock as OnAddPage, which may still be running on the flow's thread.
            lock (_pagePtList)
            {
                foreach (WholePrintTicket pagePt in _pagePtList)
                {
                    pagePt.Dispose();
                }
                _pagePtList.Clear();
            }
            Logger.Debug("Dispose-OUT");
        }

        /// <summary>
        /// Removes the click handler and the content of a button
        /// </summary>
        protected void DisposeButton(Button button, RoutedEventHandler handler)
        {
            button.Click -= handler;
            button.Content = null;
        }

        /// <summary>
        /// Releases the background images of the areas
        /// </summary>
        protected void DisposeGrid(Grid[] grids)
        {
            foreach (Grid grid in grids)
            {
                grid.Background = null;
            }
        }

        #endregion

        #region Job events

        /// <summary>
        /// A page of the job has been received: keeps its PrintTicket (called on the flow's thread)
        /// </summary>
        /// <param name="pageNumber">page number (from 1)</param>
        /// <returns>true if the page was taken</returns>
        public virtual bool OnAddPage(int pageNumber)
        {
            // After Dispose the page is not taken and false is returned.
            if (_disposed)
            {
                return false;
            }
            WholePrintTicket pagePt;
            try
            {
                // the page's own PrintTicket file if the driver gave one, else the job's PrintTicket
                string pagePtFile = null;
                object pagePtFiles;
                // Page ticket files are indexed by page number from 1. A list shorter than
                // pageNumber, or an empty entry, falls back to the job's ticket.
                if (_jobInfo.ExtentionInfoCollection.TryGetValue(ExtentionInfoConsts.INPUT_XPS_PAGE_PRINTTICKET, out pagePtFiles)
                    && ((List<object>)pagePtFiles).Count >= pageNumber)
                {
                    pagePtFile = (string)((List<object>)pagePtFiles)[pageNumber - 1];
                }
                // A missing job ticket throws here and ends in the catch below, which gives the
                // page a default ticket.
                Stream stream = string.IsNullOrEmpty(pagePtFile)
                    ? (Stream)JobInfoUtil.GetPrintTicket(_jobInfo, PrintTicketKey).GetXmlStream()
                    : new MemoryStream(File.ReadAllBytes(pagePtFile));
                pagePt = new WholePrintTicket(stream);
            }
            catch (OutOfMemoryException)
            {
                // Out of memory is passed on rather than hidden behind a default ticket.
                throw;
            }
            catch (Exception ex)
            {
                // every page keeps its place in the list: the printer defaults are used for it
                Logger.Error(string.Format("The PrintTicket of page {0} cannot be read: the printer defaults are used. {1}", pageNumber, ex.Message));
                pagePt = new WholePrintTicket(new PrintTicket().GetXmlStream());
            }
            // Pages are added from the flow's thread while the window's thread reads the list, so
            // every access takes this lock. The list is in arrival order.
            lock (_pagePtList)
            {
                _pagePtList.Add(pagePt);
            }
            return true;
        }

        /// <summary>
        /// The job has ended (called on the flow's thread)
        /// </summary>
        public virtual void OnEndJob(JobInfo jobInfo)
        {
            // The flag is set before the check. If the window has not rendered yet,
            // OnContentRendered sees the flag and runs EndJob itself.
            _endJob = true;
            if (_loaded && !Closed)
            {
                // EndJob touches controls, so it is run on the window's thread.
                Dispatcher.BeginInvoke(new Action(EndJob));
            }
        }

        /// <summary>
        /// The job has ended: updates the window (on the window's thread)
        /// </summary>
        protected virtual void EndJob()
        {
            Logger.Debug(string.Format("EndJob() pages={0}", _pagePtList.Count));
            UpdateIcons();
        }

        /// <summary>
        /// The job has been canceled: the dialog ends as canceled
        /// </summary>
        private void OnCancelJob()
        {
            Logger.Info("The job was canceled while the dialog is shown.");
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // DialogResult can only be set while the window is shown. A cancel after closing
                // does nothing.
                if (!Closed)
                {
                    DialogResult = false;
                }
            }));
        }

        #endregion

        #region Window

        /// <summary>
        /// The window has been rendered: shows the settings and what has been received of the job
        /// </summary>
        protected virtual void OnContentRendered(object sender, EventArgs e)
        {
            // _loaded is set before _endJob is read, so a job end that arrives in between is
            // handled by one of the two paths.
            _loaded = true;
            UpdateDialogByPrintTicket(true, true);
            if (_endJob)
            {
                EndJob();
            }
        }

        /// <summary>
        /// The window has been closed
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // Closed is set before the base handler, so callbacks queued from other threads see
            // it.
            Closed = true;
            base.OnClosed(e);
        }

        /// <summary>
        /// [Help] button
        /// </summary>
        protected void OnClickHelp(object sender, RoutedEventArgs e)
        {
            // File.Exists is false for a null or missing path, so Help then does nothing.
            if (File.Exists(_helpFilePath))
            {
                Process.Start(_helpFilePath);
            }
        }

        /// <summary>
        /// F1 key (help)
        /// </summary>
        protected void OnHelpF1Key(object sender, ExecutedRoutedEventArgs e)
        {
            OnClickHelp(null, null);
        }

        /// <summary>
        /// [Print] button: puts the chosen ticket and printer in the job for the Print action
        /// </summary>
        protected void OnClickPrint(object sender, RoutedEventArgs e)
        {
            string printerName = SelectedPrinter.Name;
            // the key is chosen as the Print action chooses the one it reads: by asking the printer
            _isRalvirixPTPC = WholePrintCapabilities.IsSupportRalvirixFeaturePTPC(printerName);
            Logger.Info(string.Format("Print on {0} (PrintTicket key {1}).", printerName, PrintTicketKey));

            // The job gets its own PrintTicket built from the XML of _wholePt, which Dispose
            // releases.
            _jobInfo.ExtentionInfoCollection[PrintTicketKey] = new PrintTicket(_wholePt.GetXmlStream());
            _jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.OUTPUT] = printerName;
            // Setting DialogResult closes the dialog.
            DialogResult = true;
        }

        /// <summary>
        /// [Cancel] button: the flow ends
        /// </summary>
        protected void OnClickCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion

        #region Printer

        /// <summary>
        /// Lists the option's printers that are installed and starts watching their status
        /// </summary>
        private void InitializePrinters()
        {
            List<string> installedPrinters = PrintUtil.GetAvailablePrinters();
            foreach (PrinterInfo printerInfo in _option.PrinterList)
            {
                if (!installedPrinters.Contains(printerInfo.Name))
                {
                    Logger.Info(string.Format("The printer {0} is not installed.", printerInfo.Name));
                    continue;
                }

                PrinterItem printer = new PrinterItem();
                // Index is the item's position in _printerItems and in the printer list. The
                // monitor thread finds its printer by it.
                printer.Index = _printerItems.Count;
                printer.Name = printerInfo.Name;
                try
                {
                    // The address is optional. Without one the device status link is disabled.
                    printer.IPAddress = PrintSpoolerAPIAccessor.GetHostAddress(printerInfo.Name);
                }
                catch (Exception ex)
                {
                    Logger.Info(string.Format("The address of {0} is not known. {1}", printerInfo.Name, ex.Message));
                }
                printer.MonitorInfo = new PrinterMonitorInfo(MONITOR_INTERVAL, PrinterStatus.Unknown, printer.Index);
                printer.Image = LoadImage(string.Format(IMAGE_STATUS, PrinterStatus.Unknown));
                _printerItems.Add(printer);

                ComboBoxItem item = new ComboBoxItem();
                item.Content = printer.Name;
                item.Tag = printer;
                _comboBoxPrinter.Items.Add(item);
            }

            // _updating keeps OnSelectionPrinter from running for this first choice.
            _updating = true;
            _comboBoxPrinter.SelectedIndex = 0;
            _updating = false;
            UpdateDeviceStatus(SelectedPrinter);

            foreach (PrinterItem printer in _printerItems)
            {
                Thread thread = new Thread(MonitorPrinter);
                // Background threads do not keep the process alive if Dispose cannot stop them.
                thread.IsBackground = true;
                PrinterMonitorCtrl ctrl = new PrinterMonitorCtrl(printer.Index, thread);
                _monitorCtrls.Add(ctrl);
                thread.Start(ctrl);
            }
        }

        /// <summary>
        /// Polls the status of one printer until the dialog is disposed (monitor thread)
        /// </summary>
        private void MonitorPrinter(object parameter)
        {
            PrinterMonitorCtrl ctrl = (PrinterMonitorCtrl)parameter;
            PrinterItem printer = _printerItems[ctrl.Index];
            // The loop runs the first poll at once and then every WaitTimeout. It ends as soon as
            // StopEvent is set. Only a change of status goes to the window. The first status read
            // that is not Unknown always counts as a change, because each printer starts as
            // Unknown.
            do
            {
                PrinterStatus status = GetPrinterStatus(printer.Name);
                if (status != printer.MonitorInfo.PrinterStatus)
                {
                    Logger.Debug(string.Format("Status of {0}: {1}", printer.Name, status));
                    printer.MonitorInfo.PrinterStatus = status;
                    // BeginInvoke does not wait for the window's thread. That lets this loop reach
                    // its stop check while Dispose, on the window's thread, is waiting in Join.
                    // The lambda captures this thread's own printer, so each update refreshes the
                    // right item.
                    Dispatcher.BeginInvoke(new Action(() => UpdateDeviceStatus(printer)));
                }
            }
            while (!ctrl.StopEvent.WaitOne(printer.MonitorInfo.WaitTimeout));
        }

        /// <summary>
        /// Status of a printer from its print queue
        /// </summary>
        private static PrinterStatus GetPrinterStatus(string printerName)
        {
            try
            {
                string serverName = null;
                string queueName = printerName;
                // A shared printer name is split into server and queue. For example,
                // "\\\\srv\\Office" gives server "\\\\srv" and queue "Office". A name with no
                // second backslash makes Substring throw, and the catch below returns Unknown.
                if (printerName.StartsWith("\\\\"))
                {
                    int separator = printerName.IndexOf('\\', 2);
                    serverName = printerName.Substring(0, separator);
                    queueName = printerName.Substring(separator + 1);
                }
                using (PrintServer server = (serverName == null) ? new PrintServer() : new PrintServer(serverName))
                using (PrintQueue queue = server.GetPrintQueue(queueName))
                {
                    PrintQueueStatus status = queue.QueueStatus;
                    // The first matching group wins, so the order is Offline, Error, Warning,
                    // Printing, then Ready. For example, Paused|Printing gives Warning, and
                    // Offline|Error gives Offline.
                    if ((status & (PrintQueueStatus.Offline | PrintQueueStatus.NotAvailable | PrintQueueStatus.ServerUnknown)) != 0)
                    {
                        return PrinterStatus.Offline;
                    }
                    if ((status & (PrintQueueStatus.Error | PrintQueueStatus.PaperJam | PrintQueueStatus.PaperOut | PrintQueueStatus.PaperProblem
                        | PrintQueueStatus.NoToner | PrintQueueStatus.DoorOpen | PrintQueueStatus.OutputBinFull | PrintQueueStatus.UserIntervention)) != 0)
                    {
                        return PrinterStatus.Error;
                    }
                    if ((status & (PrintQueueStatus.TonerLow | PrintQueueStatus.Paused | PrintQueueStatus.PagePunt)) != 0)
                    {
                        return PrinterStatus.Warning;
                    }
                    if ((status & (PrintQueueStatus.Printing | PrintQueueStatus.Busy | PrintQueueStatus.Processing | PrintQueueStatus.WarmingUp
                        | PrintQueueStatus.Initializing | PrintQueueStatus.Waiting | PrintQueueStatus.IOActive)) != 0)
                    {
                        return PrinterStatus.Printing;
                    }
                    return PrinterStatus.Ready;
                }
            }
            catch (Exception ex)
            {
                // Any failure to reach the server or the queue shows as Unknown rather than
                // stopping the monitor thread.
                Logger.Debug(string.Format("The status of {0} cannot be read. {1}", printerName, ex.Message));
                return PrinterStatus.Unknown;
            }
        }

        /// <summary>
        /// Shows the status of a printer (its image; the device status if it is the chosen printer)
        /// </summary>
        private void UpdateDeviceStatus(PrinterItem printer)
        {
            // Updates queued by monitor threads may arrive after Dispose.
            if (_disposed)
            {
                return;
            }
            PrinterStatus status = printer.MonitorInfo.PrinterStatus;
            printer.Image = LoadImage(string.Format(IMAGE_STATUS, status));
            if (printer == SelectedPrinter)
            {
                _infoDeviceStatus.Source = printer.Image;
                _infoDeviceStatus.ToolTip = GetName("StrStatus_", status);
                // The link needs an address to open.
                _hyperlinkDeviceStatus.IsEnabled = !string.IsNullOrEmpty(printer.IPAddress);
            }
        }

        /// <summary>
        /// Another printer has been chosen: its capabilities, the ticket merged for it and its status
        /// </summary>
        protected void OnSelectionPrinter(object sender, SelectionChangedEventArgs e)
        {
            // This skips the selection made while the printers are being listed, when no ticket
            // exists yet.
            if (_updating || _wholePt == null)
            {
                return;
            }
            string printerName = SelectedPrinter.Name;
            Logger.Debug("OnSelectionPrinter " + printerName);

            Cursor = Cursors.Wait;
            try
            {
                // The old capabilities are released before the new ones are read.
                if (_wholePc != null)
                {
                    _wholePc.Dispose();
                }
                try
                {
                    _wholePc = new WholePrintCapabilities(printerName);
                    _isRalvirixPTPC = WholePrintCapabilities.IsSupportRalvirixFeaturePTPC(printerName);
                    _isPcException = false;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                    // A printer whose capabilities cannot be read is handled as a basic driver
                    // with empty setting lists.
                    _wholePc = null;
                    _isRalvirixPTPC = false;
                    _isPcException = true;
                }
                _isBasicDriver = !_isRalvirixPTPC;

                // The current settings are carried over to the new printer. This has to follow the
                // update of _isRalvirixPTPC, which ReplaceWholePrintTicket copies into the ticket.
                // It also has to come before FillCapabilities and UpdateDialogByPrintTicket, so
                // the lists and the selection match the new printer.
                ReplaceWholePrintTicket(_wholePt.GetXmlStream());
                FillCapabilities();
                UpdateDeviceStatus(SelectedPrinter);
                UpdateEasySettingItems();
                UpdateDialogByPrintTicket(true, true);
            }
            finally
            {
                // Setting the cursor to null returns to the default cursor, even when reading the
                // printer fails.
                Cursor = null;
            }
        }

        /// <summary>
        /// Device status link: opens the printer's web page
        /// </summary>
        protected void OnDeviceStatus(object sender, RoutedEventArgs e)
        {
            string address = SelectedPrinter.IPAddress;
            if (!string.IsNullOrEmpty(address))
            {
                Process.Start(string.Format("http://{0}/", address));
            }
        }

        /// <summary>
        /// [Printer settings] button: the driver's own settings dialog on the current ticket
        /// </summary>
        protected void OnDetailSetting(object sender, RoutedEventArgs e)
        {
            // The driver dialog works on a copy. Null means it was canceled, and the settings stay
            // as they were.
            PrintTicket printTicket = PrintSpoolerAPIAccessor.DocumentProperties(
                new WindowInteropHelper(this).Handle, SelectedPrinter.Name, new PrintTicket(_wholePt.GetXmlStream()));
            if (printTicket == null)
            {
                return;
            }
            ReplaceWholePrintTicket(printTicket.GetXmlStream());
            UpdateDialogByPrintTicket(true, true);
        }

        #endregion

        #region Print settings

        /// <summary>
        /// Takes a ticket as the job settings, merged and validated for the chosen printer
        /// </summary>
        private void ReplaceWholePrintTicket(Stream printTicketStream)
        {
            WholePrintTicket wholePt = new WholePrintTicket(printTicketStream, SelectedPrinter.Name, true);
            // The ticket carries the PTPC flag current at this moment. Callers change
            // _isRalvirixPTPC first when the printer changes.
            wholePt.IsSupportRalvirixFeaturePTPC = _isRalvirixPTPC;
            // The new ticket is built before the old one is disposed. Callers may pass a stream
            // read from the current _wholePt, and _wholePt never points at a disposed ticket.
            WholePrintTicket oldPt = _wholePt;
            _wholePt = wholePt;
            if (oldPt != null)
            {
                oldPt.Dispose();
            }
        }

        /// <summary>
        /// Fills the setting lists from the capabilities of the chosen printer
        /// </summary>
        private void FillCapabilities()
        {
            // While the lists are cleared and refilled, the selection handlers must not write into
            // the ticket.
            _updating = true;
            try
            {
                // Without capabilities every list is empty, and SelectComboBox later disables
                // them. Only the driver's own settings dialog can then change them.
                if (_wholePc == null)
                {
                    Logger.Info(string.Format("No capabilities of the printer (exception={0}): only the printer settings can be changed.", _isPcException));
                    _comboBoxColor.Items.Clear();
                    _comboBoxLayout.Items.Clear();
                    _comboBoxPageOrder.Items.Clear();
                    _comboBoxDuplex.Items.Clear();
                    _comboBoxStaple.Items.Clear();
                    _sliderCopies.Maximum = DEFAULT_MAX_COPIES;
                    return;
                }

                // Unknown is never offered as a choice.
                FillComboBox(_comboBoxColor, _wholePc.OutputColorCapability.Where(c => c != OutputColor.Unknown), "StrColor_");

                _comboBoxLayout.Items.Clear();
                // The layout list mixes int items for N-up with JobBooklet items.
                // OnSelectionLayout tells them apart by type.
                foreach (int pagesPerSheet in _wholePc.PagesPerSheetCapability)
                {
                    AddComboBoxItem(_comboBoxLayout, string.Format(StrResources.StrLayoutNUp, pagesPerSheet), pagesPerSheet);
                }
                // Only Booklet and MiniBook are offered; other booklet values are not.
                foreach (JobBooklet booklet in _wholePc.JobBookletCapability.Where(b => b == JobBooklet.Booklet || b == JobBooklet.MiniBook))
                {
                    AddComboBoxItem(_comboBoxLayout, GetName("StrLayout_", booklet), booklet);
                }

                FillComboBox(_comboBoxPageOrder, _wholePc.PagesPerSheetDirectionCapability.Where(d => d != PresentationDirection.Unknown), "StrPageOrder_");
                FillComboBox(_comboBoxDuplex, _wholePc.JobDuplexAllDocumentsDirectionCapability.Where(d => d != JobDuplexAllDocumentsDirection.Unknown), "StrDuplex_");
                FillComboBox(_comboBoxStaple, _wholePc.JobStapleAllDocumentsCapability.Where(s => s != JobStapleAllDocuments.Unknown), "StrStaple_");

                // The maximum is taken from the Ralvirix capability first, then the public one,
                // then DEFAULT_MAX_COPIES.
                int? maxCopies = _wholePc.JobCopiesAllDocuments.MaxValue ?? _wholePc.PublicPrintCapabilities.MaxCopyCount;
                _sliderCopies.Maximum = maxCopies ?? DEFAULT_MAX_COPIES;
            }
            finally
            {
                _updating = false;
            }
        }

        /// <summary>
        /// Shows the job settings (and header and footer) in the controls, then hands the ticket to the preview
        /// </summary>
        /// <param name="previewRefresh">the pages of the preview are to be laid out again</param>
        /// <param name="updatePreview">the preview is to be redrawn</param>
        protected virtual void UpdateDialogByPrintTicket(bool previewRefresh, bool updatePreview)
        {
            if (_wholePt == null)
            {
                return;
            }

            _updating = true;
            try
            {
                int? copies = _wholePt.CopyCount;
                // The slider clamps to its Minimum and Maximum. For example, 1200 copies with a
                // maximum of 999 shows 999, and the ticket is then set to 999. A ticket without
                // copies shows 1 and keeps CopyCount unset.
                _sliderCopies.Value = copies ?? 1;
                if (copies.HasValue && copies.Value != (int)_sliderCopies.Value)
                {
                    // the slider keeps the copies within the printer's range: print what it shows
                    _wholePt.CopyCount = (int)_sliderCopies.Value;
                }
                _textBoxCopies.Text = _sliderCopies.Value.ToString();

                JobNUpAllDocumentsContiguouslySettings nup = _wholePt.JobNUpAllDocumentsContiguously ?? new JobNUpAllDocumentsContiguouslySettings();
                bool isBooklet = IsBooklet(_wholePt);
                bool isNUp = !isBooklet && nup.PagesPerSheet > 1;

                SelectComboBox(_comboBoxColor, _wholePt.OutputColor);
                // Layout items hold either a boxed int (pages per sheet) or a boxed JobBooklet.
                // The value is boxed the same way so that Equals in SelectComboBox matches the
                // item of the right type. IsBooklet has already made sure Booklet has a value.
                SelectComboBox(_comboBoxLayout, isBooklet ? (object)_wholePt.JobBooklet.Booklet.Value : (object)(nup.PagesPerSheet ?? 1));
                SelectComboBox(_comboBoxPageOrder, nup.Direction);
                SelectComboBox(_comboBoxDuplex, _wholePt.JobDuplexAllDocumentsDirection);
                SelectComboBox(_comboBoxStaple, _wholePt.JobStapleAllDocuments);
                // This must come after SelectComboBox, which has just set IsEnabled from the item
                // count. Page order only means something with more than one page on a sheet.
                _comboBoxPageOrder.IsEnabled = isNUp && _comboBoxPageOrder.Items.Count > 1;
                _checkBoxDrawBorder.IsChecked = nup.Border == Border.On;
                // The border checkbox is also locked when there are no capabilities at all.
                _checkBoxDrawBorder.IsEnabled = isNUp && _wholePc != null && _wholePc.PagesPerSheetBorderCapability.Contains(Border.On);
                // A booklet fixes the duplex, so the list is locked while a booklet is chosen.
                // This also overrides the IsEnabled set by SelectComboBox.
                _comboBoxDuplex.IsEnabled = !isBooklet && _comboBoxDuplex.Items.Count > 1;

                UpdateHeaderFooterControls();
            }
            finally
            {
                _updating = false;
            }

            // These run after _updating is cleared, so the icons and the preview see the finished
            // control state.
            UpdateIcons();
            ChangeWholePrintTicket();
        }

        /// <summary>
        /// Hands the changed ticket to the preview (dialogs with a preview override it)
        /// </summary>
        protected virtual void ChangeWholePrintTicket()
        {
        }

        /// <summary>
        /// A setting has been changed by the user: shows the new settings and tells at the setting (if it has a place for
        /// messages) that the printer changed settings with it
        /// </summary>
        private void OnChangePrintTicket(System.Windows.Forms.Label dummy)
        {
            UpdateDialogByPrintTicket(true, true);
            // A non-empty exclusion collection means the printer changed other settings along with
            // this one. A null dummy, as for colour, shows no balloon.
            if (dummy != null && _wholePt.ExclusionSettingCollection.Count > 0)
            {
                ShowBalloon(dummy, StrResources.StrInfoChanged);
            }
        }

        /// <summary>
        /// Colour
        /// </summary>
        protected void OnSelectionColor(object sender, SelectionChangedEventArgs e)
        {
            object value = GetSelectedValue(_comboBoxColor);
            if (_updating || _wholePt == null || value == null)
            {
                return;
            }
            _wholePt.OutputColor = (OutputColor)value;
            OnChangePrintTicket(null);
        }

        /// <summary>
        /// Layout: pages per sheet or booklet
        /// </summary>
        protected void OnSelectionLayout(object sender, SelectionChangedEventArgs e)
        {
            object value = GetSelectedValue(_comboBoxLayout);
            if (_updating || _wholePt == null || value == null)
            {
                return;
            }
            JobBookletSettings booklet = _wholePt.JobBooklet ?? new JobBookletSettings();
            // The N-up settings are read here even for a booklet, because a booklet resets pages
            // per sheet to 1.
            JobNUpAllDocumentsContiguouslySettings nup = _wholePt.JobNUpAllDocumentsContiguously ?? new JobNUpAllDocumentsContiguouslySettings();
            // Booklet and N-up exclude each other. A booklet sets pages per sheet to 1, and an
            // N-up choice switches the booklet off. The item's value type tells which kind was
            // chosen. Settings missing from the ticket start from new objects.
            if (value is JobBooklet)
            {
                nup.PagesPerSheet = 1;
                _wholePt.JobNUpAllDocumentsContiguously = nup;
                booklet.Booklet = (JobBooklet)value;
                _wholePt.JobBooklet = booklet;
            }
            else
            {
                booklet.Booklet = JobBooklet.Off;
                _wholePt.JobBooklet = booklet;
                nup.PagesPerSheet = (int)value;
                _wholePt.JobNUpAllDocumentsContiguously = nup;
            }
            OnChangePrintTicket(_dummyLayout);
        }

        /// <summary>
        /// Page order of the pages on a sheet
        /// </summary>
        protected void OnSelectionPageOrder(object sender, SelectionChangedEventArgs e)
        {
            object value = GetSelectedValue(_comboBoxPageOrder);
            if (_updating || _wholePt == null || value == null)
            {
                return;
            }
            // The list is enabled only for N-up (see UpdateDialogByPrintTicket).
            JobNUpAllDocumentsContiguouslySettings nup = _wholePt.JobNUpAllDocumentsContiguously;
            nup.Direction = (PresentationDirection)value;
            // Assigned back so the change goes through the ticket's setter.
            _wholePt.JobNUpAllDocumentsContiguously = nup;
            OnChangePrintTicket(_dummyLayout);
        }

        /// <summary>
        /// Border around the pages on a sheet
        /// </summary>
        protected void OnDrawBorder(object sender, RoutedEventArgs e)
        {
            if (_updating || _wholePt == null)
            {
                return;
            }
            // The checkbox is enabled only for N-up on a printer that supports borders.
            JobNUpAllDocumentsContiguouslySettings nup = _wholePt.JobNUpAllDocumentsContiguously;
            nup.Border = (_checkBoxDrawBorder.IsChecked == true) ? Border.On : Border.Off;
            _wholePt.JobNUpAllDocumentsContiguously = nup;
            OnChangePrintTicket(_dummyLayout);
        }

        /// <summary>
        /// 2-sided printing
        /// </summary>
        protected void OnSelectionDuplex(object sender, SelectionChangedEventArgs e)
        {
            object value = GetSelectedValue(_comboBoxDuplex);
            if (_updating || _wholePt == null || value == null)
            {
                return;
            }
            _wholePt.JobDuplexAllDocumentsDirection = (JobDuplexAllDocumentsDirection)value;
            OnChangePrintTicket(_dummyDuplex);
        }

        /// <summary>
        /// Staple
        /// </summary>
        protected void OnSelectionStaple(object sender, SelectionChangedEventArgs e)
        {
            object value = GetSelectedValue(_comboBoxStaple);
            if (_updating || _wholePt == null || value == null)
            {
                return;
            }
            _wholePt.JobStapleAllDocuments = (JobStapleAllDocuments)value;
            OnChangePrintTicket(_dummyStaple);
        }

        /// <summary>
        /// Copies typed: taken if in the printer's range, else the range is told
        /// </summary>
        private void OnTextChangedCopies(object sender, TextChangedEventArgs e)
        {
            if (_updating || _wholePt == null)
            {
                return;
            }
            int copies;
            // Empty, non-numeric or out-of-range text keeps the ticket unchanged and shows the
            // range. OnLostFocusCopies then puts the slider value back.
            if (!int.TryParse(_textBoxCopies.Text, out copies) || copies < _sliderCopies.Minimum || copies > _sliderCopies.Maximum)
            {
                ShowBalloon(_dummyCopies, string.Format(StrResources.StrCopiesRange, _sliderCopies.Minimum, _sliderCopies.Maximum));
                return;
            }
            _sliderCopies.Value = copies;
            _wholePt.CopyCount = copies;
            // The icons follow the copies at once; the preview is not redrawn for copies.
            UpdateIcons();
        }

        /// <summary>
        /// Copies slider moved: the copies are typed for it
        /// </summary>
        private void OnValueChangedCopies(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_updating)
            {
                // Copies move from the slider to the text, and the ticket is updated by
                // OnTextChangedCopies. The text is not written while _updating is set.
                _textBoxCopies.Text = _sliderCopies.Value.ToString();
            }
        }

        /// <summary>
        /// Leaving the copies: shows the copies taken
        /// </summary>
        private void OnLostFocusCopies(object sender, RoutedEventArgs e)
        {
            // Whatever was typed, the text ends as the slider's value.
            _textBoxCopies.Text = _sliderCopies.Value.ToString();
        }

        /// <summary>
        /// Copies up and down buttons
        /// </summary>
        protected void OnCopiesRepeatUpDown(object sender, RoutedEventArgs e)
        {
            ChangeCopies(sender == _repeatDown ? -1 : 1);
        }

        /// <summary>
        /// Copies up and down keys (the command's parameter, else MoveDown is down)
        /// </summary>
        protected void OnCopiesUpDownKey(object sender, ExecutedRoutedEventArgs e)
        {
            // A command parameter gives the step. For example, "10" adds 10 copies. Without one,
            // MoveDown subtracts 1 and anything else adds 1.
            int delta = (e.Parameter != null) ? Convert.ToInt32(e.Parameter) : ((e.Command == ComponentCommands.MoveDown) ? -1 : 1);
            ChangeCopies(delta);
        }

        /// <summary>
        /// Adds to the copies within the printer's range
        /// </summary>
        private void ChangeCopies(int delta)
        {
            // The slider clamps the sum. For example, down at 1 copy stays 1. A clamped change
            // raises no ValueChanged, so the ticket stays as it is.
            _sliderCopies.Value += delta;
        }

        #endregion

        #region Header and footer

        /// <summary>
        /// Shows the header and footer settings in the controls
        /// </summary>
        private void UpdateHeaderFooterControls()
        {
            HeaderFooterProperties hf = HeaderFooter;
            SelectComboBox(_comboBoxPagePrint, hf.PageNumber.Position);
            SelectComboBox(_comboBoxDatePrint, hf.Date.Position);
            SelectComboBox(_comboBoxCharPrint, hf.Text.Position);
            // Each list is enabled only while its item is printed. This overrides the IsEnabled
            // set by SelectComboBox.
            _checkBoxPagePrint.IsChecked = _comboBoxPagePrint.IsEnabled = hf.PageNumber.IsEnable;
            _checkBoxDatePrint.IsChecked = _comboBoxDatePrint.IsEnabled = hf.Date.IsEnable;
            _checkBoxCharPrint.IsChecked = _comboBoxCharPrint.IsEnabled = hf.Text.IsEnable;
        }

        /// <summary>
        /// Page number printing on or off
        /// </summary>
        protected virtual void OnClickPagePrint(object sender, RoutedEventArgs e)
        {
            // There is no _updating guard here. The checkbox state goes straight into the job's
            // header and footer, and the flag asks for a preview redraw.
            HeaderFooter.PageNumber.IsEnable = _comboBoxPagePrint.IsEnabled = _checkBoxPagePrint.IsChecked == true;
            // The flag tells an overriding dialog to redraw the header and footer in its preview.
            _updateHeaderFooter = true;
        }

        /// <summary>
        /// Position of the page number
        /// </summary>
        protected virtual void OnSelectionPagePrint(object sender, RoutedEventArgs e)
        {
            object value = GetSelectedValue(_comboBoxPagePrint);
            if (_updating || value == null)
            {
                return;
            }
            HeaderFooter.PageNumber.Position = (Position)value;
            _updateHeaderFooter = true;
        }

        /// <summary>
        /// Date printing on or off
        /// </summary>
        protected virtual void OnClickDatePrint(object sender, RoutedEventArgs e)
        {
            HeaderFooter.Date.IsEnable = _comboBoxDatePrint.IsEnabled = _checkBoxDatePrint.IsChecked == true;
            _updateHeaderFooter = true;
        }

        /// <summary>
        /// Position of the date
        /// </summary>
        protected virtual void OnSelectionDatePrint(object sender, RoutedEventArgs e)
        {
            object value = GetSelectedValue(_comboBoxDatePrint);
            if (_updating || value == null)
            {
                return;
            }
            HeaderFooter.Date.Position = (Position)value;
            _updateHeaderFooter = true;
        }

        /// <summary>
        /// Text printing on or off
        /// </summary>
        protected virtual void OnClickCharPrint(object sender, RoutedEventArgs e)
        {
            HeaderFooter.Text.IsEnable = _comboBoxCharPrint.IsEnabled = _checkBoxCharPrint.IsChecked == true;
            _updateHeaderFooter = true;
        }

        /// <summary>
        /// Position of the text
        /// </summary>
        protected virtual void OnSelectionCharPrint(object sender, RoutedEventArgs e)
        {
            object value = GetSelectedValue(_comboBoxCharPrint);
            if (_updating || value == null)
            {
                return;
            }
            HeaderFooter.Text.Position = (Position)value;
            _updateHeaderFooter = true;
        }

        /// <summary>
        /// [Details] of the header and footer: formats, font, range
        /// </summary>
        protected virtual void OnClickDetail(object sender, RoutedEventArgs e)
        {
            HeaderFooterEditDialog dialog = new HeaderFooterEditDialog();
            dialog.Owner = this;
            dialog.HeaderFooterProperties = HeaderFooter;
            // Only the pages received so far are counted.
            dialog.TotalPages = (uint)_pagePtList.Count;
            dialog.DocumentName = _jobInfo.DocumentName;

            Logger.Debug("HeaderFooterEditDialog.ShowDialog()");
            if (dialog.ShowDialog() == true)
            {
                UpdateHeaderFooterControls();
                _updateHeaderFooter = true;
            }
        }

        /// <summary>
        /// Copies header and footer settings (the date and the document name of the target stay)
        /// </summary>
        private static void CopyHeaderFooter(HeaderFooterProperties source, HeaderFooterProperties target)
        {
            // The XML round trip gives the target objects that share nothing with the source.
            XmlSerializer serializer = new XmlSerializer(typeof(HeaderFooterProperties));
            HeaderFooterProperties copy;
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, source);
                stream.Position = 0;
                copy = (HeaderFooterProperties)serializer.Deserialize(stream);
            }
            // The target keeps its own date and document name, so an easy setting does not bring a
            // stale date or name. This is done before target.Date and target.Text are replaced.
            copy.Date.DateTime = target.Date.DateTime;
            copy.Text.DocumentName = target.Text.DocumentName;
            target.PageNumber = copy.PageNumber;
            target.Date = copy.Date;
            target.Text = copy.Text;
            target.FontName = copy.FontName;
            target.FontSize = copy.FontSize;
            target.Margin = copy.Margin;
        }

        #endregion

        #region Eco and information icons

        /// <summary>
        /// Shows the information, alert and eco icons and the economy levels of the settings
        /// </summary>
        private void UpdateIcons()
        {
            if (_wholePt == null)
            {
                return;
            }
            bool isMono = IsMono(_wholePt);
            bool isBooklet = IsBooklet(_wholePt);
            int pagesPerSheet = GetPagesPerSheet(_wholePt);
            bool isDuplex = IsDuplex(_wholePt);
            // Null, None and Unknown all count as no staple.
            bool isStaple = _wholePt.JobStapleAllDocuments != null
                            && _wholePt.JobStapleAllDocuments != JobStapleAllDocuments.None
                            && _wholePt.JobStapleAllDocuments != JobStapleAllDocuments.Unknown;
            Dictionary<RalvirixFeatureSettings, Values> changed = _wholePt.ExclusionSettingCollection;

            SetIcon(_infoCopies, _imageInfo, changed.ContainsKey(RalvirixFeatureSettings.JobCopiesAllDocuments), StrResources.StrInfoChanged);
            SetIcon(_infoColor, _imageInfo, changed.ContainsKey(RalvirixFeatureSettings.PageOutputColor), StrResources.StrInfoChanged);
            SetIcon(_infoLayout, _imageInfo, changed.ContainsKey(RalvirixFeatureSettings.JobNUpAllDocumentsContiguously)
                                             || changed.ContainsKey(RalvirixFeatureSettings.JobBooklet), StrResources.StrInfoChanged);
            SetIcon(_infoDuplex, _imageInfo, changed.ContainsKey(RalvirixFeatureSettings.JobDuplexAllDocumentsDirection), StrResources.StrInfoChanged);
            SetIcon(_infoStaple, _imageInfo, changed.ContainsKey(RalvirixFeatureSettings.JobStapleAllDocuments), StrResources.StrInfoChanged);

            // The colour, layout and duplex alerts show only when the option asks for that check.
            SetIcon(_alertColor, _imageAlert, _option.CheckColor && !isMono, StrResources.StrAlertColor);
            SetIcon(_alertLayout, _imageAlert, _option.CheckNUp && pagesPerSheet == 1, StrResources.StrAlertLayout);
            SetIcon(_alertDuplex, _imageAlert, _option.CheckDuplex && !isDuplex, StrResources.StrAlertDuplex);
            // The staple alert shows only when stapling is on and the received pages have more
            // than one paper size.
            SetIcon(_alertStaple, _imageAlert, isStaple && IsMixedPageSize(), StrResources.StrAlertStaple);

            SetIcon(_ecoColor, _imageEco, isMono, StrResources.StrEco);
            SetIcon(_ecoLayout, _imageEco, pagesPerSheet > 1, StrResources.StrEco);
            SetIcon(_ecoDuplex, _imageEco, isDuplex, StrResources.StrEco);

            // paper: 1 page a sheet is level 1, each doubling one level more; toner: monochrome saves most
            int pagesPerPaper = isBooklet ? pagesPerSheet : pagesPerSheet * (isDuplex ? 2 : 1);
            int paperLevel = Math.Min(ECONOMY_LEVELS, (int)Math.Round(Math.Log(pagesPerPaper, 2)) + 1);
            // Toner has only two states: all levels for monochrome or grayscale, one level
            // otherwise.
            int tonerLevel = isMono ? ECONOMY_LEVELS : 1;
            for (int i = 0; i < ECONOMY_LEVELS; i++)
            {
                // Both image arrays must hold at least ECONOMY_LEVELS images. The first level
                // count of them are switched on.
                _imageEconomyA[i].Source = (i < paperLevel) ? _imageEconomyOn : _imageEconomyOff;
                _imageEconomyB[i].Source = (i < tonerLevel) ? _imageEconomyOn : _imageEconomyOff;
            }
        }

        /// <summary>
        /// Shows or hides an icon with its tool tip
        /// </summary>
        private static void SetIcon(Image icon, ImageSource image, bool visible, string toolTip)
        {
            icon.Source = image;
            icon.ToolTip = toolTip;
            icon.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Shows a balloon message at a setting
        /// </summary>
        private void ShowBalloon(System.Windows.Forms.Label dummy, string message)
        {
            _balloon.Show(message, dummy, 0, 0, BALLOON_DURATION);
        }

        /// <summary>
        /// The ticket makes a booklet
        /// </summary>
        private static bool IsBooklet(WholePrintTicket wholePt)
        {
            return wholePt.JobBooklet != null
                   && (wholePt.JobBooklet.Booklet == JobBooklet.Booklet || wholePt.JobBooklet.Booklet == JobBooklet.MiniBook);
        }

        /// <summary>
        /// The ticket prints in monochrome or grayscale
        /// </summary>
        private static bool IsMono(WholePrintTicket wholePt)
        {
            return wholePt.OutputColor == OutputColor.Monochrome || wholePt.OutputColor == OutputColor.Grayscale;
        }

        /// <summary>
        /// The ticket prints on both sides (a booklet does)
        /// </summary>
        private static bool IsDuplex(WholePrintTicket wholePt)
        {
            JobDuplexAllDocumentsDirection? duplex = wholePt.JobDuplexAllDocumentsDirection;
            return IsBooklet(wholePt)
                   || (duplex != null && duplex != JobDuplexAllDocumentsDirection.Off && duplex != JobDuplexAllDocumentsDirection.Unknown);
        }

        /// <summary>
        /// Pages on a sheet (a booklet puts 4 pages on a sheet)
        /// </summary>
        private static int GetPagesPerSheet(WholePrintTicket wholePt)
        {
            if (IsBooklet(wholePt))
            {
                // A booklet puts 4 pages on a sheet, whatever the N-up setting says.
                return 4;
            }
            return (wholePt.JobNUpAllDocumentsContiguously == null) ? 1 : (wholePt.JobNUpAllDocumentsContiguously.PagesPerSheet ?? 1);
        }

        /// <summary>
        /// The received pages have more than one paper size
        /// </summary>
        private bool IsMixedPageSize()
        {
            lock (_pagePtList)
            {
                // Pages without a paper size are left out. Two or more distinct names count as
                // mixed.
                return _pagePtList.Where(p => p.PageMediaSize != null).Select(p => p.PageMediaSize.PageMediaSizeName).Distinct().Count() > 1;
            }
        }

        #endregion

        #region Easy settings

        /// <summary>
        /// Reads the registered easy settings of the user and lists them
        /// </summary>
        private void LoadEasySettings()
        {
            // The path comes from the UserDataPath app setting. A missing or unreadable file
            // leaves the empty list created in the constructor.
            string path = string.Format(EASY_SETTING_FILE, ConfigurationManager.AppSettings["UserDataPath"]);
            if (File.Exists(path))
            {
                try
                {
                    using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        EasySettingList = (List<EasySetting>)new XmlSerializer(typeof(List<EasySetting>)).Deserialize(stream);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(string.Format("The easy settings cannot be read. {0}", ex.Message));
                }
            }

            // Only the displayed items are ordered by DisplayOrder; EasySettingList keeps the
            // file's order.
            foreach (EasySetting easySetting in EasySettingList.OrderBy(s => s.DisplayOrder))
            {
                EasySettingListBoxItemList.Add(CreateEasySettingListBoxItem(easySetting));
            }
            _easySettingListBox.ItemsSource = EasySettingListBoxItemList;
            UpdateEasySettingItems();
        }

        /// <summary>
        /// Item of the list for an easy setting
        /// </summary>
        private EasySettingListBoxItem CreateEasySettingListBoxItem(EasySetting easySetting)
        {
            EasySettingListBoxItem item = new EasySettingListBoxItem();
            item.EasySetting = easySetting;
            item._name.Text = easySetting.Name;
            item._comment.Text = easySetting.Comment;
            item._edit.Header = StrResources.StrEdit;
            item._delete.Header = StrResources.StrDelete;
            // Any IconType other than COLOR and MONO_COLOR shows the monochrome icon.
            item._icon.Source = LoadImage(easySetting.IconType == (int)IconTypeDef.COLOR ? IMAGE_ICON_COLOR
                                        : easySetting.IconType == (int)IconTypeDef.MONO_COLOR ? IMAGE_ICON_MONO_COLOR
                                        : IMAGE_ICON_MONO);

            bool isEco = false;
            string path = string.Format(EASY_SETTING_PRINT_TICKET_FILE, ConfigurationManager.AppSettings["UserDataPath"], easySetting.Id);
            try
            {
                // The eco mark is worked out from the saved ticket alone, with no printer. A
                // ticket that cannot be read shows no eco mark.
                using (WholePrintTicket wholePt = new WholePrintTicket(new MemoryStream(File.ReadAllBytes(path))))
                {
                    isEco = IsMono(wholePt) || IsDuplex(wholePt) || GetPagesPerSheet(wholePt) > 1;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("The PrintTicket of the easy setting {0} cannot be read. {1}", easySetting.Id, ex.Message));
            }
            SetIcon(item._eco, _imageEco, isEco, StrResources.StrEco);
            SetIcon(item._info, _imageInfo, easySetting.HeaderFooterProperties != null && easySetting.HeaderFooterProperties.IsEnable,
                    StrResources.StrEasySettingHeaderFooter);
            return item;
        }

        /// <summary>
        /// Alerts at the easy settings registered with another driver than the chosen printer's
        /// </summary>
        private void UpdateEasySettingItems()
        {
            string driverName = PrintSpoolerAPIAccessor.GetDriverName(SelectedPrinter.Name);
            foreach (EasySettingListBoxItem item in EasySettingListBoxItemList)
            {
                // The driver names are compared as exact strings.
                SetIcon(item._alert, _imageAlert, item.EasySetting.PrinterDriverName != driverName, StrResources.StrEasySettingOtherDriver);
            }
        }

        /// <summary>
        /// Numbers the easy settings in the order of the list and saves them
        /// </summary>
        public void UpdateEasySettingOrder()
        {
            // DisplayOrder becomes 0 to n-1 in the list's order. EasySettingList is sorted to
            // match, so the file keeps that order.
            for (int i = 0; i < EasySettingListBoxItemList.Count; i++)
            {
                EasySettingListBoxItemList[i].EasySetting.DisplayOrder = i;
            }
            EasySettingList.Sort((a, b) => a.DisplayOrder.CompareTo(b.DisplayOrder));
            SaveEasySettings();
        }

        /// <summary>
        /// Saves the easy settings of the user
        /// </summary>
        private void SaveEasySettings()
        {
            string path = string.Format(EASY_SETTING_FILE, ConfigurationManager.AppSettings["UserDataPath"]);
            // FileMode.Create replaces any earlier file completely.
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                new XmlSerializer(typeof(List<EasySetting>)).Serialize(stream, EasySettingList);
            }
        }

        /// <summary>
        /// An easy setting has been chosen: its ticket (merged for the chosen printer) and its header and footer
        /// </summary>
        protected virtual void OnSelectionEasySetting(object sender, SelectionChangedEventArgs e)
        {
            EasySettingListBoxItem item = _easySettingListBox.SelectedItem as EasySettingListBoxItem;
            // A selection made while the controls are being set is ignored.
            if (_updating || item == null)
            {
                return;
            }
            EasySetting easySetting = item.EasySetting;
            Logger.Debug(string.Format("OnSelectionEasySetting Id={0}", easySetting.Id));

            string path = string.Format(EASY_SETTING_PRINT_TICKET_FILE, ConfigurationManager.AppSettings["UserDataPath"], easySetting.Id);
            // Without its ticket file the easy setting changes nothing, not even the header and
            // footer.
            if (!File.Exists(path))
            {
                Logger.Error(string.Format("The PrintTicket of the easy setting {0} does not exist.", easySetting.Id));
                return;
            }
            ReplaceWholePrintTicket(new MemoryStream(File.ReadAllBytes(path)));
            if (easySetting.HeaderFooterProperties != null)
            {
                // The header and footer of the easy setting replace the job's, except for the date
                // and the document name.
                CopyHeaderFooter(easySetting.HeaderFooterProperties, HeaderFooter);
            }
            UpdateDialogByPrintTicket(true, true);
        }

        /// <summary>
        /// [Register] button: registers the current settings as an easy setting
        /// </summary>
        protected void OnClickRegister(object sender, RoutedEventArgs e)
        {
            // The new Id is one above the highest, so an Id is never reused below the maximum. For
            // example, Ids {1, 3} give 4, and an empty list gives 1.
            int id = (EasySettingList.Count == 0) ? 1 : EasySettingList.Max(s => s.Id) + 1;
            EasySettingRegisterDialog dialog = new EasySettingRegisterDialog();
            dialog.Owner = this;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.Id = id;
            dialog.setIcon(_wholePt);

            Logger.Debug("EasySettingRegisterDialog.ShowDialog()");
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            EasySetting easySetting = new EasySetting();
            easySetting.Id = id;
            // The new setting goes to the end, after the DisplayOrder values 0 to n-1 set by
            // UpdateEasySettingOrder.
            easySetting.DisplayOrder = EasySettingList.Count;
            easySetting.Name = dialog._textBoxEasySettingName.Text;
            easySetting.Comment = dialog._textBoxEasySettingComment.Text;
            easySetting.PrinterDriverName = PrintSpoolerAPIAccessor.GetDriverName(SelectedPrinter.Name);
            easySetting.IconType = dialog.IconType;
            easySetting.HeaderFooterProperties = new HeaderFooterProperties();
            // The easy setting stores a copy of the job's current header and footer.
            CopyHeaderFooter(HeaderFooter, easySetting.HeaderFooterProperties);

            string path = string.Format(EASY_SETTING_PRINT_TICKET_FILE, ConfigurationManager.AppSettings["UserDataPath"], id);
            // The ticket folder may not exist yet for the first registration.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The ticket file is written before the list that refers to it is saved.
            File.WriteAllBytes(path, _wholePt.GetXmlStream().ToArray());

            EasySettingList.Add(easySetting);
            SaveEasySettings();
            EasySettingListBoxItemList.Add(CreateEasySettingListBoxItem(easySetting));
            UpdateEasySettingItems();
        }

        /// <summary>
        /// Mouse down on an easy setting: it may be dragged
        /// </summary>
        protected void OnPreviewMouseLeftButtonDownEasySetting(object sender, MouseButtonEventArgs e)
        {
            // sender is null-safe cast, so a press outside an item starts no drag.
            _dragItem = sender as EasySettingListBoxItem;
            _dragStartPoint = e.GetPosition(_easySettingListBox);
        }

        /// <summary>
        /// Mouse moved far enough with the button down: the easy setting is dragged
        /// </summary>
        protected void OnPreviewMouseMoveEasySetting(object sender, MouseEventArgs e)
        {
            if (_dragItem == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Vector distance = e.GetPosition(_easySettingListBox) - _dragStartPoint;
            // Below the system drag distance on both axes it is still a click.
            if (Math.Abs(distance.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(distance.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            EasySettingListBoxItem item = _dragItem;
            // Cleared before the drag, so one press starts at most one drag.
            _dragItem = null;
            DragDrop.DoDragDrop(item, item, DragDropEffects.Move);
        }

        /// <summary>
        /// Escape cancels the drag
        /// </summary>
        protected void OnQueryContinueDragEasySetting(object sender, QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed)
            {
                e.Action = DragAction.Cancel;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Drop in the list: the dragged easy setting takes the place of the one under the mouse
        /// </summary>
        protected void OnDropEasySetting(object sender, DragEventArgs e)
        {
            EasySettingListBoxItem item = e.Data.GetData(typeof(EasySettingListBoxItem)) as EasySettingListBoxItem;
            if (item == null)
            {
                return;
            }
            EasySettingListBoxItem target = ItemsControl.ContainerFromElement(_easySettingListBox, (DependencyObject)e.OriginalSource) as EasySettingListBoxItem;
            int oldIndex = EasySettingListBoxItemList.IndexOf(item);
            // A drop outside any item, for example below the last one, moves the setting to the
            // end.
            int newIndex = (target == null) ? EasySettingListBoxItemList.Count - 1 : EasySettingListBoxItemList.IndexOf(target);
            if (oldIndex < 0 || newIndex < 0 || oldIndex == newIndex)
            {
                return;
            }
            // The list is moved first, then renumbered and saved from its new order.
            EasySettingListBoxItemList.Move(oldIndex, newIndex);
            UpdateEasySettingOrder();
        }

        /// <summary>
        /// Right button on an easy setting opens its menu without choosing it
        /// </summary>
        protected void OnPreviewMouseRightButtonDownEasySetting(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps the right click from choosing the item and applying
            // its ticket.
            e.Handled = true;
        }

        /// <summary>
        /// Double click on an easy setting prints with it
        /// </summary>
        protected void OnMouseDoubleClickEasySetting(object sender, MouseButtonEventArgs e)
        {
            // Only a double click on the chosen item prints. The first click has already applied
            // its ticket.
            if (_easySettingListBox.SelectedItem == sender)
            {
                OnClickPrint(sender, e);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Image of Resources in this assembly
        /// </summary>
        private static BitmapImage LoadImage(string fileName)
        {
            // The pack URI names the assembly by its AssemblyTitle.
            AssemblyTitleAttribute attribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            BitmapImage image = new BitmapImage(new Uri(string.Format("pack://application:,,,/{0};component/Resources/{1}", attribute.Title, fileName), UriKind.Absolute));
            // Freezing makes the image read-only and shareable.
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Display name of a value: the resource prefix + value, else the value itself
        /// </summary>
        private static string GetName(string prefix, object value)
        {
            // The key is prefix plus the value's text. For example, "StrColor_" with Monochrome
            // looks up "StrColor_Monochrome". A missing key shows the value's text.
            return StrResources.ResourceManager.GetString(prefix + value, StrResources.Culture) ?? value.ToString();
        }

        /// <summary>
        /// Fills a list with values and their display names
        /// </summary>
        private static void FillComboBox<T>(ComboBox comboBox, IEnumerable<T> values, string prefix)
        {
            comboBox.Items.Clear();
            foreach (T value in values)
            {
                AddComboBoxItem(comboBox, GetName(prefix, value), value);
            }
        }

        /// <summary>
        /// Adds a value with its display name to a list
        /// </summary>
        private static void AddComboBoxItem(ComboBox comboBox, string name, object value)
        {
            ComboBoxItem item = new ComboBoxItem();
            item.Content = name;
            item.Tag = value;
            comboBox.Items.Add(item);
        }

        /// <summary>
        /// Chooses the value in a list (none if it is not there); a list with one value or none cannot be changed
        /// </summary>
        private static void SelectComboBox(ComboBox comboBox, object value)
        {
            // No matching value leaves nothing chosen. GetSelectedValue then returns null, which
            // every selection handler ignores.
            comboBox.SelectedItem = comboBox.Items.Cast<ComboBoxItem>().FirstOrDefault(item => Equals(item.Tag, value));
            // Callers may override this afterwards; see UpdateDialogByPrintTicket and
            // UpdateHeaderFooterControls.
            comboBox.IsEnabled = comboBox.Items.Count > 1;
        }

        /// <summary>
        /// Value chosen in a list, null if none
        /// </summary>
        private static object GetSelectedValue(ComboBox comboBox)
        {
            ComboBoxItem item = comboBox.SelectedItem as ComboBoxItem;
            return (item == null) ? null : item.Tag;
        }

        #endregion
    }
}
