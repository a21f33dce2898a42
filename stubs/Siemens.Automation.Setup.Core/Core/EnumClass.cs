// Stand-in for Siemens.Automation.Setup.Core.EnumClass of the maker's library Siemens.Automation.Setup.Core (not served anywhere).
// Base of "enum-like" classes whose values are the public static readonly fields of the class and its subclasses.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Siemens.Automation.Setup.Core
{
    /// <summary>
    /// A value of an enum-like class: a number and a friendly name.
    /// </summary>
    public class EnumClass
    {
        #region private members
        private readonly string m_FriendlyName;
        #endregion

        /// <summary>Creates a value.</summary>
        protected EnumClass(int value, string friendlyName)
        {
            m_FriendlyName = friendlyName;
        }

        /// <summary>The friendly name of the value.</summary>
        public string FriendlyName
        {
            get { return m_FriendlyName; }
        }

        public override string ToString()
        {
            return m_FriendlyName;
        }

        /// <summary>The values declared as public static fields of <paramref name="type"/> and its base classes.</summary>
        public static Array GetValues(Type type)
        {
            List<object> values = new List<object>();
            AddValues(type, values);
            return values.ToArray();
        }

        /// <summary>The values of type <typeparamref name="T"/> declared in T, its base classes and the subclasses of T in T's assembly.</summary>
        public static T[] GetValues<T>() where T : EnumClass
        {
            List<object> values = new List<object>();
            AddValues(typeof(T), values);
            foreach (Type type in typeof(T).Assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(T)))
                    AddValues(type, values);
            }
            List<T> result = new List<T>();
            foreach (object value in values)
            {
                if (value is T)
                    result.Add((T)value);
            }
            return result.ToArray();
        }

        private static void AddValues(Type type, List<object> values)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy))
            {
                if (typeof(EnumClass).IsAssignableFrom(field.FieldType))
                {
                    object value = field.GetValue(null);
                    if (value != null && !values.Contains(value))
                        values.Add(value);
                }
            }
        }
    }
}
