using System.Windows.Forms;

namespace SolvaVex
{
    /// <summary>
    /// Exit codes, might extend in the future to return which button was pressed
    /// </summary>
    enum NotificationManagerExitCodes
    {
        /// <summary>
        /// TimeOut is 0, so a default or unset value reads as a timeout.
        /// </summary>
        TimeOut = 0,
        Clicked
    }
}
