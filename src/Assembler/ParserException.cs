/*
 * Carries a parsing failure, either as a message or as the CodeLine that failed, and prints it to
 * the console. A parser throws it with a formatted message or with the failing CodeLine. Whoever
 * catches it calls PrintError, which uses the CodeLine details when present and falls back to the
 * message otherwise.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace Assembler
{
    [Serializable]
    public class ParserException : Exception
    {
        public CodeLine InvalidCodeLine
        {
            get; set;
        }

        public ParserException() : base() { }

        public ParserException(string message) : base(message) { }

        /// <summary>
        /// The message is built with string.Format, so args must match the placeholders in format
        /// or string.Format throws FormatException.
        /// </summary>
        public ParserException(string format, params object[] args)
            : base(string.Format(format, args)) { }

        public ParserException(string message, System.Exception innerException) 
            : base(message, innerException) { }

        public ParserException(string format, Exception innerException, params object[] args)
            : base(string.Format(format, args), innerException) { }

        /// <summary>
        /// Keeps the base default message and stores the failing line, which sends PrintError into
        /// its CodeLine branch.
        /// </summary>
        public ParserException(CodeLine codeLine) : base()
        {
            this.InvalidCodeLine = codeLine;
        }

        [ SecurityPermissionAttribute( SecurityAction.Demand, SerializationFormatter = true ) ]
        public override void GetObjectData( SerializationInfo info, StreamingContext context ) 
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Error text goes to standard error, while the blank separator lines go through
        /// Console.WriteLine to standard output. The Problem line is printed only when
        /// ParserErrorText is non-empty.
        /// </summary>
        public void PrintError()
        {
            if (this.InvalidCodeLine != null)
            {
                // The parser may have identified the exact code line that caused the exception.
                Console.Error.WriteLine("Error: The file \"{0}\" has at least one incorrect code line.",
                    this.InvalidCodeLine.CodeFile.Filename);
                Console.WriteLine();
                Console.Error.WriteLine("[Line {0}] {1}", this.InvalidCodeLine.LineNumber,
                    this.InvalidCodeLine.ToString());
                if( this.InvalidCodeLine.ParserErrorText.Length >0 )
                {
                    Console.WriteLine();
                    Console.Error.WriteLine( "Problem: {0}", this.InvalidCodeLine.ParserErrorText );
                    Console.WriteLine();
                }
            }
            else
            {
                if (this.Message.Length > 0)
                {
                    Console.Error.WriteLine("Error: {0}", this.Message);
                }
                else
                {
                    Console.Error.WriteLine("Error: The source code parser found an issue and stopped.");
                }
            }
        }
    }
}
