/*
 * Decides whether a print job meets the economy rules switched on in an XML option file, and
 * records usage logs. Prepare or Initialize must run first so that Option is loaded. Judge then
 * gets the job's PrintTicket through GetPrintTicket, which waits on the job-added and job-ended
 * events when needed. It wraps that ticket in a WholePrintTicket and runs the four static mode
 * checks. EcoCheckResult combines the resulting flags with the option switches into the string
 * stored in Result, and a detailed usage log is sent only when that string is TRUE.
 */
using Ralvirix.Pslib.Data;
using Ralvirix.Pslib.Ptpc.RalvirixFeature;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Printing;
using Ralvirix.Pslib.Util;

namespace Ralvirix.ClientPortal.EcoCheckParts
{
    internal static class ExtentionInfoConsts
    {
        /// <summary>
        /// Key into the job's ExtentionInfoCollection whose value GetPrintTicket casts to a file
        /// path and opens as a PrintTicket.
        /// </summary>
        internal static string INPUT_XPS_JOB_PRINTTICKET = "InputXPSJobPrintTicket";
        internal static string INPUT_XPS_PAGE_PRINTTICKET_LIST = "InputXPSPagePrintTicketList";
    }

    public class EcoCheckParts : Workflow.ConditionPart
    {
        #region "定数"

        /// <summary>
        /// Usage-log message of three semicolon-separated flags in the order color, duplex, N-up.
        /// </summary>
        private static readonly string ECO_MESSAGE_FORMAT = "{0};{1};{2}";
        private static readonly string ECO_MESSAGE_ON     = "1"; 
        private static readonly string ECO_MESSAGE_OFF    = "0";
        /// <summary>
        /// Judge stores one of these two strings in Result as the check outcome.
        /// </summary>
        private static string RESULT_TRUE                 = "TRUE";
        private static string RESULT_FALSE                = "FALSE";

        #endregion

        #region "コンストラクタ"

        public EcoCheckParts()
        {
        }

        #endregion

        #region "パーツメソッド"

        /// <summary>
        /// Prepare and Initialize both reload Option from the option file, so a change to the file
        /// is picked up by either call.
        /// </summary>
        public override void Prepare()
        {
            _Initialize();
        }

        public override void Initialize()
        {
            _Initialize();
        }

        public override void Close()
        {
        }

        /// <summary>
        /// Always returns true; the pass or fail outcome is reported only through Result.
        /// </summary>
        public override bool Judge()
        {
            Logger.Debug("--start--");

            // Sent on every call, before the outcome is known; the detailed EconomyCheck log
            // further down depends on the result.
            SendUsageLog_OnlyEcoCheck();
            bool colorOK = true;
            bool duplexOK = true;
            bool nupOK = true;
            bool bookletOK = true;

            // Each flag starts as true, so when no ticket can be obtained every check passes and
            // Result becomes TRUE.
            System.Printing.PrintTicket printTicket = this.GetPrintTicket();

            if (printTicket != null)
            {
                using (WholePrintTicket wpt = new WholePrintTicket(printTicket.GetXmlStream()))
                {
                    colorOK = EcoCheckParts.IsColorOK(wpt);
                    nupOK = EcoCheckParts.IsNUpOK(wpt);
                    duplexOK = EcoCheckParts.IsDuplexOK(wpt);
                    bookletOK = EcoCheckParts.IsBookletOK(wpt);
                }
            }
            else
            {
                Logger.Debug("Cannot get PrintTicket.");
            }

            // A booklet setting stands in for duplex: a one-sided job with Booklet or MiniBook
            // still passes the duplex check, because bookletOK is used whenever duplexOK is false.
            this.Result = this.EcoCheckResult(colorOK, (duplexOK ? duplexOK : bookletOK), nupOK);

            // The message describes which checks were enabled, not which passed, so a TRUE result
            // with only color enabled sends "1;0;0".
            if (this.Result.ToString() == RESULT_TRUE)
            {
                // エコチェック結果がTRUEの時のみUsagelogを送信
                this.SendUsageLog(Option.CheckColor, Option.CheckDuplex, Option.CheckNUp);
            }
            Logger.Debug("--end--");
            return true;
        }

