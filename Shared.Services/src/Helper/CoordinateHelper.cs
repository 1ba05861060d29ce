using System;
using System.Linq;
using System.Text.RegularExpressions;
using Shared.Model.Common;

namespace Shared.Services.Helper
{
    /// <summary>
    /// Helper class for coordinate formatting and parsing.
    /// Matches N.I.N.A.'s TargetCoordinateControl formatting standards.
    /// </summary>
    public static class CoordinateHelper
    {
        /// <summary>
        /// Formats RA and Dec coordinates as a combined string.
        /// Uses symbol-separated sexagesimal format to match N.I.N.A.'s coordinate display.
        /// </summary>
        /// <param name="ra">Right Ascension in degrees</param>
        /// <param name="dec">Declination in degrees</param>
        /// <returns>Formatted string in N.I.N.A. style (e.g., " 06h 57' 39" / -06° 17' 00"")</returns>
        public static string FormatCoordinates(double ra, double dec)
        {
            // Both parts use zero decimal places, so the seconds are always whole numbers.
            var raStr = FormatRa(ra, CoordinateFormat.SymbolsSeparated, 0);
            var decStr = FormatDec(dec, CoordinateFormat.SymbolsSeparated, 0);
            // N.I.N.A. uses " RA / Dec" format with leading space
            return $" {raStr} / {decStr}";
        }

        /// <summary>
        /// Formats Right Ascension in the specified format
        /// </summary>
        /// <param name="ra">RA in degrees (0-360)</param>
        /// <param name="format">Display format</param>
        /// <param name="decimalPlaces">Decimal places for sexagesimal format</param>
        /// <returns>Formatted RA string</returns>
        public static string FormatRa(double ra, CoordinateFormat format = CoordinateFormat.ColonSeparated, int decimalPlaces = 0)
        {
            switch (format)
            {
                case CoordinateFormat.DecimalDegrees:
                    // Unlike the sexagesimal forms, this form prints the raw degree value and is
                    // not converted to hours.
                    return $"{ra:000.000000}°";

                case CoordinateFormat.ColonSeparated:
                    return FormatSexagesimal(ra, 'h', 'm', 's', ':', decimalPlaces, false);

                case CoordinateFormat.SpaceSeparated:
                    return FormatSexagesimal(ra, 'h', 'm', 's', ' ', decimalPlaces, false);

                case CoordinateFormat.SymbolsSeparated:
                    return FormatSexagesimal(ra, 'h', '\'', '"', ' ', decimalPlaces, true);

                case CoordinateFormat.Compact:
                    return FormatSexagesimal(ra, 'h', 'm', 's', '\0', decimalPlaces, false);

                default:
                    // This branch prints degrees with an 'h' suffix, without dividing by 15.
                    return ra.ToString("F6") + "h";
            }
        }

        /// <summary>
        /// Formats Declination in the specified format
        /// </summary>
        /// <param name="dec">Declination in degrees (-90 to +90)</param>
        /// <param name="format">Display format</param>
        /// <param name="decimalPlaces">Decimal places for sexagesimal format</param>
        /// <returns>Formatted Dec string with sign</returns>
        public static string FormatDec(double dec, CoordinateFormat format = CoordinateFormat.ColonSeparated, int decimalPlaces = 0)
        {
            // Zero counts as positive. The sign is taken here and only the absolute value is
            // formatted, so Floor works on the magnitude; Floor of -6.28 would give -7.
            var sign = dec >= 0 ? "+" : "-";
            var absDec = Math.Abs(dec);

            switch (format)
            {
                case CoordinateFormat.DecimalDegrees:
                    return $"{sign}{absDec:F6}°";

                case CoordinateFormat.ColonSeparated:
                    return sign + FormatSexagesimal(absDec, '°', '\'', '"', ':', decimalPlaces, false);

                case CoordinateFormat.SpaceSeparated:
                    return sign + FormatSexagesimal(absDec, '°', '\'', '"', ' ', decimalPlaces, false);

                case CoordinateFormat.SymbolsSeparated:
                    return sign + FormatSexagesimal(absDec, '°', '\'', '"', ' ', decimalPlaces, true);

                case CoordinateFormat.Compact:
                    return sign + FormatSexagesimal(absDec, '°', '\'', '"', '\0', decimalPlaces, false);

                default:
                    return sign + absDec.ToString("F6") + "°";
            }
        }

