using System.Collections.Generic;

namespace Ralvirix.ClientPortal.RuleRedirectorParts
{
    /// <summary>
    /// ルール-直接指定リダイレクタ（条件分岐）オプション
    /// </summary>
    public class RuleRedirectorOption
    {
        /// <summary>
        /// リダイレクト情報(条件一致ルールダイレクト設定)のリスト
        /// </summary>
        public List<RedirectInfo> RedirectInfoCollection { get; set; }

    }
    /// <summary>
    /// リダイレクト情報(条件一致ルールダイレクト設定）
    /// </summary>
    public class RedirectInfo
    {
        /// <summary>
        /// リダイレクト結果 ※文字列の場合も,数値の場合も可
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// 次に実行するルールのRuleIo
        /// </summary>
        public int Next { get; set; }
    }

}
