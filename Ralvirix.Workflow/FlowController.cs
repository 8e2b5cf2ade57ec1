/*
 * Runs one job's rule flow: starting from the rule set marked Start, it judges that set's
 * condition parts, and on a match initializes and then executes its action parts, following a next
 * id to another rule set until one is marked End. Each executed action overwrites the next id read
 * from the rule set, so the last action that ran decides where the flow goes. Pages hit by
 * conditions are collected and handed to actions whose scope is HitPage. CancelFlow, called from
 * another thread, raises a volatile flag that the flow thread checks after each condition judge
 * and each action execute. Dispose releases the parts of all rule sets afterwards.
 */
using Ralvirix.ClientPortal.Workflow.PartsCreator;
using Ralvirix.Pslib.Util;
using Ralvirix.Pslib.Util.WebClient;
using Ralvirix.Workflow.Properties;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;

namespace Ralvirix.ClientPortal.Workflow
{
    /// <summary>
    /// 引数のRuleSetに従って、パーツを実行する
    /// </summary>
    public class FlowController : IDisposable
    {
        /// <summary>
        /// Rule sets of this job, searched in list order by Start flag and by Id; their condition
        /// and action parts are released in Dispose.
        /// </summary>
        private List<RuleSet> _ruleSetList;

        /// <summary>
        /// Written by CancelFlow on another thread and read by the flow thread. It is only checked
        /// between parts, so a Judge or Execute that is already running completes first.
        /// </summary>
        private volatile bool _isCancelFlow = false;

        internal FlowController(List<RuleSet> ruleSetList)
        {
            _ruleSetList = ruleSetList;
        }

        /// <summary>
        /// Flowを実行する
        /// </summary>
        internal void ExecuteFlow(string myJobId, string documentName)
        {
            Logger.Debug("execute:" + Thread.CurrentThread.Name);

            try
            {
                Logger.Debug("Workflow start...");

                // 次のルールセットIDの定義
                int nextId = 0;
                // Passed by reference to JudgeCondition and ExecuteActions and never reset, so
                // once set it stops the loop at the check after the next judge and also skips
                // SendUsageLog.
                bool isCanceld = false;

                // Throws when no rule set has Start true. Each rule set reached by the loop must
                // carry a NextId value, because NextId.Value is read before judging; a missing
                // value throws InvalidOperationException into the general catch below.
                RuleSet rs = GetStartRuleSet();
                //Flow実行ループ
                while (true)
                {
                    //次のルールセットIDの設定
                    nextId = rs.NextId.Value;

                    //条件パーツ実行部
                    List<int> hitPages = new List<int>();
                    // hitPages starts empty for each rule set, so only pages hit by this set's own
                    // conditions reach its HitPage actions.
                    bool judged = JudgeCondition(rs, hitPages, ref isCanceld);
                    // Checked before the match result so a cancel seen during judging skips the
                    // actions. If ExecuteActions raised the flag on the previous pass without
                    // IsEnd, the loop moves to the next rule set and stops here after judging it.
                    if (isCanceld)
                    {
                        //キャンセル操作優先
                        break;
                    }
                    #region "ここから処理分け"
                    //条件MATCHの場合

                    if (judged)
                    {
                        bool isValid = true;
                        // A matched rule set without actions ends the flow: this break leaves the
                        // while loop directly, with only log output and no job-canceled
                        // notification to the user.
                        if (rs.ActionParts == null
                            || rs.ActionParts.Actions == null
                            || rs.ActionParts.Actions.Count == 0)
                        {
                            //アクションは最低でも1つ以上あること
                            isValid = false;
                            rs.End = true;
                            Logger.Error("Action is nothing.");
                            Logger.Info("The workflow will be canceled.");
                            break;
                        }

                        //ルールにあるアクションを１つずつ初期化します。
                        foreach (var acion in rs.ActionParts.Actions)
                        {
                            // Every action is initialized before any of them executes, so one
                            // invalid parameter stops the rule set before any action runs. This
                            // break only leaves the foreach; the End flag set here is what stops
                            // the while loop at the End check below.
                            if (!acion.Initialize())
                            {
                                isValid = false;
                                rs.End = true;
                                Logger.Error("Action parameter is invalid.");
                                Logger.Info("The workflow will be canceled.");
                                break;
                            }
                        }

                        if (isValid)
                        {
                            //アクション実行部
                            ExecuteActions(rs, ref nextId, hitPages, ref isCanceld);
                        }
                    }
                    #endregion

                    #region "終了条件判定"
                    //終了条件のチェック
                    if (rs.End == true)
                    {
                        // Reached both after the failure paths above and after an action with
                        // IsEnd, whose value ExecuteActions copies into End. An unmatched rule set
                        // moves on with the NextId read at the top of the loop.
                        break;
                    }
                    #endregion

                    //対象ルールセットを取得する。
                    rs = GetTargetRuleSet(nextId);

                }

                //ジョブ終了時にサーバーに使用状況を送信する
                if (!isCanceld)
                {
                    // Skipped whenever isCanceld is set, which ExecuteActions does both for a
                    // cancel and for an action that ends the flow.
                    SendUsageLog();
                }
            }
            catch (ThreadAbortException)
            {
                //スレッド中止では処理しない
            }catch(OutOfMemoryException ex)
            {
                // Out of memory gets its own message resource; only the exception message is
                // logged, without stack trace.
                NotifyErrorMessage(documentName, Resources.String_JobCanceled_OutOfMemory);
                Logger.Error(ex.Message);
            }
            catch (Exception ex)
            {
                // Any other failure, including a missing start or target rule set, is shown to the
                // user as a canceled job formatted with the document name. Nothing is rethrown, so
                // ExecuteFlowThread goes on with its end-of-flow steps.
                NotifyErrorMessage(documentName, Resources.String_JobCanceled);
                Logger.Error(ex.Message + "\r\n" + ex.StackTrace);
            }
            finally
            {
                // Runs on every exit, including thread abort and errors.
                GC.Collect();
                Logger.Debug("Workflow end.");
            }
        }

