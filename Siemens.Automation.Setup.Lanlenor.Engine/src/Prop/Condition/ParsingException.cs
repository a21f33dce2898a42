/*
 * Carries a parse or evaluation error together with the token text and character position where it
 * occurred. Message combines all three, so callers such as ConditionEvaluator.GetSyntaxError get
 * the position in the text itself.
 */
using System;
using System.Diagnostics;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prop.Condition
{
    /// <summary>
    /// Indicates an error while parsing a condition
    /// </summary>
    [DebuggerDisplay("{Message}")]
    public class ParsingException : Exception
    {            
        /// <summary>
        /// -1 when the parser found no current token.
        /// </summary>
        private int m_Position;
        private string m_UnexpectedString;

        public string UnexpectedString
        {
            get { return m_UnexpectedString; }            
        }

        public int Position
        {
            get { return m_Position; }            
        }

        public ParsingException(int position, string unexpectedString, string errorMessage)
            : this(position, unexpectedString, errorMessage, null)
        {       
        }

        public ParsingException(int position, string unexpectedString, string errorMessage, Exception innerException) 
            : base(errorMessage, innerException)
        {
            this.m_Position = position;
            this.m_UnexpectedString = unexpectedString;
        }


        public override string Message
        {
            get
            {
                // For example, 1.0=(1 gives: Position: 4: Substring '(': Message: Unexpected
                // Token.
                return string.Format("Position: {0}: Substring '{1}': Message: {2}", m_Position, m_UnexpectedString, base.Message);
            }
        }
    }
}
