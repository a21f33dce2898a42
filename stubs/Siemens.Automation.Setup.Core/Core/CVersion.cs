// Stand-in for Siemens.Automation.Setup.Core.CVersion of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// A version "[V]a.b.c.d[.e...][_technversion]": numeric parts (compared numerically, missing parts count as 0) and
// an optional technical version after '_' (e.g. "01.00.00.00_10.00.00.01"), which orders versions of equal numeric
// parts (the maker's Prop/Condition/ConditionTest.cs: "01.00.00.00_10.00.00.01" <> "01.00.00.00_11.00.00.01", > "1").
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Siemens.Automation.Setup.Core
{
    /// <summary>Part of a version.</summary>
    public enum VersionPart
    {
        Major = 0,
        Minor = 1,
        Build = 2,
        Revision = 3
    }

    /// <summary>
    /// A version number with comparison operators.
    /// </summary>
    public class CVersion : IComparable<CVersion>
    {
        #region private members
        private static readonly Regex s_VersionRegex = new Regex(@"^\s*[Vv]?(\d+(?:\.\d+)*)(?:_(\d+(?:\.\d+)*))?\s*$");
        private readonly string m_VersionString;
        private readonly int[] m_Parts;
        private readonly string m_TechnVersion;
        #endregion

        /// <summary>The version 0.0.0.0.</summary>
        public static readonly CVersion Zero = new CVersion("0.0.0.0");

        #region construction
        /// <summary>Parses a version; throws a SetupException if <see cref="IsValidVersionString"/> is false for it.</summary>
        public CVersion(string version)
        {
            Match match = version == null ? Match.Empty : s_VersionRegex.Match(version);
            if (!match.Success)
                throw new SetupException("Not a valid version: '" + version + "'");
            m_VersionString = version.Trim();
            m_Parts = ParseParts(match.Groups[1].Value);
            m_TechnVersion = match.Groups[2].Success ? match.Groups[2].Value : string.Empty;
        }
        #endregion

        #region properties
        /// <summary>The text the version was made from.</summary>
        public string VersionString
        {
            get { return m_VersionString; }
        }

        /// <summary>The numeric parts as given, e.g. "13.0.1".</summary>
        public string Release
        {
            get { return string.Join(".", Array.ConvertAll(m_Parts, p => p.ToString())); }
        }

        /// <summary>At least four numeric parts and the technical version, e.g. "13.0.1.0_12.01.00.00".</summary>
        public string Complete
        {
            get
            {
                string result = JoinParts(Math.Max(4, m_Parts.Length));
                return string.IsNullOrEmpty(m_TechnVersion) ? result : result + "_" + m_TechnVersion;
            }
        }

        /// <summary>"V" and the first four numeric parts, e.g. "V13.0.1.0".</summary>
        public string OnlyFourParts
        {
            get { return "V" + JoinParts(4); }
        }

        /// <summary>The first three parts, as Windows Installer compares ProductVersion.</summary>
        public string MSIVersion
        {
            get { return JoinParts(3); }
        }

        /// <summary>The technical version after '_' (empty if none).</summary>
        public string TechnVersion
        {
            get { return m_TechnVersion; }
        }

        /// <summary>A numeric part (0 if the version has fewer parts).</summary>
        public int this[VersionPart part]
        {
            get { return GetPart(m_Parts, (int)part); }
        }
        #endregion

        #region static methods
        /// <summary>True if <paramref name="version"/> can be parsed.</summary>
        public static bool IsValidVersionString(string version)
        {
            return version != null && s_VersionRegex.IsMatch(version);
        }

        /// <summary>Compares two versions (null is lowest); with <paramref name="withTechnVersion"/> equal versions are ordered by their technical versions.</summary>
        public static int Compare(CVersion a, CVersion b, bool withTechnVersion)
        {
            if (ReferenceEquals(a, b)) return 0;
            if (ReferenceEquals(a, null)) return -1;
            if (ReferenceEquals(b, null)) return 1;
            int result = CompareParts(a.m_Parts, b.m_Parts);
            if (result == 0 && withTechnVersion)
                result = CompareParts(ParseParts(a.m_TechnVersion), ParseParts(b.m_TechnVersion));
            return result;
        }

        /// <summary>True if two version texts have the same base version (their first two parts agree).</summary>
        public static bool CompareTechnVersion(string a, string b)
        {
            if (!IsValidVersionString(a) || !IsValidVersionString(b))
                return false;
            CVersion va = new CVersion(a);
            CVersion vb = new CVersion(b);
            return va[VersionPart.Major] == vb[VersionPart.Major] && va[VersionPart.Minor] == vb[VersionPart.Minor];
        }

        /// <summary>True if <paramref name="available"/> is a service pack of <paramref name="installed"/>: same major and minor part, higher version.</summary>
        public static bool IsServicePack(string available, string installed)
        {
            if (!IsValidVersionString(available) || !IsValidVersionString(installed))
                return false;
            CVersion va = new CVersion(available);
            CVersion vi = new CVersion(installed);
            return va[VersionPart.Major] == vi[VersionPart.Major] && va[VersionPart.Minor] == vi[VersionPart.Minor] && va > vi;
        }
        #endregion

        #region comparison
        public int CompareTo(CVersion other)
        {
            return Compare(this, other, true);
        }

        public override bool Equals(object obj)
        {
            CVersion other = obj as CVersion;
            return !ReferenceEquals(other, null) && Compare(this, other, true) == 0;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            int count = m_Parts.Length;
            while (count > 1 && m_Parts[count - 1] == 0)
                count--;
            for (int i = 0; i < count; i++)
                hash = hash * 31 + m_Parts[i];
            return hash;
        }

        public static bool operator ==(CVersion a, CVersion b) { return Compare(a, b, true) == 0; }
        public static bool operator !=(CVersion a, CVersion b) { return Compare(a, b, true) != 0; }
        public static bool operator <(CVersion a, CVersion b) { return Compare(a, b, true) < 0; }
        public static bool operator >(CVersion a, CVersion b) { return Compare(a, b, true) > 0; }
        public static bool operator <=(CVersion a, CVersion b) { return Compare(a, b, true) <= 0; }
        public static bool operator >=(CVersion a, CVersion b) { return Compare(a, b, true) >= 0; }
        #endregion

        /// <summary>The complete version, see <see cref="Complete"/>.</summary>
        public override string ToString()
        {
            return Complete;
        }

        #region private methods
        private static int[] ParseParts(string dotted)
        {
            if (string.IsNullOrEmpty(dotted))
                return new int[0];
            string[] texts = dotted.Split('.');
            int[] parts = new int[texts.Length];
            for (int i = 0; i < texts.Length; i++)
            {
                if (!int.TryParse(texts[i], out parts[i]))
                    parts[i] = int.MaxValue; // more digits than an int holds
            }
            return parts;
        }

        private static int GetPart(int[] parts, int index)
        {
            return index < parts.Length ? parts[index] : 0;
        }

        private static int CompareParts(int[] a, int[] b)
        {
            for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                int result = GetPart(a, i).CompareTo(GetPart(b, i));
                if (result != 0)
                    return result;
            }
            return 0;
        }

        private string JoinParts(int count)
        {
            List<string> texts = new List<string>();
            for (int i = 0; i < count; i++)
                texts.Add(GetPart(m_Parts, i).ToString());
            return string.Join(".", texts.ToArray());
        }
        #endregion
    }
}
