/*
 * Base for input parts: subclasses implement Start, which receives the four FlowManager callbacks
 * for reporting jobs, and Close. The default end-of-flow handling deletes the job's input file,
 * logging instead of throwing when that fails.
 */
using Ralvirix.Pslib.Util;
using System;
using System.IO;

namespace Ralvirix.ClientPortal.Workflow
{
    /// <summary>
    /// 入力パーツの抽象クラス
    /// </summary>
    public abstract class InputPart : IInputPart
    {
        public abstract void Start(AddJobDelegate addJobDelegate, AddPageFileDelegate addPageFileDelegate, EndJobDelegate endJobDelegate, CancelJobDelegate cancelJobDelegate);

        /// <summary>
        /// FlowManager passes true on shutdown and false when asking to restart, where a false
        /// result keeps the input part running.
        /// </summary>
        public abstract bool Close(bool force);

        public virtual void OnFlowEnd(string uid, JobInfo jobInfo)
        {
            DeleteFile(jobInfo.InputFileName);
        }

        /// <summary>
        /// 入力パーツコンストラクタ
        /// </summary>
        protected InputPart()
        {
        }

        public string Option { get; set; }

        /// <summary>
        /// ファイル削除
        /// </summary>
        /// <param name="inputFile">受信ファイルフルパス</param>
        private void DeleteFile(string inputFile)
        {
            try
            {
                // File.Delete does not throw for a missing file; other failures, such as a locked
                // file, are logged at Info and swallowed so the flow end goes on.
                File.Delete(inputFile);

            }
            catch (Exception ex)
            {
                Logger.Info("Deleting file failed. " + ex.Message);
            }
        }

    }
}
