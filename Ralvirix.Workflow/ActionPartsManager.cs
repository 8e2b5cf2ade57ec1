/*
 * Declares the action kinds, the scope an action covers, and the contract each action part meets.
 * A part is disposable, reports success from Prepare and Initialize, runs through Execute and
 * Close, and gets job, page, end and cancel notifications. Id, NextId and IsEnd let parts be
 * linked by id.
 */
using System;
using System.Collections.Generic;
using Ralvirix.ClientPortal.RuleDefinitions;

namespace Ralvirix.ClientPortal.Workflow
{
    //アクションの種類
    public enum ActionType
    {
        Overlay,    //オーバーレイ
        Preview,    //画面表示
        ChangePrintSetting, //出力設定変更
        Print, //印刷
        RuleRedirector, //アプリリダイレクト //リダイレクタ対応 ルールリダイレクタに変更
        LoggingForSLNXAccounting //会計ログ出力
    }
    //アクション実行対象範囲
    public enum ActionScope
    {
        All,    //ジョブ全体
        Page,   //指定ページ
        HitPage //ヒット個所
    }
    //アクションインターフェース
    public interface IActionPart : IDisposable
    {
        bool Prepare();    //要素クラス生成およびジョブ情報から初期化
        bool Initialize(); //要素実行前の初期化処理
        void Execute();    //要素実行
        void Close();       //要素実行終了処理

        ActionScope Scope { get; set; }
        /// <summary>
        /// Entries are nullable ints, so the list may hold null next to real page numbers.
        /// </summary>
        List<int?> Pages { get; set; }

        object Result { get; set; }
        string OptionFilePath { get; set; }
        JobInfo JobInfo { get; set; }
        void OnAddedJob(JobInfo jobInfo);
        void OnAddedPage(int pageNumber);
        void OnEndJob();
        void OnCancelJob();

        //追加情報 NXGでは必要ないが、リダイレクタ拡張を見据え
        int Id {get;set;}
        int NextId {get;set;}
        bool IsEnd {get;set;}
    }
}
