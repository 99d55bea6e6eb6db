using System.Globalization;

namespace DRAVEVIO.Robotics.Paint.Convert
{
    /// <summary>
    /// Converts numbers to and from the text of the controller's files, which always use '.' as
    /// the decimal separator, whatever the machine's culture.
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// Reads a number written in the controller's files.
        /// </summary>
        /// <param name="value">The text, for example "12.5".</param>
        /// <returns>The number.</returns>
        public static double ToDouble(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes a number as the controller's files hold it.
        /// </summary>
        /// <param name="value">The number.</param>
        /// <returns>The text, for example "12.5".</returns>
        public static string ToString(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// String helpers for the controller's files.
    /// </summary>
    public static class String
    {
        /// <summary>
        /// Splits a text at a separator and drops the empty items, so repeated separators count as one.
        /// </summary>
        /// <param name="value">The text to split.</param>
        /// <param name="separator">The separator.</param>
        /// <returns>The items that are not empty.</returns>
        public static string[] Split(string value, char separator)
        {
            return value.Split(new char[] { separator }, System.StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
