/*
 * Maps a console type, given as a hex code on the command line, to its colours and names.
 * ParseConsoleType turns the argument into a ConsoleType, and the other methods switch on that
 * value. In the colour methods, Quantum338's branch is also the default, so Unknown takes its
 * colours. The name methods build on each other: the display name loses its spaces to give the
 * short name, which then gives the ID and executable names.
 */
using System;
using System.Windows.Media;

namespace SolvaVex.Common
{
    public class ConsoleDefines
    {
        public enum ConsoleType
        {
            Unknown = 0x000000,
            Quantum225 = 0x5100E1,
            Quantum338 = 0x510152
        }

        /// <summary>
        /// The maker of the console's PC board, which decides how the board is queried.
        /// </summary>
        public enum ConsolePcManufacturerType
        {
            Unknown,
            Advantech,
            Congatec
        }

        /// <summary>
        /// Reads the console type from a command-line argument in hex. Bad or undefined values
        /// fall back to Unknown without failing.
        /// </summary>
        public static ConsoleType ParseConsoleType(string hex_console_type)
        {
            ConsoleType console_type = ConsoleType.Unknown;
            try
            {
                // A base 16 parse accepts an optional 0x prefix, so "0x510152" and "510152" both
                // give Quantum338; values not in the enum, such as "0x1", stay Unknown, and
                // unparsable text throws and is swallowed.
                int arg_consoletype = Convert.ToInt32(hex_console_type, 16);
                if (Enum.IsDefined(typeof(ConsoleType), arg_consoletype))
                {
                    console_type = (ConsoleType)arg_consoletype;
                }
            }
            catch (Exception)
            {
            }

            return console_type;
        }

        public static Color GetConsoleColour(ConsoleType console_type, bool semi_transparent)
        {
            // The alpha byte comes first, with 80 half opaque and FF fully opaque, and then the
            // RGB part is appended.
            string hex_colour = semi_transparent ? "#80" : "#FF";
            switch (console_type)
            {
                case ConsoleType.Quantum225:
                    hex_colour += "BA3B38";
                    break;
                default:
                case ConsoleType.Quantum338:
                    hex_colour += "4F78D6";
                    break;
            }
            return (Color)ColorConverter.ConvertFromString(hex_colour);
        }

        public static Color GetConsoleButtonBackgroundColour(ConsoleType console_type, byte hex_transparency)
        {
            // The byte becomes two lowercase hex digits used as the alpha, so 10 gives "0a" and
            // Quantum338 then gives "#0a87CEFA".
            string hex_colour = "#" + Convert.ToString(hex_transparency, 16).PadLeft(2, '0');
            switch (console_type)
            {
                case ConsoleType.Quantum225:
                    hex_colour += "FFB3B3";
                    break;
                default:
                case ConsoleType.Quantum338:
                    hex_colour += "87CEFA";
                    break;
            }
            return (Color)ColorConverter.ConvertFromString(hex_colour);
        }

        public static string GetConsoleDisplayName(ConsoleType console_type)
        {
            switch (console_type)
            {
                case ConsoleType.Quantum225:
                    return "Quantum 2";
                case ConsoleType.Quantum338:
                    return "Quantum 3";
                default:
                case ConsoleType.Unknown:
                    return "Quantum";
            }
        }

        public static string GetConsoleShortName(ConsoleType console_type)
        {
            // Removes spaces, so "Quantum 2" becomes "Quantum2".
            return GetConsoleDisplayName(console_type).Replace(" ", "");
        }

        public static string GetConsoleIDName(ConsoleType console_type)
        {
            // Drops "uantum" from the short name, so "Quantum3" becomes "Q3" and Unknown gives
            // "Q".
            return GetConsoleShortName(console_type).Replace("uantum", "");
        }

        /// <summary>
        /// Unknown gives "Quantum.exe".
        /// </summary>
        public static string GetConsoleExeName(ConsoleType console_type)
        {
            // The console app is named after the short name, so Quantum338 runs "Quantum3.exe".
            return GetConsoleShortName(console_type) + ".exe";
        }
    }
}
