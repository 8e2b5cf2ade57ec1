/*
 * A WPF dialog that takes a name and a comment for an easy setting and shows an icon, chosen from
 * an integer type or worked out from a print ticket's colour settings. The text-changed handlers
 * enable OK only while both fields hold 1 to 256 characters, and they show a warning tooltip
 * beside any field outside that range. On OK, the name is checked against the owner's
 * EasySettingList, skipping the entry whose Id equals Id. Owner must therefore be a
 * PrintDialogBase, and Id identifies the entry being edited. Help opens a local file, from the
 * button or from F1.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Ralvirix.Pslib.Ptpc;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;
using Ralvirix.Pslib.Util;
using Ralvirix.PrintDialogParts.Strings;

using System.IO;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Printing;


namespace Ralvirix.ClientPortal.PrintDialogParts {
    public partial class EasySettingRegisterDialog : Window {
        /// <summary>
        /// Relative resource URIs, one image for each IconTypeDef value.
        /// </summary>
        private const string IconImageColor = "/Ralvirix.PrintDialogParts;component/Resources/USER_ICON_COLOR.PNG";
        private const string IconImageMonoColor = "/Ralvirix.PrintDialogParts;component/Resources/USER_ICON_2C.PNG";
        private const string IconImageMono = "/Ralvirix.PrintDialogParts;component/Resources/USER_ICON_BW.PNG";

        private string _helpFilePath;
        private ToolTip _toolTipName;
        private ToolTip _toolTipComment;

        /// <summary>
        /// Holds the IconTypeDef value last applied by either setIcon overload; until one is called
        /// it stays 0 (COLOR) while no image has been set.
        /// </summary>
        private int _iconType;
        public int IconType {
            get { return _iconType; }
        }

        /// <summary>
        /// ValidateName skips the list entry with this Id, so keeping a setting's own current name
        /// does not count as a duplicate; the default 0 skips any entry whose Id is 0.
        /// </summary>
        private int _id;
        public int Id {
            get { return _id; }
            set { _id = value; }
        }


        /// <summary>
        /// Inclusive upper limit for both the name and the comment.
        /// </summary>
        private int _maxLength = 256;


        public EasySettingRegisterDialog() {
            Logger.Debug("Constructor-IN");
            Title = Title = StrResources.StrEasySettingRegister;

            _helpFilePath = PrintDialogPartsUtility.GetHelpFilePath("easysetting_reg.htm");

            // These are created before InitializeComponent, so they already exist if a TextChanged
            // handler runs while the XAML loads.
            _toolTipName = new ToolTip();
            _toolTipComment = new ToolTip();


            InitializeComponent();

            Logger.Debug("InitializeComponent return");
        }

        /// <summary>
        /// Any value other than COLOR or MONO_COLOR, including out-of-range numbers, shows the
        /// monochrome icon and stores MONO.
        /// </summary>
        public void setIcon(int iconType) {
            if (iconType == (int)IconTypeDef.COLOR) {
                _icon.Source = new BitmapImage(new Uri(IconImageColor, UriKind.Relative));
                _iconType = (int)IconTypeDef.COLOR;
            } else if (iconType == (int)IconTypeDef.MONO_COLOR) {
                _icon.Source = new BitmapImage(new Uri(IconImageMonoColor, UriKind.Relative));
                _iconType = (int)IconTypeDef.MONO_COLOR;

            } else {
                _icon.Source = new BitmapImage(new Uri(IconImageMono, UriKind.Relative));
                _iconType = (int)IconTypeDef.MONO;
            }
        }

        public void setIcon(WholePrintTicket wholePrintTicket) {
            // A null OutputColor is replaced with Unknown on the caller's own ticket, so the
            // argument is modified; Unknown then takes the monochrome branch.
            if (wholePrintTicket.OutputColor == null) wholePrintTicket.OutputColor =  OutputColor.Unknown;

            if (wholePrintTicket.OutputColor.Value == OutputColor.Color) {
                // Counts the C, M, Y and K planes explicitly set to On; the HasValue check stops
                // an unset plane from counting when the type's default equals On.
                int planeCounter = 0;
                if (PagePlaneSelectC.On == wholePrintTicket.PagePlaneSelectC.GetValueOrDefault() &&
                    wholePrintTicket.PagePlaneSelectC.HasValue) {
                    planeCounter++;
                }

                if (PagePlaneSelectM.On == wholePrintTicket.PagePlaneSelectM.GetValueOrDefault() &&
                    wholePrintTicket.PagePlaneSelectM.HasValue) {
                    planeCounter++;
                }

                if (PagePlaneSelectY.On == wholePrintTicket.PagePlaneSelectY.GetValueOrDefault() &&
                    wholePrintTicket.PagePlaneSelectY.HasValue) {
                    planeCounter++;
                }

                if (PagePlaneSelectK.On == wholePrintTicket.PagePlaneSelectK.GetValueOrDefault() &&
                    wholePrintTicket.PagePlaneSelectK.HasValue) {
                    planeCounter++;
                }

                // Exactly two planes on gives the two-colour icon. For example, C and K on with M
                // and Y off or unset gives 2, so MONO_COLOR is used; 0, 1, 3 or 4 planes give the
                // colour icon.
                if (planeCounter == 2) {
                    _icon.Source = new BitmapImage(new Uri(IconImageMonoColor, UriKind.Relative));
                    _iconType = (int)IconTypeDef.MONO_COLOR;
                } else {
                    _icon.Source = new BitmapImage(new Uri(IconImageColor, UriKind.Relative));
                    _iconType = (int)IconTypeDef.COLOR;
                }
            } else {
                _icon.Source = new BitmapImage(new Uri(IconImageMono, UriKind.Relative));
                _iconType = (int)IconTypeDef.MONO;
            }
        }


        /// <summary>
        /// Both lengths must be in 1.._maxLength; for example, a 256-character name passes and a
        /// 257-character name fails.
        /// </summary>
        private void setButtonEnable() {
            if (_textBoxEasySettingName.Text.Length > 0 && _textBoxEasySettingName.Text.Length <= _maxLength &&
                _textBoxEasySettingComment.Text.Length > 0 && _textBoxEasySettingComment.Text.Length <= _maxLength) {
                _buttonOK.IsEnabled = true;
            } else {
                _buttonOK.IsEnabled = false;
            }
        }


        /// <summary>
        /// Collects the other entries' names, then Add returns false if the name is already in the
        /// set, so the result is true only for a name no other entry uses; the comparison is
        /// case-sensitive.
        /// </summary>
        private bool ValidateName(string name) {
            bool isOK = false;
            HashSet<string> easySettingNameSet = new HashSet<string>();

            // Throws InvalidCastException if Owner is not a PrintDialogBase.
            PrintDialogBase printDialog = (PrintDialogBase)Owner;
            foreach (EasySetting dat in printDialog.EasySettingList) {
                if (dat.Id != this._id) {
                    easySettingNameSet.Add(dat.Name);
                }
            }
            isOK = easySettingNameSet.Add(name);

            return isOK;
        }


        private void OnLoaded(object sender, RoutedEventArgs e) {
            Logger.Debug("OnLoaded()");
        }


        private void OnNameTextChanged(object sender, TextChangedEventArgs e) {
            try {
                setButtonEnable();

                // Uses the same bounds as setButtonEnable; the visible icon and the open tooltip
                // show which field is out of range.
                if (_textBoxEasySettingName.Text.Length == 0 || _textBoxEasySettingName.Text.Length > _maxLength) {
                    _iconName.Visibility = System.Windows.Visibility.Visible;
                    _toolTipName.Content = StrResources.StrLengthError;
                    _toolTipName.PlacementTarget = _iconName;
                    _toolTipName.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                    _toolTipName.IsOpen = true;
                    _iconName.ToolTip = _toolTipName;
                } else {
                    // Hidden keeps the icon's layout space, so the form does not shift as the user
                    // types.
                    _iconName.Visibility = System.Windows.Visibility.Hidden;
                    _toolTipName.IsOpen = false;
                }
            } catch {
                Close();
                throw;
            }
        }


        private void OnCommentTextChanged(object sender, TextChangedEventArgs e) {
            try {
                setButtonEnable();

                if (_textBoxEasySettingComment.Text.Length == 0 || _textBoxEasySettingComment.Text.Length > _maxLength) {
                    _iconComment.Visibility = System.Windows.Visibility.Visible;
                    _toolTipComment.Content = StrResources.StrLengthError;
                    _toolTipComment.PlacementTarget = _iconComment;
                    _toolTipComment.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                    _toolTipComment.IsOpen = true;
                    _iconComment.ToolTip = _toolTipComment;
                } else {
                    _iconComment.Visibility = System.Windows.Visibility.Hidden;
                    _toolTipComment.IsOpen = false;
                }
            } catch {
                Close();
                throw;
            }
        }



        /// <summary>
        /// [ヘルプ]ボタン押下時に発生するイベント
        /// </summary>
        private void OnClickHelp(object sender, RoutedEventArgs e) {
            // If the help file does not exist, nothing happens; otherwise the shell opens the file
            // with its associated application.
            if (File.Exists(_helpFilePath)) {
                Process.Start(_helpFilePath);
            }
        }

        /// <summary>
        /// F1キー押下時（ヘルプ起動）
        /// </summary>
        public static readonly ICommand CommandHelpF1Key = new RoutedCommand("CommandHelpF1Key", typeof(EasySettingRegisterDialog));
        /// <summary>
        /// F1 reuses the button handler, which ignores its arguments.
        /// </summary>
        private void OnHelpF1Key(object source, ExecutedRoutedEventArgs e) {
            OnClickHelp(null, null);
        }



        private void OnClickOK(object sender, RoutedEventArgs e)
        {
            // 入力した簡易設定名が既に登録されている場合は、メッセージ表示
            if (!ValidateName(_textBoxEasySettingName.Text)) {
                // The dialog stays open with DialogResult unset, so the user can change the name
                // and press OK again.
                MsgBox.Show(
                    this,
                    StrResources.StrNameErrorMessege,
                    this.Title,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                return;
            }

            DialogResult = true;
            Close();
        }


        private void OnClickCancel(object sender, RoutedEventArgs e) {
            // The finally block ensures Close still runs if setting DialogResult throws, which WPF
            // does when the window was not shown with ShowDialog.
            try {
                DialogResult = false;
            } finally {
                Close();
            }
        }
    }

    /// <summary>
    /// Icon of an easy setting (EasySetting.IconType): colour, two colours or monochrome
    /// </summary>
    public enum IconTypeDef {
        /// <summary>
        /// The casts in setIcon store these numeric values in IconType, so changing them changes
        /// what callers read.
        /// </summary>
        COLOR = 0,
        MONO_COLOR = 1,
        MONO = 2,
    }
}