        /// <summary>
        /// 開始のルールセットを取得する
        /// </summary>
        /// <returns>RuleSet</returns>
        private RuleSet GetStartRuleSet()
        {
            RuleSet targetRuleSet = null;
            // The first rule set in list order with Start true is used; any later one is ignored.
            foreach (RuleSet rs in _ruleSetList)
            {
                if (rs.Start == true)
                {
                    targetRuleSet = rs;
                    break;
                }
            }
            if (targetRuleSet == null)
            {
                throw new Exception("StartRuleSet is not found.");
            }

            return targetRuleSet;
        }

        /// <summary>
        /// 指定したidのルールセットを取得する。
        /// </summary>
        /// <param name="targetId">ターゲットとなる id</param>
        /// <returns>RuleSet</returns>
        private RuleSet GetTargetRuleSet(int targetId)
        {
            RuleSet targetRuleSet = null;
            // With duplicate ids the first set in list order wins; an id without a set throws,
            // which ExecuteFlow reports as a canceled job.
            foreach (RuleSet rs in _ruleSetList)
            {
                if (rs.Id == targetId)
                {
                    targetRuleSet = rs;
                    break;
                }
            }

            if (targetRuleSet == null)
            {
                throw new Exception("TargetRuleSet is not found.");
            }

            return targetRuleSet;
        }

        /// <summary>
        ///  アクションを順次実行する
        /// </summary>
        /// <param name="ruleSet"></param>
        /// <param name="targetId"></param>
        /// <param name="hitPages"></param>
        private void ExecuteActions(RuleSet ruleSet, ref int targetId, List<int> hitPages, ref bool isCanceled)
        {
            //ルールにあるアクションを１つずつ実行します。
            foreach (var acion in ruleSet.ActionParts.Actions)
            {
                // Pages are replaced before Execute, so a HitPage action only sees pages from this
                // rule set's matching conditions.
                if (acion.Scope == ActionScope.HitPage)
                {
                    //ScopeがHitPageの場合、
                    //条件パーツでヒットしたページを設定する。
                    ChangeScope(hitPages, acion);
                }
                // Every action receives the Result of the last condition judged for this rule set;
                // for a set without conditions it keeps whatever Result the set already holds.
                acion.Result = ruleSet.Result;
                //アクション実行
                acion.Execute();
                // Close follows Execute directly, so each action is closed before the next one
                // runs. The NextId read next overwrites targetId each time: actions with NextId 3
                // and then 5 send the flow to rule set 5.
                acion.Close();

                //ターゲットルールセットIDを保存
                targetId = acion.NextId;

                //終了条件の設定
                if (acion.IsEnd || _isCancelFlow)
                {
                    Logger.Debug(string.Format("_isCancelFlow={0}", _isCancelFlow));

                    //終了条件が設定されたor キャンセルされた場合
                    ruleSet.End = acion.IsEnd;
                    // End copies IsEnd, so a pure cancel leaves End false, while isCanceled is set
                    // in both cases and the remaining actions are skipped.
                    isCanceled = true;
                    break;
                }
            }
        }

