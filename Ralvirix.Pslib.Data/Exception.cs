/*
 * Exception for XPS data errors, with an optional category code. Constructors accept a message, a
 * code or both. Where no code is given, the code keeps the enum default, CannotAccessDocumentFile,
 * the first member.
 */
using System;

namespace Ralvirix.Pslib.Data
{
    public class XpsDataException : Exception
    {
        public XpsDataException()
        {
        }

        public XpsDataException(string message) : base(message)
        {

        }

        public XpsDataException(string message, Exception inner) : base(message)
        {
        }

        public XpsDataException(XpsDataExceptionCode code)
        {
            this.code = code;
        }

        public XpsDataException(string message, XpsDataExceptionCode code) : base(message)
        {
            this.code = code;
        }

        public XpsDataException(string message, Exception inner,
    XpsDataExceptionCode code) : base(message)
        {
            this.code = code;
        }

        /// <summary>
        /// The setter is public, so a handler can read the category or change it after the
        /// exception is built.
        /// </summary>
        public XpsDataExceptionCode code { set; get; }
    }

    public enum XpsDataExceptionCode
    {
        CannotAccessDocumentFile,
        InsufficientPageFiles//ページファイルがたりない
    }
}
