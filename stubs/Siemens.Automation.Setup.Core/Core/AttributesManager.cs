// Stand-in for Siemens.Automation.Setup.Core.AttributesManager of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
using System;

namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// Reads and changes the bit flags of an enum value (e.g. an Attributes column read as int).
    /// </summary>
    public class AttributesManager<T> where T : struct
    {
        #region private members
        private long m_Value;
        #endregion

        #region construction
        /// <summary>Flags from an integer.</summary>
        public AttributesManager(int value)
        {
            m_Value = value;
        }

        /// <summary>Flags from an enum value.</summary>
        /// <summary>Manager of the flags of another enum's value.</summary>
        public AttributesManager(Enum value)
            : this(Convert.ToInt32(value))
        {
        }

        public AttributesManager(T value)
        {
            m_Value = Convert.ToInt64(value);
        }
        #endregion

        #region properties
        /// <summary>The flags as enum value.</summary>
        public T Value
        {
            get { return (T)Enum.ToObject(typeof(T), m_Value); }
            set { m_Value = Convert.ToInt64(value); }
        }

        /// <summary>The flags as integer.</summary>
        public int IntValue
        {
            get { return (int)m_Value; }
        }
        #endregion

        #region methods
        /// <summary>True if all bits of <paramref name="flag"/> are set (for a zero flag: if no bit is set).</summary>
        public bool IsSet(T flag)
        {
            long bits = Convert.ToInt64(flag);
            return bits == 0 ? m_Value == 0 : (m_Value & bits) == bits;
        }

        /// <summary>Sets the bits of <paramref name="flag"/>.</summary>
        public void Set(T flag)
        {
            m_Value |= Convert.ToInt64(flag);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
        #endregion
    }
}
