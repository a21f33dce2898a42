using System;
using System.Collections.Generic;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Interop;
using Siemens.Automation.Setup.Lanlenor.Engine;
using Xunit;

namespace Lanlenor.Tests
{
    public class CommandlineTests
    {
        [Fact]
        public void BadLogLevelIsLoggedAndIgnored()
        {
            List<MessageEventArgs> messages = new List<MessageEventArgs>();
            Commandline cmd = new Commandline(null);
            // AllMessages is static and carries messages from every sender, so only those sent by
            // this Commandline are kept.
            EventHandler<MessageEventArgs> collect = (s, e) => { if (s == cmd) messages.Add(e); };
            MessageSender.AllMessages += collect;

            cmd.ParseCommandLineArgs(new[] { "/loglevel=high" });
            // Unsubscribing right after parsing keeps this handler off the static event for the
            // other tests.
            MessageSender.AllMessages -= collect;

            // -1 shows that the invalid value left the log level unset.
            Assert.Equal(-1, cmd.LogLevel);
            Assert.Contains(messages, m => m.Severity == LogMessageSeverity.Error);
        }
    }
}
