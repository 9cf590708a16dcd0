using System;

namespace SolvaVex.ViewModel
{
    /// <summary>
    /// The outcome of a developer command. A null message means there is nothing to report.
    /// </summary>
    public class GenericCommandFinishedEventArgs : EventArgs
    {
        public bool success;
        public string message;
    }
}
