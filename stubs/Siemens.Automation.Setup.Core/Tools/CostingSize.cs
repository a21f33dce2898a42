// Stand-in for Siemens.Automation.Setup.Core.Tools.CostingSize of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// Disk space a selection needs, summed per drive: the system drive, the drive of the installation folder and the temp drive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Siemens.Automation.Setup.Core.Tools.Setup;

namespace Siemens.Automation.Setup.Core.Tools
{
    /// <summary>
    /// Disk cost in bytes, per kind (system, installation folder, temp) and per drive.
    /// </summary>
    public class CostingSize
    {
        #region private members
        private readonly SortedDictionary<string, decimal> m_Drives = new SortedDictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
        #endregion

        #region construction
        /// <summary>No cost.</summary>
        public CostingSize()
        {
        }

        /// <summary>A cost on the system drive, on the drive of <paramref name="installDir"/> and on the temp drive.</summary>
        public CostingSize(decimal systemSize, decimal installDirSize, decimal tempSize, string installDir)
        {
            SystemSize = systemSize;
            InstallDirSize = installDirSize;
            TempSize = tempSize;
            AddToDrive(GetDrive(Environment.SystemDirectory), systemSize);
            AddToDrive(GetDrive(installDir), installDirSize);
            AddToDrive(GetDrive(Path.GetTempPath()), tempSize);
        }
        #endregion

        #region properties
        /// <summary>Bytes on the system drive.</summary>
        public decimal SystemSize { get; private set; }

        /// <summary>Bytes in the installation folder.</summary>
        public decimal InstallDirSize { get; private set; }

        /// <summary>Bytes in the temp folder during the installation.</summary>
        public decimal TempSize { get; private set; }

        /// <summary>Sum of all bytes.</summary>
        public decimal TotalSize
        {
            get { return SystemSize + InstallDirSize + TempSize; }
        }
        #endregion

        #region methods
        /// <summary>Adds another cost to this one.</summary>
        public void AddSize(CostingSize other)
        {
            SystemSize += other.SystemSize;
            InstallDirSize += other.InstallDirSize;
            TempSize += other.TempSize;
            foreach (KeyValuePair<string, decimal> drive in other.m_Drives)
                AddToDrive(drive.Key, drive.Value);
        }

        public override string ToString()
        {
            FileSizeFormatProvider fs = new FileSizeFormatProvider();
            StringBuilder sb = new StringBuilder(string.Format(fs, "System: {0:fs2}; InstallDir: {1:fs2}; Temp: {2:fs2}", SystemSize, InstallDirSize, TempSize));
            foreach (KeyValuePair<string, decimal> drive in m_Drives)
                sb.Append(string.Format(fs, "; {0} {1:fs2}", drive.Key, drive.Value));
            return sb.ToString();
        }
        #endregion

        #region private methods
        private void AddToDrive(string drive, decimal size)
        {
            if (string.IsNullOrEmpty(drive) || size == 0)
                return;
            decimal sum;
            m_Drives.TryGetValue(drive, out sum);
            m_Drives[drive] = sum + size;
        }

        private static string GetDrive(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            if (path.Length >= 2 && path[1] == ':')
                return char.ToUpperInvariant(path[0]) + @":\";
            return path.StartsWith("/", StringComparison.Ordinal) ? "/" : null;
        }
        #endregion
    }
}
