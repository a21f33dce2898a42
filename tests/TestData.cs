using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Lanlenor.Tests
{
    /// <summary>Test data made by the tests: temp folders, text files and .msi packages built from IDT text with msibuild.</summary>
    internal static class TestData
    {
        /// <summary>A new empty folder under the temp folder.</summary>
        public static string NewDir(string prefix)
        {
            // The "N" format gives 32 hex digits without dashes, so each call gets its own folder
            // even when tests run in parallel.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>Writes a text file (creating its folders); returns its path.</summary>
        public static string Write(string dir, string relativePath, string text)
        {
            string path = Path.Combine(dir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// An IDT table: column names, column types, "Table\tKey" line, then rows; fields separated by '|'.
        /// </summary>
        public static string Idt(string columns, string types, string tableAndKeys, params string[] rows)
        {
            // Tabs separate IDT fields, so a field value cannot contain '|'. With no rows, only
            // the three header lines are written.
            return string.Join("\n", new[] { columns, types, tableAndKeys }).Replace('|', '\t') + "\n"
                + (rows.Length > 0 ? string.Join("\n", rows).Replace('|', '\t') + "\n" : string.Empty);
        }

        /// <summary>Builds dir/name.msi from the IDT tables (summary information: Intel;1033).</summary>
        public static string BuildMsi(string dir, string name, params string[] tables)
        {
            string msi = Path.Combine(dir, name + ".msi");
            // Each build gets a fresh upper-case braced GUID, so two packages never share it.
            MsiBuild(msi, "-s", name, "Test", "Intel;1033", Guid.NewGuid().ToString("B").ToUpperInvariant());
            for (int i = 0; i < tables.Length; i++)
                {
                // The third line, "Table\tKey", names the table and thus the .idt file. A table
                // text with fewer than three lines throws here.
                string table = tables[i].Split(new[] { "\n" }, StringSplitOptions.None)[2].Split('\t')[0];
                MsiBuild(msi, "-i", Write(dir, "idt/" + table + ".idt", tables[i]));
            }
            return msi;
        }

        private static void MsiBuild(string msi, params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("msibuild", "\"" + msi + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (Process p = Process.Start(psi))
            {
                // Standard error is read to the end before waiting, so a full pipe cannot stall
                // msibuild.
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, "msibuild " + psi.Arguments + ": " + error);
            }
        }
    }
}
