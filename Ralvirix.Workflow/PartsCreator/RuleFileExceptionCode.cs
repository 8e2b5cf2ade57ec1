/*
 * Error codes for a rule file that is missing or fails validation.
 */
namespace Ralvirix.ClientPortal.Workflow.PartsCreator
{
    public enum RuleFileExceptionCode
    { 
        FileNotFound,       //ファイルが存在しない
        InvaliedRuleFile    //ルールファイルが不正 (XSDエラー)
    }
}