        /// <summary>
        /// Formats a decimal value as sexagesimal
        /// </summary>
        private static string FormatSexagesimal(double value, char degreeChar, char minuteChar, char secondChar, char separator, int decimalPlaces, bool includeSymbols = false)
        {
            bool isRA = degreeChar == 'h';

            // For RA, the value arrives in degrees and is displayed in hours
            if (isRA)
            {
                // Dividing by 15 maps 360 degrees onto 24 hours; for example 104.4125° becomes
                // 6.9608h, which prints as 06h 57' 39" at zero decimal places.
                value = value / 15.0; // Convert degrees to hours for display
            }

            double degrees = Math.Floor(value);
            double totalMinutes = (value - degrees) * 60;
            double minutes = Math.Floor(totalMinutes);
            double totalSeconds = (totalMinutes - minutes) * 60;
            // Only the seconds are rounded, so a value such as 59.6 can become 60 and must carry
            // into the minutes and then into the degrees or hours below.
            double seconds = Math.Round(totalSeconds, decimalPlaces);

            // Handle carry-over: if seconds rounds to 60, increment minutes and reset seconds
            if (seconds >= 60.0)
            {
                seconds -= 60.0;
                minutes += 1.0;
            }

            // Handle minute carry-over
            if (minutes >= 60.0)
            {
                minutes -= 60.0;
                degrees += 1.0;
            }

            // Handle RA 24-hour wrap
            if (isRA && degrees >= 24.0)
            {
                degrees -= 24.0;
            }

            string result;
            if (includeSymbols)
            {
                // With zero decimal places the format is "00.", which prints no fraction digits.
                result = $"{degrees:00}{degreeChar}{separator}{minutes:00}{minuteChar}{separator}{seconds.ToString("00." + new string('0', decimalPlaces))}{secondChar}";
            }
            else if (separator == '\0')
            {
                // The '\0' separator marks the compact form: all fields are run together as HHMMSS
                // or DDMMSS, with no units.
                result = $"{degrees:00}{minutes:00}{seconds.ToString("00." + new string('0', decimalPlaces))}";
            }
            else
            {
                result = $"{degrees:00}{separator}{minutes:00}{separator}{seconds.ToString("00." + new string('0', decimalPlaces))}";
            }

            // Trim drops the spaces from the symbol form; FormatCoordinates adds its own leading
            // space back.
            return result.Trim();
        }

        /// <summary>
        /// Converts decimal degrees to degrees/minutes/seconds format
        /// </summary>
        /// <param name="decimalDegrees">Coordinate in decimal degrees</param>
        /// <param name="isLatitude">True for latitude (+90 to -90), False for longitude (+180 to -180)</param>
        /// <returns>DMS string in format: +DD°MM'SS" or +DDD°MM'SS"</returns>
        public static string ToDmsString(double decimalDegrees, bool isLatitude)
        {
            // Determine sign
            int sign = Math.Sign(decimalDegrees);
            decimalDegrees = Math.Abs(decimalDegrees);

            // Calculate degrees, minutes, seconds
            int degrees = (int)decimalDegrees;
            // Truncation toward zero is correct here because the value was made non-negative
            // above.
            double totalMinutes = (decimalDegrees - degrees) * 60;
            int minutes = (int)totalMinutes;
            double seconds = (totalMinutes - minutes) * 60;

            // Round to avoid displaying 60"
            if (seconds >= 59.5)
            {
                seconds = 0;
                minutes++;
                if (minutes >= 60)
                {
                    minutes = 0;
                    degrees++;
                }
            }

            // Format with proper padding and sign
            string degreeFormat = (sign < 0 ? "-" : "+") + (isLatitude ? degrees.ToString("00") : degrees.ToString("000"));
            // The seconds have no fraction digits; for example 12.5° gives +12°30'00" for latitude
            // and +012°30'00" for longitude.
            return $"{degreeFormat}°{minutes:00}'{seconds:00}\"";
        }

