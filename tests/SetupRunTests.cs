using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Xunit;

namespace Lanlenor.Tests
{
    public class SetupRunTests
    {
        private const string s_ArpKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string s_MainProductCode = "{A88E1487-0831-4D3D-A9BF-81BF64FF33D5}";
        private const string s_ToolsProductCode = "{1DBBC260-EE4F-4228-A5B2-6A696D045031}";
        private const string s_EditionKey = @"EditionKey=HKEY_LOCAL_MACHINE\SOFTWARE\Siemens\Automation\_InstalledSW\SAMPLE_SUITE";

        [Fact]
        public void FirstInstallInstallsTheSelectedSetupUnits()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle();

            int exitCode = run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle);

            Assert.True(exitCode == 0, run.Output + run.Log);
            Assert.NotNull(run.RegistryValue(s_ArpKey + s_MainProductCode, "DisplayName"));
            Assert.Contains("END executing step SetupUnit (SampleCore), Complete", run.Log);
            Assert.DoesNotContain("Unspecified", File.ReadAllText(Path.Combine(Path.GetDirectoryName(run.LogFile), "Summary.log"))); // each unit's kind once
        }

        [Fact]
        public void UnsupportedSystemOrUnreadableBundleEndsTheRunBeforeAnyStep()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle(dir => File.WriteAllText(Path.Combine(dir, "Resources", "LANLENOR2.ini"),
                File.ReadAllText(Path.Combine(dir, "Resources", "LANLENOR2.ini")).Replace("OSAllowed=Windows61+,Windows6164+", "OSAllowed=Windows100+")));

            // Exit statuses keep only their low 8 bits here, so the expected code is masked; for
            // example, 1633 & 0xFF is 97.
            Assert.Equal(1633 & 0xFF, run.Run("/qn", "/bundlepath=" + bundle)); // InstallPlatformUnsupported
            Assert.Contains("The operating system is not supported", run.Log);

            // Without LANLENOR2.ini the run must fail while reading resources; 5003 & 0xFF is 139.
            Assert.Equal(5003 & 0xFF, run.Run("/qn", "/bundlepath=" + run.Root)); // ResourcesFailed: no Resources\LANLENOR2.ini
            // run.Log holds only the latest run, so this checks that the resources failure came
            // before any step started.
            Assert.DoesNotContain("START executing step", run.Log);
        }
    
        [Fact]
        public void SecondRunModifiesAndArpModeUninstalls()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle();
            Assert.Equal(0, run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle));
            // The default selection leaves the tools product out, so the later modify run is what
            // must add it.
            Assert.Null(run.RegistryValue(s_ArpKey + s_ToolsProductCode, "DisplayName"));

            Assert.Equal(0, run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle, "ADDLOCAL=F_Tools"));
            Assert.Contains("INSTALLMODE = Modify", run.Log);
            Assert.DoesNotContain("RESTORING interrupted installation", run.Log); // the complete first run left nothing to resume
            Assert.DoesNotContain("START executing step SetupUnit (SampleMain)", run.Log);
            Assert.NotNull(run.RegistryValue(s_ArpKey + s_ToolsProductCode, "DisplayName"));

            // The uninstall goes through the edition key alone, with no bundle path, and must
            // remove both products and the bundle's registry entry.
            Assert.Equal(0, run.Run("/qn", "/arpmode", s_EditionKey, "REMOVE=ALL"));
            Assert.Null(run.RegistryValue(s_ArpKey + s_MainProductCode, "DisplayName"));
            Assert.Null(run.RegistryValue(s_ArpKey + s_ToolsProductCode, "DisplayName"));
            Assert.False(run.RegistryKeyExists(@"SOFTWARE\Siemens\Automation\_InstalledSW\Global\Bundles\SampleSuite"));
        }
    
        [Fact]
        public void RecordedSelectionIsPlayedBack()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle();
            // A recording run writes the answers file but installs nothing, as the next assertions
            // show.
            Assert.Equal(0, run.Run("/record", "/bundlepath=" + bundle, "ADDLOCAL=F_Main,F_Core,F_Tools"));
            string record = Path.Combine(Path.GetDirectoryName(run.LogFile), "LANLENOR.rec");
            Assert.True(File.Exists(record));
            Assert.Null(run.RegistryValue(s_ArpKey + s_MainProductCode, "DisplayName"));

            // No ADDLOCAL is given here; the tools product can only come from the recorded
            // selection.
            Assert.Equal(0, run.Run("/qn", "/nooscheck", "/play=" + record, "/bundlepath=" + bundle));
            Assert.NotNull(run.RegistryValue(s_ArpKey + s_ToolsProductCode, "DisplayName"));

            // Only the log message is checked; the exit code of a run with an unreadable answers
            // file is not asserted.
            run.Run("/qn", "/nooscheck", "/play=" + record + ".missing", "/bundlepath=" + bundle);
            Assert.Contains("The answers file could not be read: " + record + ".missing", run.Log);
        }

        [Fact]
        public void DeleteOnFinishListIsHandedToGalneVik()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle();
            string folder = Directory.CreateDirectory(Path.Combine(run.Root, "siwa")).FullName;
            File.WriteAllText(Path.Combine(folder, "a.txt"), "x");
            string list = Path.Combine(run.Root, "siwa.lst");
            // Each line names one entry: "f=" for a file and "d=" for a folder.
            File.WriteAllText(list, "f=" + Path.Combine(folder, "a.txt") + "\nd=" + folder + "\n");

            Assert.Equal(0, run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle, "/deleteonfinish=" + list));

            // This polls for at most 50 × 100 ms, about 5 s, before the folder is expected to be
            // gone.
            for (int i = 0; i < 50 && Directory.Exists(folder); i++)
                Thread.Sleep(100); // GalneVik waits for LANLENOR's end
            Assert.False(Directory.Exists(folder));
            Assert.Contains("Directory deleted: " + folder, File.ReadAllText(Path.Combine(Path.GetDirectoryName(run.LogFile), "GalneVik.log")));
        }
    
        [Fact]
        public void ImmediateRebootIsResumedAfterReboot()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle(dir =>
            {
                // SampleMain asks for a reboot; a checkpoint (R) after it reboots at once
                File.WriteAllText(Path.Combine(dir, "SampleMain", "idt", "InstallExecuteSequence.idt"),
                    "Action\tCondition\tSequence\ns72\tS255\tI2\nInstallExecuteSequence\tAction\nScheduleReboot\t\t6600\n");
                // Moving SampleCore to 20 and SampleTools to 30 puts the checkpoint at 15 between
                // them and SampleMain. Replace is literal, so a change in the XML's whitespace
                // would silently leave the indices unchanged.
                string product = Path.Combine(dir, "Resources", "Product_SampleSuite.xml");
                File.WriteAllText(product, File.ReadAllText(product)
                    .Replace("<SpfCode>SampleCore</SpfCode>\n    <Index>2</Index>", "<SpfCode>SampleCore</SpfCode>\n    <Index>20</Index>")
                    .Replace("<SpfCode>SampleTools</SpfCode>\n    <Index>3</Index>", "<SpfCode>SampleTools</SpfCode>\n    <Index>30</Index>")
                    .Replace("</ProductDs>", "<SetupUnit><SpfCode>Checkpoint_I_R_AfterMain</SpfCode><Index>15</Index></SetupUnit></ProductDs>"));
            });
            string task = Path.Combine(run.Root, "windows", "System32", "Tasks", "ContinueAfterReboot_SampleSuite_1.0.0");

            // 13010 & 0xFF is 210.
            Assert.Equal(13010 & 0xFF, run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle, "ADDLOCAL=F_Tools")); // NotCompleteRebootRequired
            Assert.Contains("/afterreboot", File.ReadAllText(task));
            Assert.EndsWith(";Result=0;InstallException=No;Reboot=Yes", File.ReadAllLines(Path.Combine(run.Root, "windows", "Citamis.str")).Last()); // the Citamis end entry
            Assert.Null(run.RegistryValue(s_ArpKey + "{4A727C75-51B1-4E84-BE23-C15673D89BF2}", "DisplayName")); // SampleCore not yet

            // The resumed run gets no ADDLOCAL, must skip the finished SampleMain step, and must
            // remove the scheduled task.
            Assert.Equal(0, run.Run("/qn", "/nooscheck", "/afterreboot", "/bundlepath=" + bundle));
            Assert.DoesNotContain("START executing step SetupUnit (SampleMain)", run.Log);
            Assert.NotNull(run.RegistryValue(s_ArpKey + "{4A727C75-51B1-4E84-BE23-C15673D89BF2}", "DisplayName"));
            Assert.NotNull(run.RegistryValue(s_ArpKey + s_ToolsProductCode, "DisplayName")); // the selection of the interrupted run
            Assert.False(File.Exists(task));
        }

        [Fact]
        public void FailedErrorTermEndsTheRunUnlessNoTermsCheck()
        {
            LanlenorRun run = new LanlenorRun();
            string missing = Path.Combine(run.Root, "missing.txt");
            // This inserts a [TERMS] section before [1033] and adds its message text TermX to
            // [1033].
            string bundle = run.CopySampleBundle(dir => ChangeIni(dir, "[1033]", "[TERMS]\n{FILE};{" + missing + "};{EXIST};{};{TermX}\n\n[1033]\nTermX=The sample needs " + missing));

            // Terms are checked even in a recording run; 5001 & 0xFF is 137.
            Assert.Equal(5001 & 0xFF, run.Run("/record", "/bundlepath=" + bundle)); // PrerequisitesFailure
            Assert.Contains("ErrorMessage - The sample needs " + missing, run.Log);

            Assert.Equal(0, run.Run("/record", "/notermscheck", "/bundlepath=" + bundle));
        }

        [Fact]
        public void CheckAdminEndsTheRunOfAUserWhoIsNoAdministrator()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle(dir => ChangeIni(dir, "CheckAdmin=0", "CheckAdmin=1"));
            // Run as root, the same administrator check passes.
            Assert.Equal(0, run.Run("/record", "/bundlepath=" + bundle)); // root

            // the user nobody: "mono" starts LANLENOR in a user namespace of its own
            string path = Environment.GetEnvironmentVariable("PATH");
            // First throws if no "mono" is on PATH.
            string mono = path.Split(Path.PathSeparator).Select(dir => Path.Combine(dir, "mono")).First(File.Exists);
            string user = TestData.Write(run.Root, "user/mono", "#!/bin/sh\nexec unshare -U " + mono + " \"$@\"\n");
            Process.Start("chmod", "+x " + user).WaitForExit();
            // Putting the wrapper's folder first on PATH makes the run start through it instead of
            // the real mono.
            Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(user) + Path.PathSeparator + path);
            try
            {
                Assert.Equal(5, run.Run("/record", "/bundlepath=" + bundle)); // AccessDenied
                Assert.Contains("ErrorMessage - The setup needs administrator rights", run.Log);
            }
            finally
            {
                // Environment variables are process-wide, so PATH is restored for the tests that
                // follow.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void InternetExplorerOlderThanMinVersionEndsTheRun()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle(dir => ChangeIni(dir, "[OS]", "[IE]\nCheck=1\nMinVersion=11.0\n\n[OS]"));

            // 5002 & 0xFF is 138.
            Assert.Equal(5002 & 0xFF, run.Run("/record", "/bundlepath=" + bundle)); // InvalidIeVersion: the run's registry has none
            Assert.Contains("ErrorMessage - Internet Explorer 0.0.0.0 is older than 11.0.0.0", run.Log);

            // Giving the run's registry a version of 11.0.9600 meets MinVersion 11.0, so the same
            // bundle now passes.
            TestData.Write(run.Root, "registry/LocalMachine/software/microsoft/internet explorer/values.xml",
                "<values><value name=\"svcVersion\" type=\"string\">11.0.9600.19035</value></values>");
            Assert.Equal(0, run.Run("/record", "/bundlepath=" + bundle));
        }

        [Fact]
        public void NoLockCheckDoesNotLookForBlockers()
        {
            LanlenorRun run = new LanlenorRun();
            // The table lists the setup's own executable, so the in-use check always finds a
            // blocker while the setup runs.
            string bundle = run.CopySampleBundle(dir => File.WriteAllText(Path.Combine(dir, "SampleMain", "idt", "ADS_LANLENOR_FileProcessInUse.idt"),
                "Index\tName\tType\tPath\tAppName\ni2\ts255\ti2\tS255\tS255\nADS_LANLENOR_FileProcessInUse\tIndex\n1\tLANLENOR.exe\t1\t\tSample Suite\n")); // LANLENOR itself

            // 1603 & 0xFF is 67.
            Assert.Equal(1603 & 0xFF, run.Run("/qn", "/nooscheck", "/bundlepath=" + bundle));
            Assert.Contains("Running processes or locked files block the installation: Sample Suite (LANLENOR.exe)", run.Log);

            Assert.Equal(0, run.Run("/qn", "/nooscheck", "/nolockcheck", "/bundlepath=" + bundle));
            Assert.NotNull(run.RegistryValue(s_ArpKey + s_MainProductCode, "DisplayName"));
        }

        [Fact]
        public void SetupLanguageIsTheUsersIfTheBundleOffersItElseItsFirst()
        {
            LanlenorRun run = new LanlenorRun();
            string bundle = run.CopySampleBundle(dir => ChangeIni(dir, "OrderSetupLanguage=1033", "OrderSetupLanguage=1036;1031"));
            string language = Environment.GetEnvironmentVariable("LC_ALL");
            try
            {
                Environment.SetEnvironmentVariable("LC_ALL", "de_DE.UTF-8"); // the kernel32 stand-in's user UI language
                Assert.Equal("1031", RecordedLcid(run, bundle));
                Environment.SetEnvironmentVariable("LC_ALL", "en_US.UTF-8");
                // The English locale is not in the offered list, so the first entry, 1036, is
                // chosen.
                Assert.Equal("1036", RecordedLcid(run, bundle));
            }
            finally
            {
                Environment.SetEnvironmentVariable("LC_ALL", language);
            }
        }

        [Fact]
        public void LogGoesWhereTheIniSaysUnlessTheCommandLineSaysOtherwise()
        {
            LanlenorRun run = new LanlenorRun();
            string folder = Path.Combine(run.Root, "inilogs");
            // With FileCount=2 and two logs already there, the run's new log should push out the
            // oldest. Level=1 should keep warnings and drop INFO lines.
            string bundle = run.CopySampleBundle(dir => ChangeIni(dir, "Level=3", "OEMLogPath=" + folder + "\nName=Sample\nFileCount=2\nLevel=1"));
            TestData.Write(folder, "Sample_20000101_000000.log", "oldest");
            TestData.Write(folder, "Sample_20000102_000000.log", "older");

            Assert.Equal(0, run.Run("/record", "/bundlepath=" + bundle, "/logfile=")); // no log file of the run's own
            // The names sort by their date stamp, so the new log sorts after the two from 2000.
            string[] logs = Directory.GetFiles(folder, "Sample_*.log").OrderBy(file => file).ToArray();
            Assert.Equal(2, logs.Length); // FileCount: the oldest is deleted
            Assert.EndsWith("Sample_20000102_000000.log", logs[0]);
            string log = File.ReadAllText(logs[1]);
            Assert.Contains("| WARNING |", log);
            Assert.DoesNotContain("| INFO    |", log);

            // /loglevel=2 on the command line overrides the ini's Level=1.
            Assert.Equal(0, run.Run("/record", "/bundlepath=" + bundle, "/loglevel=2"));
            Assert.Contains("| INFO    |", run.Log);
        }

        private static string RecordedLcid(LanlenorRun run, string bundle)
        {
            Assert.Equal(0, run.Run("/record", "/bundlepath=" + bundle));
            RecordPlayFile record = new RecordPlayFile();
            Assert.True(record.LoadFile(Path.Combine(Path.GetDirectoryName(run.LogFile), "LANLENOR.rec")));
            return record.ReadValue(RecordPlayFile.Section.COMMANDLINEPARAMETER, RecordPlayFile.Parameter.lcid);
        }

        /// <summary>Replaces a text of the bundle copy's LANLENOR2.ini.</summary>
        private static void ChangeIni(string bundle, string text, string replacement)
        {
            string ini = Path.Combine(bundle, "Resources", "LANLENOR2.ini");
            // Replace is literal; when the text is absent, the ini stays unchanged and no error is
            // raised.
            File.WriteAllText(ini, File.ReadAllText(ini).Replace(text, replacement));
        }
    }
}