        #endregion

        #region "privateメソッド"

        /// <summary>
        /// エコチェック結果の判定
        /// </summary>
        /// <param name="colorOK"></param>
        /// <param name="duplexOK"></param>
        /// <param name="nupOK"></param>
        /// <returns></returns>
        private string EcoCheckResult(bool colorOK, bool duplexOK, bool nupOK)
        {
            // A check disabled in Option counts as passed, for example CheckColor false with
            // colorOK false still gives TRUE; every enabled check must pass.
            if ((!this.Option.CheckColor || colorOK) &&
                (!this.Option.CheckDuplex || duplexOK) &&
                (!this.Option.CheckNUp || nupOK))
            {
                return EcoCheckParts.RESULT_TRUE;
            }
            else
            {
                return EcoCheckParts.RESULT_FALSE;
            }
        }
      

        /// <summary>
        /// Usage Log送信メソッド
        /// </summary>
        /// <param name="checkColor">カラーチェック有効フラグ</param>
        /// <param name="checkDuplex">両面チェック有効フラグ</param>
        private void SendUsageLog(bool checkColor, bool checkDuplex, bool checkNup)
        {
            Logger.Debug("--start--");

            // Each switch becomes "1" or "0", so color and N-up on with duplex off give "1;0;1".
            string message = string.Format(EcoCheckParts.ECO_MESSAGE_FORMAT,
                (checkColor ? EcoCheckParts.ECO_MESSAGE_ON : EcoCheckParts.ECO_MESSAGE_OFF),
                (checkDuplex ? EcoCheckParts.ECO_MESSAGE_ON : EcoCheckParts.ECO_MESSAGE_OFF),
                (checkNup ? EcoCheckParts.ECO_MESSAGE_ON : EcoCheckParts.ECO_MESSAGE_OFF));

            this.SendUsageLog_EcoCheck(message);

            Logger.Debug("--end--");
        }

        /// <summary>
        /// PrintTicketを取得する
        /// </summary>
        /// <returns>PrintTicket。取得できない場合はnull</returns>
        private System.Printing.PrintTicket GetPrintTicket()
        {
            System.Printing.PrintTicket printTicket = null;

            // ジョブが追加されるまで待つ。
            if (this._jobInfo == null)
            {
                // Blocks until _autoEventAddJob is signalled, because _jobInfo is needed to read
                // the extension info.
                Logger.Debug("Wait for job addtion...");
                this._autoEventAddJob.WaitOne();
                Logger.Debug("Job is added.");
            }

            // EXTENTIONINFOにキーが存在するか調べ取得する
            try
            {
                // If the key is absent, the KeyNotFoundException below lets control fall through
                // to reading the XPS input file instead.
                string printTicketPath = (string)this._jobInfo.ExtentionInfoCollection[ExtentionInfoConsts.INPUT_XPS_JOB_PRINTTICKET];

                using (FileStream printTicketStream = new FileStream(printTicketPath, FileMode.Open))
                {
                    printTicket = new System.Printing.PrintTicket(printTicketStream);
                    return printTicket;
                }
            }
            catch (KeyNotFoundException)
            {
                // キーが取得できない場合の処理は後続に任せる
            }

            // ジョブの終了まで待つ
            if (!this._jobEnd)
            {
                // Waits for the job to end before the XPS input file is read in the fallback path.
                Logger.Debug("Wait for job end...");
                this._autoEventEndJob.WaitOne();
                Logger.Debug("Job is end.");
            }

            // XPSジョブファイルからPrintTicketを取得する
            try
            {
                printTicket = XpsData.GetPrintTicket(this.JobInfo.InputFileName);
            }
            catch (XpsDataException e)
            {
                // An unreadable XPS file makes the method return null, which Judge treats as
                // passing all checks.
                Logger.Debug(e.Message);
                return null;
            }

            return printTicket;
        }

