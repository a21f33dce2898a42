using System;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prop
{
    /// <summary>
    /// A property whose value is computed on each read by a delegate (e.g. a setup unit's current install directory).
    /// </summary>
    public class ComputedProperty : Property
    {
        /// <summary>
        /// Never cached; the delegate runs again on every read, so the value follows whatever it
        /// computes at that moment.
        /// </summary>
        private readonly Func<string> m_Compute;

        /// <summary>
        /// Creates the property and adds it to <paramref name="mgr"/>.
        /// </summary>
        /// <param name="name">the property's name</param>
        /// <param name="compute">computes the value</param>
        /// <param name="mgr">the list the property belongs to</param>
        public ComputedProperty(string name, Func<string> compute, PropertyList mgr)
            : base(name, mgr)
        {
            m_Compute = compute;
        }

        /// <summary>The computed value with its placeholders resolved.</summary>
        protected override string GetValue()
        {
            // The fresh value is stored as the raw value first so that base.GetValue works on it
            // and not on a stale one. A null delegate stores a null raw value.
            SetRawValue(m_Compute == null ? null : m_Compute());
            return base.GetValue();
        }
    }
}
