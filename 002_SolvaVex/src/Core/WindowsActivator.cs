using System;
using System.Collections.Generic;
using System.Threading;
using SolvaVex.Core.Network;

namespace SolvaVex.Core
{
    public class WindowsActivationFinishedArgs : EventArgs
    {
        public bool Success;
        public string Message;
    }

    /// <summary>
    /// Runs Windows' own online activation and reports Windows' licence status afterwards. The
    /// activation servers need the network, so a console without an address is refused first.
    /// </summary>
    public class WindowsActivator
    {
        public event EventHandler<WindowsActivationFinishedArgs> WindowsActivationFinished;

        private NetworkInterface m_network_interface;

        public WindowsActivator(NetworkInterface network_interface)
        {
            m_network_interface = network_interface;
        }

        /// <summary>
        /// Returns at once; WindowsActivationFinished is raised from a worker thread.
        /// </summary>
        public void StartWindowsActivation()
        {
            Thread worker = new Thread(ActivateWindows);
            worker.IsBackground = true;
            worker.Start();
        }

        private void ActivateWindows()
        {
            WindowsActivationFinishedArgs args = new WindowsActivationFinishedArgs();

            if (m_network_interface.GetEthernetIPAddress() == "")
            {
                args.Success = false;
                args.Message = "The console has no network connection. Connect it to a network to activate Windows.";
            }
            else
            {
                List<string> activation_output = Scripts.RunPowerShellCommand(@"cscript //nologo ""$env:SystemRoot\System32\slmgr.vbs"" /ato");

                // LicenseStatus 1 means licensed. The application ID is Windows' own, so other
                // products' licences are not counted.
                List<string> licence_status = Scripts.RunPowerShellCommand(
                    "Get-CimInstance -ClassName SoftwareLicensingProduct -Filter \"PartialProductKey IS NOT NULL AND ApplicationID='55c92734-d682-4d71-983e-d6ec3f16059f'\" | Select-Object -ExpandProperty LicenseStatus");

                args.Success = licence_status.Contains("1");
                args.Message = string.Join(Environment.NewLine, activation_output);
            }

            WindowsActivationFinished?.Invoke(this, args);
        }
    }
}
