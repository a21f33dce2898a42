using System;

using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Core.Msi.Interop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ.AdsLanlenorItems
{
    /// <summary>
    /// A list of blockers. These are sorted by the unique index.
    /// </summary>
    public class FileProcessInUseList : SortedItems<int, int, FileProcessInUse>
    {
        /// <summary>
        /// Items are ordered by Index, which also serves as the Key.
        /// </summary>
        internal FileProcessInUseList(MsiDS.ADS_LANLENOR_FileProcessInUseDataTable dt)
        {
            foreach (MsiDS.ADS_LANLENOR_FileProcessInUseRow row in dt.Rows)
            {
                FileProcessInUse fpiu = new FileProcessInUse(row);
                Add(fpiu);
            }
        }
    }


    /// <summary>
    /// Represents a blocker.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    public class FileProcessInUse : ISortableItem<int, int>
    {
        private int m_Index;
        private string m_Name;
        private FileOrProcessType m_Type;
        private string m_Path;
        private string m_AppName;

        /// <summary>
        /// The row's values are copied once, so later changes to the row are not reflected in this
        /// item.
        /// </summary>
        internal FileProcessInUse(MsiDS.ADS_LANLENOR_FileProcessInUseRow row)
        {
            m_Index = row.Index;
            m_Name = row.Name;
            // The integer is cast without a range check, so a value that is not defined in
            // FileOrProcessType is kept as it is.
            m_Type = (FileOrProcessType)row.Type;
            m_Path = row.Path;
            m_AppName = row.AppName;
        }

        /// <summary>
        /// Textual represenation of the blocker
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: Type: {1}; Name: {2}; Path: {3}; AppName: {4}", m_Index, this.m_Type, this.m_Name, this.m_Path, this.m_AppName);
        }
        /// <summary>
        /// The application name
        /// </summary>
        /// <remarks>
        /// Only valid with a restart manager blocker.
        /// </remarks>
        public string AppName
        {
            get
            {
                return m_AppName;
            }
        }
        /// <summary>
        /// The path of the file that led to the blocker.
        /// </summary>
        public string Path
        {
            get
            {
                return m_Path;
            }
        }
        /// <summary>
        /// The unique index that identifies this blocker in the list of blockers.
        /// </summary>
        public int Index
        {
            get
            {
                return m_Index;
            }
        }
        /// <summary>
        /// Type of the blocker (e.g file, process or service)
        /// </summary>
        public FileOrProcessType Type
        {
            get
            {
                return m_Type;
            }
        }
        /// <summary>
        /// The name of the blocker.
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        #region INamedAndSortableItem<int,int> Members


        /// <summary>
        /// Unique identifical (the blocker index) used for comparing items.
        /// </summary>
        public int Key
        {
            // This is the same value as Index. Ordering in FileProcessInUseList relies on it.
            get { return m_Index; }
        }

        #endregion
    }
}
