/*
 * Defines the input side of the workflow: the input-part contract, the input kinds, the job status
 * steps, and the delegate and event signatures that pass jobs and pages along. Start hands an
 * input part four callbacks: one for a new job, one for each added page file, one for job end and
 * one for job cancel. Each callback takes the unique job id first, so calls for the same job can
 * be matched up.
 */
using System.Collections.Generic;
using Ralvirix.Pslib.PrintUtil;

namespace Ralvirix.ClientPortal.Workflow
{
    //入力インターフェース
    public interface IInputPart
    {
        void Start(AddJobDelegate addJobDelegate, AddPageFileDelegate addPageFileDelegate, EndJobDelegate endJobDelegate, CancelJobDelegate cancelJobDelegate);
        bool Close(bool force);
        void OnFlowEnd(string uid, JobInfo jobInfo);
        string Option { get; set; }
    }
    //入力の種類
    public enum InputType
    {
        DrvInput,   //ドライバ入力
        HotFolder   //ホットフォルダ
    }
    //入力ファイルの種類
    internal enum InputFileType
    {
        UNKNOWN,
        XPSDrv
    }
    //ページ追加時イベント
    public delegate void PageAddedEventHandler(int pageNumber);
    //ジョブ追加時イベント
    public delegate void JobAddedEventHandler(JobInfo jobInfo);
    //ジョブ終了時イベント
    public delegate void JobEndEventHandler();
    //ジョブキャンセル時イベント
    public delegate void JobCancelEventHandler();
    //共通定義
    //同じアプリでの定義をみると入力パーツの出力先をクライアントツールにしているようなのでここに定義する。
    public delegate void AddJobDelegate(string uniqueJobId, string inputFullFileName, string documentName, Dictionary<string, object> extentionInfoCollection = null);
    /// <summary>
    /// The extra-info dictionary defaults to null, so a caller can leave it out and a receiver must
    /// handle null.
    /// </summary>
    public delegate void AddPageFileDelegate(string uniqueJobId, string pageFile, Dictionary<string, object> extentionInfoCollection = null);
    public delegate void EndJobDelegate(string uniqueJobId, Dictionary<string, object> extentionInfoCollection = null);
    public delegate void CancelJobDelegate(string uniqueJobId, Dictionary<string, object> extentionInfoCollection = null);

    //ジョブステータスパラメータ
    public enum JobStatusParameter
    {
        startdocpost,
        startpage,
        endpage,
        enddocpost,
        unknown,
    }
}
