// Stand-in for Siemens.Automation.Setup.Core.Tools.Setup.FileSizeFormatProvider of the maker's library (not served anywhere).
using System;
using System.Globalization;

namespace Siemens.Automation.Setup.Core.Tools.Setup
{
    /// <summary>
    /// Formats byte counts with the format "fs" and a number of decimals, e.g. String.Format(new FileSizeFormatProvider(), "{0:fs2}", 1536) gives "1.50 KB".
    /// Other formats are passed on to the argument's own formatting.
    /// </summary>
    public class FileSizeFormatProvider : IFormatProvider, ICustomFormatter
    {
        #region private members
        private static readonly string[] s_Units = { "bytes", "KB", "MB", "GB", "TB", "PB" };
        #endregion

        public object GetFormat(Type formatType)
        {
            return formatType == typeof(ICustomFormatter) ? this : null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (format == null || !format.StartsWith("fs", StringComparison.OrdinalIgnoreCase) || !IsNumber(arg))
            {
                IFormattable formattable = arg as IFormattable;
                return formattable != null ? formattable.ToString(format, CultureInfo.CurrentCulture) : string.Format(CultureInfo.CurrentCulture, "{0}", arg);
            }
            int decimals;
            if (!int.TryParse(format.Substring(2), out decimals))
                decimals = 2;
            decimal size = Convert.ToDecimal(arg, CultureInfo.InvariantCulture);
            int unit = 0;
            while (Math.Abs(size) >= 1024 && unit < s_Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return size.ToString("N" + (unit == 0 ? 0 : decimals), CultureInfo.InvariantCulture) + " " + s_Units[unit];
        }

        private static bool IsNumber(object arg)
        {
            return arg is sbyte || arg is byte || arg is short || arg is ushort || arg is int || arg is uint
                || arg is long || arg is ulong || arg is float || arg is double || arg is decimal;
        }
    }
}
