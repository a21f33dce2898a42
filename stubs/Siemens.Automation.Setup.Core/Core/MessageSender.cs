// Stand-in for Siemens.Automation.Setup.Core.MessageSender of the maker's library (not served anywhere).
// Base of every engine class that logs: a context stack and log messages with a severity.
// Every message goes to the static event AllMessages, which the LogFile listens to.
using System;
using System.Collections.Generic;

namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// A log message.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string sender, LogMessageSeverity severity, string message, string detail, string context)
        {
            Sender = sender;
            Severity = severity;
            Message = message;
            Detail = detail;
            Context = context;
            Time = DateTime.Now;
        }

        public string Sender { get; private set; }
        public LogMessageSeverity Severity { get; private set; }
        public string Message { get; private set; }
        public string Detail { get; private set; }
        public string Context { get; private set; }
        public DateTime Time { get; private set; }

        public override string ToString()
        {
            string text = Message;
            if (!string.IsNullOrEmpty(Detail))
                text += " - " + Detail;
            if (!string.IsNullOrEmpty(Context))
                text = Context + ": " + text;
            return string.Format("[{0}] {1}", Severity, text);
        }
    }

    /// <summary>
    /// Base class of classes that send log messages.
    /// </summary>
    public class MessageSender
    {
        #region private members
        private readonly Stack<string> m_Context = new Stack<string>();
        private readonly string m_SenderName;
        #endregion

        /// <summary>A sender named after its type.</summary>
        public MessageSender()
        {
        }

        /// <summary>A sender with the given name (for callers that are no MessageSender).</summary>
        public MessageSender(string senderName)
        {
            m_SenderName = senderName;
        }

        /// <summary>Raised for every message of every sender.</summary>
        public static event EventHandler<MessageEventArgs> AllMessages;

        /// <summary>The current context (method) of this sender.</summary>
        public string Context
        {
            get { lock (m_Context) { return m_Context.Count > 0 ? m_Context.Peek() : string.Empty; } }
        }

        public void SetContext(string context)
        {
            lock (m_Context) { m_Context.Push(context); }
        }

        public void RestoreContext()
        {
            lock (m_Context) { if (m_Context.Count > 0) m_Context.Pop(); }
        }

        public void RaiseLogMessage(string message)
        {
            RaiseLogMessage(LogMessageSeverity.Information, message, null);
        }

        public void RaiseLogMessage(LogMessageSeverity severity, string message)
        {
            RaiseLogMessage(severity, message, null);
        }

        public void RaiseLogMessage(LogMessageSeverity severity, string message, string detail)
        {
            RaiseLogMessage(severity, message, detail, Context);
        }

        /// <summary>Sends a message with an explicit context.</summary>
        public void RaiseLogMessage(LogMessageSeverity severity, string message, string detail, string context)
        {
            Publish(this, new MessageEventArgs(m_SenderName ?? GetType().Name, severity, message, detail, context));
        }

        public void RaiseLogMessage(Exception exception)
        {
            RaiseLogMessage(LogMessageSeverity.Error, exception.Message, exception.ToString());
        }

        public void RaiseLogMessage(LogMessageSeverity severity, Exception exception)
        {
            RaiseLogMessage(severity, exception.Message, exception.ToString());
        }

        public void RaiseLogMessage(string message, Exception exception)
        {
            RaiseLogMessage(LogMessageSeverity.Error, message, exception.ToString());
        }

        /// <summary>Sends a message for a caller that is no MessageSender.</summary>
        public static void RaiseLogMessage(string sender, LogMessageSeverity severity, string message, string detail, string context)
        {
            Publish(sender, new MessageEventArgs(sender, severity, message, detail, context));
        }

        private static void Publish(object sender, MessageEventArgs e)
        {
            EventHandler<MessageEventArgs> handler = AllMessages;
            if (handler != null)
                handler(sender, e);
        }
    }
}
