using SolvaVex.Common;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Management;
using SolvaVex.Model;

namespace SolvaVex.Model.SystemSettings
{
    /// <summary>
    ///  Orientation of the display, 90,180 and 270 degrees being the
    /// corresponding rotations (Counter Clockwise) from default orientation
    /// </summary>
    public enum DisplayOrientation
    {
        DisplayNormal = 0,
        Display90 = 1,
        Display180 = 2,
        Display270 = 3,
        /// <summary>
        /// Values 0 to 3 are quarter turns, value times 90 degrees counter-clockwise. 4 is no
        /// rotation at all.
        /// </summary>
        DisplayDisconnected = 4
    }

    /// <summary>
    /// Screen ID determines the physical placement of a display, Master screen
    /// means the leftmost connected screen, Left and Right being '<' and '>' of the Master
    /// and finally External being anywhere else.
    /// </summary>
    public enum ScreenId
    {
        Master = 0,
        Left = 1,
        Right = 2,
        External = 3,
        /// <summary>
        /// Unknown lies outside the four placements above.
        /// </summary>
        Unknown = 4
    }
}
