/*
 * Defines how a rule condition is described and checked. It covers the relation joining
 * conditions, the condition kinds, the comparison operators and the scope. It also covers the
 * print-setting details a condition can test and the error codes a condition part can raise. Like
 * an action part, a condition part is disposable and gets job, page, end and cancel notifications.
 * Judge returns the boolean outcome, and IsReturnImmediately is a settable flag on each part.
 */
using System;
using System.Collections.Generic;
using Ralvirix.ClientPortal.RuleDefinitions;

namespace Ralvirix.ClientPortal.Workflow
{
    //条件リスト(OR、AND)
    public enum ConditonRelation
    {
        AND,
        OR
    }
    //条件タイプ
    public enum ConditionType
    {
        None, //なし
        Keyword, //文字検索(ページ単位)
        JobName, //ジョブ名(ジョブ単位)
        PrintSetting, //出力設定(ジョブ単位)
        SLNXAccounting, //会計(ジョブ単位)
        PageCount,//ページ枚数(ジョブ単位)
        Time, //時刻(ジョブ単位)
        UserName //ユーザー名(ジョブ単位)
    }
    //比較演算子
    public enum ConditionOperator
    {
        EqualTo,
        NotEqualTo,
        GreaterThanOrEqualTo,
        LessThanOrEqualTo,
        GreaterThan,
        LessThan,
        Include,
        NotInclude
    }
    //条件判定対象範囲
    public enum ConditionScope
    {
        All,    //ジョブ全体
        Page    //ページ単位
    }
    //例外のコード
    public enum ConditionPartExceptionCode
    { 
        CannotAccessDocumentFile,      //文書ファイルへのアクセスができない
        InsufficientPageFiles,      //ページファイルが不十分
        InsufficientJobInfo       //ジョブ情報が不足している
    }
    //条件パラメータ
    public enum ConditionDetail
    { 
        PagesPerSheet,  //面づけ
        Duplexing,  //片面/両面
        OutputColor,    //カラー
        CopyCount   //部数
    }
    //インターフェース
    public interface IConditionPart : IDisposable
    {
        void Prepare();
        void Initialize();
        bool Judge();
        void Close();
        string Value { get; set; }
        string TypeDetail { get; set; }
        ConditionOperator Operator { get; set; }
        ConditionScope Scope { get; set; }
        List<int?> Pages { get; set; }
        /// <summary>
        /// A separate list from Pages, so the pages in scope and the pages that matched can differ.
        /// </summary>
        List<int?> HitPages { get; set; }

        //リダイレクタ対応
        //条件処理を即座に返答させるためのフラグ
        bool IsReturnImmediately { get; set; }

        object Result { get; set; }
        string OptionFilePath { get; set; }
        JobInfo JobInfo { get; set; }
        void OnAddedJob(JobInfo jobInfo);
        void OnAddedPage(int pageNumber);
        void OnEndJob();
        void OnCancelJob();
    }
}
