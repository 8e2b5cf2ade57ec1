/*
 * Loads the rule definition for part creators: the path comes from the RuleFileName app setting,
 * and the file is deserialized from XML into Rules. Subclasses call GetRules and GetRuleFilePath.
 * A missing file and a parse failure each become a RuleFileException with its own code, while an
 * unset path returns null.
 */
using Ralvirix.ClientPortal.RuleDefinitions;
using Ralvirix.Pslib.Util;
using Ralvirix.Workflow.Properties;
using System;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;

namespace Ralvirix.ClientPortal.Workflow.PartsCreator
{
    /// <summary>
    /// パーツ定義ファイルを読み込み、パーツを生成する
    /// </summary>
    abstract class PartsCreator
    {
        protected static readonly string PARTS_ASSEMBLY_NAME_FORMAT = "Ralvirix.{0}Parts.dll"; //例：Ralvirix.InputParts.dll

        /// <summary>
        /// When true, error messages name the rule file and carry the parser's message, and debug
        /// logging is skipped.
        /// </summary>
        protected bool _bCheckRuleTool = false;

        protected Rules GetRules()
        {
            string ruleFile = GetRuleFileName();
            // A missing or empty RuleFileName setting returns null instead of throwing, unlike a
            // path to a file that does not exist.
            if (string.IsNullOrEmpty(ruleFile))
            {
                Logger.Debug("Cannot get rule file name.");
                return null;
            }
            Rules rules = DeselializeRuleFile(ruleFile);
            return rules;
        }

        protected static string GetRuleFileName()
        {
            string ruleFile = ConfigurationManager.AppSettings["RuleFileName"];
            return ruleFile;
        }

        private Rules DeselializeRuleFile(string ruleFile)
        {
            if (!File.Exists(ruleFile))
            {
                if (!_bCheckRuleTool)
                {
                    Logger.Debug(ruleFile);
                }
                string message = string.Format(Resources.String_ChkRule_Nothing, Path.GetFileName(ruleFile));
                // The message is built from the file name only, without the directory.
                throw new RuleFileException(message, RuleFileExceptionCode.FileNotFound);
            }

            //ファイルを開く
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(Rules));
            Rules rules = null;
            try
            {
                // Opened read-only with FileShare.Read so other readers can open the file at the
                // same time; the using closes it even when parsing fails.
                using (FileStream fs = new FileStream(ruleFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    rules = (Rules)xmlSerializer.Deserialize(fs);
                }
            }
            catch (Exception ex)
            {
                if (!_bCheckRuleTool)
                {
                    Logger.Debug("RuleFileException occurred. " + ex.Message);
                }
                // Outside the check tool the user gets a fixed resource message instead of the
                // parser's text.
                string message = _bCheckRuleTool ? string.Format("[{0}]{1}", Path.GetFileName(ruleFile), ex.Message) : Resources.String_RuleFileError;
                throw new RuleFileException(message, RuleFileExceptionCode.InvaliedRuleFile);
            }
            return rules;
        }

        /// <summary>
        /// ルールファイルの格納されているフォルダパスを取得
        /// </summary>
        /// <returns>ルールファイルのフォルダ</returns>
        protected string GetRuleFilePath()
        {
            string ruleFileName = GetRuleFileName();
            // A bare file name without directory yields an empty string here.
            return Path.GetDirectoryName(ruleFileName);
        }
    }
}
