/*
 * Exception that carries a WholePrintTicketExceptionCode in its code property, alongside the usual
 * message and inner exception.
 */
using System;

namespace Ralvirix.Pslib.Ptpc.RalvirixFeature
{
    /// <summary>
    /// 【インターフェース名】
    /// RalvirixPrintTicketクラス内でスローされる例外クラス。
    /// 【機能】
    /// 成形済みのプリントチケットを返却できない場合にスローされる。
    /// コードによって、不正なプリントチケットかを判断する。
    /// </summary>
    public class WholePrintTicketException : Exception
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WholePrintTicketException() { }
        /// <summary>
        /// Constructors without a code parameter leave code at 0, which is InvalidPrintTicket, so a
        /// handler cannot tell an omitted code from an explicit InvalidPrintTicket.
        /// </summary>
        public WholePrintTicketException(string message) : base(message) { }
        public WholePrintTicketException(string message, Exception inner) : base(message, inner) { }
        public WholePrintTicketException(WholePrintTicketExceptionCode code)
        {
            this.code = code;
        }
        public WholePrintTicketException(string message , WholePrintTicketExceptionCode code) : base(message)
        {
            this.code = code;
        }
        public WholePrintTicketException(string message, Exception inner , WholePrintTicketExceptionCode code) : base(message, inner)
        {
            this.code = code;
        }

        public WholePrintTicketExceptionCode code { get; set; }

    }

}