        private void ChangeScope(List<int> hitPages, IActionPart actionPart)
        {
            // Clears the action's page list and fills it with the hit pages: hits [2, 5] turn any
            // earlier Pages into [2, 5], and no hits leave it empty.
            actionPart.Pages.RemoveAll(s => true);
            foreach (int hp in hitPages)
            {
                int? p = hp;
                actionPart.Pages.Add(p);
            }
        }

        /// <summary>
        /// 条件判定
        /// </summary>
        /// <param name="ruleSet"></param>
        /// <param name="isCanceled"></param>
        /// <returns></returns>
        private bool JudgeCondition(RuleSet ruleSet, List<int> hitPages, ref bool isCanceled)
        {
            //条件をMATCHさせていればTrueを、そうでなければfalseを返す
            bool ret = false;

            // With any HitPage action in the set, conditions must report every matching page, so
            // OR stops short-circuiting below and each condition is told not to return
            // immediately.
            bool isHitPage = IsIncludeHitPageScope(ruleSet);

            ConditionParts condParts = ruleSet.ConditionParts;

            //条件なしは無条件（常にMATCH状態）で実行する。
            if (condParts == null
                || condParts.Conditions == null
                || condParts.Conditions.Count == 0)
            {

                // Result is not updated on this path, and the rule redirector override below is
                // not applied.
                ret = true;

            }
            else
            {
                foreach (var cond in condParts.Conditions)
                {
                    // Each condition is initialized just before its judge and closed exactly once
                    // on every path below: cancel, match with continue or break, AND miss, or the
                    // close at the end of the loop body.
                    cond.Initialize();
                    //そのまま戻るかどうかをHitPageで調整する
                    SetIsReturnImmediately(cond, isHitPage);
                    //条件判定
                    bool condRet = cond.Judge();
                    // Checked after Judge so a cancel during a long judge is seen as soon as it
                    // returns; that judge's result is discarded and Result keeps its previous
                    // value.
                    if (_isCancelFlow)
                    {
                        Logger.Debug("Workflow cancel.");

                        cond.Close();
                        isCanceled = true;
                        break;
                    }
                    // Overwritten by every condition judged, so the Result given to the actions is
                    // that of the last condition evaluated.
                    ruleSet.Result = cond.Result;

                    if (condRet)
                    {
                        ret = true;

                        //ヒットしたページを取得
                        AddHitPages(cond, hitPages);

                        // Judging continues after a match under AND, under any relation other than
                        // OR, and under OR when hit pages are needed. OR with results [false,
                        // true, true] and a HitPage action judges all three and collects pages
                        // from both matches; without one it stops at the second.
                        if (!condParts.Relation.Equals(RELATION_OR) || isHitPage)
                        {
                            // ヒットページ取得のため、次の条件も確認する
                            cond.Close();
                            continue;
                        }

                        //ORなら、即終了
                        cond.Close();
                        break;
                    }
                    else
                    {
                        // Only AND stops on a miss and turns the result false even after earlier
                        // matches: AND with [true, true, false] returns false. Under other
                        // relations a miss just moves on, so ret stays true if any condition
                        // matched.
                        if (condParts.Relation.Equals(RELATION_AND))
                        {
                            //ANDならbreak
                            ret = false;
                            cond.Close();
                            break;
                        }
                    }

                    cond.Close();
                }

                //ルールリダイレクターを含むのなら強制的にTrueにする
                ret = ruleSet.IsExistingRuleRedirector ? true : ret;
            }
            // A rule set with a rule redirector counts as matched whenever it has conditions, even
            // if every one of them failed.
            return ret;
        }

