using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SolvaVex.Common;
using SolvaVex.Properties;

namespace SolvaVex.Core.Network
{
    public class ApplyAdapterSettingsFinishedArgs : EventArgs
    {
        public bool success;
        public string message;
    }

    public class ApplyEngineSettingsFinishedArgs : EventArgs
    {
        public bool success;
    }

    public class QueryEngineSettingsFinishedArgs : EventArgs
    {
        public bool success;
        public string ip_address;
    }

    public class ApplyDhcpSettingsFinishedArgs : EventArgs
    {
        public bool success;
        public string message;
    }

    /// <summary>
    /// The console's Ethernet adapter, which Windows names after the console (e.g. "Quantum3"),
    /// read and set through netsh, and the engine on the same network, reached with one UDP
    /// datagram and its reply on the engine port.
    /// </summary>
    public class NetworkInterface
    {
        public event EventHandler applyingAdapterSettingsStarted;
        public event EventHandler<ApplyAdapterSettingsFinishedArgs> applyingAdapterSettingsFinished;
        public event EventHandler<ApplyEngineSettingsFinishedArgs> applyingEngineSettingsFinished;
        public event EventHandler queryingEngineSettingsStarted;
        public event EventHandler<QueryEngineSettingsFinishedArgs> queryingEngineSettingsFinished;

        /// <summary>
        /// How long the engine has to answer before the exchange counts as failed.
        /// </summary>
        private const int EngineReplyTimeout = 3000;

        private string m_adapter_name;

        public NetworkInterface(string console_short_name, ConsoleDefines.ConsolePcManufacturerType pc_manufacturer)
        {
            // The adapter name does not depend on the board maker.
            m_adapter_name = console_short_name;
        }

        public string GetEthernetIPAddress()
        {
            return ReadNetshValue("IP Address:");
        }

        /// <summary>
        /// netsh prints the mask inside the prefix line, e.g. "Subnet Prefix: 192.168.1.0/24 (mask
        /// 255.255.255.0)".
        /// </summary>
        public string GetEthernetSubnetMask()
        {
            string prefix = ReadNetshValue("Subnet Prefix:");
            int start = prefix.IndexOf("(mask ");
            int end = prefix.LastIndexOf(')');
            if (start < 0 || end < start)
            {
                return "";
            }

            start += "(mask ".Length;
            return prefix.Substring(start, end - start).Trim();
        }

        public bool GetEthernetDHCPEnabled()
        {
            return ReadNetshValue("DHCP enabled:") == "Yes";
        }

        public void SetEthernetAdapterSettingsDHCP()
        {
            Scripts.SetNetshIPAddressDHCP(m_adapter_name);
        }

        /// <summary>
        /// Sets a static address on a worker. The result is read back from the adapter, so success
        /// means it now holds the address and mask asked for. The engine is only told of the new
        /// address once the adapter holds it.
        /// </summary>
        public void SetNetworkAdapterSettings(string ip_address, string subnet_mask, bool apply_to_engine)
        {
            applyingAdapterSettingsStarted?.Invoke(this, EventArgs.Empty);

            RunOnWorker(() =>
            {
                Scripts.SetNetshIPAddress(m_adapter_name, ip_address, subnet_mask);

                ApplyAdapterSettingsFinishedArgs args = new ApplyAdapterSettingsFinishedArgs();
                args.success = GetEthernetIPAddress() == ip_address && GetEthernetSubnetMask() == subnet_mask;
                args.message = args.success ?
                    "Network settings applied: IP address " + ip_address + ", subnet mask " + subnet_mask + "." :
                    "Failed to apply IP address " + ip_address + " and subnet mask " + subnet_mask + ".";
                return args;
            },
            result =>
            {
                ApplyAdapterSettingsFinishedArgs args = (ApplyAdapterSettingsFinishedArgs)result;
                applyingAdapterSettingsFinished?.Invoke(this, args);

                if (apply_to_engine && args.success)
                {
                    RunOnWorker(() =>
                    {
                        ApplyEngineSettingsFinishedArgs engine_args = new ApplyEngineSettingsFinishedArgs();
                        engine_args.success = AskEngine("SET ADDRESS " + ip_address + " " + subnet_mask) == "OK";
                        return engine_args;
                    },
                    engine_result => applyingEngineSettingsFinished?.Invoke(this, (ApplyEngineSettingsFinishedArgs)engine_result));
                }
            });
        }

        public void QueryEngineNetworkSettings()
        {
            queryingEngineSettingsStarted?.Invoke(this, EventArgs.Empty);

            RunOnWorker(() =>
            {
                QueryEngineSettingsFinishedArgs args = new QueryEngineSettingsFinishedArgs();
                string reply = AskEngine("GET ADDRESS");
                IPAddress address;
                args.success = IPAddress.TryParse(reply, out address);
                args.ip_address = args.success ? reply : "";
                return args;
            },
            result => queryingEngineSettingsFinished?.Invoke(this, (QueryEngineSettingsFinishedArgs)result));
        }

        /// <summary>
        /// Returns the text after the first netsh line that starts with the label, or "" when no
        /// line has it.
        /// </summary>
        private string ReadNetshValue(string label)
        {
            foreach (string line in Scripts.GetNetshIPAddress(m_adapter_name))
            {
                string trimmed_line = line.Trim();
                if (trimmed_line.StartsWith(label))
                {
                    return trimmed_line.Substring(label.Length).Trim();
                }
            }

            return "";
        }

        /// <summary>
        /// Sends one request to the engine and returns its reply, or null when it does not answer
        /// in time.
        /// </summary>
        private static string AskEngine(string request)
        {
            try
            {
                using (UdpClient client = new UdpClient())
                {
                    client.EnableBroadcast = true;
                    client.Client.ReceiveTimeout = EngineReplyTimeout;
                    byte[] datagram = Encoding.ASCII.GetBytes(request);
                    client.Send(datagram, datagram.Length, Settings.Default.EngineAddress, Settings.Default.EnginePort);

                    IPEndPoint engine = null;
                    return Encoding.ASCII.GetString(client.Receive(ref engine)).Trim();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs the work on a BackgroundWorker and hands its result to the completion, which runs
        /// on the caller's thread when that thread has a dispatcher.
        /// </summary>
        private static void RunOnWorker(Func<object> work, Action<object> completed)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) => { e.Result = work(); };
            worker.RunWorkerCompleted += (sender, e) => { completed(e.Result); };
            worker.RunWorkerAsync();
        }
    }
}