        /// <summary>
        /// Attempts to parse Right Ascension from a string in any supported format.
        /// </summary>
        /// <param name="input">String to parse</param>
        /// <param name="raHours">Parsed RA in hours (0-24)</param>
        /// <returns>True if parsing succeeded</returns>
        public static bool TryParseRAUniversal(string input, out double raHours)
        {
            raHours = 0;

            if (string.IsNullOrWhiteSpace(input))
                return false;

            // Try each format in order of likelihood
            foreach (CoordinateFormat format in Enum.GetValues(typeof(CoordinateFormat)))
            {
                if (TryParseRA(input, format, out raHours))
                {
                    return true;
                }
            }

            // Try N.I.N.A. style input with symbols
            if (TryParseSexagesimalRAWithSymbols(input, out raHours))
            {
                return true;
            }

            // Try colon format
            if (TryParseSexagesimalRA(input, ':', out raHours))
            {
                return true;
            }

            // Try space format
            if (TryParseSexagesimalRA(input, ' ', out raHours))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Attempts to parse Declination from a string in any supported format.
        /// </summary>
        /// <param name="input">String to parse</param>
        /// <param name="decDegrees">Parsed Dec in degrees</param>
        /// <returns>True if parsing succeeded</returns>
        public static bool TryParseDecUniversal(string input, out double decDegrees)
        {
            decDegrees = 0;

            if (string.IsNullOrWhiteSpace(input))
                return false;

            // Try each format in order of likelihood
            foreach (CoordinateFormat format in Enum.GetValues(typeof(CoordinateFormat)))
            {
                if (TryParseDec(input, format, out decDegrees))
                {
                    return true;
                }
            }

            // Try N.I.N.A. style input with symbols
            if (TryParseSexagesimalDecWithSymbols(input, out decDegrees))
            {
                return true;
            }

            // Try colon format
            if (TryParseSexagesimalDec(input, ':', out decDegrees))
            {
                return true;
            }

            // Try space format
            if (TryParseSexagesimalDec(input, ' ', out decDegrees))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Attempts to parse Right Ascension from a string based on the specified format.
        /// </summary>
        /// <param name="input">String to parse</param>
        /// <param name="format">Expected format</param>
        /// <param name="raHours">Parsed RA in hours (0-24)</param>
        /// <returns>True if parsing succeeded</returns>
        public static bool TryParseRA(string input, CoordinateFormat format, out double raHours)
        {
            raHours = 0;

            if (string.IsNullOrWhiteSpace(input))
                return false;

            var trimmed = input.Trim();

            try
            {
                switch (format)
                {
                    case CoordinateFormat.DecimalDegrees:
                        // This accepts a trailing 'h' but always treats the number as degrees, so
                        // "6h" here means 0.4 hours. The colon, space and compact cases all run
                        // before the result is returned, and they return hours.
                        if (double.TryParse(trimmed.Replace("°", "").Replace("h", ""), out var degrees))
                        {
                            raHours = degrees / 15.0;
                            // Input in degrees from 0 up to but not including 360 is accepted; the
                            // result is in hours, not degrees.
                            return raHours >= 0 && raHours < 24;
                        }
                        break;

                    case CoordinateFormat.ColonSeparated:
                        return TryParseSexagesimalRA(trimmed, ':', out raHours);

                    case CoordinateFormat.SpaceSeparated:
                        return TryParseSexagesimalRA(trimmed, ' ', out raHours);

                    case CoordinateFormat.SymbolsSeparated:
                        // N.I.N.A. uses lowercase 'h', 'm', 's' with numbers and decimals
                        return TryParseSexagesimalRAWithSymbols(trimmed, out raHours);

                    case CoordinateFormat.Compact:
                        return TryParseCompactRA(trimmed, out raHours);
                }
            }
            catch
            {
                // Parsing failed
            }

            return false;
        }

        /// <summary>
        /// Attempts to parse Declination from a string based on the specified format.
        /// </summary>
        /// <param name="input">String to parse</param>
        /// <param name="format">Expected format</param>
        /// <param name="decDegrees">Parsed Dec in degrees</param>
        /// <returns>True if parsing succeeded</returns>
        public static bool TryParseDec(string input, CoordinateFormat format, out double decDegrees)
        {
            decDegrees = 0;

            if (string.IsNullOrWhiteSpace(input))
                return false;

            var trimmed = input.Trim();

            try
            {
                switch (format)
                {
                    case CoordinateFormat.DecimalDegrees:
                        // This parses with the current culture, so the decimal separator depends
                        // on the machine's locale.
                        if (double.TryParse(trimmed.Replace("°", ""), out decDegrees))
                        {
                            return decDegrees >= -90 && decDegrees <= 90;
                        }
                        break;

                    case CoordinateFormat.ColonSeparated:
                        return TryParseSexagesimalDec(trimmed, ':', out decDegrees);

                    case CoordinateFormat.SpaceSeparated:
                        return TryParseSexagesimalDec(trimmed, ' ', out decDegrees);

                    case CoordinateFormat.SymbolsSeparated:
                        // N.I.N.A. uses the degree symbol, minute and second marks
                        return TryParseSexagesimalDecWithSymbols(trimmed, out decDegrees);

                    case CoordinateFormat.Compact:
                        return TryParseCompactDec(trimmed, out decDegrees);
                }
            }
            catch
            {
                // Parsing failed
            }

            return false;
        }

        /// <summary>
        /// Parses Right Ascension from colon, space, or inverse colon delimited sexagesimal format (H:M:S)
        /// </summary>
        private static bool TryParseSexagesimalRA(string input, char separator, out double raHours)
        {
            raHours = 0;

            // Remove units if present
            var cleaned = input.Replace("h", "").Replace("m", "").Replace("s", "")
                               .Replace("°", "").Replace("'", "").Replace("\"", "");

            // Handle compact form (061739) for space separator
            if (separator == ' ' && cleaned.Length == 6 && cleaned.All(char.IsDigit))
            {
                if (int.TryParse(cleaned.Substring(0, 2), out int compactHours) &&
                    int.TryParse(cleaned.Substring(2, 2), out int compactMinutes) &&
                    int.TryParse(cleaned.Substring(4, 2), out int compactSeconds))
                {
                    raHours = compactHours + compactMinutes / 60.0 + compactSeconds / 3600.0;
                    return raHours >= 0 && raHours < 24;
                }
            }

            // The space form splits on any run of spaces or tabs. The other forms split only on
            // their given separator, so a leftover space stays inside a part.
            var parts = separator == ' '
                ? cleaned.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                : cleaned.Split(separator, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length >= 2)
            {
                if (double.TryParse(parts[0], out var h) &&
                    double.TryParse(parts[1], out var m))
                {
                    double sec = 0;
                    if (parts.Length >= 3)
                    {
                        // If the third part does not parse, the seconds are zero and the parse
                        // still succeeds. Only the hours and minutes must be numbers.
                        double.TryParse(parts[2], out sec);
                    }

                    // The fields are not checked one by one: minutes of 75 are accepted as long as
                    // the total stays below 24 hours.
                    raHours = h + m / 60.0 + sec / 3600.0;
                    return raHours >= 0 && raHours < 24;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses Right Ascension from N.I.N.A. style format (00h 00m 00s)
        /// </summary>
        private static bool TryParseSexagesimalRAWithSymbols(string input, out double raHours)
        {
            raHours = 0;

            // N.I.N.A. NumericBoxWithUnits format: "00h 00m 00s"
            // Regex to match: <degrees>h <minutes>m <seconds>s
            var match = Regex.Match(input, @"^\s*(\d+)h\s*(\d+)m\s*(\d+(?:\.\d+)?)s?\s*$", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                if (double.TryParse(match.Groups[1].Value, out double h) &&
                    double.TryParse(match.Groups[2].Value, out double m) &&
                    double.TryParse(match.Groups[3].Value, out double sec))
                {
                    raHours = h + m / 60.0 + sec / 3600.0;
                    return raHours >= 0 && raHours < 24;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses Right Ascension from compact format (HHMMSS)
        /// </summary>
        private static bool TryParseCompactRA(string input, out double raHours)
        {
            raHours = 0;

            if (input.Length == 6 && input.All(char.IsDigit))
            {
                if (int.TryParse(input.Substring(0, 2), out var h) &&
                    int.TryParse(input.Substring(2, 2), out var m) &&
                    int.TryParse(input.Substring(4, 2), out var s))
                {
                    raHours = h + m / 60.0 + s / 3600.0;
                    return raHours >= 0 && raHours < 24;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses Declination from colon, space, or inverse colon delimited sexagesimal format (±D:M:S)
        /// </summary>
        private static bool TryParseSexagesimalDec(string input, char separator, out double decDegrees)
        {
            decDegrees = 0;

            // The sign is read only from the first character. Every '-' is then removed, so a
            // minus sign anywhere else is dropped without making the value negative.
            var isNegative = input.StartsWith("-");
            var cleaned = input.Replace("+", "").Replace("-", "")
                               .Replace("°", "").Replace("'", "").Replace("\"", "");

            // Handle compact form (+062038) for space separator
            if (separator == ' ' && cleaned.Length == 6 && cleaned.All(char.IsDigit))
            {
                if (int.TryParse(cleaned.Substring(0, 2), out int compactDegrees) &&
                    int.TryParse(cleaned.Substring(2, 2), out int compactMinutes) &&
                    int.TryParse(cleaned.Substring(4, 2), out int compactSeconds))
                {
                    decDegrees = compactDegrees + compactMinutes / 60.0 + compactSeconds / 3600.0;
                    if (isNegative) decDegrees = -decDegrees;
                    return decDegrees >= -90 && decDegrees <= 90;
                }
            }

            var parts = separator == ' '
                ? cleaned.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                : cleaned.Split(separator, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length >= 2)
            {
                if (double.TryParse(parts[0], out var d) &&
                    double.TryParse(parts[1], out var m))
                {
                    double s = 0;
                    if (parts.Length >= 3)
                    {
                        double.TryParse(parts[2], out s);
                    }

                    decDegrees = d + m / 60.0 + s / 3600.0;
                    if (isNegative) decDegrees = -decDegrees;
                    return decDegrees >= -90 && decDegrees <= 90;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses Declination from N.I.N.A. style format (±00° 00' 00")
        /// </summary>
        private static bool TryParseSexagesimalDecWithSymbols(string input, out double decDegrees)
        {
            decDegrees = 0;

            // Regex to match: ±<degrees>° <minutes>' <seconds>"
            var match = Regex.Match(input, @"^\s*([-+]?)(\d+)°\s*(\d+)'\s*(\d+(?:\.\d+)?)\""?\s*$", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                var isNegative = match.Groups[1].Value == "-";
                if (double.TryParse(match.Groups[2].Value, out double d) &&
                    double.TryParse(match.Groups[3].Value, out double m) &&
                    double.TryParse(match.Groups[4].Value, out double s))
                {
                    decDegrees = d + m / 60.0 + s / 3600.0;
                    if (isNegative) decDegrees = -decDegrees;
                    return decDegrees >= -90 && decDegrees <= 90;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses Declination from compact format (±DDMMSS)
        /// </summary>
        private static bool TryParseCompactDec(string input, out double decDegrees)
        {
            decDegrees = 0;

            var isNegative = input.StartsWith("-");
            var cleaned = input.Replace("+", "").Replace("-", "");

            if (cleaned.Length == 6 && cleaned.All(char.IsDigit))
            {
                if (int.TryParse(cleaned.Substring(0, 2), out var d) &&
                    int.TryParse(cleaned.Substring(2, 2), out var m) &&
                    int.TryParse(cleaned.Substring(4, 2), out var s))
                {
                    decDegrees = d + m / 60.0 + s / 3600.0;
                    if (isNegative) decDegrees = -decDegrees;
                    return decDegrees >= -90 && decDegrees <= 90;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses coordinates from sexagesimal format (Degrees Minutes Seconds) or decimal degrees
        /// Maintained for backward compatibility
        /// </summary>
        public static bool TryParseCoordinate(string input, out double decimalDegrees, bool isLatitude)
        {
            decimalDegrees = 0;

            if (string.IsNullOrWhiteSpace(input))
                return false;

            // Try sexagesimal format first (degree symbol, 'd' or space separators)
            var match = Regex.Match(input.Trim(), @"^\s*([-+]?\d+)[°d\s]+(\d+)[\s']+(\d+\.?\d*)[\s""]*$", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                if (int.TryParse(match.Groups[1].Value, out int degreePart) &&
                    int.TryParse(match.Groups[2].Value, out int minutePart) &&
                    (double.TryParse(match.Groups[3].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double secondPart) ||
                     double.TryParse(match.Groups[3].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out secondPart)))
                {
                    // The sign is read from the text, not from the parsed number, because
                    // int.TryParse turns "-0" into 0 and would lose the sign for values such as
                    // -0° 30'.
                    var sign = match.Groups[1].Value.StartsWith("-") ? -1 : 1;
                    degreePart = Math.Abs(degreePart);
                    decimalDegrees = sign * (degreePart + minutePart / 60.0 + secondPart / 3600.0);

                    if (!isLatitude)
                        return decimalDegrees >= -180 && decimalDegrees <= 180;
                    else
                        return decimalDegrees >= -90 && decimalDegrees <= 90;
                }
            }
            else
            {
                // Try as decimal degrees - accept both invariant and current culture for compatibility
                var cleaned = input.Replace("°", "").Trim();

                // The order of these attempts matters. The invariant culture goes first, so "1,5"
                // reads as 15 under its group rule before the comma swap is reached. The current
                // culture and the swapped separators come after that.
                if (double.TryParse(cleaned, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out decimalDegrees) ||
                    double.TryParse(cleaned, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out decimalDegrees) ||
                    // Also try swapping separators if needed
                    double.TryParse(cleaned.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out decimalDegrees) ||
                    double.TryParse(cleaned.Replace('.', ','), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out decimalDegrees))
                {
                    if (!isLatitude)
                        return decimalDegrees >= -180 && decimalDegrees <= 180;
                    else
                        return decimalDegrees >= -90 && decimalDegrees <= 90;
                }
            }

            return false;
        }
    }
}