        private void SetIsReturnImmediately(IConditionPart conditionPart, bool isHitPage)
        {
            if (isHitPage)
            {
                //HitPageの場合は全ページの条件を作る必要があるためfalse
                conditionPart.IsReturnImmediately = false;
            }
            else
            {
                conditionPart.IsReturnImmediately = true;
            }
        }

        private bool IsIncludeHitPageScope(RuleSet ruleSet)
        {
            // Without an action list there can be no HitPage action, so OR conditions may stop at
            // the first match.
            if (ruleSet.ActionParts == null || ruleSet.ActionParts.Actions == null)
            {
                return false;
            }

            foreach (var action in ruleSet.ActionParts.Actions)
            {
                if (action.Scope == ActionScope.HitPage)
                {
                    return true;
                }
            }

            return false;
        }

        private void AddHitPages(IConditionPart conditionPart, List<int> hitPages)
        {
            if (conditionPart.HitPages == null)
            {
                //条件部品によっては存在しない場合もあるため
                return;
            }
            foreach (int? pageNo in conditionPart.HitPages)
            {
                int pageNoInt = (int)pageNo;
                // Pages are merged as a sorted set across all matching conditions: hits [4, 2]
                // added to [1, 4] give [1, 2, 4].
                if (!hitPages.Contains(pageNoInt))
                {
                    //同ページは追加しない
                    hitPages.Add(pageNoInt);
                }
            }

            hitPages.Sort();

        }

        /// <summary>
        /// ジョブ終了時にルールフロー使用情報をサーバーに送信する
        /// </summary>
        private void SendUsageLog()
        {
            // Only the exact string "true" enables this extra record; a missing key or "True" does
            // not.
            if (ConfigurationManager.AppSettings["RuleCustomized"] == "true")
            {
                // カスタムルールを利用して処理を実行した印
                try
                {
                    // Each record is written in its own try, so a failing first write does not
                    // stop the second, and neither failure ends the flow.
                    UsageLoggerNotifier.WriteWithId(UsageLoggerFunction.RuleCustomized, PLUGIN_ID_SLNX_BASE);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.ToString());
                }
            }

            // ルールフローを実行した印
            try
            {
                UsageLoggerNotifier.WriteWithId(UsageLoggerFunction.FlowControllerFlowExecuted, PLUGIN_ID_SLNX_BASE);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
            }
        }

        // 指定した文字列を設定してエラーメッセージを通知する
        private void NotifyErrorMessage(string jobName, string messageFormat)
        {
            string uid = "";
            // messageFormat must take the job name as {0}; the notice is sent with an empty uid.
            string message = string.Format(messageFormat, jobName);
            ClientPortalNotifier.Info(uid, message);
        }

        //条件パーツ、アクションパーツ等のdispose
        public void Dispose()
        {
            // Disposes the parts of every rule set, including sets the flow never reached; a null
            // ConditionParts or ActionParts, or a null list inside them, is skipped.
            foreach (var ruleSet in _ruleSetList)
            {
                ConditionParts conditionParts = ruleSet.ConditionParts;
                if (conditionParts != null && conditionParts.Conditions != null)
                {
                    foreach (var conditionPart in conditionParts.Conditions)
                    {
                        conditionPart.Dispose();
                    }
                }

                ActionParts actionParts = ruleSet.ActionParts;
                if (actionParts != null && actionParts.Actions != null)
                {
                    foreach (var actionPart in actionParts.Actions)
                    {
                        actionPart.Dispose();
                    }
                }
            }
        }

        private static readonly string PLUGIN_ID_SLNX_BASE = "com.ralvirix.gamelan.plugin.slnx.base";
        /// <summary>
        /// Relations are compared as the enum names in string form, so a rule set's Relation must
        /// equal "OR" or "AND" exactly to take those branches.
        /// </summary>
        private static readonly string RELATION_OR = ConditonRelation.OR.ToString();
        private static readonly string RELATION_AND = ConditonRelation.AND.ToString();

        public void CancelFlow()
        {
            Logger.Debug("CancelFlow");
            // Only raises the flag; the flow thread stops at its next check, so this returns
            // before the flow has actually ended.
            _isCancelFlow = true;
        }

    }
}
