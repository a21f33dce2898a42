using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using GalneVik;
using Xunit;

namespace Lanlenor.Tests
{
    public class GalneVikTests
    {
        /// <summary>
        /// Returns the id of a process that has already exited, so the Cleaner is handed an owner
        /// that is no longer running.
        /// </summary>
        private static int EndedProcessId()
        {
            using (Process p = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.Id;
            }
        }

        /// <summary>
        /// Writes the list as cleanup.lst in dir, runs the Cleaner on it, and requires the list
        /// file to be gone afterwards.
        /// </summary>
        private static void RunCleaner(string dir, string list)
        {
            string lst = Path.Combine(dir, "cleanup.lst");
            File.WriteAllText(lst, list);
            try
            {
                new Cleaner(EndedProcessId(), lst, dir, false).Start();
            }
            catch (Win32Exception)
            {
                // Mono cannot start the LanlenorCleanUp.bat that ends the run (no cmd.exe)
            }
            // Checked after the catch, so the list must already be deleted when the final batch
            // start throws.
            Assert.False(File.Exists(lst));
        }

        [Fact]
        public void DeletesListedEntriesAndLogs()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gv" + Guid.NewGuid().ToString("N"))).FullName;
            string file = Path.Combine(dir, "a.txt");
            string empty = Directory.CreateDirectory(Path.Combine(dir, "empty")).FullName;
            string full = Directory.CreateDirectory(Path.Combine(dir, "full")).FullName;
            File.WriteAllText(file, "x");
            File.WriteAllText(Path.Combine(full, "b.txt"), "x");

            // A comment line, one f=, d= and df= entry each, and one unrecognized line, which is
            // the only one expected in the log.
            RunCleaner(dir, "; comment\nf=" + file + "\nd=" + empty + "\ndf=" + full + "\nbogus\n");

            Assert.False(File.Exists(file));
            Assert.False(Directory.Exists(empty));
            Assert.False(Directory.Exists(full));
            string log = File.ReadAllText(Path.Combine(dir, "GalneVik.log"));
            Assert.Contains("Not recognized line: bogus", log);
        }

        [Fact]
        public void KeepsNotEmptyDirectoryThatIsNotForced()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gv" + Guid.NewGuid().ToString("N"))).FullName;
            string full = Directory.CreateDirectory(Path.Combine(dir, "full")).FullName;
            File.WriteAllText(Path.Combine(full, "b.txt"), "x");

            // Plain d= on a directory with content: unlike df=, it stays and is logged.
            RunCleaner(dir, "d=" + full + "\n");

            Assert.True(File.Exists(Path.Combine(full, "b.txt")));
            Assert.Contains("Ignore not empty directory", File.ReadAllText(Path.Combine(dir, "GalneVik.log")));
        }
    }
}
