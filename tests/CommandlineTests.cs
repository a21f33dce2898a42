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
        public void InstallerParsesTheCommandLine()
        {
            Installer.InitInstaller(new[] { "/qn", "/bundlepath=/tmp/bundle", "/loglevel=3", "ADDLOCAL=A,B" });

            Commandline cmd = Installer.CommandLine;
            Assert.Equal(INSTALLUILEVEL.INSTALLUILEVEL_NONE, cmd.UiLevel);
            Assert.True(cmd.UnattendedMode);
            Assert.Equal("/tmp/bundle", cmd.BundleDir);
            Assert.Equal(3, cmd.LogLevel);
            Assert.Equal("A,B", cmd.Properties["addlocal"]);
        }

        [Fact]
        public void BadLogLevelIsLoggedAndIgnored()
        {
            List<MessageEventArgs> messages = new List<MessageEventArgs>();
            Commandline cmd = new Commandline(null);
            EventHandler<MessageEventArgs> collect = (s, e) => { if (s == cmd) messages.Add(e); };
            MessageSender.AllMessages += collect;

            cmd.ParseCommandLineArgs(new[] { "/loglevel=high" });
            MessageSender.AllMessages -= collect;

            Assert.Equal(-1, cmd.LogLevel);
            Assert.Contains(messages, m => m.Severity == LogMessageSeverity.Error);
        }
    }
}
