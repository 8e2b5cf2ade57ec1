using System;

namespace Ralvirix.ClientPortal.PrintParts
{
    /// <summary>
    /// 拡張情報を設定するキー定数クラスです
    /// </summary>
    static class ExtentionInfoConsts
    {
        /// <summary>
        /// 開始日時
        /// </summary>
        internal static readonly String START_TIME = "StartTime";

        /// <summary>
        /// 終了日時
        /// </summary>
        internal static readonly String END_TIME = "EndTime";

        /// <summary>
        /// PSLibLog出力キー
        /// </summary>
        internal static readonly String PSLIB_FULL_LOG_FILE_NAME = "PSLibFullLogFileName";

        /// <summary>
        /// PSLib.ptファイルパスキー
        /// </summary>
        internal static readonly String PSLIB_FULL_PT_FILE_NAME = "PSLibFullPtFileName";

        /// <summary>
        /// 出力キー名
        /// </summary>
        internal static readonly String OUTPUT = "Output";

        /// <summary>
        /// メーカー独自印刷Ticketキー名
        /// </summary>
        internal static readonly String RALVIRIX_PRINT_TICKET = "RalvirixPrintTicket";

        /// <summary>
        /// 公開製印刷Ticketキー名
        /// </summary>
        internal static readonly String PUBLIC_PRINT_TICKET = "PublicPrintTicket";

        /// <summary>
        /// 文書名キー
        /// </summary>
        internal static readonly String JOB_INFO_1 = "JobInfo1";

        /// <summary>
        /// RollUp.xpsキー
        /// </summary>
        internal static readonly String ROLL_UP_DOCUMENT = "RollUpDocument";

        /// <summary>
        /// BindJobinfoキー
        /// </summary>
        internal static readonly String BIND_JOB_INFO = "BindJobInfo";
    }
}
