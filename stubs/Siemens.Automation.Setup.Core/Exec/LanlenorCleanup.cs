// Stand-in for Siemens.Automation.Setup.Core.Tools.LanlenorCleanup and CleanupEntry of the maker's library (not served anywhere).
using System;
using System.Collections.Generic;
using System.IO;

namespace Siemens.Automation.Setup.Core.Tools
{
    /// <summary>
    /// A file or directory that could not be deleted during the setup and has to be deleted by the cleaner
    /// (GalneVik) after the setup program has ended.
    /// </summary>
    public class CleanupEntry
    {
        /// <summary>What to delete.</summary>
        public enum EntryArt
        {
            /// <summary>A file (list line f=).</summary>
            File,
            /// <summary>A directory, only if it is empty (list line d=).</summary>
            DirectoryIfEmpty
        }

        private readonly EntryArt m_Art;
        private readonly string m_Path;

        /// <summary>Creates an entry.</summary>
        public CleanupEntry(EntryArt art, string path)
        {
            m_Art = art;
            m_Path = path;
        }

        /// <summary>What to delete.</summary>
        public EntryArt Art
        {
            get { return m_Art; }
        }

        /// <summary>Full path of the file or directory.</summary>
        public string Path
        {
            get { return m_Path; }
        }

        /// <summary>The line of the cleaner's list file.</summary>
        public override string ToString()
        {
            return (m_Art == EntryArt.File ? "f=" : "d=") + m_Path;
        }
    }

    /// <summary>
    /// Collects the entries for the cleaner (singleton) and writes them as the cleaner's list file.
    /// </summary>
    public class LanlenorCleanup
    {
        private static LanlenorCleanup s_Instance;
        private static readonly object s_Lock = new object();
        private readonly List<CleanupEntry> m_Entries = new List<CleanupEntry>();

        private LanlenorCleanup()
        {
        }

        /// <summary>The one instance.</summary>
        public static LanlenorCleanup GetInstance()
        {
            lock (s_Lock)
            {
                if (s_Instance == null)
                    s_Instance = new LanlenorCleanup();
                return s_Instance;
            }
        }

        /// <summary>The entries to delete after the setup.</summary>
        public List<CleanupEntry> Entries
        {
            get { return m_Entries; }
        }

        /// <summary>
        /// Writes the entries as list file for the cleaner (GalneVik /lstfile): files first, then the
        /// directories, deepest first. Returns false if there is nothing to write.
        /// </summary>
        public bool WriteListFile(string path)
        {
            if (m_Entries.Count == 0)
                return false;
            List<string> lines = new List<string>();
            lines.Add("; LANLENOR cleanup list " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            List<CleanupEntry> dirs = new List<CleanupEntry>();
            foreach (CleanupEntry entry in m_Entries)
            {
                if (entry.Art == CleanupEntry.EntryArt.File)
                    lines.Add(entry.ToString());
                else
                    dirs.Add(entry);
            }
            dirs.Sort(delegate (CleanupEntry a, CleanupEntry b) { return b.Path.Length.CompareTo(a.Path.Length); });
            foreach (CleanupEntry entry in dirs)
                lines.Add(entry.ToString());
            File.WriteAllLines(path, lines.ToArray());
            return true;
        }
    }
}
