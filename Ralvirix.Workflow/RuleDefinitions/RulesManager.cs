/*
 * Holds the classes that XmlSerializer reads a rule file into: a Rules root with one Input and a
 * list of Rule entries, each with its condition parts and action parts. Members marked
 * XmlAttribute map to XML attributes, and other properties map to child elements. XmlIgnore
 * members are skipped on read and write and are filled at run time. Each rule carries an int id
 * and next attribute plus start and end flags. Condition and action fields stay plain strings, so
 * the serializer does not check them against the workflow enums.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Ralvirix.ClientPortal.Workflow.PartsCreator;
using Ralvirix.Workflow.Properties;

namespace Ralvirix.ClientPortal.RuleDefinitions
{
    public class Rules
    {
        public Input Input { get; set; } //XSD変換

        public List<Rule> RuleSet { get; set; } // WF変更 WF情報クラスの変更
    }
    public class Input
    {
        [XmlAttribute("type")]//XSD変換
        public string Type { get; set; }
        public string Option { get; set; } //XSD変換
    }

    // WF変更 変更スタート　ルール情報のクラスを変更
    //コピーの必要がなくなったので、自データクラス
    public class Rule
    {
        [XmlAttribute("id")]//XSD変換
        public int Id { get; set; }
        /// <summary>
        /// If the next attribute is absent, NextId keeps 0, the int default.
        /// </summary>
        [XmlAttribute("next")]//XSD変換
        public int NextId { get; set; }
        [XmlAttribute("start")]//XSD変換
        public bool Start { get; set; }
        [XmlAttribute("end")]//XSD変換
        public bool End { get; set; }

        [XmlIgnore]//XSD変換
        public string Result { get; set; }

        public ConditionParts ConditionParts { get; set; }
        public ActionParts ActionParts { get; set; }

        //リダイレクタ対応
        //既存のリダイレクタ時呼び出し用フラグ
        [XmlIgnore]//XSD変換
        public bool IsExistingRuleRedirector { get; set; }
        //列データを保持するリスト
        [XmlIgnore]//XSD変換
        public List<RedirectOption> RedirectOptions {get;set;}
    }

    public class ConditionParts
    {
        [XmlAttribute("relation")]//XSD変換
        public string Relation { get; set; }
        public List<Condition> Conditions { get; set; }
    }
    public class ActionParts
    {
        public List<Action> Actions { get; set; }
    }
    public class Condition
    {
        [XmlAttribute("type")]//XSD変換
        public string Type { get; set; }
        [XmlAttribute("detail")]//XSD変換
        public string Detail { get; set; }
        [XmlAttribute("operator")]//XSD変換
        public string Operator { get; set; }
        [XmlAttribute("value")]//XSD変換
        public string Value { get; set; }
        [XmlAttribute("scope")]//XSD変換
        public string Scope { get; set; }
        [XmlAttribute("pages")]//XSD変換
        public string Pages { get; set; }
        public string Option { get; set; } //XSD変換
    }
    public class Action
    {
        [XmlAttribute("type")]//XSD変換
        public string Type { get; set; }
        [XmlAttribute("scope")]//XSD変換
        public string Scope { get; set; }
        [XmlAttribute("pages")]//XSD変換
        public string Pages { get; set; }
        public string Option { get; set; } //XSD変換
    }
    //WF変更 変更終了

    //リダイレクト先情報
    public class RedirectOption
    {
        public string OptionFile { get; set; }
        public string RedirectName { get; set; }
        /// <summary>
        /// A redirect entry holds several next ids, unlike the single NextId on a Rule.
        /// </summary>
        public List<int> NextIds { get; set; }
    }
}
