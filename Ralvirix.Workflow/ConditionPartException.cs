using System;

namespace Ralvirix.ClientPortal.Workflow
{
    /// <summary>
    /// 条件パーツの例外を表す。
    /// </summary>
    public class ConditionPartException : Exception
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConditionPartException()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message"></param>
        public ConditionPartException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public ConditionPartException(string message, Exception inner)
            : base(message)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="code"></param>
        public ConditionPartException(ConditionPartExceptionCode code)
        {
            // Only the code is stored; Message stays the default text supplied by Exception.
            this.code = code;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message"></param>
        /// <param name="code"></param>
        public ConditionPartException(string message, ConditionPartExceptionCode code)
            : base(message)
        {
            // The code is set after the base constructor has stored the message, so a caller can
            // branch on code instead of parsing the text.
            this.code = code;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        /// <param name="code"></param>
        public ConditionPartException(string message, Exception inner, ConditionPartExceptionCode code)
            : base(message)
        {
            this.code = code;
        }

        /// <summary>
        /// 条件パーツの例外コード
        /// </summary>
        public ConditionPartExceptionCode code { get; set; }

    }
}
