/*
 * Builds display lines for StandInMachine.Displays and reads them through a fresh DisplayManager.
 * It checks how connected screens are labelled, which position index an external screen gets,
 * display rectangles for turned and unknown screens, the result of applying selections, and the
 * sort order of device paths. Read is called again after ApplySettings, so the asserted values
 * come from a new read of the configuration and not from the manager that applied it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SolvaVex.Model.SystemSettings;
using Xunit;

namespace SolvaVex.Tests
{
    /// <summary>
    /// DisplayManager over the stand-in display configuration. A display line is: GDI name, device
    /// path, friendly name, output technology, preferred mode, modes, current mode, position,
    /// orientation.
    /// </summary>
    public class DisplayManagerTests
    {
        /// <summary>
        /// The three fixed screens differ from the External ones in friendly name and output
        /// technology value. Tests expect the one at 0,0 to be labelled Master, the one at -1280,0
        /// Left and the one at 1920,0 Right.
        /// </summary>
        private const string Master = @"\\.\DISPLAY1|\\?\DISPLAY#INT0001#5&1a&0&UID256#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}|Built-in|2147483648|1920x1080|1920x1080,1280x720|1920x1080|0,0|0";
        private const string Left = @"\\.\DISPLAY2|\\?\DISPLAY#ZBN0001#5&1a&0&UID512#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}|ZenbeNia LCD L|10|1280x800|1280x800|1280x800|-1280,0|0";
        private const string Right = @"\\.\DISPLAY3|\\?\DISPLAY#ZBN0002#5&1a&0&UID768#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}|ZenbeNia LCD R|10|1280x800|1280x800|1280x800|1920,0|0";

        /// <summary>
        /// The mode list is fixed, so resolution index 0 is 1920x1080, index 1 is 1680x1050 and
        /// index 2 is 800x600; an index of 3 is out of range. A current mode of "0x0" is used for a
        /// screen that is off.
        /// </summary>
        private static string External(int number, int uid, string current, string position, int orientation = 0)
        {
            return @"\\.\DISPLAY" + number + @"|\\?\DISPLAY#MON000" + number + "#5&1a&0&UID" + uid + "#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}|Monitor " + number +
                   "|10|1920x1080|1920x1080,1680x1050,800x600|" + current + "|" + position + "|" + orientation;
        }

        /// <summary>
        /// UpdateDisplaySettings runs before any query, so each call sees the configuration as it
        /// is at that moment.
        /// </summary>
        private static DisplayManager Read()
        {
            DisplayManager manager = new DisplayManager();
            manager.UpdateDisplaySettings();
            return manager;
        }

        [Fact]
        public void ConnectedDisplaysAreLabelledAndOffOnesAreNot()
        {
            using (StandInMachine.Displays(Master, Left, Right, External(4, 1024, "1920x1080", "0,-1080"), External(5, 1280, "0x0", "0,0"), External(6, 1536, "1680x1050", "-2960,0")))
            {
                Dictionary<string, string> labels = Read().GetConnectedDisplayNamesAndTypes();

                // DISPLAY5 has current mode 0x0 and gets no label. The externals that are on are
                // numbered 1 and 2 without a gap.
                Assert.Equal(new[] { "Master", "Left", "Right", "External 1", "External 2" }, labels.Values);
                // DISPLAY4 at 0,-1080 is External 1 and DISPLAY6 at -2960,0 is External 2.
                Assert.Equal(@"\\.\DISPLAY6", labels.First(label => label.Value == "External 2").Key);
            }
        }

        /// <summary>
        /// A single external screen above the Master (a negative y) or above and to its right gives
        /// index 0. One to the left, or below at 0,1080, gives 1.
        /// </summary>
        [Theory]
        [InlineData("0,-1080", 0)]
        [InlineData("1920,-1080", 0)]
        [InlineData("-1920,0", 1)]
        [InlineData("0,1080", 1)]
        public void OneExternalScreenAboveOrRightIsOverviewElseLeft(string position, int expected_index)
        {
            using (StandInMachine.Displays(Master, External(2, 512, "1920x1080", position)))
            {
                Assert.Equal(expected_index, Read().GetCurrentPositionIndex(@"\\.\DISPLAY2"));
            }
        }

        /// <summary>
        /// Both orders are run, so the index follows the position and not the display number. The
        /// screen at -2960,0 gets 1 and the one at 0,-1080 gets 0.
        /// </summary>
        [Theory]
        [InlineData("-2960,0", "0,-1080", 1, 0)]
        [InlineData("0,-1080", "-2960,0", 0, 1)]
        public void OfTwoExternalScreensTheOneFurtherLeftAndNotHigherIsLeft(string first, string second, int first_index, int second_index)
        {
            using (StandInMachine.Displays(Master, External(2, 512, "1920x1080", first), External(3, 768, "1920x1080", second)))
            {
                DisplayManager manager = Read();

                Assert.Equal(first_index, manager.GetCurrentPositionIndex(@"\\.\DISPLAY2"));
                Assert.Equal(second_index, manager.GetCurrentPositionIndex(@"\\.\DISPLAY3"));
            }
        }

        [Fact]
        public void APortraitScreensRectangleIsTurnedAndAnUnknownOneIsEmpty()
        {
            // The current mode 1050x1680 is already turned and orientation is 1. The rectangle
            // keeps that width and height, and the resolution index is 1, the position of
            // 1680x1050 in the mode list.
            using (StandInMachine.Displays(Master, External(2, 512, "1050x1680", "0,-1680", 1)))
            {
                DisplayManager manager = Read();

                Assert.Equal(new Rect(0, -1680, 1050, 1680), manager.GetDisplayRect(@"\\.\DISPLAY2"));
                Assert.Equal(1, manager.GetCurrentResolutionIndex(@"\\.\DISPLAY2"));
                // A GDI name that is not present gives an all-zero rectangle rather than an error.
                Assert.Equal(new Rect(0, 0, 0, 0), manager.GetDisplayRect(@"\\.\DISPLAY9"));
            }
        }

        [Fact]
        public void ApplyingPlacesEveryScreenAndTurnsUnselectedOnesOff()
        {
            // Only DISPLAY4 and DISPLAY5 are selected. The fixed three must keep their places, and
            // DISPLAY6 at 1920,-1080 must end up off.
            using (StandInMachine.Displays(Master, Left, Right, External(4, 1024, "1920x1080", "0,-1080"), External(5, 1280, "1920x1080", "-3200,0"), External(6, 1536, "1920x1080", "1920,-1080")))
            {
                List<DisplaySelectedSettings> selections = new List<DisplaySelectedSettings>
                {
                    new DisplaySelectedSettings(@"\\.\DISPLAY4") { SelectedResolution = 1, SelectedPosition = 0, SelectedOrientation = 0 },
                    new DisplaySelectedSettings(@"\\.\DISPLAY5") { SelectedResolution = 0, SelectedPosition = 1, SelectedOrientation = 1 }
                };

                Assert.Equal(DisplayManager.ErrorCode.NoError, Read().ApplySettings(selections));

                DisplayManager applied = Read();
                Assert.Equal(new Rect(0, 0, 1920, 1080), applied.GetDisplayRect(@"\\.\DISPLAY1"));
                Assert.Equal(new Rect(-1280, 0, 1280, 800), applied.GetDisplayRect(@"\\.\DISPLAY2"));
                Assert.Equal(new Rect(1920, 0, 1280, 800), applied.GetDisplayRect(@"\\.\DISPLAY3"));
                // Resolution 1 is 1680x1050, and y = -1050 puts its bottom edge on the top of the
                // Master at y = 0.
                Assert.Equal(new Rect(0, -1050, 1680, 1050), applied.GetDisplayRect(@"\\.\DISPLAY4"));
                // With orientation 1, 1920x1080 becomes 1080 wide by 1920 high. x = -(1080 + 1280)
                // = -2360, so its right edge at -2360 + 1080 = -1280 meets the left edge of the
                // Left screen.
                Assert.Equal(new Rect(-(1080 + 1280), 0, 1080, 1920), applied.GetDisplayRect(@"\\.\DISPLAY5"));
                Assert.DoesNotContain(@"\\.\DISPLAY6", applied.GetConnectedDisplayNamesAndTypes().Keys);
            }
        }

        [Fact]
        public void AnOutOfRangeResolutionFailsAndTurnsNoScreenOff()
        {
            // DISPLAY3 asks for resolution 3, but only indexes 0 to 2 exist.
            using (StandInMachine.Displays(Master, External(2, 512, "1920x1080", "0,-1080"), External(3, 768, "1920x1080", "-1920,0")))
            {
                List<DisplaySelectedSettings> selections = new List<DisplaySelectedSettings>
                {
                    new DisplaySelectedSettings(@"\\.\DISPLAY2"),
                    new DisplaySelectedSettings(@"\\.\DISPLAY3") { SelectedResolution = 3, SelectedPosition = 1 }
                };

                Assert.Equal(DisplayManager.ErrorCode.UnknownError, Read().ApplySettings(selections));
                // After the failure DISPLAY3 still sits at -1920,0 at 1920x1080, so nothing was
                // applied.
                Assert.Equal(new Rect(-1920, 0, 1920, 1080), Read().GetDisplayRect(@"\\.\DISPLAY3"));
            }
        }

        [Fact]
        public void WithoutDisplaysNothingIsApplied()
        {
            using (StandInMachine.Displays())
            {
                // No displays and an empty selection list still count as a failure, not as success
                // with nothing to do.
                Assert.Equal(DisplayManager.ErrorCode.UnknownError, Read().ApplySettings(new List<DisplaySelectedSettings>()));
            }
        }

        [Fact]
        public void DevicePathsSortByTheirUidNumber()
        {
            // The letters after DISPLAY# run opposite to the expected order, and a plain string
            // sort would give A, B, C. The comparer orders by the number after UID instead, and
            // puts a path without one first.
            List<string> paths = new List<string>
            {
                @"\\?\DISPLAY#B#5&1a&0&UID4352#{guid}",
                @"\\?\DISPLAY#C#no-uid#{guid}",
                @"\\?\DISPLAY#A#5&1a&0&UID256#{guid}"
            };

            paths.Sort(new DisplayPathComparer());

            Assert.Equal(new[] { @"\\?\DISPLAY#C#no-uid#{guid}", @"\\?\DISPLAY#A#5&1a&0&UID256#{guid}", @"\\?\DISPLAY#B#5&1a&0&UID4352#{guid}" }, paths);
        }
    }
}
