// Stand-in for Siemens.Automation.Setup.Core.Tools.CabCompression of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// Makes a .cab file of a list of files by calling the cabinet tool gcab ("gcab -c [-z] -n out.cab files...").
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Siemens.Automation.Setup.Core.Tools
{
    /// <summary>
    /// Creates a cabinet file from the files in <see cref="Files"/>.
    /// </summary>
    public class CabCompression : IDisposable
    {
        #region public types
        /// <summary>Compression of the cabinet.</summary>
        public enum CompressionType
        {
            /// <summary>Files are stored uncompressed.</summary>
            None,
            /// <summary>MSZIP compression.</summary>
            MsZip
        }
        #endregion

        #region private members
        private const string s_CabTool = "gcab";
        private readonly string m_CabinetPath;
        private readonly List<string> m_Files = new List<string>();
        #endregion

        /// <summary>A cabinet that will be written to <paramref name="cabinetPath"/>.</summary>
        public CabCompression(string cabinetPath)
        {
            m_CabinetPath = cabinetPath;
            CompType = CompressionType.MsZip;
        }

        #region properties
        /// <summary>Files to put into the cabinet (stored without their folders).</summary>
        public List<string> Files
        {
            get { return m_Files; }
        }

        /// <summary>Compression to use.</summary>
        public CompressionType CompType { get; set; }
        #endregion

        #region methods
        /// <summary>True if the cabinet tool can be started.</summary>
        public static bool CanUseCabCompression()
        {
            string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            foreach (string dir in path.Split(Path.PathSeparator))
            {
                if (dir.Length > 0 && (File.Exists(Path.Combine(dir, s_CabTool)) || File.Exists(Path.Combine(dir, s_CabTool + ".exe"))))
                    return true;
            }
            return false;
        }

        /// <summary>True if a file of that full path is in the list already.</summary>
        public bool FileIsAlreadyInList(string file)
        {
            string full = Path.GetFullPath(file);
            foreach (string listed in m_Files)
            {
                if (string.Equals(Path.GetFullPath(listed), full, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>Writes the cabinet; returns its path. Throws an IOException if the tool fails.</summary>
        public string CreateCabinet()
        {
            StringBuilder args = new StringBuilder("-c -n ");
            if (CompType == CompressionType.MsZip)
                args.Append("-z ");
            args.Append(Quote(m_CabinetPath));
            foreach (string file in m_Files)
                args.Append(' ').Append(Quote(file));

            ProcessStartInfo start = new ProcessStartInfo(s_CabTool, args.ToString())
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new IOException(string.Format("{0} failed with exit code {1}: {2}", s_CabTool, process.ExitCode, error));
            }
            return m_CabinetPath;
        }

        /// <summary>Forgets the file list.</summary>
        public void Dispose()
        {
            m_Files.Clear();
        }
        #endregion

        private static string Quote(string text)
        {
            return "\"" + text.Replace("\"", "\\\"") + "\"";
        }
    }
}
