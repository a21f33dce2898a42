// Stand-in for Siemens.Automation.Setup.Core.MsiGuid of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;

namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// A Windows Installer GUID (product, upgrade or patch code) in its standard form {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}.
    /// </summary>
    public class MsiGuid : IEquatable<MsiGuid>
    {
        #region private members
        private readonly Guid m_Guid;
        #endregion

        /// <summary>Parses a GUID; throws a SetupException if the text is no GUID.</summary>
        public MsiGuid(string guid)
        {
            Guid parsed;
            if (string.IsNullOrEmpty(guid) || !Guid.TryParse(guid.Trim(), out parsed))
                throw new SetupException("Not a valid GUID: '" + guid + "'");
            m_Guid = parsed;
        }

        /// <summary>Standard form, upper case with braces.</summary>
        public string Standard
        {
            get { return m_Guid.ToString("B").ToUpperInvariant(); }
        }

        /// <summary>The 32 hexadecimal digits only, upper case.</summary>
        public string OnlyDigits
        {
            get { return m_Guid.ToString("N").ToUpperInvariant(); }
        }

        /// <summary>Parses <paramref name="text"/>; returns null on success, else the error message (and <paramref name="guid"/> null).</summary>
        public static string TryToInitialize(string text, out MsiGuid guid)
        {
            guid = null;
            try
            {
                guid = new MsiGuid(text);
                return null;
            }
            catch (SetupException ex)
            {
                return ex.Message;
            }
        }

        public bool Equals(MsiGuid other)
        {
            return !ReferenceEquals(other, null) && m_Guid == other.m_Guid;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MsiGuid);
        }

        public override int GetHashCode()
        {
            return m_Guid.GetHashCode();
        }

        public static bool operator ==(MsiGuid a, MsiGuid b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(MsiGuid a, MsiGuid b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return Standard;
        }
    }
}
