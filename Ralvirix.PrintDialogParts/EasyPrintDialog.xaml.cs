/*
 * Builds the easy print window and the list rows that show saved easy settings. EasyPrintDialog
 * sets its title, device status text and help file path, then hands its layout's controls to the
 * base class's InitializeMembers, and on Dispose passes its buttons, click handlers and grids back
 * for cleanup. EasySetting is a plain record of one saved setting, written as a list to
 * EasySetting.xml under the UserDataPath app setting. EasySettingListBoxItem wraps one
 * EasySetting: editing opens a register dialog, copies the result into the owner window's
 * EasySettingList and rewrites that file, while deleting removes the row from both owner lists,
 * deletes the setting's print ticket file and reorders what is left.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using Ralvirix.PrintDialogParts.Strings;
using Ralvirix.ClientPortal.Workflow;
using Ralvirix.Pslib.Data;
using Ralvirix.Pslib.Data.HeaderFooter;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// Easy print dialog
    /// </summary>
    public partial class EasyPrintDialog : PrintDialogBase
    {
        #region Constructor

        /// <summary>
        /// EasyPrintDialog Constructor
        /// </summary>
        /// 
        /// <param name="isRalvirixPTPC">flag indicates 'isRalvirixPTPC'</param>
        /// <param name="wholePc">WholePrintCapabilities of the printer specified by a user for printing</param>
        /// <param name="isPcException">flag indicates 'isPcException'</param>
        public EasyPrintDialog(
            bool isRalvirixPTPC,
            Ralvirix.Pslib.Ptpc.RalvirixFeature.WholePrintCapabilities wholePc,
            bool isPcException
        )
            : base(isRalvirixPTPC, wholePc, isPcException)
        {
            // The base constructor has already run with the capability flags; InitializeComponent
            // then creates the XAML controls that Initialize and Dispose later reach through
            // fields.
            Logger.Debug("Constructor-IN");
            this.InitializeComponent();
            Logger.Debug("InitializeComponent return");
        }

        #endregion //Constructor

        #region Method

        #region Member value initialize

        /// <summary>
        /// Initialize method
        /// </summary>
        /// <param name="jobEventHandler">JobEventHandler delegate</param>
        /// <param name="printDialogOption">PrintDialogOption</param>
        /// <param name="jobInfo">JobInfo of print job</param>
        public override void Initialize(JobEventHandler jobEventHandler, PrintDialogOption printDialogOption, JobInfo jobInfo)
        {
            // Must be called after construction, since every field it reads is a control created
            // by InitializeComponent.
            Logger.Debug("Initialize-IN");

            Title = StrResources.StrEasyPrint;

            _runDeviceStatus.Text = StrResources.StrDeviceStatus;

            // The help file path is acquired in advance
            _helpFilePath = PrintDialogPartsUtility.GetHelpFilePath("easy_print.htm");

            // Arguments are positional, so swapping two controls of the same type would still
            // compile but give them the wrong roles in the base class. The economy images go as
            // two arrays of five and the areas as three grids; the final string is passed as it
            // stands.
            InitializeMembers(
                jobEventHandler,
                printDialogOption,
                jobInfo,
                this._textBoxDocument,
                this._comboBoxPrinter,
                this._buttonDetailSetting,
                this._hyperlinkDeviceStatus,
                this._infoDeviceStatus,
                this._easySettingListBox,
                this._labelCopies,
                this._textBoxCopies,
                this._repeatUp,
                this._repeatDown,
                this._sliderCopies,
                this._dummyCopies,
                this._infoCopies,
                this._labelColor,
                this._comboBoxColor,
                this._infoColor,
                this._alertColor,
                this._ecoColor,
                this._labelLayout,
                this._comboBoxLayout,
                this._dummyLayout,
                this._infoLayout,
                this._alertLayout,
                this._ecoLayout,
                this._labelPageOrder,
                this._comboBoxPageOrder,
                this._checkBoxDrawBorder,
                this._labelDuplex,
                this._comboBoxDuplex,
                this._dummyDuplex,
                this._infoDuplex,
                this._alertDuplex,
                this._ecoDuplex,
                this._labelStaple,
                this._comboBoxStaple,
                this._dummyStaple,
                this._infoStaple,
                this._alertStaple,
                this._checkBoxPagePrint,
                this._comboBoxPagePrint,
                this._checkBoxDatePrint,
                this._comboBoxDatePrint,
                this._checkBoxCharPrint,
                this._comboBoxCharPrint,
                this._buttonDetail,
                this._textEconomy,
                new Image[5] {
                    this._imageEconomyA1,
                    this._imageEconomyA2,
                    this._imageEconomyA3,
                    this._imageEconomyA4,
                    this._imageEconomyA5
                },
                new Image[5] {
                    this._imageEconomyB1,
                    this._imageEconomyB2,
                    this._imageEconomyB3,
                    this._imageEconomyB4,
                    this._imageEconomyB5
                },
                new Grid[3] {
                    this._area1,
                    this._area2,
                    this._area3
                },
                "s"
            );
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        public override void Dispose()
        {
            // A second call returns at once, so the base cleanup and handler removal run only
            // while _disposed is not yet set.
            if (_disposed)
            {
                return;
            }

            // Base cleanup runs first, before this class clears its own status text and buttons.
            base.Dispose();

            _runDeviceStatus.Text = null;

            // delete event handler
            DisposeButton(this._buttonHelp, OnClickHelp);
            // Each button is paired with the same handler method name that it is wired to in this
            // dialog.
            DisposeButton(this._buttonPrint, OnClickPrint);
            DisposeButton(this._buttonCancel, OnClickCancel);
            DisposeButton(this._buttonRegister, OnClickRegister);
            // The same three grids that Initialize passed to InitializeMembers are handed back
            // here.
            DisposeGrid(new Grid[3]
            {
                this._area1,
                this._area2,
                this._area3
            });
        }

        #endregion //Member value initialize

        #endregion //Method
    }

    #region EasySetting

    /// <summary>
    /// Public get/set properties and the implicit parameterless constructor are what XmlSerializer
    /// uses to write and read List&lt;EasySetting&gt;. Id ties an entry to its list position match
    /// on edit and to its print ticket file name on delete.
    /// </summary>
    public class EasySetting
    {   // ID
        private int _id;
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        // Display order
        private int _displayOrder;
        /// <summary>
        /// Stored as a plain int so it serializes with the rest of the entry.
        /// </summary>
        public int DisplayOrder
        {
            get
            {
                return _displayOrder;
            }
            set
            {
                _displayOrder = value;
            }
        }

        // Name
        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        // Comment
        private string _comment;
        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                _comment = value;
            }
        }

        // Printer Driver Name
        private string _printerDriverName;
        public string PrinterDriverName
        {
            get
            {
                return _printerDriverName;
            }
            set
            {
                _printerDriverName = value;
            }
        }

        // Icon type
        private int _iconType;
        /// <summary>
        /// Read on edit and passed to the register dialog's setIcon, so the dialog opens showing
        /// the saved icon.
        /// </summary>
        public int IconType
        {
            get
            {
                return _iconType;
            }
            set
            {
                _iconType = value;
            }
        }

        // HeaderFooter properties
        private HeaderFooterProperties _headerFooterProperties;
        /// <summary>
        /// Serialized together with the other properties as part of EasySetting.xml.
        /// </summary>
        public HeaderFooterProperties HeaderFooterProperties
        {
            get
            {
                return _headerFooterProperties;
            }
            set
            {
                _headerFooterProperties = value;
            }
        }
    }
    #endregion //EasySetting

    #region EasySettingListBoxItem

    /// <summary>
    /// EasySettingListBoxItem
    /// </summary>
    public partial class EasySettingListBoxItem : ListBoxItem
    {
        #region Field

        /// <summary>
        /// EasySetting
        /// </summary>
        private EasySetting _easySetting;

        /// <summary>
        /// EasySetting
        /// </summary>
        public EasySetting EasySetting
        {
            get { return this._easySetting; }
            set { this._easySetting = value; }
        }

        #endregion //Field

        #region Constructor

        /// <summary>
        /// EasySettingListBoxItem Constructor
        /// </summary>
        public EasySettingListBoxItem()
        {
            // A fresh EasySetting keeps the property non-null until a caller assigns the real one;
            // InitializeComponent builds the row, including the _name and _comment text elements.
            this._easySetting = new EasySetting();
            InitializeComponent();
        }
        #endregion //Constructor

        #region EventHandler

        /// <summary>
        /// OnClickEdit event handler
        /// </summary>
        /// <param name="sender">When an event happen, the instance which cause this</param>
        /// <param name="e">RoutedEventArg when Click event occur</param>
        /// 
        public void OnClickEdit(object sender, RoutedEventArgs e)
        {
            // The hosting window is found from the visual tree and cast, so this row must sit
            // inside a PrintDialogBase.
            PrintDialogBase owner = (PrintDialogBase)Window.GetWindow(this);
            EasySettingRegisterDialog easySettingRegisterDialog = new EasySettingRegisterDialog();
            easySettingRegisterDialog.Owner = owner;
            easySettingRegisterDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The dialog is prefilled from the row's displayed texts rather than from the
            // EasySetting's Name and Comment.
            easySettingRegisterDialog._textBoxEasySettingName.Text = this._name.Text;
            easySettingRegisterDialog._textBoxEasySettingComment.Text = this._comment.Text;
            easySettingRegisterDialog.setIcon(this.EasySetting.IconType);
            easySettingRegisterDialog.Id = this.EasySetting.Id;

            Logger.Debug("easySettingRegisterDialog.ShowDialog()");
            // ShowDialog returns a nullable bool; comparing with true treats both false and null
            // as cancel, so nothing is changed or saved.
            if (easySettingRegisterDialog.ShowDialog() == true)
            {
                // Every entry is checked, and any entry whose Id equals this row's Id gets the new
                // name and comment; with Ids 1, 3, 5 and this row at Id 3, only index 1 changes.
                // IconType is not updated here.
                for (int i = 0; i < owner.EasySettingList.Count(); i++)
                {
                    if (this._easySetting.Id == owner.EasySettingList[i].Id)
                    {
                        EasySetting easySetting = owner.EasySettingList[i];
                        easySetting.Name = easySettingRegisterDialog._textBoxEasySettingName.Text;
                        easySetting.Comment = easySettingRegisterDialog._textBoxEasySettingComment.Text;
                        owner.EasySettingList[i] = easySetting;
                    }
                }

                // The target is the UserDataPath setting plus "\EasySetting.xml"; FileMode.Create
                // truncates an existing file, so the whole list is rewritten each time.
                string path = ConfigurationManager.AppSettings["UserDataPath"];
                path += "\\EasySetting.xml";
                var serializer = new XmlSerializer(typeof(List<EasySetting>));
                var stream = new System.IO.FileStream(path, System.IO.FileMode.Create);

                // The full owner list is serialized, not only the edited entry.
                serializer.Serialize(stream, owner.EasySettingList);
                stream.Close();

                // The row's texts change only after the file has been written.
                this._name.Text = easySettingRegisterDialog._textBoxEasySettingName.Text;
                this._comment.Text = easySettingRegisterDialog._textBoxEasySettingComment.Text;
            }

            easySettingRegisterDialog = null;
        }

        /// <summary>
        /// OnClickDelete event handler
        /// </summary>
        /// <param name="sender">When an event happen, the instance which cause this</param>
        /// <param name="e">RoutedEventArg when Click event occur</param>
        /// 
        public void OnClickDelete(object sender, RoutedEventArgs e)
        {
            // Same window lookup as editing, so the row must again be hosted in a PrintDialogBase.
            PrintDialogBase owner = (PrintDialogBase)Window.GetWindow(this);

            // 削除
            owner.EasySettingList.Remove(this._easySetting);
            // Both the data entry and the visible row are removed so the two owner lists stay in
            // step.
            owner.EasySettingListBoxItemList.Remove(this);

            // PrintTicket要素を削除
            string path = ConfigurationManager.AppSettings["UserDataPath"];
            // The ticket file for this entry sits in an EasySettingPrintTicket subfolder named by
            // Id, e.g. Id 7 gives "7_PrintTicket.xml"; it is deleted only if it exists.
            path += "\\EasySettingPrintTicket";
            path += "\\" + this._easySetting.Id + "_PrintTicket.xml";
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }

            // Called after both removals so the reorder sees the shortened lists.
            owner.UpdateEasySettingOrder();

            // If the deletion left nothing selected, the last row is selected; with four rows left
            // that is index 3, and with none left it is -1, which in WPF means no selection.
            if (owner.EasySettingListBox.SelectedItem == null)
            {
                owner.EasySettingListBox.SelectedIndex = owner.EasySettingListBox.Items.Count - 1;
            }
        }

        #endregion //EventHandler
    }
    #endregion //EasySettingListBoxItem
}
