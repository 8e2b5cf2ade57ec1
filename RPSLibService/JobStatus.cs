/*
 * Data contract for one job-status message in JSON. DataContractJsonSerializer maps each
 * [DataMember] property to a JSON key of the same name, so this one is "event"; the @ is needed
 * only because event is a C# keyword. PrintDataAnalyzer parses this shape from strings and files
 * and writes it to .Dat files.
 */
using System.Runtime.Serialization;
using Ralvirix.Pslib.Util;
namespace Ralvirix.ClientPortal.RPSLibService
{
    [DataContract]
    public class JobStatus
    {
        [DataMember]
        public int version { get; set; }    //metrotypeversion

        [DataMember]
        public int processid { get; set; }  //プロセスID

        [DataMember]
        public int threadid { get; set; }   //スレッドID

        /// <summary>
        /// PrintDataMonitor compares this value case-insensitively with "restartjobinfo", "cancel"
        /// and "enddocpost".
        /// </summary>
        [DataMember]
        public string @event { get; set; }  //イベント(start:ジョブ開始 cancel:ジョブキャンセル)

        [DataMember]
        public JOB_INFO_1 jobinfo1 { get; set; }  //ジョブ情報

        [DataMember]
        public string process { get; set; }  //ジョブ処理(途中印刷の場合は続きの数のみ)

        [DataMember]
        public string documentpath { get; set; }  //生成されているDocumentフルパス(OpenDocumentパス)

        [DataMember]
        public int pageindex { get; set; }  //現在処理しているページインデックス

        [DataMember]
        public string pagepath { get; set; }  //現在処理しているページパス

        [DataMember]
        public string jobptpath { get; set; }  //現在処理しているジョブImportReceiverパス

        [DataMember]
        public string pageptpath { get; set; }      //現在処理しているページImportReceiverパス

    }
}
