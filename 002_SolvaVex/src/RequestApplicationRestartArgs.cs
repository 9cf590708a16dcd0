using System;

namespace SolvaVex
{
    /// <summary>
    /// Asks for SolvaVex to end with this exit code, which tells the system around it whether to
    /// restart SolvaVex, restart the device or shut it down.
    /// </summary>
    public class RequestApplicationRestartArgs : EventArgs
    {
        public App.QuantumExitCodes exit_code;
    }
}
