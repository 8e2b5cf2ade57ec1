/*
 * Exception for rule file problems that can carry a RuleFileExceptionCode in its code property,
 * alongside the usual message and inner exception. Constructors without a code parameter leave
 * code at its default value. The code-only constructor keeps the base default message.
 */
using System;
using Ralvirix.ClientPortal.Workflow.PartsCreator;

namespace Ralvirix.ClientPortal.Workflow
{
    public class RuleFileException : Exception
    {
        public RuleFileException()
            : base()
        {
        }

        public RuleFileException(string message)
            : base(message)
        {
        }

        public RuleFileException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public RuleFileException(RuleFileExceptionCode code)
        {
            this.code = code;
        }

        public RuleFileException(string message, RuleFileExceptionCode code)
            : base(message)
        {
            this.code = code;
        }

        public RuleFileException(string message, Exception inner, RuleFileExceptionCode code)
            : base(message, inner)
        {
            this.code = code;
        }

        public RuleFileExceptionCode code { get; set; }
    }
}
