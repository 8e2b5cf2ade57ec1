/*
 * Runs one print job through a preview or easy-print dialog chosen by an XML option file. Prepare
 * and Initialize both call CheckParams, which loads the options, validates the dialog and
 * background names and drops configured printers not installed on the PC. Execute refuses to run
 * unless the last check passed; it then waits for a job and initializes the dialog. Page and
 * end-of-job callbacks that arrive before that are buffered in _pageNumberList and _endJob under
 * _initLock, and Execute replays them once the dialog is initialized. _manualEventInitialized
 * holds those callbacks back while initialization runs, and JobEventHandler carries every notice
 * to the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.IO;
using System.Drawing.Printing;
using Ralvirix.ClientPortal.Workflow;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;
using Ralvirix.Pslib.Util;
using Ralvirix.PrintDialogParts.Strings;
using Ralvirix.Pslib.Util.WebClient;

namespace Ralvirix.ClientPortal.PrintDialogParts
{
    /// <summary>
    /// PrintDialogPartsクラスのための実装クラスです。
    /// </summary>
    public class PrintDialogParts : ActionPart
    {
        // ECOU送信用メッセージ※定数化
        private static readonly string ECO_MESSAGE_FORMAT = "{0};{1};{2}";
        /// <summary>
        /// ECO_MESSAGE_ON and ECO_MESSAGE_OFF fill the three slots of ECO_MESSAGE_FORMAT; with
        /// color and N-up on and duplex off, Execute sends "1;0;1".
        /// </summary>
        private static readonly string ECO_MESSAGE_ON = "1";
        private static readonly string ECO_MESSAGE_OFF = "0";

        // private field

        /// <summary>
        /// 引数が正しいかどうか
        /// </summary>
        private bool _isValidParams = false;
        /// <summary>
        /// ジョブ終了
        /// </summary>
        private bool _endJob = false;
        /// <summary>
        /// 初期化済みor開始タイムアウト状態
        /// 
        /// _jobEndEventとの組み合わせでジョブの終了状態を判定するために使用する。
        /// 概要：Execute()内のShowDialog()で、初期化されていない状態かどうか判定する
        /// </summary>
        private volatile bool _initialized = false;

        // property
        /// <summary>
        /// OptionFilePathから取得したオプション情報
        /// </summary>
        private PrintDialogOption Option
        {
            get;
            set;
        }

        /// <summary>
        /// パネルで選択可能なプリントダイアログ名
        /// </summary>
        readonly string[] _printDialogNames = new string[] { "PreviewDialog", "EasyPrintDialog" };
        /// <summary>
        /// パネルで選択可能な背景画像名
        /// </summary>
        readonly string[] _backgroundImages = new string[] { "simple", "pop", "green" };
        /// <summary>
        /// Execute()実行時にAddedPage()を受けて、初期化前に受けたPageNumberを一時的に保持しておくリスト。
        /// 初期化後にPrintDialogに受けたPageNumberを通知する。
        /// </summary>
        private List<int> _pageNumberList = new List<int>();

        /// <summary>
        /// _pageNumberList/_endJob/_initializedの排他用オブジェクト
        /// </summary>
        private readonly object _initLock = new object();


        /// <summary>
        /// PrintDialogインスタンスからの各通知を受け取るイベントハンドラクラス
        /// </summary>
        private JobEventHandler _jobEventHandler = new JobEventHandler();

        /// <summary>
        /// OnAddedPage/OnEndJob/OnCancelJobでの初期化完了チェックで使用するManualResetEvent
        /// 
        /// OnAddedPage:ページが追加された。_jobEventHandlerへページの追加した事を通知。
        /// OnEndJob   :ジョブが終了した。出力デバイスへジョブを送信。
        ///             
        /// 上記は_initializedで初期化完了をまって実施しているが、初期化とOnAddedPage/OnEndJobの処理が
        /// 同時に動く事(その時にマルチスレッド動作になる事)を防止するためのイベント。
        /// ネイティブ処理と.Netのマルチスレッド動作の違いに因る排他制御。
        /// </summary>
        private ManualResetEvent _manualEventInitialized = new ManualResetEvent(true);

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public PrintDialogParts()
            : base()
        {
            // The event is created signalled and set again here, so callbacks arriving before
            // Execute reaches its Reset pass straight through and, seeing _initialized still
            // false, buffer their data.
            _manualEventInitialized.Set();

            //新規ジョブが始まるので、AddJob/AddPage/EndJobイベント待ちをリセットしておく
            _autoEventAddJob.Reset();
            // These three auto-reset events are not declared in this class; resetting them here
            // means Execute's WaitOne calls block until the matching callback signals them for
            // this job.
            _autoEventAddPage.Reset();
            _autoEventEndJob.Reset();


        }

        /// <summary>
        /// プリント準備。実装は任意です。
        /// </summary>
        /// <returns>成功時はtrue、失敗時はfalseを返します。</returns>
        public override bool Prepare()
        {
            Logger.Debug("!!!Prepare()-IN!!!");

            // CheckParams(false) validates the options and filters the printers but never shows a
            // message box; on failure Prepare stops before any dialog is created.
            if (!CheckParams(false))
            {
                return false;
            }

            //デフォルトプリンタ名
            string defaultPrinterName = (Option.PrinterList.Count != 0) ? Option.PrinterList[0].Name : null;

            //プリンタ機能の判定
            Logger.Debug("WholePrintCapabilities");
            // The printer name above is read after CheckParams removed uninstalled printers, so it
            // is the first configured printer that exists, or null when none remain, in which case
            // no capabilities object is built.
            WholePrintCapabilities wpc = null;
            bool isRalvirixFeaturePTPC;
            bool isError;
            try
            {
                wpc = (defaultPrinterName != null) ? new WholePrintCapabilities(defaultPrinterName) : null;
                isRalvirixFeaturePTPC = WholePrintCapabilities.IsSupportRalvirixFeaturePTPC(defaultPrinterName);
                isError = false;
            }
            catch (Exception ex)
            {
                // Any failure in the capability query is logged and handed to the dialog as
                // isError instead of ending Prepare.
                isRalvirixFeaturePTPC = false;
                isError = true;
                Logger.Error(ex.Message);
            }
            Logger.Debug("WholePrintCapabilities return");

            //プリンタ機能のチェック後にPrintDislogのインスタンスを生成
            PrintDialogBase printDialog = (Option.ShowPrintDialog == "PreviewDialog")
                ? (PrintDialogBase)new PreviewDialog(isRalvirixFeaturePTPC, wpc, isError)
                : (PrintDialogBase)new EasyPrintDialog(isRalvirixFeaturePTPC, wpc, isError);

            // The dialog is shown and closed at once; Prepare keeps no reference to it, and
            // Execute builds a fresh instance.
            if (printDialog != null)
            {
                Logger.Debug("Show");
                printDialog.Show();
                printDialog.Close();
            }

            Logger.Debug("!!!Prepare()-OUT!!!");

            return true;
        }

        /// <summary>
        /// 初期化処理。実装は任意です。
        /// </summary>
        /// <returns>成功時はtrue、失敗時はfalseを返します。</returns>
        public override bool Initialize()
        {
            Logger.Debug("!!!Initialize()-IN!!!");

            // Passing true, unlike Prepare, lets CheckParams show a message box when no configured
            // printer is installed or when the first one was removed.
            bool isValid = CheckParams(true);

            Logger.Debug("!!!Initialize()-OUT : isValid=" + isValid + "!!!");
            return isValid;
        }

        /// <summary>
        /// オプションファイルを読込み、各パラーメータののチェックを行う。
        /// <para>オプション情報が含まれていない場合は、</para>
        /// <para>デフォルト値をセット</para>
        /// </summary>
        /// <param name="isInitialize"></param>
        /// <returns></returns>
        bool CheckParams(bool isInitialize)
        {
            // Cleared first so every early return leaves the part marked invalid, which makes
            // Execute end the job without showing a dialog. An exception from reading or
            // deserializing the file is not caught here and leaves the method.
            _isValidParams = false;

            // オプションファイルのパスが存在するかチェック
            if (string.IsNullOrEmpty(OptionFilePath))
            {
                Logger.Error("The path of option file is null or empty.");
                return _isValidParams;
            }

            // オプションファイル(XML)を読込む
            DeselializeOption();

            // PrintDialogが正常な値か確認
            if (!_printDialogNames.Contains(Option.ShowPrintDialog))
            {
                // A missing ShowPrintDialog element deserializes to null, which is not in
                // _printDialogNames, so it is rejected here as well; the same holds for
                // BackgroundImage below.
                Logger.Error($"The PrintDialog[{Option.ShowPrintDialog}]is NG.");
                return _isValidParams;
            }

            Logger.Debug($"PrintDialog={Option.ShowPrintDialog}");

            // 背景の図正常な値か確認
            if (!_backgroundImages.Contains(Option.BackgroundImage))
            {
                Logger.Error($"The BackgroundImage[{Option.BackgroundImage}]is NG.");
                return _isValidParams;
            }
            Logger.Debug($"BackgroundImage={Option.BackgroundImage}");

            //プリンタリストのデフォルトプリンタをプリンタパネルのデフォルトプリンタ
            //プリンタの存在チェック
            if (Option.PrinterList.Count == 0)
            {
                // An empty list is only logged here; it fails the check later, and only when
                // isInitialize is true.
                Logger.Error("Printer is not defined.");
            }

            //セキュリティ処理
            //PC上にインストールされてるプリンタリストをセットする
            string defaultPrinterName = (Option.PrinterList.Count != 0) ? Option.PrinterList[0].Name : null;

            // Iterating from the end keeps unvisited indices valid while entries are removed.
            // Example: list A, B, C with only B and C installed; indices 2 and 1 stay, index 0
            // goes, leaving B, C, while defaultPrinterName still holds A.
            for (int i = Option.PrinterList.Count - 1; i >= 0; i--)
            {
                bool exists = false;
                foreach (string printerName in PrinterSettings.InstalledPrinters)
                {
                    // Names must match an installed printer name exactly, using case-sensitive
                    // string equality.
                    if (Option.PrinterList[i].Name == printerName)
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    Option.PrinterList.Remove(Option.PrinterList[i]);
                }
            }

            // The caption names whichever dialog the options select and titles both message boxes
            // below.
            string caption;
            if (isInitialize)
            {
                //Messageボックスのタイトルをプリントダイアログ名からセットする
                caption = (Option.ShowPrintDialog == "PreviewDialog")
                            ? StrResources.StrPrintPreview   //プレビュー
                            : StrResources.StrEasyPrint;     //イージープリント

                // Once the filter has emptied the list, Initialize tells the user the job was
                // cancelled and reports failure.
                if (Option.PrinterList.Count == 0)
                {
                    //プリンタが取得出来なかった
                    Logger.Error("Printer is not found in PC.");

                    MsgBox.Show(null,
                        StrResources.StrMessage_07 ,    //指定されたプリンタが存在しないため、ジョブをキャンセルしました。
                        caption,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);

                    return _isValidParams;
                }

                //PC上のデフォルトプリンタ確認
                if (Option.PrinterList[0].Name != defaultPrinterName)
                {
                    //PC側のデフォルトプリンタ変更通知
                    MsgBox.Show(null,
                        string.Format(StrResources.StrMessage_05, defaultPrinterName, Option.PrinterList[0].Name),
                        caption,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

            // Reaching this point marks the options valid. In the A, B, C example a warning was
            // shown first, because the first entry changed from A to B. With isInitialize false,
            // an empty printer list also passes.
            _isValidParams = true;

            return _isValidParams;
        }

        /// <summary>
        /// 終了処理。実装は任意です。
        /// </summary>
        public override void Close()
        {
            Logger.Debug("!!!Close()-IN!!!");
        }

        /// <summary>
        /// プリント実行。このメソッドの実装は必須です。
        /// </summary>
        public override void Execute()
        {
            Logger.Debug("!!!Execute()-IN!!!");

            // _isValidParams holds the result of the most recent CheckParams call, whether that
            // came from Initialize or from Prepare.
            if (!_isValidParams)
            {
                Logger.Error("CheckParams is false");

                //CheckParamsでのエラー時は何もせず終了する。
                IsEnd = true;
                return;
            }

            // Job Cancel event has been raised, so just return.
            if (_jobCancel)
            {
                // This early check avoids building a dialog for a job that is already cancelled;
                // the flag is checked again after the wait for the job.
                Logger.Debug("Job canceled.(_jobCancel = true)");
                return;
            }

            //プリンタ機能の判定
            Logger.Debug("WholePrintCapabilities");
            WholePrintCapabilities wpc = null;
            bool isRalvirixFeaturePTPC;
            bool isError;
            try
            {
                // Index 0 is the first configured printer still installed. An empty list makes
                // this line throw, and the catch below turns that into isError like any other
                // capability failure.
                wpc = new WholePrintCapabilities(Option.PrinterList[0].Name);
                isRalvirixFeaturePTPC = WholePrintCapabilities.IsSupportRalvirixFeaturePTPC(Option.PrinterList[0].Name);
                isError = false;
            }
            catch (Exception ex)
            {
                isRalvirixFeaturePTPC = false;
                isError = true;
                Logger.Error(ex.Message);
            }
            Logger.Debug("WholePrintCapabilities return");

            //プリンタ機能のチェック後にPrintDislogのインスタンスを生成
            PrintDialogBase printDialog = (Option.ShowPrintDialog == "PreviewDialog")
                                            ? (PrintDialogBase)new PreviewDialog(isRalvirixFeaturePTPC, wpc, isError)
                                            : (PrintDialogBase)new EasyPrintDialog(isRalvirixFeaturePTPC, wpc, isError);

            if (printDialog == null)
            {
                Logger.Error("printDaialog is null");

                //printDialogの生成失敗時は何もせず終了する。
                IsEnd = true;
                return;
            }

            //OnAddJobが呼ばれてジョブが生成されているかどうかチェック
            if (_jobInfo == null)
            {
                //WaitOneはOnAddedJobが呼ばれるまで進まない
                _autoEventAddJob.WaitOne();
                Logger.Debug("autoEventAddJob.WaitOne().....return");
            }

            // From this Reset until the Set below, OnAddedPage, OnEndJob and OnCancelJob block at
            // WaitOne, so they cannot run while the dialog is being initialized.
            _manualEventInitialized.Reset();

            // Job Cancel event has been raised, so just return.
            if (_jobCancel)
            {
                Logger.Debug("Job canceled.(_jobCancel = true)");
                // On cancel the capabilities object is disposed and the gate is reopened before
                // returning, so any blocked callbacks are released.
                if (wpc != null)
                {
                    wpc.Dispose();
                }
                _manualEventInitialized.Set();
                return;
            }

            // Buffered notices are replayed only after this call has handed _jobEventHandler, the
            // options and the job to the dialog.
            printDialog.Initialize(_jobEventHandler, Option, JobInfo);

            // Replaying the list and setting _initialized inside one lock means a callback either
            // buffers before the replay or notifies directly after it, never both and never
            // neither. Example: pages 1 and 2 arrive before the gate closes and are buffered; they
            // are replayed here in order, and page 3, arriving later, is sent straight through.
            lock (_initLock)
            {
                // OnAddedPage待ち時にリストに格納された全ページを通知
                for (int i = 0; i < _pageNumberList.Count; i++)
                {
                    _jobEventHandler.NotifyPageAdded(_pageNumberList[i]);
                }
                _pageNumberList.Clear();

                // OnEndJob待ちにJobを終了
                if (_endJob)
                {
                    // The end notice is replayed after all buffered pages, which keeps the order
                    // in which the callbacks arrived.
                    _jobEventHandler.NotifyJobEnd(_jobInfo);
                }

                // OnCancelJob reads this flag without taking the lock, which is why the field is
                // volatile.
                _initialized = true;
            }

            Logger.Debug("Initialized");

            _manualEventInitialized.Set();

            // Usage logging runs after the gate opens; any exception it throws is logged at info
            // level and the dialog is still shown.
            try
            {
                // 操作ログ送信（つかみ込み画面起動）
                UsageLoggerNotifier.Write(
                    (Option.ShowPrintDialog == "PreviewDialog")
                            ? UsageLoggerFunction.PreviewScreen
                            : UsageLoggerFunction.EasyPrintDialog, null, 0L);
                // 操作ログ送信（つかみ込み画面利用）
                string ecoMessage = string.Format(
                    ECO_MESSAGE_FORMAT,
                    (Option.CheckColor) ? ECO_MESSAGE_ON : ECO_MESSAGE_OFF,      // 強制カラー
                    (Option.CheckDuplex) ? ECO_MESSAGE_ON : ECO_MESSAGE_OFF,     // 両面
                    (Option.CheckNUp) ? ECO_MESSAGE_ON : ECO_MESSAGE_OFF     // 割付
                );
                // This second entry carries the color;duplex;N-up string built above, for example
                // "0;1;0" when only duplex is enabled.
                UsageLoggerNotifier.Write(UsageLoggerFunction.CapturePrintingFromScreen, ecoMessage, 0L);
            }
            catch (Exception ex)
            {
                // つかみ込み拡張アプリケーションの機能では、操作ログ送信に失敗した場合でも処理を継続する必要がある。
                // しかしながら、異常発生時のトレース情報を確認するために情報レベルでログを記録する必要がある。
                Logger.Info(ex.Message);
            }

            // UnloadUIのLoadUIによる再起動時の動作向上を目的に別スレッドで行なっていた処理をUIスレッドに戻す
            // 上記対応により、ShowDialog()がブロンキングするため、それ以降の処理はここより以降に移動する
            Logger.Debug("ShowDialog");
            // This call blocks on the calling thread until the dialog closes; IsEnd becomes true
            // only when the result equals false.
            IsEnd = printDialog.ShowDialog() == false;
            Logger.Debug("ShowDialog IsEnd=" + IsEnd);

            // _jobEnd and _jobCancel are separate from this class's _endJob. Unless one of them is
            // already set, Execute waits for the end-job event before it cleans up.
            if (!_jobEnd && !_jobCancel)
            {
                // WaitOneはOnEndJobが呼ばれるまで進まない
                _autoEventEndJob.WaitOne();
                Logger.Debug("autoEventEndJob.WaitOne().....return");
            }

            if (!IsEnd && !_jobCancel)
            {
                PrintTicket printTicket = (PrintTicket)_jobInfo.ExtentionInfoCollection[printDialog.PrintTicketKey];
            }

            // 終了処理
            printDialog.Dispose();
            //終了時にPrinterの情報をクリアして、メモリ節約。
            Option.PrinterList.Clear();


            // After the dialog is disposed and the printer list cleared, the gate event is closed
            // and a full garbage collection is forced.
            _manualEventInitialized.Close();
            GC.Collect();
            Logger.Debug("!!!Execute()-OUT!!!");
        }


        public override void OnAddedJob(JobInfo jobInfo)
        {
            // Adds no handling of its own beyond the base class.
            base.OnAddedJob(jobInfo);
        }


        /// <summary>
        /// ページ追加イベント
        /// </summary>
        /// <param name="pageNumber">ページ番号</param>
        public override void OnAddedPage(int pageNumber)
        {
            Logger.Debug("!!!OnAddedPage()-IN : pageNumber=" + pageNumber + "!!!");

            try
            {
                // Blocks while Execute is initializing the dialog; at any other time the event is
                // signalled and this returns at once.
                _manualEventInitialized.WaitOne();
                Logger.Debug("OnAddedPage():_manualEventInitialized.WaitOne().....return");


                lock (_initLock)
                {
                    // Checked under _initLock so this decision cannot interleave with Execute's
                    // replay of the list.
                    if (!_initialized)
                    {
                        //まだ初期化されていない場合は、ページNoの通知を抑止して、通知待ちページNo.のリストに保持しておく
                        _pageNumberList.Add(pageNumber);
                    }
                    else
                    {
                        // ページの追加を通知する
                        _jobEventHandler.NotifyPageAdded(pageNumber);
                    }
                }


                base.OnAddedPage(pageNumber);
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception occurred. " + ex.Message + "\r\n" + ex.StackTrace);
                // Exceptions are logged together with their stack trace and then thrown again to
                // the caller.
                throw ex;
            }

            Logger.Debug("!!!OnAddedPage()-OUT : pageNumber=" + pageNumber + "!!!");
        }

        /// <summary>
        /// ジョブ終了イベント
        /// </summary>
        public override void OnEndJob()
        {
            Logger.Debug("!!!OnEndJob()-IN!!!");

            try
            {
                _manualEventInitialized.WaitOne();
                Logger.Debug("OnEndJob():_manualEventInitialized.WaitOne().....return");

                // ジョブが外部から終了された。画面を閉じる

                lock (_initLock)
                {
                    // Before initialization only the flag is recorded. Execute sends the end
                    // notice after replaying the buffered pages, so the dialog never sees the end
                    // before a buffered page.
                    if (!_initialized)
                    {
                        //まだ初期化されていない場合は、UI終了通知の抑止して、
                        //初期化完了後に通知するがページ追加の値をリストに保持しておく

                        //ページ追加イベントは初期化完了まで待たされているから、初期化されていない時にこの処理に来たら、
                        //必ず通知待ちページNo.のリストに情報が保持されている。
                        _endJob = true;
                    }
                    else
                    {
                        // ジョブ終了を通知する
                        _jobEventHandler.NotifyJobEnd(_jobInfo);
                    }
                }


                base.OnEndJob();
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception occurred. " + ex.Message + "\r\n" + ex.StackTrace);
                throw ex;
            }

            Logger.Debug("!!!OnEndJob()-OUT!!!");
        }

        /// <summary>
        /// ジョブキャンセルイベント
        /// </summary>
        public override void OnCancelJob()
        {
            Logger.Debug("!!!OnCancelJob()-IN!!!");

            try
            {
                _manualEventInitialized.WaitOne();
                Logger.Debug("OnCancelJob():_manualEventInitialized.WaitOne().....return");


                // ジョブがキャンセルされた。画面を閉じる
                if (_initialized)
                {
                    // Only an initialized dialog is told. Before that point only base.OnCancelJob
                    // runs, and Execute's own checks of _jobCancel decide whether it goes on.
                    _jobEventHandler.NotifyJobCancel();
                }
                base.OnCancelJob();

            }
            catch (Exception ex)
            {
                Logger.Debug("Exception occurred. " + ex.Message + "\r\n" + ex.StackTrace);
                throw ex;
            }
            Logger.Debug("!!!OnCancelJob()-OUT!!!");
        }

        // Methods

        /// <summary>
        /// オプションファイル(XML)のデシリアライズ
        /// </summary>
        private void DeselializeOption()
        {
            Logger.Debug("!!!DeselializeOption()-IN!!!");

            // The file is opened read-only and shared for reading; malformed XML makes Deserialize
            // throw, and the exception passes out through CheckParams.
            XmlSerializer serializer = new XmlSerializer(typeof(PrintDialogOption));
            FileStream fileStream = new FileStream(OptionFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            Option = (PrintDialogOption)serializer.Deserialize(fileStream);
            fileStream.Close();
        }
    }
}
