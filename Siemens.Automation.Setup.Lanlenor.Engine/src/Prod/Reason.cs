/*
 * Defines reason values as fixed static instances that pair a number with a readable name,
 * starting with Unknown at 0.
 */
using System.Diagnostics.CodeAnalysis;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Prod
{
    public class Reason : Siemens.Automation.Setup.Core.EnumClass
    {
        /// <summary>
        /// Protected, so new reasons can only be created here or in derived classes.
        /// </summary>
        protected Reason(int value, string friendlyName)
            : base(value, friendlyName)
        {
        }

        public static readonly Reason Unknown = new Reason(0, "The reason is not specified");
    }
}
