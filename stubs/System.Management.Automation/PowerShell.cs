// Plain stand-in for Windows PowerShell and the Windows tools that SolvaVex's scripts call, so
// that the project's Scripts run on Linux under Mono. It is not a PowerShell interpreter: it
// recognises the few commands the project sends and does their work on a machine kept in the
// text file named by the environment variable SOLVAVEX_HOST_STATE, one "key=value" a line:
//
//   adapter.<name>.dhcp=Yes|No, adapter.<name>.ip=…, adapter.<name>.mask=…   an Ethernet adapter
//   uwf.current=True|False, uwf.next=True|False       the Unified Write Filter, now and next boot
//   smb.<local path>=<remote path>                     an SMB mapping
//
// netsh "interface ip show address" prints the adapter as netsh does, and "set address … static
// <ip> <mask>" or "… dhcp" change it; the UWF_Filter object reports CurrentEnabled and
// NextEnabled, and Enable() and Disable() change the next boot only; New-SmbMapping and
// Remove-SmbMapping add and remove a mapping. Windows activation, like any licence server here,
// always refuses, and the licence status stays unlicensed. Anything else gives no output, and so
// does everything when no machine file is named.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private readonly List<string> m_scripts = new List<string>();

        private PowerShell()
        {
        }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
            m_scripts.Add(script);
            return this;
        }

        public Collection<PSObject> Invoke()
        {
            Collection<PSObject> output = new Collection<PSObject>();
            foreach (string script in m_scripts)
            {
                foreach (string line in StandInMachine.Run(script))
                {
                    output.Add(new PSObject(line));
                }
            }
            return output;
        }

        public void Dispose()
        {
            m_scripts.Clear();
        }
    }

    public class PSObject
    {
        private readonly object m_base_object;

        public PSObject(object obj)
        {
            m_base_object = obj;
        }

        public override string ToString()
        {
            return m_base_object == null ? "" : m_base_object.ToString();
        }
    }

    public sealed class PSCredential
    {
        private readonly SecureString m_password;

        public PSCredential(string userName, SecureString password)
        {
            UserName = userName;
            m_password = password;
        }

        public string UserName { get; }

        public NetworkCredential GetNetworkCredential()
        {
            return new NetworkCredential(UserName, m_password);
        }
    }

    internal static class StandInMachine
    {
        private const string StateVariable = "SOLVAVEX_HOST_STATE";

        /// <summary>
        /// PowerShell takes any of these as a single quote; two in a row inside a quoted string
        /// stand for one.
        /// </summary>
        private const string SingleQuotes = "'\u2018\u2019\u201A\u201B";

        public static List<string> Run(string script)
        {
            List<string> output = new List<string>();
            string path = Environment.GetEnvironmentVariable(StateVariable);
            if (string.IsNullOrEmpty(path))
            {
                return output;
            }

            Dictionary<string, string> state = File.Exists(path) ?
                File.ReadAllLines(path).Where(line => line.Contains("=")).ToDictionary(
                    line => line.Substring(0, line.IndexOf('=')), line => line.Substring(line.IndexOf('=') + 1)) :
                new Dictionary<string, string>();

            if (script.Contains("netsh"))
            {
                Netsh(state, Arguments(script.Substring(script.IndexOf("netsh"))), output);
            }
            else if (script.Contains("UWF_Filter"))
            {
                WriteFilter(state, script, output);
            }
            else if (script.Contains("New-SmbMapping") || script.Contains("Remove-SmbMapping"))
            {
                SmbMapping(state, Arguments(script), output);
            }
            else if (script.Contains("slmgr.vbs") && script.Contains("/ato"))
            {
                output.Add("Error: 0xC004F074 The Software Licensing Service reported that the computer could not be activated. No licensing server could be contacted.");
            }
            else if (script.Contains("SoftwareLicensingProduct") && script.Contains("LicenseStatus"))
            {
                // 0: unlicensed.
                output.Add("0");
            }

            File.WriteAllLines(path, state.Select(entry => entry.Key + "=" + entry.Value));
            return output;
        }

        private static void Netsh(Dictionary<string, string> state, List<string> args, List<string> output)
        {
            if (args.Count < 6 || args[1] != "interface" || args[2] != "ip" || args[4] != "address" || !args[5].StartsWith("name="))
            {
                output.Add("The following command was not found: " + string.Join(" ", args.Skip(1)) + ".");
                return;
            }

            string name = args[5].Substring("name=".Length);
            string key = "adapter." + name + ".";
            if (!state.ContainsKey(key + "dhcp"))
            {
                output.Add("Element not found.");
                return;
            }

            IPAddress ip, mask;
            if (args[3] == "show" && args.Count == 6)
            {
                output.Add("");
                output.Add("Configuration for interface \"" + name + "\"");
                output.Add("    DHCP enabled:                         " + state[key + "dhcp"]);
                if (IPAddress.TryParse(Value(state, key + "ip"), out ip) && IPAddress.TryParse(Value(state, key + "mask"), out mask))
                {
                    byte[] network = ip.GetAddressBytes().Zip(mask.GetAddressBytes(), (a, b) => (byte)(a & b)).ToArray();
                    int prefix = mask.GetAddressBytes().Sum(b => Convert.ToString(b, 2).Count(bit => bit == '1'));
                    output.Add("    IP Address:                           " + ip);
                    output.Add("    Subnet Prefix:                        " + new IPAddress(network) + "/" + prefix + " (mask " + mask + ")");
                }
                output.Add("");
            }
            else if (args[3] == "set" && args.Count == 7 && args[6] == "dhcp")
            {
                state[key + "dhcp"] = "Yes";
            }
            else if (args[3] == "set" && args.Count == 9 && args[6] == "static" && IPAddress.TryParse(args[7], out ip) && IPAddress.TryParse(args[8], out mask))
            {
                state[key + "dhcp"] = "No";
                state[key + "ip"] = ip.ToString();
                state[key + "mask"] = mask.ToString();
            }
            else
            {
                output.Add("The parameter is incorrect.");
            }
        }

        /// <summary>
        /// Without a filter state the machine has no UWF_Filter object, and the scripts print
        /// nothing.
        /// </summary>
        private static void WriteFilter(Dictionary<string, string> state, string script, List<string> output)
        {
            if (!state.ContainsKey("uwf.current") || !state.ContainsKey("uwf.next"))
            {
                return;
            }

            if (script.Contains(".CurrentEnabled"))
            {
                output.Add(state["uwf.current"]);
            }
            else if (script.Contains(".NextEnabled"))
            {
                output.Add(state["uwf.next"]);
            }
            else if (script.Contains(".Enable()") || script.Contains(".Disable()"))
            {
                state["uwf.next"] = script.Contains(".Enable()") ? "True" : "False";
                output.Add("ReturnValue : 0");
            }
        }

        private static void SmbMapping(Dictionary<string, string> state, List<string> args, List<string> output)
        {
            int local = args.IndexOf("-LocalPath");
            int remote = args.IndexOf("-RemotePath");
            if (local < 0 || local + 1 >= args.Count)
            {
                return;
            }

            string key = "smb." + args[local + 1];
            if (args.Contains("New-SmbMapping") && remote >= 0 && remote + 1 < args.Count)
            {
                state[key] = args[remote + 1];
                output.Add("OK " + args[local + 1] + " " + args[remote + 1]);
            }
            else if (args.Contains("Remove-SmbMapping"))
            {
                state.Remove(key);
            }
        }

        private static string Value(Dictionary<string, string> state, string key)
        {
            string value;
            return state.TryGetValue(key, out value) ? value : "";
        }

        /// <summary>
        /// Splits the first line of a command into its arguments as PowerShell passes them: quoted
        /// parts are taken literally and joined to the text around them, so name='My ''Lan'''
        /// gives name=My 'Lan'.
        /// </summary>
        private static List<string> Arguments(string command)
        {
            List<string> args = new List<string>();
            StringBuilder current = new StringBuilder();
            bool in_argument = false;

            for (int i = 0; i < command.Length && command[i] != '\n' && command[i] != ';'; i++)
            {
                char c = command[i];
                if (SingleQuotes.IndexOf(c) >= 0)
                {
                    in_argument = true;
                    for (i++; i < command.Length; i++)
                    {
                        if (SingleQuotes.IndexOf(command[i]) < 0)
                        {
                            current.Append(command[i]);
                        }
                        else if (i + 1 < command.Length && SingleQuotes.IndexOf(command[i + 1]) >= 0)
                        {
                            current.Append(command[++i]);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else if (char.IsWhiteSpace(c))
                {
                    if (in_argument)
                    {
                        args.Add(current.ToString());
                        current.Clear();
                        in_argument = false;
                    }
                }
                else
                {
                    current.Append(c);
                    in_argument = true;
                }
            }

            if (in_argument)
            {
                args.Add(current.ToString());
            }
            return args;
        }
    }
}
