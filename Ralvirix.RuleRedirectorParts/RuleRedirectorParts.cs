/*
 * Execute picks the next rule by comparing the Result value, read as a string, against each
 * configured RedirectInfo in list order. It sets NextId from the first entry that matches. Prepare
 * and Initialize both call _Initialize, which reads the XML option file at OptionFilePath into
 * Option, so one of them must run before Execute.
 */
using Ralvirix.ClientPortal.Workflow;
using Ralvirix.Pslib.Util;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Ralvirix.ClientPortal.RuleRedirectorParts
{
    /// <summary>
    /// 結果に応じて次のルールを直接指定するルールリダイレクタ
    /// </summary>
    public class RuleRedirectorParts : ActionPart
    {
        /// <summary>
        /// 初期化(ルール編集時)
        /// </summary>
        /// <returns></returns>
        public override bool Prepare()
        {
            return _Initialize();
        }

        /// <summary>
        /// 初期化(予約ルール実行時）
        /// </summary>
        /// <returns></returns>
        public override bool Initialize()
        {
            return _Initialize();
        }

        public override void Close()
        {

        }


        public override void Execute()
        {
            Logger.Debug("--Start--");
            List<RedirectInfo> infos = Option.RedirectInfoCollection;
            // A direct cast, so Result must already hold a string; numeric results have to arrive
            // as text.
            string result = (string)Result;
            foreach (RedirectInfo info in infos)
            {
                // Ordinal, case-sensitive match; the first hit wins, so with entries ("1",5) and
                // ("1",7) a result of "1" redirects to 5.
                if (result.Equals(info.Result))
                {

                    NextId = info.Next;
                    Logger.Debug(string.Format("Redirect to RuleID:{0}.", info.Next));
                    Logger.Debug("--end--");
                    return;

                }
            }
            // No entry matched, so NextId keeps whatever value it already had.
            Logger.Debug("Not redirect.");

            Logger.Debug("--End--");
        }

        /// <summary>
        /// オプション情報
        /// </summary>
        private RuleRedirectorOption Option { get; set; }

        /// <summary>
        /// オプション情報をデシリアライズします。
        /// </summary>
        private void DeselializeOption()
        {
            Logger.Debug("--start--");
            //シリアライザを指定してデシリアライズ
            XmlSerializer serializer = new XmlSerializer(typeof(RuleRedirectorOption));

            //オプションファイルを読み込んで逆シリアル化する
            using (FileStream fs = new FileStream(OptionFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                this.Option = (RuleRedirectorOption)serializer.Deserialize(fs);
            }
            Logger.Debug("--end--");
            return;
        }


        /// <summary>
        /// 初期化処理を行います。
        /// </summary>
        /// <returns></returns>
        private bool _Initialize()
        {
            Logger.Debug("--start--");
            bool ret = true;
            // An empty path skips deserialization entirely, leaving Option as it was.
            if (string.IsNullOrEmpty(OptionFilePath))
            {
                Logger.Error("The path of option file is null or empty.");
                ret = false;
            }
            else
            {
                DeselializeOption();
                // Only a null list fails here; an empty list passes, and Execute then never
                // redirects.
                if (null == Option.RedirectInfoCollection)
                {
                    Logger.Error("The definition of redirect is not exist.");
                    ret = false;
                }
            }
          
            Logger.Debug("--end--");
            return ret;
        }
    }
}
