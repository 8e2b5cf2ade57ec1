/*
 * Checks a loaded rule definition set before it is used. It verifies that the Input, each Rule and
 * their Condition and Action elements are complete, that each named part assembly exists under the
 * plugin directory, and that each named option file exists and deserializes. CheckRulesObject
 * drives the run: it loads the rules through the base class, runs the tag checks in a fixed order,
 * then walks the rule graph from the start rule through next IDs and redirect option IDs to find
 * loops and to record every path to an end rule. Findings build up as formatted strings in four
 * error lists that all checks share, and a flag cleared by structural failures turns the graph
 * walk off. Outside rule-tool mode any finding is logged and becomes a RuleFileException; in
 * rule-tool mode the rules are returned and callers read the lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Ralvirix.ClientPortal.RuleDefinitions;
using Ralvirix.Pslib.Util;
using Ralvirix.Workflow.Properties;
using Action = Ralvirix.ClientPortal.RuleDefinitions.Action;

namespace Ralvirix.ClientPortal.Workflow.PartsCreator
{
    /// <summary>
    /// Keeps per-run state in fields. Nothing in this class clears the error lists or sets the
    /// loop-check flag back to true, so entries and the flag carry over if CheckRulesObject is
    /// called again on the same instance.
    /// </summary>
    class PartsChecker : PartsCreator
    {
        // Plugin実行時のルートディレクトリフルパス
        private string _basePluginPath;
        // チェック中のルールファイル名
        private string _ruleFileName;
        /// <summary>
        /// Directory of the rule file. Option file names given without any directory part are
        /// resolved against it.
        /// </summary>
        private string _ruleDirectory;

        /// <summary>
        /// ruleオブジェクト
        /// </summary>
        private Rules _rules;
        /// <summary>
        /// 無限ループエラーチェック可否
        /// </summary>
        private bool _checkInfiniteLoop = true;
        /// <summary>
        /// ルールエラーリスト
        /// </summary>
        private List<string> _ruleError = new List<string>();
        /// <summary>
        /// ルールエラーリストを返す
        /// </summary>
        public List<string> RuleError { get { return _ruleError; } }

        /// <summary>
        /// オプションエラーリスト
        /// </summary>
        private List<string> _optionError = new List<string>();
        /// <summary>
        /// オプションエラーリスト
        /// </summary>
        public List<string> OptionError { get { return _optionError; } }

        /// <summary>
        /// ループルールエラーリスト
        /// </summary>
        private List<string> _loopRuleError = new List<string>();
        /// <summary>
        /// ループルールエラーリスト
        /// </summary>
        public List<string> LoopRuleError { get { return _loopRuleError; } }
        /// <summary>
        /// ループオプションエラーリスト
        /// </summary>
        private List<string> _loopOptionError = new List<string>();
        /// <summary>
        /// ループオプションエラーリスト
        /// </summary>
        public List<string> LoopOptionError { get { return _loopOptionError; } }

        /// <summary>
        /// ゴールへの到達パスをリストで入れておく
        /// </summary>
        private List<string> _pathResult = new List<string>();
        /// <summary>
        /// ゴールへの到達パスをリストで入れておくを返す
        /// </summary>
        public List<string> PathResult { get { return _pathResult; } }

        /// <summary>
        /// ファイルチェック用変数
        /// </summary>
        private List<string> _notFoundFile = new List<string>();

        /// <summary>
        /// Ruleルールの妥当性チェックを行う()
        /// </summary>
        public Rules CheckRulesObject(string basePluginPath, bool bCheckRuleTool)
        {
            // Plugin実行時のルートディレクトリ、チェック中のルールファイル名を取得
            _basePluginPath = basePluginPath;
            // ルールチェックツール実行フラグを取得
            _bCheckRuleTool = bCheckRuleTool;
            // Only the file name is kept. It becomes the bracketed prefix of most error messages,
            // as in "[rules.xml][Rule id=3]...".
            _ruleFileName = Path.GetFileName(PartsCreator.GetRuleFileName());
            // ルールファイルのあるパスをファイル名抜きで切り分けて取得
            _ruleDirectory = this.GetRuleFilePath();

            // Ruleオブジェクトの作成を行う
            _rules = this.GetRules();

            // Input is checked even when the rule set is empty, so its errors are reported in
            // either case.
            CheckInputTag();

            // With no rules there is nothing to link, so the graph walk is switched off.
            // CheckInfiniteLoop then only records that it could not run.
            if (_rules.RuleSet.Count == 0)
            {
                // Reported under the name RuleSet with only the file prefix, since there is no
                // rule ID to show.
                string error5 = String.Format(Resources.String_ChkRule_ValueNothing, "RuleSet");
                error5 = String.Format("[{0}]{1}", _ruleFileName, error5);
                _ruleError.Add(error5);
                _checkInfiniteLoop = false;
            }
            else
            {
                // CheckRuleTag must run before the per-rule checks. Besides the ID and start/end
                // checks, it gives every rule an empty RedirectOptions list, which the redirector
                // and function-selection option checks append to and CheckNextId reads.
                CheckRuleTag();

                foreach (Rule rule in _rules.RuleSet)
                {
                    // Every rule is checked even after earlier failures, so all findings are
                    // collected in one pass; the bool results are not used here.
                    CheckConditonPartsTag(rule);
                    CheckActionPartsTag(rule);
                }

            }

            // Runs after all tag checks because it needs the redirect IDs they gathered and the
            // flag they may have cleared.
            CheckInfiniteLoop();

            // PathResult is not part of this count, so recorded paths never count as errors on
            // their own.
            if (_ruleError.Count + _optionError.Count + _loopRuleError.Count + _loopOptionError.Count > 0)
            {
                // Orders each list by message text, which begins with the bracketed file and rule
                // prefix, before the messages are logged or handed to the rule tool.
                _ruleError.Sort();
                _optionError.Sort();
                _loopRuleError.Sort();
                _loopOptionError.Sort();

                // ルールチェックツールの場合はチェック結果を返却するため本処理を通らない
                if (bCheckRuleTool == false)
                {
                    // 条件、アクションパーツのそれぞれから出たエラーログの書き込み
                    foreach (string error1 in _ruleError)
                    {
                        // In normal mode every finding is written to the debug log first, because
                        // the exception message carries only a resource text and any missing file
                        // names.
                        Logger.Debug(error1);
                    }
                    foreach (string error2 in _optionError)
                    {
                        Logger.Debug(error2);
                    }
                    foreach (string error3 in _loopRuleError)
                    {
                        Logger.Debug(error3);
                    }
                    foreach (string error4 in _loopOptionError)
                    {
                        Logger.Debug(error4);
                    }
                    // エラー例外を投げる
                    string message = null;
                    RuleFileExceptionCode code = RuleFileExceptionCode.InvaliedRuleFile;
                    // A missing option file takes precedence: if any was recorded, the exception
                    // reports FileNotFound and lists those files, even when other rule errors
                    // exist too.
                    if (_notFoundFile.Count == 0)
                    {
                        // ルールの記載が不正の場合
                        message = Resources.String_RuleFileError;
                        code = RuleFileExceptionCode.InvaliedRuleFile;
                    }
                    else
                    {
                        // ルールファイルが見つからない場合
                        message = Resources.String_OptionFileNothing;
                        foreach (string file in _notFoundFile)
                        {
                            // Each missing option value is appended on its own indented line,
                            // exactly as written in the rule file.
                            message += "\n  " + file;
                        }
                        code = RuleFileExceptionCode.FileNotFound;
                    }

                    // Leaves without returning the rules, so callers in normal mode receive rules
                    // only when all four lists are empty.
                    throw new RuleFileException(
                        message,
                        code);
                }
            }
            // Reached with errors only in rule-tool mode, where the caller inspects RuleError,
            // OptionError, LoopRuleError, LoopOptionError and PathResult.
            return _rules;
        }

        /// <summary>
        /// Action types whose Option attribute must name an existing option file that deserializes.
        /// With string input Enum.IsDefined compares names exactly, case included, so action.Type
        /// must match these names letter for letter.
        /// </summary>
        private enum ActionOption
        {
            ChangePrintSetting,
            Print,
            RuleRedirector,
            ClientSecurePrint,
            ClientDelegationPrint,
            SLNXClientAccounting,
            SLNXFunctionSelection
        }

        /// <summary>
        /// Condition types that require an option file; they are checked the same way as the action
        /// types.
        /// </summary>
        private enum ConditionOption
        {
            EcoCheck,
            JobName
        }

        /// <summary>
        /// Action types of which a rule may hold at most one. After it only Print actions may
        /// follow, and the rule must be an end rule.
        /// </summary>
        private enum ExclusiveAction
        {
            ClientSecurePrint,
            ClientDelegationPrint,
            SLNXClientAccounting
        }

        /// <summary>
        /// オペレータ不要設定
        /// </summary>
        private enum NullOperator
        {
            /// <summary>
            /// Condition type that may omit the operator attribute without an error.
            /// </summary>
            EcoCheck
        }

        /// <summary>
        /// バリュー不要設定
        /// </summary>
        private enum NullValue
        {
            /// <summary>
            /// Condition type that may omit the value attribute without an error.
            /// </summary>
            EcoCheck
        }

        /// <summary>
        /// 数値比較オペレータ
        /// </summary>
        private enum NumberOperator
        {
            /// <summary>
            /// Operators accepted when the compared item is numeric. Choosing a numeric item also
            /// makes the value attribute parse as an Int32.
            /// </summary>
            EqualTo,
            NotEqualTo,
            GreaterThanOrEqualTo,
            LessThanOrEqualTo,
            GreaterThan,
            LessThan
        }

        /// <summary>
        /// 数値比較検出項目
        /// </summary>
        private enum NumberOperatorType
        {
            /// <summary>
            /// Items compared as numbers. They are matched against Condition.Type, or against
            /// Detail for PrintSetting.
            /// </summary>
            PagesPerSheet,
            CopyCount,
            PageCount
        }

        /// <summary>
        /// 文字列オペレータ
        /// </summary>
        private enum StringOperator
        {
            /// <summary>
            /// Operators accepted for the items compared as text.
            /// </summary>
            EqualTo,
            NotEqualTo,
            Include,
            NotInclude
        }

        /// <summary>
        /// 文字列オペレータ
        /// </summary>
        private enum StringOperatorType
        {
            /// <summary>
            /// Items compared as text; their value is not parsed. JobName also appears in
            /// ConditionOption, so a JobName condition needs both a string operator and an option
            /// file.
            /// </summary>
            Duplexing,
            OutputColor,
            JobName
        }

        #region ファイル存在チェック

        /// <summary>
        /// Inputタグの検査を行う
        /// </summary>
        private bool CheckInputTag()
        {

            // A missing Input element is reported without a rule ID, and the method stops because
            // there is no type to check.
            if (_rules.Input == null)
            {
                // Inputタグ不足時のエラー出力
                string error = String.Format(Resources.String_ChkRule_ValueNothing, "Input");
                error = String.Format("[{0}]{1}", _ruleFileName, error);
                _ruleError.Add(error);
                return false;
            }

            // Input has no rule ID, so 0 is passed. CheckTypeValue leaves the ID out of messages
            // for the element name "Input".
            return CheckTypeValue(_rules.Input.Type, 0, "Input");
        }

        /// <summary>
        /// タイプ、Option属性の妥当性チェックを行う
        /// </summary>
        private bool CheckTypeValue(string typeValue, int ruleId, string elementName)
        {
            // 各パーツ共通のタイプ属性チェック
            if (String.IsNullOrEmpty(typeValue))
            {
                // type属性不足時のエラー出力
                string error = String.Format("{0}/type", elementName);
                // Checks a part's type in two steps shared by Input, Condition and Action: the
                // attribute must be present, and a part assembly named from it through
                // PARTS_ASSEMBLY_NAME_FORMAT must exist in the plugin directory. A false return
                // tells callers to skip their further checks for that element.
                error = String.Format(Resources.String_ChkRule_ValueNothing, error);
                // Input messages carry only the file prefix; Condition and Action messages add
                // "[Rule id=N]".
                error = elementName == "Input" ? String.Format("[{0}]{1}", _ruleFileName, error) : String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, ruleId, error);
                _ruleError.Add(error);
                return false;
            }

            string typeFileName = String.Format(PartsCreator.PARTS_ASSEMBLY_NAME_FORMAT, typeValue);
            // 設定されたパーツの存在チェック
            String typePath = String.Format("{0}\\{1}", _basePluginPath, typeFileName);
            // The path is joined with a backslash, so the formatted assembly file name is looked
            // up directly under _basePluginPath and not in subfolders.
            if (File.Exists(typePath) == false)
            {
                // パーツなし時のエラー出力
                string error = String.Format("{0}/type", elementName);
                error = String.Format(Resources.String_ChkRule_InvalidValue, error, typeValue);
                error = elementName == "Input" ? String.Format("[{0}]{1}", _ruleFileName, error) : String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, ruleId, error);
                _ruleError.Add(error);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Ruleタグの妥当性チェックを行う
        /// </summary>
        private bool CheckRuleTag()
        {
            // Walks the rules in list order. It reports duplicate IDs, bad next links and missing
            // or repeated start rules, and resets each rule's redirect list; any failure also
            // switches off the graph walk.
            bool result = true;
            // スタート、ゴール検出用フラグ
            bool endFlag = false;
            bool startFlag = false;
            bool multiStartFlag = false;

            for (int i = 0; i < _rules.RuleSet.Count; i++)
            {
                //id属性の妥当性チェック
                //IDが重複してないか確認
                for (int j = 0; j < i; j++)
                {
                    // Each rule is compared only with earlier ones and stops at the first match,
                    // so N copies of one ID give N-1 messages. For IDs 1,2,1,1 the third and
                    // fourth rules are each reported once.
                    if (_rules.RuleSet[i].Id == _rules.RuleSet[j].Id)
                    {
                        string error = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, _rules.RuleSet[i].Id, Resources.String_ChkRule_IdSame);
                        _ruleError.Add(error);
                        result = false;
                        break;
                    }
                }
                // endがfalseの場合next属性のチェックを行う
                if (_rules.RuleSet[i].End == false)
                {
                    // idとnextが同じでないか確認
                    if (_rules.RuleSet[i].Id == _rules.RuleSet[i].NextId)
                    {
                        // A non-end rule whose next ID equals its own ID is rejected without
                        // searching for the target.
                        string error = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, _rules.RuleSet[i].Id, Resources.String_ChkRule_NextIdSame_1);
                        _ruleError.Add(error);
                        result = false;
                    }
                    else
                    {
                        // nextが存在するidかどうか を確認する
                        bool recheck = false;
                        // Linear scan over all rules; any rule with a matching ID, a duplicate
                        // included, satisfies the link.
                        foreach (Rule rule in _rules.RuleSet)
                        {
                            if (_rules.RuleSet[i].NextId == rule.Id)
                            {
                                recheck = true;
                            }
                        }
                        if (recheck == false)
                        {
                            string error = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, _rules.RuleSet[i].Id, Resources.String_ChkRule_NextNothing_1);
                            _ruleError.Add(error);
                            result = false;
                        }
                    }

                }
                else
                {
                    // End rules skip the next-link check entirely, so their NextId is never
                    // validated here or followed by the walk.
                    endFlag = true;
                }

                if (_rules.RuleSet[i].Start)
                {
                    // The second and any later start rules set the multiple-start flag; the first
                    // one only sets startFlag.
                    multiStartFlag = startFlag ? true : multiStartFlag;
                    startFlag = true;
                }

                if (_rules.RuleSet[i].RedirectOptions != null)
                {
                    // Redirect lists are emptied or created here, so the option checks start from
                    // an empty list for every rule and CheckNextId can read the list without a
                    // null test.
                    _rules.RuleSet[i].RedirectOptions.Clear();
                }
                else
                {
                    _rules.RuleSet[i].RedirectOptions = new List<RedirectOption>();
                }
            }

            // end,startチェック
            if (endFlag == false)
            {
                // Only the presence of at least one end rule is checked here.
                string errordata = String.Format("[{0}]{1}", _ruleFileName, Resources.String_ChkRule_EndNothing);
                _ruleError.Add(errordata);
                result = false;
            }
            if (startFlag == false)
            {
                string errordata = String.Format("[{0}]{1}", _ruleFileName, Resources.String_ChkRule_StartNothing);
                _ruleError.Add(errordata);
                result = false;
            }
            if (multiStartFlag == true)
            {
                string errordata = String.Format("[{0}]{1}", _ruleFileName, Resources.String_ChkRule_MultiStart);
                _ruleError.Add(errordata);
                result = false;
            }

            // Clears the loop flag on any failure but never sets it back to true.
            _checkInfiniteLoop = result && _checkInfiniteLoop;

            return result;
        }


        /// <summary>
        /// ConditionPartsタグの妥当性チェックを行う
        /// </summary>
        private bool CheckConditonPartsTag(Rule rule)
        {
            // Checks the optional ConditionParts. A rule without them passes; otherwise the
            // relation and every condition are checked.
            bool result = true;
            // 条件設定がなかったら正常を返却
            if (rule.ConditionParts == null)
            {
                return true;
            }

            // relation属性チェック
            if (rule.ConditionParts.Relation != null &&
                Enum.IsDefined(typeof(ConditonRelation), rule.ConditionParts.Relation) == false)
            {
                // Relation may be omitted. When present, it must match a ConditonRelation name
                // exactly.
                string error = String.Format(Resources.String_ChkRule_InvalidValue, "ConditionParts/relation", rule.ConditionParts.Relation);
                error = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, error);
                _ruleError.Add(error);
                result = false;
            }

            // Every condition is checked even after one fails; the conditional keeps result false
            // once any check has failed.
            foreach (Condition condition in rule.ConditionParts.Conditions)
            {
                result = CheckConditonTag(rule, condition) ? result : false;
            }
            return result;
        }

        /// <summary>
        /// Conditionタグの妥当性チェックを行う
        /// </summary>
        private bool CheckConditonTag(Rule rule, Condition condition)
        {
            // Checks one condition attribute by attribute: detail for PrintSetting, then operator,
            // then value, then the option file for ConditionOption types. Each of the first three
            // steps adds its own message and sets result false but lets later steps run; the
            // option-file steps return at once.
            bool result = true;
            // Without a valid type and its part assembly, the detail, operator, value and option
            // checks are all skipped for this condition.
            if (CheckTypeValue(condition.Type, rule.Id, "Condition") == false)
            {
                return false;
            }

            // detail属性チェック
            if (condition.Type == ConditionType.PrintSetting.ToString())
            {
                // 検出項目の指定がなかったらエラーを返却
                if (String.IsNullOrEmpty(condition.Detail))
                {
                    // PrintSetting conditions name the compared item in Detail, which must be a
                    // ConditionDetail name.
                    string error = String.Format("Condition/type=\"{0}\"/detail", condition.Type);
                    error = String.Format(Resources.String_ChkRule_ValueNothing, error);
                    error = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, error);
                    _ruleError.Add(error);
                    result = false;
                }
                // 検出項目の指定が満たない場合はエラーを返却
                else if (Enum.IsDefined(typeof(ConditionDetail), condition.Detail) == false)
                {
                    string error = String.Format("Condition/type=\"{0}\"/detail", condition.Type);
                    error = String.Format(Resources.String_ChkRule_InvalidValue, error, condition.Detail);
                    error = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, error);
                    _ruleError.Add(error);
                    result = false;
                }
            }

            // operator属性チェック
            bool operatorFlag = false;
            // 指定必須タイプのチェック
            if (Enum.IsDefined(typeof(NullOperator), condition.Type) == false && String.IsNullOrEmpty(condition.Operator))
            {
                // A missing operator is reported for every type not in NullOperator. In that case
                // operatorFlag stays false, so the value of a numeric item is not parsed below.
                string error = String.Format("Condition/type=\"{0}\"/operator", condition.Type);
                error = String.Format(Resources.String_ChkRule_ValueNothing, error);
                error = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, error);
                _ruleError.Add(error);
                result = false;

            }
            // 不要の属性値が指定した場合はのチェック
            else if (condition.Type == ConditionType.PrintSetting.ToString())
            {
                // 未指定の場合は何もしない
                bool operatorCheck = true;
                // For PrintSetting, Detail picks the operator set: a NumberOperatorType detail
                // needs a NumberOperator name, a StringOperatorType detail needs a StringOperator
                // name, and any other detail accepts any operator here.
                if (String.IsNullOrEmpty(condition.Detail) == false)
                {
                    // 数値比較オペレータチェック
                    if (Enum.IsDefined(typeof(NumberOperatorType), condition.Detail))
                    {
                        operatorCheck = Enum.IsDefined(typeof(NumberOperator), condition.Operator);
                        operatorFlag = true;
                    }
                    // 文字列オペレータチェック
                    else if (Enum.IsDefined(typeof(StringOperatorType), condition.Detail))
                    {
                        operatorCheck = Enum.IsDefined(typeof(StringOperator), condition.Operator);
                    }
                }
                // オペレータに定義外の属性値が指定された場合はエラーを返却
                if (operatorCheck == false)
                {
                    // Example: type PrintSetting, detail PageCount and operator Include produce
                    // this message, because Include is only a string operator.
                    string error = String.Format("Condition/type=\"{0}\"/detail=\"{1}\"/operator", condition.Type, condition.Detail);
                    error = String.Format(Resources.String_ChkRule_InvalidValue, error, condition.Operator);
                    error = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, error);
                    _ruleError.Add(error);
                    result = false;
                }
            }
            else
            {
                // For other types the type itself picks the operator set, as Detail does for
                // PrintSetting. Types in neither set, such as EcoCheck, accept any operator.
                bool operatorCheck = true;
                // 数値比較オペレータチェック
                if (Enum.IsDefined(typeof(NumberOperatorType), condition.Type))
                {
                    operatorCheck = Enum.IsDefined(typeof(NumberOperator), condition.Operator);
                    operatorFlag = true;
                }
                // 文字列オペレータチェック
                else if (Enum.IsDefined(typeof(StringOperatorType), condition.Type))
                {
                    operatorCheck = Enum.IsDefined(typeof(StringOperator), condition.Operator);
                }

                // オペレータに定義外の属性値が指定された場合はエラーを返却
                if (operatorCheck == false)
                {
                    string error = String.Format("Condition/type=\"{0}\"/operator", condition.Type);
                    error = String.Format(Resources.String_ChkRule_InvalidValue, error, condition.Operator);
                    error = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, error);
                    _ruleError.Add(error);
                    result = false;
                }
            }

            // value属性チェック
            int number;
            // 指定必須タイプのチェック
            if (Enum.IsDefined(typeof(NullValue), condition.Type) == false && String.IsNullOrEmpty(condition.Value))
            {
                // A missing value is reported for every type not in NullValue, even when the
                // operator was also missing.
                string error = String.Format("Condition/type=\"{0}\"/value", condition.Type);
                error = String.Format(Resources.String_ChkRule_ValueNothing, error);
                error = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, error);
                _ruleError.Add(error);
                result = false;
            }
            // 数値チェック
            else if (operatorFlag == true)
            {
                // Only numeric items reach this parse. "3" passes, while "3.5" or "two" fail and
                // produce a NotInteger message.
                bool parseResult = Int32.TryParse(condition.Value, out number);
                // 変換できなかったらエラーを返却
                if (parseResult == false)
                {
                    // For PrintSetting the message names the detail, so the user can tell which
                    // item failed.
                    if (condition.Type == ConditionType.PrintSetting.ToString())
                    {
                        string error2 = String.Format("Condition/type=\"{0}\"/detail=\"{1}\"/value", condition.Type, condition.Detail);
                        error2 = String.Format(Resources.String_ChkRule_NotInteger, error2);
                        error2 = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, error2);
                        _ruleError.Add(error2);
                    }
                    else
                    {
                        string error = String.Format("Condition/type=\"{0}\"/value", condition.Type);
                        error = String.Format(Resources.String_ChkRule_NotInteger, error);
                        error = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, error);
                        _ruleError.Add(error);
                    }
                    result = false;
                }
            }

            // Option属性チェック
            // ファイルの存在チェックを行う
            // ターゲットパーツがEcoCheckかJobNameのどちらか
            if (Enum.IsDefined(typeof(ConditionOption), condition.Type) == false)
            {
                // Types outside ConditionOption need no option file, so the result built up so far
                // is returned here.
                return result;
            }
            // ファイルの存在チェック
            if (String.IsNullOrEmpty(condition.Option))
            {
                // ファイルパスの記載なしエラー出力
                string error = String.Format("Condition/type=\"{0}\"", condition.Type);
                // From here each failure returns at once, because the later steps need the option
                // file.
                error = String.Format(Resources.String_ChkRule_OptionNothing, error);
                error = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, error);
                _ruleError.Add(error);
                return false;
            }

            // 指定のパスにファイルなし時のエラー記録処理
            string fullPath = String.IsNullOrEmpty(Path.GetDirectoryName(condition.Option)) ? String.Format("{0}\\{1}", _ruleDirectory, condition.Option) : condition.Option;
            // A bare file name such as "job.xml" is read from the rule file's directory. A value
            // with any directory part is used as written, so a relative one such as "opt\job.xml"
            // resolves against the process's current directory.
            if (File.Exists(fullPath) == false)
            {
                // The raw option value is recorded so the thrown exception can list it and switch
                // to FileNotFound.
                _notFoundFile.Add(condition.Option);
                // ファイルパスの記載なしエラー出力
                string error = String.Format("Condition/type=\"{0}\"/Option", condition.Type);
                error = String.Format(Resources.String_ChkRule_FileNothing, error, condition.Option);
                error = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, error);
                _ruleError.Add(error);
                return false;
            }

            // オプションファイルの中身の解析
            // オプションファイルのcondition.Option)を利用して定義済クラスに読込み
            if (condition.Type == ConditionOption.EcoCheck.ToString())
            {
                // Only whether the file deserializes into the option class is checked here; a
                // failure has already been recorded in OptionError.
                if (DeselializeOptionFile<EcoCheckOption>(fullPath, condition.Option) == null)
                {
                    result = false;
                }
            }
            else if (condition.Type == ConditionOption.JobName.ToString())
            {
                if (DeselializeOptionFile<JobNameOption>(fullPath, condition.Option) == null)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads an option file into T with XmlSerializer, with DTD processing prohibited and no
        /// XML resolver set. Any exception from opening or deserializing is recorded in OptionError
        /// as "[option value]message", and default(T) is returned, which callers compare with null.
        /// </summary>
        private T DeselializeOptionFile<T>(string optionPath, string optionValue)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            T option;
            try
            {
                using (FileStream fs = new FileStream(optionPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (XmlReader reader = XmlReader.Create(fs, settings))
                {
                    option = (T)xmlSerializer.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                // The message uses the option value as written in the rule file, not the resolved
                // path.
                string error = String.Format("[{0}]{1}", optionValue, e.Message);
                _optionError.Add(error);
                return default(T);
            }

            return option;
        }

        /// <summary>
        /// ActionPartsタグの妥当性チェックを行う
        /// </summary>
        private bool CheckActionPartsTag(Rule rule)
        {
            // アクション設定がなかったらエラーを返却
            if (rule.ActionParts == null)
            {
                // A rule needs an ActionParts element with at least one action. After each action
                // is checked, two rule-level constraints apply: one for RuleRedirector and one for
                // the exclusive output types.
                string nodata = String.Format(Resources.String_ChkRule_ValueNothing, "ActionParts");
                nodata = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, nodata);
                _ruleError.Add(nodata);
                return false;
            }

            // An ActionParts element with no Action children is reported separately from a missing
            // ActionParts.
            if (rule.ActionParts.Actions.Count == 0)
            {
                string nodata = String.Format(Resources.String_ChkRule_ValueNothing, "Actions/Action");
                nodata = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, nodata);
                _ruleError.Add(nodata);
                return false;
            }

            bool result = true;
            foreach (Action action in rule.ActionParts.Actions)
            {
                // CheckActionTag also sets IsExistingRuleRedirector, so the redirector constraints
                // below must come after this loop.
                result = CheckActionTag(rule, action) ? result : false;
            }

            // 排他チェック
            // ルールリダイレクターが存在した場合（RuleRedirectorOption.xmlのRedirectInfoに次のルールIDの設定が必要なため）
            // Ruleに条件が存在（有効になってる）かつ
            // Actionが１つの場合のみ有効とする
            if (rule.IsExistingRuleRedirector == true)
            {
                // A RuleRedirector needs at least one condition and must be the rule's only
                // action; one rule can be reported for both problems.
                if (rule.ConditionParts == null || rule.ConditionParts.Conditions.Count == 0)
                {
                    // 条件が存在しない場合
                    string nodata = String.Format(Resources.String_ChkRule_ConditionSet, ActionOption.RuleRedirector.ToString());
                    nodata = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, nodata);
                    _ruleError.Add(nodata);
                    result = false;
                }

                if (rule.ActionParts.Actions.Count > 1)
                {
                    // アクション１つのみの設定が有効な場合、エラーログ
                    string nodata = String.Format(Resources.String_ChkRule_ActionOnlySet, ActionOption.RuleRedirector.ToString());
                    nodata = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, nodata);
                    _ruleError.Add(nodata);
                    result = false;
                }
            }


            // 排他パターンのチェック
            {
                // Holds the type of the first exclusive action seen; null means none has been seen
                // yet.
                String sExclusiveLogDetail = null;
                foreach (Action action in rule.ActionParts.Actions)
                {
                    // 「クライアントセキュリープリント」「クライアント委任プリント」
                    // 「SLNX クライアントアカウンティング」が設定されていた場合
                    if (action.Type != null && Enum.IsDefined(typeof(ExclusiveAction), action.Type))
                    {
                        // A second exclusive action ends the scan with one message that lists all
                        // three exclusive types.
                        if (null != sExclusiveLogDetail)
                        {
                            // 出力タグの排他ルールに該当する
                            string nodata = String.Format("{0}/{1}/{2}",
                                ExclusiveAction.ClientSecurePrint.ToString(),
                                ExclusiveAction.ClientDelegationPrint.ToString(),
                                ExclusiveAction.SLNXClientAccounting.ToString());
                            nodata = String.Format(Resources.String_ChkRule_SetWhichever_2,
                                "Action/type" ,
                                nodata);
                            nodata = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, nodata);
                            _ruleError.Add(nodata);
                            result = false;
                            break;
                        }

                        // 指定された出力タグの種類を保持
                        sExclusiveLogDetail = action.Type;
                    }
                    // 排他ルールに該当する出力タグでアクション順が上位に
                    // 出力タグが指定された場合は、下位タグはプリントのみであること
                    else if ((null != sExclusiveLogDetail) &&
                             (action.Type != ActionOption.Print.ToString()))
                    {
                        // After an exclusive action, any non-Print action ends the scan. Example:
                        // ClientSecurePrint followed by ChangePrintSetting is rejected, while
                        // Print, ClientSecurePrint, Print passes, since actions before the
                        // exclusive one are not limited.
                        string nodata = String.Format(Resources.String_ChkRule_AfterNoneSet,
                            sExclusiveLogDetail);
                        nodata = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, nodata);
                        _ruleError.Add(nodata);
                        result = false;
                        break;
                    }
                }

                // 排他ルールの出力タグが存在する場合は、エンドルールを指定する
                if ((null != sExclusiveLogDetail) &&
                    (false == rule.End))
                {
                    // 終了タグの設定が指定されていない
                    string nodata = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id,  Resources.String_ChkRule_SetEnd);
                    // An exclusive action also requires the rule to be an end rule; this is
                    // reported even if the scan above stopped early.
                    _ruleError.Add(nodata);
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Actionタグの妥当性チェックを行う
        /// </summary>
        private bool CheckActionTag(Rule rule, Action action)
        {
            // Type and part assembly are checked first; a failure there skips the option checks.
            if (CheckTypeValue(action.Type, rule.Id, "Action") == false)
            {
                return false;
            }
            // タイプがなしのものは以下チェック不要のため行わない
            if (Enum.IsDefined(typeof(ActionOption), action.Type) == false)
            {
                // Types that are valid parts but not listed in ActionOption need no option file.
                return true;
            }

            // Only ever set to true here, once any action of the rule is a RuleRedirector.
            rule.IsExistingRuleRedirector = action.Type == ActionOption.RuleRedirector.ToString() ? true : rule.IsExistingRuleRedirector;

            // ファイルの存在チェック
            if (String.IsNullOrEmpty(action.Option))
            {
                // ファイルパスの記載なしエラー出力
                string error = String.Format("Action/type=\"{0}\"", action.Type);
                error = String.Format(Resources.String_ChkRule_OptionNothing, error);
                error = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, error);
                _ruleError.Add(error);
                return false;
            }

            // 指定のパスにファイルなし時のエラー記録処理
            string fullPath = String.IsNullOrEmpty(Path.GetDirectoryName(action.Option)) ? String.Format("{0}\\{1}", _ruleDirectory, action.Option) : action.Option;
            // Option paths resolve as they do for conditions: a bare name against the rule
            // directory, anything else as written.
            if (File.Exists(fullPath) == false)
            {
                _notFoundFile.Add(action.Option);
                // ファイルパスの記載なしエラー出力
                string error = String.Format("Action/type=\"{0}\"/Option", action.Type);
                error = String.Format(Resources.String_ChkRule_FileNothing, error, action.Option);
                error = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, error);
                _ruleError.Add(error);
                return false;
            }

            // XML妥当性チェック
            // オプションファイルのaction.Option)を利用して定義済クラスに読込み
            bool result = true;
            if (action.Type == ActionOption.RuleRedirector.ToString())
            {
                // The two redirecting types feed their target IDs to the graph walk, so a failure
                // in their option files switches the walk off. The other types only need to
                // deserialize.
                result = CheckRuleRedirectorOption(rule, fullPath, action.Option);
                _checkInfiniteLoop = result && _checkInfiniteLoop;
            }
            else if (action.Type == ActionOption.SLNXFunctionSelection.ToString())
            {
                result = CheckSLNXFunctionSelectionOption(rule, fullPath, action.Option);
                _checkInfiniteLoop = result && _checkInfiniteLoop;
            }
            else if (action.Type == ActionOption.ChangePrintSetting.ToString())
            {
                if (DeselializeOptionFile<ChangePrintSettingOption>(fullPath, action.Option) == null)
                {
                    result = false;
                }
            }
            else if (action.Type == ActionOption.Print.ToString())
            {
                if (DeselializeOptionFile<PrintOption>(fullPath, action.Option) == null)
                {
                    result = false;
                }
            }
            else if (action.Type == ActionOption.ClientSecurePrint.ToString())
            {
                if (DeselializeOptionFile<ClientSecurePrintOption>(fullPath, action.Option) == null)
                {
                    result = false;
                }
            }
            else if (action.Type == ActionOption.ClientDelegationPrint.ToString())
            {
                if (DeselializeOptionFile<ClientDelegationPrintOption>(fullPath, action.Option) == null)
                {
                    result = false;
                }
            }
            else if (action.Type == ActionOption.SLNXClientAccounting.ToString())
            {
                if (DeselializeOptionFile<SLNXClientAccountingOption>(fullPath, action.Option) == null)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads a RuleRedirector option file and requires at least one RedirectInfo. It then
        /// checks every Next ID and stores the IDs on the rule as a RedirectOption for CheckNextId.
        /// The option is stored even when some IDs are invalid, but the false result then keeps the
        /// graph walk from running.
        /// </summary>
        private bool CheckRuleRedirectorOption(Rule rule, string optionPath, string optionValue)
        {
            RuleRedirectorOption redirectorOption = DeselializeOptionFile<RuleRedirectorOption>(optionPath, optionValue);
            if (redirectorOption == null)
            {
                return false;
            }

            if (redirectorOption.RedirectInfoCollection.Count == 0)
            {
                string noData = String.Format(Resources.String_ChkRule_ValueNothing, "RedirectInfoCollection/RedirectInfo");
                noData = String.Format("[{0}]{1}", optionValue, noData);
                _optionError.Add(noData);
                return false;
            }

            // nextの検査
            bool resultCheck = true;
            // option情報群を発見したら保存する。あとリダイレクトルールを検索する場合に利用する
            RedirectOption option = new RedirectOption();
            option.OptionFile = optionValue;
            // This name appears in the option error and loop messages for these IDs.
            option.RedirectName = "Next";
            option.NextIds = new List<int>();

            foreach (RedirectInfo inf in redirectorOption.RedirectInfoCollection)
            {
                resultCheck = CheckRedirectId(rule.Id, inf.Next, optionValue, option.RedirectName) ? resultCheck : false;

                // IDs are added in file order, duplicates included.
                option.NextIds.Add(inf.Next);
            }
            rule.RedirectOptions.Add(option);

            return resultCheck;
        }

        /// <summary>
        /// Works like the redirector check but for SLNXFunctionSelection files: each Function's
        /// ruleId is a target, recorded under the name "ruleId".
        /// </summary>
        private bool CheckSLNXFunctionSelectionOption(Rule rule, string optionPath, string optionValue)
        {
            SLNXFunctionSelectionOption sLNXFunctionSelectionOption = DeselializeOptionFile<SLNXFunctionSelectionOption>(optionPath, optionValue);

            if (sLNXFunctionSelectionOption == null)
            {
                return false;
            }

            if (sLNXFunctionSelectionOption.Functions.Count == 0)
            {
                string noData = String.Format(Resources.String_ChkRule_ValueNothing, "Functions/Function");
                noData = String.Format("[{0}]{1}", optionValue, noData);
                _optionError.Add(noData);
                return false;
            }

            // nextの検査
            bool resultCheck = true;

            // option情報群を発見したら保存する。あとリダイレクトルールを検索する場合に利用する
            RedirectOption option = new RedirectOption();
            option.OptionFile = optionValue;
            option.RedirectName = "ruleId";
            option.NextIds = new List<int>();

            foreach (Function function in sLNXFunctionSelectionOption.Functions)
            {
                resultCheck = CheckRedirectId(rule.Id, function.ruleId, optionValue, option.RedirectName) ? resultCheck : false;

                option.NextIds.Add(function.ruleId);
            }
            rule.RedirectOptions.Add(option);

            return resultCheck;
        }

        /// <summary>
        /// Checks one redirect target against the owning rule: a target equal to the owning rule's
        /// ID is reported as a self-reference, otherwise the ID must match some rule. Messages go
        /// to OptionError with the option value as prefix. Example: rule 4 whose option lists 4 and
        /// 9, with no rule 9, yields one message for each ID.
        /// </summary>
        private bool CheckRedirectId(int ruleId, int redirectId, string optionValue, string redirectName)
        {
            bool resultCheck = true;
            // nextとruleIdが同じでないか確認
            if (redirectId == ruleId)
            {
                string error = String.Format(Resources.String_ChkRule_NextIdSame_2, redirectName , redirectId);
                error = String.Format("[{0}]{1}", optionValue, error);
                _optionError.Add(error);
                resultCheck = false;
            }
            else
            {
                //nextが存在するidかどうか
                //を確認する
                bool execCheck = false;
                foreach (Rule recheckRule in _rules.RuleSet)
                {
                    if (redirectId == recheckRule.Id)
                    {
                        execCheck = true;
                    }
                }
                // ナシ
                if (execCheck == false)
                {
                    string error = String.Format(Resources.String_ChkRule_NextNothing_2, redirectName, redirectId);
                    error = String.Format("[{0}]{1}", optionValue, error);
                    _optionError.Add(error);
                    resultCheck = false;
                }
            }

            return resultCheck;
        }

        #endregion

        #region ルール無限ループチェック


        /// <summary>
        /// ルールの無限ループチェックを行う
        /// </summary>
        private bool CheckInfiniteLoop()
        {
            // When an earlier check cleared the flag, only a notice is recorded instead of
            // walking. That entry counts toward the error total in CheckRulesObject, so in normal
            // mode the exception is thrown.
            if (_checkInfiniteLoop == false)
            {
                _loopRuleError.Add(Resources.String_ChkRule_UnableCheckLoop);
                return false;
            }

            // スタート地点[ruleId]の検索を行う
            Rule firstRule = null;
            // The first start rule in list order is used; CheckRuleTag has already reported sets
            // with more than one.
            foreach (Rule rule in _rules.RuleSet)
            {
                if (rule.Start)
                {
                    firstRule = rule;
                    break;
                }
            }
            // スタート地点が存在しなかったものはエラーログを出してreturn
            if (firstRule == null)
            {
                string error = String.Format("[{0}]{1}", _ruleFileName, Resources.String_ChkRule_StartNothing);
                _ruleError.Add(error);
                return false;
            }

            // 検索対象のIDを保持しておくリスト
            List<int> searchIdList = new List<int>();
            // The path list holds the start ID before the walk, so a link back to the start rule
            // is caught as a loop.
            searchIdList.Add(firstRule.Id);
            // 再起検索の開始
            CheckNextId(firstRule, searchIdList);
            searchIdList.Clear();

            // エラーが出ていなければtrueを返却
            if (_loopRuleError.Count != 0 || _loopOptionError.Count != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 指定のルールから、次の指定または経路から指定のルールを再起的に調査する
        /// </summary>
        /// <param name="rule">検索対象rule</param>
        /// <param name="idList">検索対象ID保持リスト</param>
        private void CheckNextId(Rule rule, List<int> idList)
        {
            // Depth-first walk of the rule graph. idList is the chain of IDs from the start rule
            // to this rule, and the edges are the rule's NextId and every ID in its
            // RedirectOptions. Each distinct path is walked separately, so a rule reachable by
            // several paths is visited once per path. An end rule finishes a path, and its own
            // links are not followed.
            if (rule.End)
            {
                // Example: start rule 1 with next 3, rule 3 with next 5, and rule 5 an end rule
                // give "Start->1->3->5".
                string result = "Start";
                foreach (int id in idList)
                {
                    result = String.Format("{0}->{1}", result, id);
                }

                _pathResult.Add(result);
                return;
            }

            List<int> idListBackUp = null;

            // idList is shared and rewritten by deeper calls, so a rule with redirect targets
            // copies its path first. After each branch the copy restores the list before the next
            // target is tried.
            if (rule.RedirectOptions.Count != 0)
            {
                idListBackUp = new List<int>();
                idListBackUp.AddRange(idList);
            }

            // 次ルールIDの判定処理
            // 経路上に既に存在するIDの場合は無限ループとなるため、エラーログだけを出しておく
            if (idList.Contains(rule.NextId))
            {
                // Example: with 1 -> 2 -> 1 the path at rule 2 is [1, 2], and its next ID 1 is
                // already on it, so rule 2 is reported. The Contains test keeps the same message
                // from being added again when another path reaches this rule.
                string error = String.Format("[Rule id={0}]{1}", rule.Id, Resources.String_ChkRule_InfiniteLoop_1);
                error = String.Format("[{0}]{1}", _ruleFileName, error);
                if (_loopRuleError.Contains(error) == false)
                {
                    _loopRuleError.Add(error);
                }
            }
            else
            {
                //次indexを検索する
                Rule next = GetNextRule(rule.NextId);
                if (next == null)
                {
                    // 次ルールが存在しない場合はエラーを記録する
                    string error = String.Format("[{0}][Rule id={1}]{2}", _ruleFileName, rule.Id, Resources.String_ChkRule_NextNothing_1);
                    // The missing link goes to RuleError, and this rule's redirect targets are not
                    // walked.
                    _ruleError.Add(error);
                    return;
                }
                idList.Add(rule.NextId);
                // 再起的に次の判定処理を呼ぶ
                CheckNextId(next, idList);
                // The list is emptied and refilled from the backup. Without redirect targets there
                // is no backup, but the list is not read again in this call, so the caller
                // restores its own path.
                idList.RemoveRange(0, idList.Count);
                if (idListBackUp != null)
                {
                    idList.AddRange(idListBackUp);
                }
            }

            // リダイレクトルール判定処理
            foreach (RedirectOption inf in rule.RedirectOptions)
            {
                foreach (int redirectId in inf.NextIds)
                {
                    if (idList.Contains(redirectId))
                    {
                        // Loop messages for redirect targets carry the option file as prefix and
                        // are not deduplicated, so a rule reached by two paths can report the same
                        // loop twice.
                        string error = String.Format(Resources.String_ChkRule_InfiniteLoop_2, inf.RedirectName, redirectId);
                        error = String.Format("[{0}]{1}", inf.OptionFile, error);
                        _loopOptionError.Add(error);
                    }
                    else
                    {
                        Rule next = GetNextRule(redirectId);
                        if (next == null)
                        {
                            // 次ルールが存在しない場合はエラーを記録する
                            string error = String.Format(Resources.String_ChkRule_NextNothing_2, inf.RedirectName, redirectId);
                            error = String.Format("[{0}]{1}", inf.OptionFile, error);
                            // A missing target is recorded in OptionError with the option file as
                            // prefix, and that branch is skipped.
                            _optionError.Add(error);
                        }
                        else
                        {
                            idList.Add(redirectId);
                            // 再起的に次の判定処理を呼ぶ
                            CheckNextId(next, idList);

                            idList.RemoveRange(0, idList.Count);
                            // idListBackUp is always set here, since this loop runs only when the
                            // rule has redirect options.
                            idList.AddRange(idListBackUp);
                        }
                    }
                }
            }

            if (rule.RedirectOptions.Count != 0)
            {
                idListBackUp.Clear();
            }
        }

        /// <summary>
        /// 指定IDのルールを検索する
        /// </summary>
        /// <param name="nextId">次検索ルールID</param>
        private Rule GetNextRule(int nextId)
        {
            // Linear search that returns the first rule with the ID, or null when none has it;
            // with duplicate IDs the earlier rule wins.
            Rule next = null;
            foreach (Rule rule in _rules.RuleSet)
            {
                if (rule.Id == nextId)
                {
                    // 次index発見
                    next = rule;
                    break;
                }
            }
            return next;
        }

        #endregion

    }
}
