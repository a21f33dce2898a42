// Stand-in for Siemens.Automation.Setup.Core.Tools.CShellLink/IShellLink/IPersistFile of the maker's library (Windows shell link COM object; not served anywhere).
using System.IO;

namespace Siemens.Automation.Setup.Core.Tools
{
    /// <summary>
    /// A shell link (shortcut): target and arguments.
    /// </summary>
    public interface IShellLink
    {
        /// <summary>Sets the link's target.</summary>
        void SetPath(string file);

        /// <summary>Sets the arguments passed to the target.</summary>
        void SetArguments(string args);
    }

    /// <summary>
    /// An object that saves itself to a file.
    /// </summary>
    public interface IPersistFile
    {
        /// <summary>Saves the object to <paramref name="fileName"/>.</summary>
        void Save(string fileName, bool remember);
    }

    /// <summary>
    /// A shell link. The Windows shell's link object is not available here: the link is saved as a text file
    /// holding the command line ("target" arguments).
    /// </summary>
    public class CShellLink : IShellLink, IPersistFile
    {
        #region private members
        private string m_Path = string.Empty;
        private string m_Arguments = string.Empty;
        #endregion

        #region IShellLink

        /// <inheritdoc/>
        public void SetPath(string file)
        {
            m_Path = file ?? string.Empty;
        }

        /// <inheritdoc/>
        public void SetArguments(string args)
        {
            m_Arguments = args ?? string.Empty;
        }

        #endregion

        #region IPersistFile

        /// <inheritdoc/>
        public void Save(string fileName, bool remember)
        {
            string dir = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(fileName, string.Format("\"{0}\" {1}", m_Path, m_Arguments).TrimEnd());
        }

        #endregion
    }
}
