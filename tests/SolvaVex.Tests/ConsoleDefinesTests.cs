/*
 * Checks ConsoleDefines in both directions. It maps a console type to its four names, with any
 * type that is not known, including an enum value that has no member, falling back to plain
 * "Quantum" names. It also parses a type from hex text.
 */
using SolvaVex.Common;
using Xunit;

namespace SolvaVex.Tests
{
    public class ConsoleDefinesTests
    {
        /// <summary>
        /// The last case casts a raw value that matches no member; it must get the same names as
        /// Unknown.
        /// </summary>
        [Theory]
        [InlineData(ConsoleDefines.ConsoleType.Quantum225, "Quantum 2", "Quantum2", "Q2", "Quantum2.exe")]
        [InlineData(ConsoleDefines.ConsoleType.Quantum338, "Quantum 3", "Quantum3", "Q3", "Quantum3.exe")]
        [InlineData(ConsoleDefines.ConsoleType.Unknown, "Quantum", "Quantum", "Q", "Quantum.exe")]
        [InlineData((ConsoleDefines.ConsoleType)0x123456, "Quantum", "Quantum", "Q", "Quantum.exe")]
        public void NamesFollowTheConsoleType(ConsoleDefines.ConsoleType console_type, string display_name, string short_name, string id_name, string exe_name)
        {
            Assert.Equal(display_name, ConsoleDefines.GetConsoleDisplayName(console_type));
            Assert.Equal(short_name, ConsoleDefines.GetConsoleShortName(console_type));
            Assert.Equal(id_name, ConsoleDefines.GetConsoleIDName(console_type));
            Assert.Equal(exe_name, ConsoleDefines.GetConsoleExeName(console_type));
        }

        /// <summary>
        /// "510152" has no 0x prefix and still gives a known type. "0x123456" is valid hex that
        /// matches no type, and "not hex" does not parse; both end as Unknown rather than throwing.
        /// </summary>
        [Theory]
        [InlineData("0x5100E1", ConsoleDefines.ConsoleType.Quantum225)]
        [InlineData("510152", ConsoleDefines.ConsoleType.Quantum338)]
        [InlineData("0x123456", ConsoleDefines.ConsoleType.Unknown)]
        [InlineData("not hex", ConsoleDefines.ConsoleType.Unknown)]
        public void TheConsoleTypeIsReadInHex(string argument, ConsoleDefines.ConsoleType console_type)
        {
            Assert.Equal(console_type, ConsoleDefines.ParseConsoleType(argument));
        }
    }
}
