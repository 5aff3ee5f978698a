/*
 * Converts loosely typed values into dates, numbers, text and booleans, returning a fallback
 * instead of throwing when the input is null or cannot be parsed. Each type has a full overload
 * that takes a fallback, shorter overloads that supply the type's MinValue (or false or null), and
 * a one-argument form near the end that forwards with true. The numeric parsers first rewrite both
 * '.' and ',' to the current culture's decimal separator, so either separator is accepted.
 * FormatSuffix picks one of three word forms by count, and NullToNbsp fills empty HTML cells.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace MistralAktualizator
{
    public static class Conv
    {
        #region TYP: DATA

        /// <summary>
        /// Tries three exact patterns in order with the invariant culture: the caller's format
        /// unchanged, the opposite day/year order, and the caller's format after adjustment. The
        /// first pattern that matches wins; if none matches, defaultValue is returned.
        /// </summary>
        public static DateTime ToDateTime(object o, bool logujBledy, DateTime defaultValue, string format)
        {
            if (o == null)
            {
                return defaultValue;
            }

            //przeksztalcenie separatora w dacie na taki sam jak w kulturze
            string format_convert = format.StartsWith("y") == true ? "dd-MM-yyyy" : "yyyy-MM-dd";
            string format_convert_alt = format;

            // A dot anywhere in the input switches both alternatives to dot separators. With the
            // default format, a dotted day-first value is then matched by "dd.MM.yyyy".
            if (o.ToString().Contains(".") == true)
            {
                format_convert = format_convert.Replace('-', '.');
                format_convert_alt = format_convert_alt.Replace('-', '.');
            }


            //jesli parametr o po konwersji na date ma czas to dodaj czas go parsowania
            if (format.Length < 11 && o.ToString().Length > 10)
            {
                format_convert = format_convert + " HH:mm:ss";
                format_convert_alt = format_convert_alt + " HH:mm:ss";
            }

            DateTime dt;
            if (DateTime.TryParseExact(o.ToString(), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) == true)
                return dt;
            else if (DateTime.TryParseExact(o.ToString(), format_convert, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) == true)
                return dt;
            else if (DateTime.TryParseExact(o.ToString(), format_convert_alt, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) == true)
                return dt;
            else
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// Uses a year-first, dash-separated format by default.
        /// </summary>
        public static DateTime ToDateTime(object o, bool logujBledy, DateTime defaultValue)
        {
            return ToDateTime(o, logujBledy, defaultValue, "yyyy-MM-dd");
        }
        /// <summary>
        /// Null or unparsable input yields DateTime.MinValue, which callers can test for.
        /// </summary>
        public static DateTime ToDateTime(object o, bool logujBledy)
        {
            return ToDateTime(o, logujBledy, DateTime.MinValue);
        }

        #endregion

        #region TYP: LICZBA ZMIENNOPRZECINKOWA
        /// <summary>
        /// Parses with the current culture after the separator rewrite, so "1,5" and "1.5" both
        /// give 1.5 whether that culture uses a comma or a dot.
        /// </summary>
        public static double ToDouble(object o, bool logujBledy, double defaultValue)
        {
            if (o == null)
            {
                return defaultValue;
            }

            double d;
            if (double.TryParse(o.ToString().Replace('.', CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0]).Replace(',', CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0]), out d) == true)
                return d;
            else
                return defaultValue;
        }
        /// <summary>
        /// Failure yields double.MinValue.
        /// </summary>
        private static double ToDouble(object o, bool logujBledy)
        {
            return ToDouble(o, logujBledy, double.MinValue);
        }
        #endregion

        #region TYP: DECIMAL
        /// <summary>
        /// Has no fallback parameter: null and unparsable input both give decimal.MinValue.
        /// </summary>
        private static decimal ToDecimal(object o, bool logujBledy)
        {
            if (o == null)
                return decimal.MinValue;

            decimal d;
            if (decimal.TryParse(o.ToString().Replace('.', CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0]).Replace(',', CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0]), out d) == true)
                return d;
            else
                return decimal.MinValue;
        }
        #endregion

        #region TYP: LICZBA ZMIENNOPRZECINKOWA
        public static float ToFloat(object o, bool logujBledy, float defaultValue)
        {
            if (o == null)
                return defaultValue;

            float f;
            if (float.TryParse(o.ToString().Replace('.', CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0]).Replace(',', CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0]), out f) == true)
                return f;
            else
                return defaultValue;
        }
        public static float ToFloat(object o, bool logujBledy)
        {
            return ToFloat(o, logujBledy, float.MinValue);
        }
        #endregion

        #region TYP: INT
        /// <summary>
        /// Parses with the current culture and no separator rewrite, so "1.5" or "1,5" fails and
        /// returns defaultValue.
        /// </summary>
        public static int ToInt32(object o, bool logujBledy, int defaultValue)
        {
            if (o == null)
                return defaultValue;

            int i;
            if (int.TryParse(o.ToString(), out i) == true)
                return i;
            else
                return defaultValue;
        }
        public static int ToInt32(object o, bool logujBledy)
        {
            return ToInt32(o, logujBledy, int.MinValue);
        }
        #endregion

        #region TYP: TEKST
        /// <summary>
        /// Null stays null rather than becoming an empty string.
        /// </summary>
        public static string ToString(object o, bool logujBledy)
        {
            if (o == null)
                return null;
            else
                return o.ToString();
        }
        #endregion

        #region TYP: BOOLEAN
        /// <summary>
        /// Accepts "true" and "false" in any letter case. Otherwise, text that parses as a positive
        /// integer counts as true, so "1" and "5" give true, while "0", "-1", "False" and "abc"
        /// give false; the last two fail integer parsing and fall to int.MinValue.
        /// </summary>
        public static bool ToBoolean(object o, bool logujBledy)
        {
            if (o == null)
                return false;

            bool result = false;

            bool.TryParse(o.ToString(), out result);

            if (result == false && ToInt32(o) > 0)
                result = true;

            return result;
        }
        #endregion

        /// <summary>
        /// These one-argument forms forward with true and inherit the shorter overloads' MinValue
        /// defaults.
        /// </summary>
        public static DateTime ToDateTime(object o)
        {
            return ToDateTime(o, true);
        }
        public static double ToDouble(object o)
        {
            return ToDouble(o, true);
        }
        public static float ToFloat(object o)
        {
            return ToFloat(o, true);
        }
        public static int ToInt32(object o)
        {
            return ToInt32(o, true);
        }
        public static string ToString(object o)
        {
            return ToString(o, true);
        }
        public static decimal ToDecimal(object o)
        {
            return ToDecimal(o, true);
        }
        public static bool ToBoolean(object o)
        {
            return ToBoolean(o, true);
        }

        /// <summary>
        /// Picks a word form by count. A value of 1 gives _variant1. A last digit of 2 to 4 gives
        /// _variant2 only when value % 100 is below 10 or above 21, so 3 and 24 get _variant2 while
        /// 13 and 25 get _variant5. Negative values have a negative remainder and therefore get
        /// _variant5.
        /// </summary>
        public static string FormatSuffix(string _variant1, string _variant2, string _variant5, int _value)
        {
            if (_value == 1)
                return _variant1;

            int ost = _value % 10;

            if (ost >= 2 && ost <= 4 && _value % 100 > 21)
                return _variant2;

            if (ost >= 2 && ost <= 4 && _value % 100 < 10)
                return _variant2;

            return _variant5;
        }

        /// <summary>
        /// Turns null or empty text into the HTML non-breaking-space entity, so an empty table cell
        /// does not collapse.
        /// </summary>
        public static string NullToNbsp(string s)
        {
            return string.IsNullOrEmpty(s) ? "&nbsp;" : s;
        }

    }
}
