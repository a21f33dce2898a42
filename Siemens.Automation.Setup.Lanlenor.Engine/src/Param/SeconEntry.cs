/*
 * Reads one numbered group of keys from an INI section into an array of properties indexed by the
 * enum, and exposes them through getters. For entry number 2 the keys are InstallDir2, CommonDir2,
 * SecurityXML2 and Condition2. SeconProduct calls Initialize with the numbers 1, 2, 3 and so on
 * until it returns false. Directory values come back resolved through the property list, the
 * security XML path is made absolute against the work directory, and the condition is returned as
 * unparsed text.
 */
using System;
using Siemens.Automation.Setup.Core.Param;
using System.IO;


namespace Siemens.Automation.Setup.Lanlenor.Engine.Param
{
    public class SeconEntry
    {
        /// <summary>
        /// Enum order sets each key's slot in m_Values, and the enum names are the key prefixes
        /// read from the file.
        /// </summary>
        private enum SeconEntryKey
        {
            InstallDir,
            CommonDir,
            SecurityXML,
            Condition
        }

        Prop.Property[] m_Values;
        private string m_WorkDirectory;

        public bool Initialize(Core.Param.IIniSection section, int entryNumber, Prop.PropertyList mgr, string workDirectory)
        {
            bool ret = false;

            // The array is created before the argument check, so after a rejected call the getters
            // see empty slots rather than a null array.
            m_Values = new Prop.Property[ Enum.GetNames(typeof(SeconEntryKey)).Length ];
            m_WorkDirectory = workDirectory;

            if (section != null && entryNumber > 0)
            {
                foreach (string sKey in Enum.GetNames(typeof(SeconEntryKey)))
                {
                    string innerKey = sKey + entryNumber.ToString();

                    if (section.ContainsKey(innerKey))
                    {
                        SeconEntryKey enumKey = (SeconEntryKey)Enum.Parse(typeof(SeconEntryKey), sKey);

                        string strValue = section.GetValue<string>(innerKey, null);

                        m_Values[(int)enumKey] = Prop.Property.ParseStringAsProperty(innerKey, strValue, mgr);

                        // Becomes true as soon as any one of the four keys exists for this number;
                        // keys that are absent leave their slot null.
                        ret = true;
                    }
                }
            }

            return ret;
        }

        private string GetValue(SeconEntryKey key)
        {
            string ret = null;

            if (m_Values != null && m_Values[(int)key] != null)
            {
                ret = m_Values[(int)key].Value;
            }

            

            return ret;
        }

        public string SecurityXml
        {
            get 
            {
                string xmlPath = GetValue(SeconEntryKey.SecurityXML);
                // Check if path is relative path
                if (!Path.IsPathRooted(xmlPath))
                {
                    xmlPath = Core.Tools.General.CombinePath(m_WorkDirectory, xmlPath);
                    xmlPath = Path.GetFullPath(xmlPath);

                }
               
                return xmlPath;
            }
        }
        public string CommonDir
        {
            get { return GetValue(SeconEntryKey.CommonDir);  }
        }
        public string InstallDir
        {
            get { return GetValue(SeconEntryKey.InstallDir);  }
        }

        public string Condition
        {
            get 
            {
                string re = string.Empty;
                if (m_Values != null && m_Values[(int)SeconEntryKey.Condition] != null)
                {
                   // Uses RawValue where the other getters use Value. A missing condition yields
                   // an empty string, which SeconProduct treats as an entry without a condition.
                   re = m_Values[(int)SeconEntryKey.Condition].RawValue;
                }

                return re; 
            }
        }
    }
}