        /// <summary>
        /// カラーモードの確認
        /// </summary>
        /// <returns>ジョブがカラーモード以外で出力されようとしている場合、False</returns>
        public static bool IsColorOK(WholePrintTicket wpt)
        {
            if (wpt == null)
            {
                return true;
            }

            // Monochrome, Grayscale, Unknown and an unset value all pass; any other color setting
            // fails.
            if (wpt.OutputColor != OutputColor.Monochrome &&
                wpt.OutputColor != OutputColor.Grayscale &&
                wpt.OutputColor != OutputColor.Unknown &&
                wpt.OutputColor != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 両面印刷モードの確認
        /// </summary>
        /// <returns>ジョブが両面指定以外で出力されようとしている場合、False</returns>
        public static bool IsDuplexOK(WholePrintTicket wpt)
        {
            if (wpt == null)
            {
                return true;
            }

            // An unset duplex direction passes, as the job does not ask for any particular
            // sidedness.
            if (wpt.JobDuplexAllDocumentsDirection != null)
            {
                // Only the two long-edge directions pass; any other direction fails.
                if (wpt.JobDuplexAllDocumentsDirection == JobDuplexAllDocumentsDirection.LongEdgeLeftOrTop ||
                    wpt.JobDuplexAllDocumentsDirection == JobDuplexAllDocumentsDirection.LongEdgeRightOrTop)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 製本印刷モードの確認
        /// </summary>
        /// <returns>ジョブが製本指定以外で出力されようとしている場合、False</returns>
        public static bool IsBookletOK(WholePrintTicket wpt)
        {
            // A missing booklet section passes here, but Judge reads this result only when the
            // duplex check has failed.
            if (wpt == null || wpt.JobBooklet == null)
            {
                return true;
            }

            if (wpt.JobBooklet.Booklet != null)
            {
                // Booklet and MiniBook both count as saving paper; any other booklet value fails.
                if (wpt.JobBooklet.Booklet == JobBooklet.Booklet || wpt.JobBooklet.Booklet == JobBooklet.MiniBook)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Nup印刷モードの確認
        /// </summary>
        /// <returns>ジョブが1in1以外で出力されようとしている場合、False</returns>
        public static bool IsNUpOK(WholePrintTicket wpt)
        {
            if (wpt == null)
            {
                return true;
            }

            var nup = wpt.JobNUpAllDocumentsContiguously;

            if (nup.PagesPerSheet != null)
            {
                // Only one page per sheet passes, so 2 or 4 pages per sheet fail and an unset
                // value passes.
                if (nup.PagesPerSheet == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Loaded by DeselializeOption; Judge and EcoCheckResult read it without a null check, so
        /// it must be set before Judge runs.
        /// </summary>
        private EcoCheckOption Option { get; set; }

        private void DeselializeOption()
        {
            var serializer = new XmlSerializer(typeof(EcoCheckOption));
            // The file is opened read-only with FileShare.Read, so other readers of the same
            // option file are not blocked.
            using (var stream = new FileStream(this.OptionFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                this.Option = (EcoCheckOption)serializer.Deserialize(stream);
            }
        }

        private void _Initialize()
        {
            DeselializeOption();
        }

        private void SendUsageLog_OnlyEcoCheck()
        {
            try
            {
                // Any exception from the notifier is caught and discarded, so a usage-log failure
                // never stops the check.
                Ralvirix.Pslib.Util.WebClient.UsageLoggerNotifier.Write(Ralvirix.Pslib.Util.WebClient.UsageLoggerFunction.OnlyEconomyCheck, null, 0L);
            }
            catch (System.Exception)
            {
            }
        }

        private void SendUsageLog_EcoCheck(string message)
        {
            try
            {
                // As with the OnlyEconomyCheck log, failures are swallowed and Result stays
                // unchanged.
                Ralvirix.Pslib.Util.WebClient.UsageLoggerNotifier.Write(Ralvirix.Pslib.Util.WebClient.UsageLoggerFunction.EconomyCheck, message, 0L);
            }
            catch (System.Exception)
            {
            }
        }
        #endregion
    }
}
